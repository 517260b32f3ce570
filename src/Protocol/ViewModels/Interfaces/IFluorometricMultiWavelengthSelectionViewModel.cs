/*
 * Multi-entity contract over fluorometric multi-wavelength steps and their wavelength pairs. It
 * adds editable integer excitation and emission wavelength properties.
 */
using System.ComponentModel;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IFluorometricMultiWavelengthSelectionViewModel : IMultiEntityViewModel<FluorometricMultiWLMeasurementStep, FluorometricWavelengthPair>, INotifyPropertyChanged
    {
        int EditableEmissionWavelength { get; set; }

        int EditableExcitationWavelength { get; set; }
    }
}
