using System;
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    /// <summary>
    /// Definition of a group of samples.
    /// </summary>
    public interface ISampleGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the ID of the group.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        string Name { get; set; }
    }
}
