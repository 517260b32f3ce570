/*
 * Result view for a photometric measurement step.
 */
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Result=Brimerel.MIP.UI.SessionModule.Result.Models.Result;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public interface IPhotometricMeasurementResultViewModel : IProtocolStepResultViewModel
    {
        /// <summary>
        /// Read-write, so the view can switch at run time whether transmittance is used.
        /// </summary>
        bool UseTransmittance { get; set; }
    }
}
