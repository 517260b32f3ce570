/*
 * Protocol control contract for a shake visualizer: a settable end-with-shaking-off flag and two
 * read-only left positions, one for its off label and one for its off marker.
 */
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IShakeVisualizerViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        bool EndWithShakingOff { get; set; }

        double OffLabelPositionLeft { get; }

        double OffMarkerPositionLeft { get; }
    }
}
