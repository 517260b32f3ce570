/*
 * Lets a multi-wavelength result view be told which wavelength's results to show.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public interface IMultiWavelengthResultViewModel
    {
        void UpdateSelectedWavelengthResults(WavelengthResultsViewModel wavelength);
    }
}
