/*
 * Wavelength scan settings for a protocol control: editable start, end and step size, alongside
 * read-only minimum and maximum wavelengths.
 */
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Controls;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols
{
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;

    public interface IWavelengthScanningViewModel : IProtocolControlViewModel
    {
        int StartWavelength { get; set; }

        int EndWavelength { get; set; }

        int StepSize { get; set; }

        int WavelengthMinimum { get; }

        int WavelengthMaximum { get;  }
    }
}
