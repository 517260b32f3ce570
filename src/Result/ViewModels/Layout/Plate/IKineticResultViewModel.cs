/*
 * Lets a kinetic result view be told which iteration's results to show.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public interface IKineticResultViewModel
    {
        void UpdateSelectedIteration(IterationResultsViewModel iteration);
    }
}
