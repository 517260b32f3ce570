using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    using Brimerel.MIP.UI.App.WpfUI.Common;

    /// <summary>
    /// The session view model interface.
    /// </summary>
    public interface ISessionViewModel : IViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// The close.
        /// </summary>
        void Close();
    }
}
