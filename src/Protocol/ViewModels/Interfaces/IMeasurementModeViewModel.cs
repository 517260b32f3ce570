/*
 * Protocol control contract where IsFastMode toggles fast mode. It offers description texts for
 * fast and precision modes and a flag telling whether the mode is selectable.
 */
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IMeasurementModeViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        bool IsFastMode { get; set; }

        string FastModeDescription { get; }

        string PrecisionModeDescription { get; }

        bool IsMeasurementModeSelectable { get; }
    }
}
