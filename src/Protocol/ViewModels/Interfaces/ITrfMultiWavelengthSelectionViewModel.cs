/*
 * Multi-entity contract over TRF multi-wavelength steps and their wavelength pairs. It adds
 * editable integer excitation and emission wavelengths, a delay time and an integration time.
 */
using System.ComponentModel;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface ITrfMultiWavelengthSelectionViewModel : IMultiEntityViewModel<TRFMultiWLMeasurementStep, TRFWavelengthPair>, INotifyPropertyChanged
    {
        int EditableEmissionWavelength { get; set; }

        int EditableExcitationWavelength { get; set; }

        int EditableDelayTime { get; set; }

        int EditableIntegrationTime { get; set; }
    }
}
