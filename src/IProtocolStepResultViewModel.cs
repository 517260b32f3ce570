using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;

namespace Brimerel.MIP.UI.SessionModule
{
    /// <summary>
    /// The result node of a protocol step (a measurement) in the results tree.
    /// </summary>
    public interface IProtocolStepResultViewModel : IResultEntityViewModel
    {
    }
}
