/*
 * Curve-fit parameters shared by the standard-curve and dose-response contracts: the fit type,
 * whether a single wavelength or a wavelength pair feeds the fit, and the concentration and
 * measurement scale transformations. Transformations are offered as pairs of a scale type and a
 * string.
 */
using System.Collections.ObjectModel;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public interface ICurveFitParameters
    {

        ObservableCollection<System.Tuple<Reader.Domain.ScaleType, string>> AvailableTransformations { get; }

        bool HasMoreThanOneWaveLenth { get; }

        bool UseWavelengthPair { get; }

        ObservableCollection<int> AvailableWaveLengths { get; }

        ReadOnlyObservableCollection<Reader.ResultDataStructures.WavelengthPair> AvailableWaveLengthPairs { get; }

        int WaveLength { get; set; }

        Reader.ResultDataStructures.WavelengthPair WaveLengthPair { get; set; }

        Reader.Domain.CurveFitTypes FitType { get; set; }

        /// <summary>
        /// Each bound is set through three members: a fixed flag, an auto flag and a numeric value.
        /// </summary>
        bool FixUpper { get; set; }

        bool FixUpperAuto { get; set; }

        double FixUpperValue { get; set; }

        bool FixLower { get; set; }

        bool FixLowerAuto { get; set; }

        double FixLowerValue { get; set; }

        Reader.Domain.ScaleType ConcentrationTransformation { get; set; }

        Reader.Domain.ScaleType MeasurementTransformation { get; set; }
    }

}
