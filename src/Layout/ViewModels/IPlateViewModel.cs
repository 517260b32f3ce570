using System;
using Brimerel.MIP.UI.SessionModule.Layout.Model;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// Interface for objects
    /// which have a reference view model
    /// to a plate that can be locked.
    /// </summary>
    public interface IPlateViewModel
    {
        /// <summary>
        /// Gets the plate of this viewmodel.
        /// </summary>
        Plate Plate { get; }

        /// <summary>
        /// Gets the id of the plate of this viewmodel.
        /// </summary>
        Guid PlateId { get; }
    }
}
