/*
 * Protocol control contract for switching path length correction on or off. It adds a selectable
 * flag and a hook for plate template updates.
 */
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IPathLengthCorrectionViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        bool IsPathLengthCorrectionUsed { get; set; }

        bool IsPathLengthCorrectionSelectable { get; }

        void OnPlateTemplateUpdated();
    }
}
