/*
 * Adds standard-curve options to the shared curve-fit parameters: extrapolation, forcing the line
 * through the origin, and a saved-curve toggle with a selected curve from a read-only list.
 */
using System.Collections.ObjectModel;
using Brimerel.MIP.Platform.Domain;
using ResultDataStructures = Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public interface IStandardCurveParameters : ICurveFitParameters
    {
        bool UseExtrapolation { get; set; }

        bool ForceLineThroughOrigin { get; set; }

        bool UseSavedCurve { get; set; }

        Curve SelectedCurve { get; set; }

        ReadOnlyObservableCollection<Curve> SavedCurves { get; }
    }
}
