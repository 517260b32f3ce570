/*
 * Protocol control contract for an integer measurement time, with read-only minimum and maximum
 * bounds.
 */
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IMeasurementTimeViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        int MeasurementTime { get; set; }

        int MeasurementTimeMin { get; }

        int MeasurementTimeMax { get; }
    }
}
