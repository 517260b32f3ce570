/*
 * Maps each CalculationDataType value to the header text for its column in the results grid,
 * reading every string from the SessionModule resources. The class holds no state, and its one
 * switch returns on the first matching case. Several enum values fall through to a shared case, so
 * they get the same header text. Any value with no case gets an empty string, so callers need no
 * exception handling.
 */
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Grid
{
    /// <summary>
    /// Static and without fields, so calls need no setup, order or shared instance.
    /// </summary>
    public static class ResultsGridLocalizer
    {
        /// <summary>
        /// Returns the resource text named in the matching case, fetched from
        /// Resources.SessionModule at each call and not cached here; for example,
        /// CalculationDataType.SD and CalculationDataType.StandardDeviation both return
        /// ColSDHeader.
        /// </summary>
        public static string GetLocalizedResultGrid(CalculationDataType dataType)
        {
            // Each case block returns at once, so no case falls into the next; cases stacked
            // without a body share the header of the block below them.
            switch (dataType)
            {
                // A barcode identifies the plate, so this column carries the plate header rather
                // than a barcode-specific one.
                // Each second name below is the name the result rows and the grid's columns carry.
                case CalculationDataType.Barcode:
                case CalculationDataType.Plate:
                    {
                        return Resources.SessionModule.ColPlateHeader;
                    }
                case CalculationDataType.Well:
                    {
                        return Resources.SessionModule.ColWellHeader;
                    }
                case CalculationDataType.Group:
                    {
                        return Resources.SessionModule.ColGroupHeader;
                    }
                case CalculationDataType.Type:
                    {
                        return Resources.SessionModule.ColTypeHeader;
                    }
                case CalculationDataType.Sample:
                    {
                        return Resources.SessionModule.ColSampleHeader;
                    }
                case CalculationDataType.Exitation:
                // Exitation and Wavelength share one case, so a plain wavelength column is shown
                // under the excitation wavelength header.
                case CalculationDataType.Wavelength:
                    {
                        return Resources.SessionModule.ColWaveLengthExitationHeader;
                    }
                case CalculationDataType.Emission:
                // Emission and WavelengthEm share the emission wavelength header.
                case CalculationDataType.WavelengthEm:
                    {
                        return Resources.SessionModule.ColWaveLengthEmissionHeader;
                    }
                case CalculationDataType.Average:
                    {
                        return Resources.SessionModule.ColAvgHeader;
                    }
                case CalculationDataType.StandardDeviation:
                // SD and StandardDeviation are two values for one column meaning, so both map to
                // ColSDHeader.
                case CalculationDataType.SD:
                    {
                        return Resources.SessionModule.ColSDHeader;
                    }
                case CalculationDataType.CoefficientOfVariation:
                // CV and CoefficientOfVariation both map to ColCVHeader.
                case CalculationDataType.CV:
                    {
                        return Resources.SessionModule.ColCVHeader;
                    }
                case CalculationDataType.MeasurementTime:
                    {
                        return Resources.SessionModule.ColMeasTimeHeader;
                    }
                case CalculationDataType.Value:
                // Value and MeasurementValue share the measurement value header.
                case CalculationDataType.MeasurementValue:
                    {
                        return Resources.SessionModule.ColMeasValueHeader;
                    }
                case CalculationDataType.BlankSubtracted:
                    {
                        return Resources.SessionModule.ColBlankSubtractedHeader;
                    }
                case CalculationDataType.Coordinate:
                    {
                        return Resources.SessionModule.ColCoordinateHeader;
                    }
                case CalculationDataType.QCResult:
                    {
                        return Resources.SessionModule.ColQCResult;
                    }
                case CalculationDataType.QCRule:
                    {
                        return Resources.SessionModule.ColQCRule;
                    }
                case CalculationDataType.Transmittance:
                    {
                        return Resources.SessionModule.ColTransmittanceValueHeader;
                    }
                case CalculationDataType.ClassificationCategory:
                    {
                        return Resources.SessionModule.ColClassificationCategoryHeader;
                    }
                case CalculationDataType.Absorbance:
                    {
                        return Resources.SessionModule.ColAbsHeader;
                    }
                case CalculationDataType.CorrectedAbsorbance:
                    {
                        return Resources.SessionModule.ColCorrectedAbsHeader;
                    }
                case CalculationDataType.Concentration:
                    {
                        return Resources.SessionModule.ColConsentrationHeader;
                    }
                case CalculationDataType.Reading:
                // Reading and Iteration share one case, so both show the reading header.
                case CalculationDataType.Iteration:
                    {
                        return Resources.SessionModule.ColReadingHeader;
                    }
                case CalculationDataType.KineticRate:
                    {
                        return Resources.SessionModule.ColKineticRate;
                    }
                case CalculationDataType.KineticTime:
                    {
                        return Resources.SessionModule.ColKineticTime;
                    }
                case CalculationDataType.DilutionFactor:
                    {
                        // This header is read from a resource property named without the Col
                        // prefix that the other cases use.
                        return Resources.SessionModule.DilutionFactor;
                    }

                // Values with no case, including any later added to the enum, leave the switch
                // here and reach the empty-string return below.
                default:
                    break;
            }

            // Returned only for unmapped values, so such a column gets a blank header rather than
            // an exception.
            return string.Empty;
        }
    }
}
