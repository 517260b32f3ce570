/*
 * Multi-entity contract over photometric multi-wavelength steps and their wavelengths. It adds one
 * editable integer wavelength.
 */
using System.ComponentModel;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IPhotometricMultiWavelengthSelectionViewModel : IMultiEntityViewModel<PhotometricMultiWavelengthMeasurementStep, PhotometricWavelength>, INotifyPropertyChanged
    {
        int EditableWavelength { get; set; }
    }
}
