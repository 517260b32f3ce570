/*
 * Base contract for protocol controls: an Initialize call and a ModelChanged event, on top of
 * property change notification.
 */
using System;
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IProtocolControlViewModel : INotifyPropertyChanged
    {
        event EventHandler<EventArgs> ModelChanged;

        void Initialize();
    }
}
