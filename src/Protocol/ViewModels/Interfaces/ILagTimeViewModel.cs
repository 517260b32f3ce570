/*
 * Protocol control contract for a lag time: a set flag, a TimeSpan value and a hook called when
 * the step moves.
 */
using System;
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface ILagTimeViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        bool IsLagTimeSet { get; set; }

        TimeSpan LagTime { get; set; }

        void OnStepMoved();
    }
}
