using System.Collections.Generic;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    /// <summary>
    /// Multi-entity editor for the filters of an alpha measurement.
    /// </summary>
    public interface IAlphaMultiFilterSelectionViewModel : IMultiEntityViewModel
    {
        /// <summary>
        /// Gets the list of available filter items to be added.
        /// </summary>
        List<AlphaFilter> AvailableFilterItems { get; }
    }

    /// <summary>
    /// Multi-entity editor for the filters of a luminometric measurement.
    /// </summary>
    public interface ILuminometricMultiFilterSelectionViewModel : IMultiEntityViewModel
    {
        /// <summary>
        /// Gets the list of available filter items to be added.
        /// </summary>
        List<LuminometricFilter> AvailableFilterItems { get; }
    }

    /// <summary>
    /// Multi-entity editor for the filter pairs of a fluorometric filter measurement.
    /// </summary>
    public interface IFluorometricFilterSelectionViewModel : IMultiEntityViewModel
    {
    }

    /// <summary>
    /// Multi-entity editor for the filter pairs of a time-resolved fluorescence filter measurement.
    /// </summary>
    public interface ITrfMultiFilterSelectionViewModel : IMultiEntityViewModel
    {
    }
}
