using System;
using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    /// <summary>
    /// Optional measurement interval. InitializeWithEntities rebinds it to another multi-entity
    /// editor, whose selectability can gate the interval.
    /// </summary>
    public interface IMeasurementIntervalViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        bool IsMeasurementIntervalSet { get; set; }

        TimeSpan MeasurementInterval { get; set; }

        /// <summary>
        /// change the model with the new incoming Multi entity view model
        /// </summary>
        /// <param name="multiEntityViewModel">the multi entity view model </param>
        void InitializeWithEntities(IMultiEntityViewModel multiEntityViewModel);
    }
}
