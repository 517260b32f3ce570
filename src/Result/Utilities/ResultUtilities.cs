/*
 * Builds Models.Result rows for the session's result views out of reader output. A single raw
 * measurement goes through CreateSimpleResult, and quality-control rows go through
 * CreateQCResults. A stored ResultRow goes through the CreateResult extension, which picks a
 * builder by step type. Most of those builders start from the private CreateResult helper and then
 * add their own keyed BaseData entries. GetTechnologyAndLuminoFilters, GetWaveLengthData and
 * ParseWellPoint supply technology, wavelength and well-point data along the way, and both
 * CreateSimpleResult and CreateResult call FinalizeDataSet once all entries are in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Resources;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using WavelengthPair = Brimerel.MIP.UI.SessionModule.ViewModels.Results.WavelengthPair;

namespace Brimerel.MIP.UI.SessionModule.Result.Utilities
{
    /// <summary>
    /// Stateless helpers; each call builds a fresh Result, so calls can be made in any order and
    /// share nothing but the two icon constants.
    /// </summary>
    public static class ResultUtilities
    {
        /// <summary>
        /// WPF pack URI of the icon shown on quality-control rows and rules that passed.
        /// </summary>
        private const string OkIcon =
            "pack://application:,,,/App.WpfUI.Common;component/Resources/Icons/16x16/ok_16.png";

        /// <summary>
        /// WPF pack URI of the icon shown on quality-control rows and rules that failed.
        /// </summary>
        private const string FailedIcon =
            "pack://application:,,,/App.WpfUI.Common;component/Resources/Icons/16x16/Error_red_16x16.png";

        /// <summary>
        /// Return a new type of measurement
        /// </summary>
        public static MeasurementType GetMeasurementType(IResultEntityViewModel entityViewModel)
        {
            // GetModel may return null when the entity is not backed by a Step; the null checks
            // below then fall through to Unknown.
            var step = entityViewModel.GetModel<Step>();
            // An averaging step is classified before the ancestor walk, because walking up would
            // replace it with its protocol step and lose this case.
            if (step != null && step.Type == StepType.AvgSDCVCalc)
            {
                return MeasurementType.AvgSDCVCalc;
            }

            // Climbs the parent chain until a protocol step is found; if none is found, step ends
            // up null and the result is Unknown.
            while (step != null && !step.IsProtocolStep())
            {
                step = step.Parent;
            }
            var protocolStep = step as ProtocolStep;

            if (protocolStep == null)
            {
                return MeasurementType.Unknown;
            }

            // Multipoint and FluoroSpot-equivalent measurements both count as multipoint; the
            // nullable comparison with true treats null as false.
            if (protocolStep is MeasurementStep measurementStep && (measurementStep.IsMultipoint || (measurementStep.IsFluoroSpotEquivalentMeasurement == true)))
            {
                // With the multipoint flag set, the private overload returns MultiPoint whatever
                // the step type or kinetic state is.
                return GetMeasurementType(protocolStep.Type, protocolStep.IsInsideKineticLoop(), true);
            }
            // Otherwise the kinetic flag decides between plain and kinetic types, e.g. a
            // Photometry step inside a kinetic loop yields KineticWavelength.
            return GetMeasurementType(protocolStep.Type, protocolStep.IsInsideKineticLoop(), false);
        }

        /// <summary>
        /// Parses the IScanResult to create a new simple result instance.
        /// </summary>
        public static Models.Result CreateSimpleResult(IMeasurementData measurementData, Session session,
            IResultRules resultRules)
        {
            PlateLayout layout = session.PlateLayout;
            Guid plateId = measurementData.PlateId;
            // Single throws unless exactly one plate in the layout has the measurement's plate id,
            // so the data must belong to this session's layout.
            Plate plate = layout.Plates.Single(p => p.Id == plateId);
            WellCoordinate coordinate = new WellCoordinate(measurementData.WellX, measurementData.WellY);
            // Same rule for the well: exactly one well on that plate must sit at the measurement's
            // X/Y location, or this throws.
            Well well = plate.Wells.Single(w => w.WellLocationX == measurementData.WellX && w.WellLocationY == measurementData.WellY);
            Sample sample = layout.GetSample(plateId, coordinate);
            var protocolStep = session.GetProtocolStep(measurementData.StepID);

            MeasurementSuperTechnologyType measType;
            bool hasLuminoFilters = false;
            // Fills measType and hasLuminoFilters from the protocol step; both are passed on to
            // GetWaveLengthData below.
            GetTechnologyAndLuminoFilters(protocolStep, out measType, out hasLuminoFilters);

            // Create result
            var measurementStep = protocolStep as MeasurementStep;
            // && binds tighter than ||, so this reads as (step is set and IsMultipoint) or (step
            // is set and FluoroSpot-equivalent); without a measurement step the value is false.
            bool isMultipoint = measurementStep != null && measurementStep.IsMultipoint || (measurementStep != null && measurementStep.IsFluoroSpotEquivalentMeasurement == true);

            // The reader's iteration is stored one higher, so iteration 0 from the reader becomes
            // 1 in the result.
            var result = new Models.Result
            {
                IsSaturated = measurementData.Saturation,
                Id = measurementData.ResultId,
                WellCoordinate = coordinate,
                PlateId = plate.Id,
                Iteration = measurementData.Iteration + 1
            };

            // Add throws on a duplicate key; these two keys are written first into the new result,
            // and the later wavelength loop uses the indexer instead.
            result.Data.Add(CalculationDataType.MeasurementValue, new BaseData(CalculationDataType.MeasurementValue) { Data = measurementData.MeasurementValue });
            result.Data.Add(CalculationDataType.MeasurementTime, new BaseData(CalculationDataType.MeasurementTime) { Data = measurementData.RelativeMeasurementTime });
            if (isMultipoint)
            {
                // Only multipoint measurements get well-point data here; ParseWellPoint fills grid
                // coordinates only when rules, plate and step are all present.
                ParseWellPoint(measurementData.WellPointX, measurementData.WellPointY, plate,
                    layout, resultRules, result, isMultipoint, measurementStep);
            }

            // Only nonzero wavelengths come back, so a measurement with no emission wavelength
            // gets no WavelengthEm entry at all.
            foreach (var data in GetWaveLengthData(measType, measurementData.EmissionWavelength,
                                measurementData.ExcitationWavelength, hasLuminoFilters, protocolStep.Type))
            {
                // The indexer overwrites any existing entry of the same data type instead of
                // throwing.
                result.Data[data.DataType] = data;
            }

            // Called once, after every entry has been added, so the result is returned in its
            // final form.
            result.FinalizeDataSet();

            return result;
        }

        /// <summary>
        /// Parses the ResultMetaData to create a new result instance.
        /// </summary>
        public static Models.Result CreateResult(this ResultRow resRow, PlateLayout plateLayout, IList<Sample> allSamples, Step step, IResultRules resultRules, ILayoutManager layoutManager, bool isKinetic, bool isPseudoKinetic)
        {
            // Without a layout, no plate or well can be resolved, so null is returned; callers
            // must expect a null result.
            if (plateLayout == null)
            {
                return null;
            }

            // A row with no plate, or with a plate not in this layout, leaves plate null;
            // SingleOrDefault still throws if two plates share the id.
            Plate plate = plateLayout.Plates.SingleOrDefault(p => resRow.Plate != null && resRow.Plate.Id == p.Id);
            // The sample is looked up by id in allSamples rather than taken from the row, so a row
            // whose sample is missing from that list gets a null sample.
            Sample sample = resRow.Sample != null ? allSamples.FirstOrDefault(x => x.Id == resRow.Sample.Id) : null;

            MeasurementSuperTechnologyType measType;
            bool hasLuminoFilters = false;
            // The technology is read from the step being shown, not from its measurement step,
            // even for calculation steps.
            GetTechnologyAndLuminoFilters(step, out measType, out hasLuminoFilters);

            MeasurementStep measurementStep = null;
            // Basic calculations have no measurement ancestor to walk to; the measurement step is
            // taken from their data sources instead.
            if (step.Type == StepType.BasicCalculation)
            {
                var basicCalculation = step as BasicCalculationStep;
                // A pseudo-kinetic basic calculation is shown like a kinetic one, so it gets an
                // Iteration column.
                if (isPseudoKinetic)
                {
                    isKinetic = true;
                }
                if (basicCalculation != null)
                {
                    //Check first DataSourceA for the MeasurementStep, because we reference the measurement step twice.
                    if (basicCalculation.DataSourceA != null)
                    {
                        // DataSourceA wins whenever it is set, even if it is not a
                        // MeasurementStep; then the cast yields null and DataSourceB is not tried.
                        measurementStep = basicCalculation.DataSourceA as MeasurementStep;
                    }
                    else if (basicCalculation.DataSourceB != null)
                    {
                        measurementStep = basicCalculation.DataSourceB as MeasurementStep;
                    }
                }
            }
            else
            {
                // Uses the step itself when it is a measurement step, else its nearest
                // measurement-type ancestor; either may be null for steps with no measurement.
                measurementStep = step as MeasurementStep ?? step.GetMeasurementStepTypeAncestor() as MeasurementStep;
            }

            // Same multipoint rule as in CreateSimpleResult: true when the measurement step is
            // multipoint or FluoroSpot-equivalent, false when there is none.
            bool isMultipoint = measurementStep != null && measurementStep.IsMultipoint || (measurementStep != null && measurementStep.IsFluoroSpotEquivalentMeasurement == true);

            Models.Result result;

            switch (step.Type)
            {
                case StepType.CurveFit:
                    // The "as" casts below give null when the row is not of the expected subtype;
                    // the builders then dereference that null row.
                    result = CreateStandardCurveResult(resRow as CurveFitResultRow, plate, sample, plateLayout, resultRules, isMultipoint, layoutManager, measurementStep);
                    break;
                case StepType.DoseResponse:
                    result = CreateDoseResponseResult(resRow as DoseResponseResultRow, plate, plateLayout, resultRules, isMultipoint);
                    break;
                case StepType.Classification:
                    result = CreateClassificationResult(resRow as ClassificationResultRow, plate, sample, measType, hasLuminoFilters, isKinetic, plateLayout, resultRules, isMultipoint, layoutManager, measurementStep);
                    break;
                case StepType.PathLengthCorrection:
                    result = CreatePathlengthCorrectionResult(resRow as PLCResultRow, plate, sample, measType, hasLuminoFilters, isKinetic, plateLayout, resultRules, isMultipoint, layoutManager, measurementStep);
                    break;
                case StepType.KineticReduction:
                    // Non-short-circuit |, so both flags are evaluated; either one makes the
                    // reduction kinetic, while isPseudoKinetic alone has already set isKinetic
                    // only for basic calculations.
                    if (isKinetic | isPseudoKinetic)
                    {
                        result = CreateKineticReductionResult(resRow as KineticReductionResultRow, plate, sample, measType, hasLuminoFilters, true /*isKinetic*/, plateLayout, resultRules, isMultipoint, layoutManager, measurementStep);
                    }
                    else
                    {
                        result = CreateKineticReductionResult(resRow as KineticReductionResultRow, plate, sample, measType, hasLuminoFilters, false /*isKinetic*/, plateLayout, resultRules, isMultipoint, layoutManager, measurementStep);
                    }
                    break;
                case StepType.DilutionCorrection:
                    result = CreateDilutionCorrectionResult(resRow, plate, sample, measType, hasLuminoFilters, isKinetic, plateLayout, resultRules, isMultipoint, layoutManager, measurementStep);
                    break;
                case StepType.BioAssayAnalysis:
                case StepType.QualitativeAnalysis:
                case StepType.QuantitativeAnalysis:
                case StepType.Normalization:
                    // These analysis and normalisation steps use the general builder with their
                    // real step type, which also lets AddTransmittanceResultValue see it.
                    result = CreateResult(resRow, plate, sample, measType, hasLuminoFilters, isKinetic, plateLayout, resultRules, isMultipoint, layoutManager, step.Type, measurementStep);
                    break;
                case StepType.AvgSDCVCalc:
                    // A direct cast, unlike the "as" casts above, throws InvalidCastException when
                    // the row is not an AverageRowSDCVResultRow.
                    result = CreateAvgResult((AverageRowSDCVResultRow)resRow, plate, sample, plateLayout, measType, hasLuminoFilters, isKinetic, resultRules, isMultipoint, layoutManager, step.Type);
                    break;
				default:
					// Any other step type, including the measurement types, goes through the
					// general builder with its own step type.
					result = CreateResult(resRow, plate, sample, measType, hasLuminoFilters, isKinetic, plateLayout, resultRules, isMultipoint, layoutManager, step.Type, measurementStep);
					break;
            }
            // Every branch assigns result, so this runs once for every row handled here.
            result.FinalizeDataSet();
            return result;
        }

        public static List<Models.Result> CreateQCResults(List<ResultRow> rows)
        {
            List<Models.Result> results = new List<Models.Result>();

            // Cast throws if any row is not a QualityControlResultRow; rows are then grouped by
            // their rule text, one group per rule.
            foreach (var resultsPerRule in rows.Cast<QualityControlResultRow>().GroupBy(g => g.Rule))
            {
                // A rule passes only when every row under it passed; one failing row fails the
                // whole rule.
                bool isRulePassed = resultsPerRule.All(x => x.Passed);
                // Picks the row that represents the rule: the first row if the rule passed, else
                // the first failing row; the group is never empty, so one always exists.
                var results2 = resultsPerRule.FirstOrDefault(x => isRulePassed == x.Passed);

                if (results2 != null)
                {
                    foreach (var resultRow in resultsPerRule)
                    {
                        // Each row of the rule gets the representative row's text and colour, so
                        // all rows of a rule show the same rule result.
                        results.Add(CreateQualityControlResult(resultRow, isRulePassed, results2.Text, results2.Color));
                    }
                }
            }

            return results;
        }

        public static void GetTechnologyAndLuminoFilters(Step step, out MeasurementSuperTechnologyType measType, out bool hasLuminoFilters)
        {
            // The technology comes from the step's own GetTechnologyType; the luminometric checks
            // below only decide hasLuminoFilters.
            measType = step.GetTechnologyType();
            hasLuminoFilters = false;
            var stepType = step.GetType();

            // Exact type comparison, so a class derived from LuminometricMeasurementStep does not
            // match and keeps hasLuminoFilters false.
            if (stepType == typeof(LuminometricMeasurementStep))
            {
                var luminoMesSt = step as LuminometricMeasurementStep;
                // A luminometric measurement has filters only when its filter list is present and
                // non-empty.
                if (luminoMesSt != null && (luminoMesSt.Filters != null && luminoMesSt.Filters.Count > 0))
                {
                    hasLuminoFilters = true;
                }
            }
            else if (stepType == typeof(LuminometricSpectrumMeasurementStep))
            {
                // A luminometric spectrum step always counts as having filters.
                hasLuminoFilters = true;
            }
        }

        /// <summary>
        /// Returns an object so infinities can be swapped for the Platform_Domain values; every
        /// other double, including NaN, is returned boxed and unchanged.
        /// </summary>
        public static object FixInfinity(double value)
        {
            if (double.IsNegativeInfinity(value))
            {
                return Platform_Domain.InfinityNegative;
            }
            if (double.IsPositiveInfinity(value))
            {
                return Platform_Domain.InfinityPositive;
            }
            return value;
        }

        #region Models.Result Creation

        /// <summary>
        /// Builds the general result with StepType.Unknown, which keeps transmittance out, then
        /// adds the row's dilution factor.
        /// </summary>
        private static Models.Result CreateDilutionCorrectionResult(ResultRow resRow, Plate plate, Sample sample,
            MeasurementSuperTechnologyType measType, bool hasLuminoFilters, bool isKinetic, PlateLayout plateLayout,
            IResultRules resultRules, bool isMultipoint, ILayoutManager layoutManager, MeasurementStep measurementStep)
        {
            var result = CreateResult(resRow, plate, sample, measType, hasLuminoFilters, isKinetic, plateLayout,
                resultRules, isMultipoint, layoutManager, StepType.Unknown, measurementStep);

            // The indexer overwrites any DilutionFactor entry the base result may already hold.
            result.Data[CalculationDataType.DilutionFactor] = new BaseData(CalculationDataType.DilutionFactor)
            {
                Data = resRow.DilutionFactor
            };
            return result;
        }

        /// <summary>
        /// Classification adds the category on top of the general result; its background brush name
        /// comes from the row's colour value.
        /// </summary>
        private static Models.Result CreateClassificationResult(ClassificationResultRow resRow, Plate plate,
            Sample sample, MeasurementSuperTechnologyType measType, bool hasLuminoFilters, bool isKinetic,
            PlateLayout plateLayout, IResultRules resultRules, bool isMultipoint, ILayoutManager layoutManager,
            MeasurementStep measurementStep)
        {
            var result = CreateResult(resRow, plate, sample, measType, hasLuminoFilters, isKinetic,
                plateLayout, resultRules, isMultipoint, layoutManager, StepType.Unknown, measurementStep);

            result.Data[CalculationDataType.Category] = new BaseData(CalculationDataType.Category)
            {
                Data = resRow.Category,
                Background = ColorUtilities.GetBrushName(resRow.Color)
            };
            return result;
        }

        /// <summary>
        /// Path-length correction adds blanked absorbance, corrected absorbance and concentration
        /// on top of the general result.
        /// </summary>
        private static Models.Result CreatePathlengthCorrectionResult(PLCResultRow resRow, Plate plate, Sample sample,
            MeasurementSuperTechnologyType measType, bool hasLuminoFilters, bool isKinetic, PlateLayout plateLayout,
            IResultRules resultRules, bool isMultipoint, ILayoutManager layoutManager, MeasurementStep measurementStep)
        {
            var result = CreateResult(resRow, plate, sample, measType, hasLuminoFilters, isKinetic, plateLayout,
                resultRules, isMultipoint, layoutManager, StepType.Unknown, measurementStep);

            result.Data[CalculationDataType.BlankedAbs] = new BaseData(CalculationDataType.BlankedAbs)
            {
                Data = resRow.BlankedAbs
            };
            result.Data[CalculationDataType.CorrectedAbs] = new BaseData(CalculationDataType.CorrectedAbs)
            {
                Data = resRow.CorrectedAbs
            };
            result.Data[CalculationDataType.Concentration] = new BaseData(CalculationDataType.Concentration)
            {
                Data = resRow.CalculatedConcentration,
                HeaderUnit = resRow.Value.Unit
            };
            return result;
        }

        /// <summary>
        /// Kinetic reduction always adds average, SD and CV, then at most one of slope or intercept
        /// depending on the row's value type.
        /// </summary>
        private static Models.Result CreateKineticReductionResult(KineticReductionResultRow resRow, Plate plate, Sample sample,
            MeasurementSuperTechnologyType measType, bool hasLuminoFilters, bool isKinetic, PlateLayout plateLayout,
            IResultRules resultRules, bool isMultipoint, ILayoutManager layoutManager, MeasurementStep measurementStep)
        {
            var result = CreateResult(resRow, plate, sample, measType, hasLuminoFilters, isKinetic,
                plateLayout, resultRules, isMultipoint, layoutManager, StepType.Unknown, measurementStep);

            result.Data[CalculationDataType.Average] = new BaseData(CalculationDataType.Average) { Data = resRow.AVG };
            result.Data[CalculationDataType.SD] = new BaseData(CalculationDataType.SD) { Data = resRow.SD };
            result.Data[CalculationDataType.CV] = new BaseData(CalculationDataType.CV) { Data = resRow.CV };
            // A Value of type Slope fills only the Slope entry; any other value type adds neither
            // of these two entries.
            if (resRow.Value != null && resRow.Value.ResultValueType == ResultValueTypes.Slope)
            {
                result.Data[CalculationDataType.Slope] = new BaseData(CalculationDataType.Slope)
                {
                    Data = resRow.Value.Value
                };
            }
            if (resRow.Value != null && resRow.Value.ResultValueType == ResultValueTypes.Intercept)
            {
                result.Data[CalculationDataType.Intercept] = new BaseData(CalculationDataType.Intercept)
                {
                    Data = resRow.Value.Value
                };
            }
            return result;
        }

        /// <summary>
        /// Averages are built without the general helper, so transmittance is never added and the
        /// plate must not be null.
        /// </summary>
        private static Models.Result CreateAvgResult(AverageRowSDCVResultRow avgRow, Plate plate, Sample sample, PlateLayout plateLayout,
            MeasurementSuperTechnologyType measType, bool hasLuminoFilters, bool isKinetic, IResultRules resultRules,
            bool isMultipoint, ILayoutManager layoutManager, StepType stepType)
        {
            var result = new Models.Result
            {
                PlateId = plate.Id,
                Iteration = avgRow.Iteration + 1
            };

            // A row without a result id gets Guid.Empty.
            result.Id = avgRow.ResultId != null ? avgRow.ResultId.Value : Guid.Empty;

            // -1 marks "no usable time"; a NaN time keeps it and so shows as NaN below.
            int thresholdTime = -1;
            if (!Double.IsNaN(avgRow.MeasurementTime))
            {
                // Convert.ToInt32 rounds to the nearest integer with ties to even, e.g. 12.5 s
                // becomes 12 and 13.5 s becomes 14.
                thresholdTime = Convert.ToInt32(avgRow.MeasurementTime);
            }

            result.Data.Add(CalculationDataType.Average, new BaseData(CalculationDataType.Average) { Data = avgRow.AVG });
            result.Data.Add(CalculationDataType.SD, new BaseData(CalculationDataType.SD) { Data = avgRow.SD });
            result.Data.Add(CalculationDataType.CV, new BaseData(CalculationDataType.CV) { Data = avgRow.CV });
            result.Data.Add(CalculationDataType.Plate, new BaseData(CalculationDataType.Plate) { Data = plate.Name });
            // Value is dereferenced without a check, so an average row must carry a Value.
            result.Data.Add(CalculationDataType.MeasurementValue, new BaseData(CalculationDataType.MeasurementValue) { Data = avgRow.Value.Value });

            // Any negative time, not only NaN, ends up here, e.g. -3.2 rounds to -3 and is shown
            // as NaN.
            if (thresholdTime < 0)
            {
                result.Data[CalculationDataType.MeasurementTime] = new BaseData(CalculationDataType.MeasurementTime) { Data = double.NaN };
            }
            else
            {
                result.Data[CalculationDataType.MeasurementTime] = new BaseData(CalculationDataType.MeasurementTime) { Data = thresholdTime };
            }

            // Wavelength entries are keyed by data type, so they replace rather than duplicate any
            // entry of the same type.
            foreach (var data in GetWaveLengthData(measType, avgRow.EmissionWavelength,
                                    avgRow.ExcitationWavelength, hasLuminoFilters, stepType))
            {
                result.Data[data.DataType] = data;
            }

            if (sample != null)
            {
                result.Data[CalculationDataType.Sample] = new BaseData(CalculationDataType.Sample) { Data = sample.Name };
                result.Data[CalculationDataType.Type] = new BaseData(CalculationDataType.Type) { Data = sample.SampleType.GetLocalizedSampleType() };

                // The well coordinate is the sample's top-left well; the layout manager is asked
                // first, with the layout search as fallback.
                result.WellCoordinate = (layoutManager != null ? layoutManager.GetSampleTopLeft(sample) : sample.GetTopLeftWell(plateLayout, out _)).GetCoordinate();
            }

            // An empty group list still writes a Group entry, here with an empty string.
            if (avgRow.SampleGroups != null)
            {
                result.Data[CalculationDataType.Group] = new BaseData(CalculationDataType.Group)
                {
                    Data = string.Join(", ", avgRow.SampleGroups.Select(x => x.Name))
                };
            }

            if (isKinetic)
            {
                // Shown only for kinetic runs, with the same one-based iteration as the Iteration
                // property.
                result.Data[CalculationDataType.Iteration] = new BaseData(CalculationDataType.Iteration)
                {
                    Data = (avgRow.Iteration + 1)
                };
            }

            result.IsDisabled = avgRow.Disabled;
            result.IsSaturated = avgRow.Saturated;

            // A Guid.Empty sample or replicate id is treated like no id and leaves the result's id
            // unset.
            if (avgRow.Sample != null && avgRow.Sample.Id != Guid.Empty)
            {
                result.SampleId = avgRow.Sample.Id;
            }

            if (avgRow.Replicate != null && avgRow.Replicate.Id != Guid.Empty)
            {
                result.ReplicaId = avgRow.Replicate.Id;
            }
            return result;
        }

        /// <summary>
        /// Fit result
        /// </summary>
        private static Models.Result CreateDoseResponseResult(DoseResponseResultRow row, Plate plate,
            PlateLayout plateLayout, IResultRules resultRules, bool isMultipoint)
        {
            // Unlike the standard-curve builder, this dereferences plate and row.Sample without
            // checks, so both must be present.
            var result = new Models.Result()
            {
                Id = row.ResultId ?? Guid.Empty,
                PlateId = plate.Id,
                Iteration = (row.Iteration + 1),
                IsDisabled = row.Disabled,
                IsSaturated = row.Saturated,
                SampleId = row.Sample.Id
            };

            result.Data.Add(CalculationDataType.Group, new BaseData(CalculationDataType.Group) { Data = row.SampleGroup});
            result.Data.Add(CalculationDataType.MeasurementValue, new BaseData(CalculationDataType.MeasurementValue) { Data = row.ParentValue});
            result.Data.Add(CalculationDataType.MeasurementTime, new BaseData(CalculationDataType.MeasurementTime) { Data = row.MeasurementTime});
            // The Concentration column shows the row's EDLevel for dose-response fits.
            result.Data.Add(CalculationDataType.Concentration, new BaseData(CalculationDataType.Concentration) { Data = row.EDLevel });
            return result;
        }

        /// <summary>
        /// Quantitative result
        /// </summary>
        private static Models.Result CreateStandardCurveResult(CurveFitResultRow row, Plate plate, Sample sample,
            PlateLayout plateLayout, IResultRules resultRules, bool isMultipoint, ILayoutManager layoutManager,
            MeasurementStep measurementStep)
        {
            var result = new Models.Result()
            {
                Id = row.ResultId ?? Guid.Empty,
                PlateId = plate == null ? Guid.Empty : plate.Id,
                Iteration = (row.Iteration + 1),
                IsDisabled = row.Disabled,
                IsSaturated = row.Saturated,
                SampleId = row.Sample.Id
            };

            result.Data.Add(CalculationDataType.Plate, new BaseData(CalculationDataType.Plate) { Data = plate == null ? string.Empty : plate.Name });
            // row.Sample is dereferenced without a check, so every curve-fit row must carry a
            // sample.
            result.Data.Add(CalculationDataType.Type, new BaseData(CalculationDataType.Type) { Data = row.Sample.SampleType.GetLocalizedSampleType() });
            result.Data.Add(CalculationDataType.Sample, new BaseData(CalculationDataType.Sample) { Data = row.Sample.Name });
            result.Data.Add(CalculationDataType.MeasurementValue, new BaseData(CalculationDataType.MeasurementValue) { Data = row.ParentValue });
            result.Data.Add(CalculationDataType.MeasurementTime, new BaseData(CalculationDataType.MeasurementTime) { Data = row.MeasurementTime });
            result.Data.Add(CalculationDataType.FittedConcentration, new BaseData(CalculationDataType.FittedConcentration) { Data = row.FittedConcentration });
            
            // Concentration repeats the fitted concentration so the generic Concentration column
            // is filled too.
            result.Data.Add(CalculationDataType.Concentration, new BaseData(CalculationDataType.Concentration) { Data = row.FittedConcentration });
            // Both wavelengths are written as given, even when zero, unlike GetWaveLengthData,
            // which skips zeros.
            result.Data[CalculationDataType.Wavelength] = new BaseData(CalculationDataType.Wavelength) { Data = row.ExcitationWavelength };
            result.Data[CalculationDataType.WavelengthEm] = new BaseData(CalculationDataType.WavelengthEm) { Data = row.EmissionWavelength };

            // The group shown is the sample group whose id equals the row's FitGroup; with no
            // match it is an empty string.
            SampleGroup sampleGroup = row.SampleGroups.FirstOrDefault(x => x.Id == row.FitGroup);
            result.Data[CalculationDataType.Group] = new BaseData(CalculationDataType.Group) { Data = (sampleGroup != null ? sampleGroup.Name : string.Empty )};

            // A well with Guid.Empty id counts as no well, and the sample's top-left well is used
            // instead.
            if (row.Well != null && row.Well.Id != Guid.Empty)
            {
                result.WellCoordinate = row.Well.GetCoordinate();
                // Passed regardless of multipoint state; ParseWellPoint still records WellPointX/Y
                // and only skips grid points when the conditions are not met.
                ParseWellPoint(row.WellPointX, row.WellPointY, plate, plateLayout, resultRules, result, isMultipoint, measurementStep);

                if (row.Well != null && plate != null)
                {
                    // The well address needs plate.PlateTemplate, so it is only added when the
                    // plate is known.
                    result.Data.Add(CalculationDataType.Well, new BaseData(CalculationDataType.Well) { Data = CommonHelpers.GetWellAddress(row.Well.WellLocationY, plate.PlateTemplate.WellCountY, row.Well.WellLocationX) });
                }
            }
            else
            {
                // Without a layout manager and without a sample, well is null and WellCoordinate
                // stays null.
                var well = layoutManager != null ? layoutManager.GetSampleTopLeft(sample) : sample?.GetTopLeftWell(plateLayout, out _);
                result.WellCoordinate = well?.GetCoordinate();
            }
            if (row.Replicate != null && row.Replicate.Id != Guid.Empty)
            {
                result.ReplicaId = row.Replicate.Id;
            }

            // Extrapolated values are shown in italics; only entries present at this point get the
            // style.
            if (row.IsExtrapolated)
            {
                foreach (var data in result.Data.Values)
                {
                    data.FontStyle = "Italic";
                }
            }
            return result;
        }

        private static Models.Result CreateQualityControlResult(QualityControlResultRow resRow, bool isRulePassed,
            string ruleResultText, int ruleColor)
        {
            // The rule-level fields are shared by all rows of a rule: its pass state, text, brush
            // and the pass or fail icon.
            var result = new QCResult
            {
                Id = resRow.ResultId ?? Guid.Empty,
                IsRulePassed = isRulePassed,
                RuleResult = ruleResultText,
                RuleColor = ColorUtilities.GetBrushName(ruleColor),
                RuleIcon = isRulePassed ? OkIcon : FailedIcon,
            };

            // A row without a value shows 0 as its measurement value.
            double measValue = resRow.Value != null ? resRow.Value.Value : 0;
            string foreground = ColorUtilities.GetBrushName(resRow.Color);
            // Unlike RuleIcon above, which reflects the whole rule, this icon reflects whether
            // this single row passed.
            string ruleIcon = resRow.Passed ? OkIcon : FailedIcon;
            // Turns " SET]" in the rule into " *]", and " SET" in the tag into " *"; both strings
            // must be non-null.
            string rule = resRow.Rule.Replace(" SET]", " *]");
            string tag = resRow.Tag.Replace(" SET", " *");

            result.Data.Add(CalculationDataType.Sample, new BaseData(CalculationDataType.Sample) { Data = tag, Foreground = foreground });
            result.Data.Add(CalculationDataType.MeasurementValue, new BaseData(CalculationDataType.MeasurementValue) { Data = measValue, Foreground = foreground });
            result.Data.Add(CalculationDataType.Message, new BaseData(CalculationDataType.Message) { Data = resRow.Text, Foreground = foreground, Icon = ruleIcon });
            result.Data.Add(CalculationDataType.Rule, new BaseData(CalculationDataType.Rule) { Data = rule, Foreground = foreground, Icon = ruleIcon });
            // The Group column holds the rule index, which keeps rows of one rule together.
            result.Data.Add(CalculationDataType.Group, new BaseData(CalculationDataType.Group) { Data = resRow.RuleIndex });
            return result;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Shared builder for most step types: sets identity, well, wavelength, plate, sample,
        /// group, iteration, multipoint and transmittance data, and callers add step-specific
        /// entries afterwards.
        /// </summary>
        private static Models.Result CreateResult(ResultRow resRow, Plate plate, Sample sample,
            MeasurementSuperTechnologyType measType, bool hasLuminoFilters, bool isKinetic, PlateLayout plateLayout,
            IResultRules resultRules, bool isMultipoint, ILayoutManager layoutManager, StepType stepType,
            MeasurementStep measurementStep)
        {
            var result = new Models.Result
            {
                Iteration = resRow.Iteration + 1
            };

            if (resRow.ResultId != null)
            {
                result.Id = resRow.ResultId.Value;
            }
            else
            {
                result.Id = Guid.Empty;
            }

            WellCoordinate coord = null;
            bool isEntireSample = false;

            // A row without a well stands for the whole sample; its top-left well gives the
            // coordinate and the address goes under EntireSample.
            if (resRow.Well == null)
            {
                isEntireSample = true;
                if (sample != null)
                {
                    var well = layoutManager != null ? layoutManager.GetSampleTopLeft(sample) : sample.GetTopLeftWell(plateLayout, out _);
                    // Only called when a sample is present; the top-left well that is returned is
                    // used without a null check.
                    coord = well.GetCoordinate();
                }
            }
            else
            {
                coord = new WellCoordinate(resRow.Well.WellLocationX, resRow.Well.WellLocationY);
            }

            // A NaN time becomes 0 here, while CreateAvgResult shows NaN instead; other values are
            // rounded with ties to even.
            int thresholdTime = Double.IsNaN(resRow.MeasurementTime) ? 0 : Convert.ToInt32(resRow.MeasurementTime);
            int emissionWaveLength = resRow.EmissionWavelength;
            int exitationWaveLength = resRow.ExcitationWavelength;
            // Value is dereferenced without a check, so every row reaching this builder must carry
            // a Value.
            double value = resRow.Value.Value;

            // Both wavelengths are kept on the result, even when zero, while the data entries
            // below skip zeros.
            result.WavelengthPair = new WavelengthPair(emissionWaveLength, exitationWaveLength);

            result.Data.Add(CalculationDataType.MeasurementTime, new BaseData(CalculationDataType.MeasurementTime) { Data = thresholdTime });
            result.Data.Add(CalculationDataType.MeasurementValue, new BaseData(CalculationDataType.MeasurementValue) { Data = value });

            foreach (var data in GetWaveLengthData(measType, emissionWaveLength,
                                    exitationWaveLength, hasLuminoFilters, stepType))
            {
                result.Data[data.DataType] = data;
            }

            if (plate != null)
            {
                result.PlateId = plate.Id;
                result.Data[CalculationDataType.Plate] = new BaseData(CalculationDataType.Plate) { Data = plate.Name };
            }

            // The well address needs the plate's row count, so without a plate no address or
            // coordinate is set even when coord is known.
            if (coord != null && plate != null)
            {
                result.WellCoordinate = coord;
                int yCount = plate.PlateTemplate.WellCountY;
                if (isEntireSample)
                {
                    result.Data[CalculationDataType.EntireSample] = new BaseData(CalculationDataType.EntireSample)
                    {
                        Data = CommonHelpers.GetWellAddress(coord.Y, yCount, coord.X)
                    };
                }
                else
                {
                    result.Data[CalculationDataType.Well] = new BaseData(CalculationDataType.Well)
                    {
                        Data = CommonHelpers.GetWellAddress(coord.Y, yCount, coord.X)
                    };
                }
            }

            if (sample != null)
            {
                result.Data[CalculationDataType.Sample] = new BaseData(CalculationDataType.Sample) { Data = sample.Name };
                result.Data[CalculationDataType.Type] = new BaseData(CalculationDataType.Type) { Data = sample.SampleType.GetLocalizedSampleType() };
            }
            // Unlike the average builder, an empty group list writes no Group entry here.
            if (resRow.SampleGroups != null && resRow.SampleGroups.Count > 0)
            {
                result.Data[CalculationDataType.Group] = new BaseData(CalculationDataType.Group)
                {
                    Data = string.Join(", ", resRow.SampleGroups.Select(x => x.Name))
                };
            }

            if (isKinetic)
            {
                result.Data[CalculationDataType.Iteration] = new BaseData(CalculationDataType.Iteration)
                {
                    Data = (resRow.Iteration + 1)
                };
            }

            // Multipoint rows get grid coordinates and a WellPoint entry in the form X:Y, e.g.
            // points 2 and 3 show as "2:3".
            if (isMultipoint)
            {
                ParseWellPoint(resRow.WellPointX, resRow.WellPointY, plate, plateLayout, resultRules, result, isMultipoint, measurementStep);
                result.Data[CalculationDataType.WellPoint] = new BaseData(CalculationDataType.WellPoint)
                {
                    Data = resRow.WellPointX + ":" + resRow.WellPointY
                };
            }

            result.IsDisabled = resRow.Disabled;
            result.IsSaturated = resRow.Saturated;

            if (resRow.Sample != null && resRow.Sample.Id != Guid.Empty)
            {
                result.SampleId = resRow.Sample.Id;
            }

            if (resRow.Replicate != null && resRow.Replicate.Id != Guid.Empty)
            {
                result.ReplicaId = resRow.Replicate.Id;
            }

            // Runs last; it adds transmittance only for photometric rows of read-and-calculate
            // step types.
            AddTransmittanceResultValue(resRow, result, stepType);

            return result;
        }

        /// <summary>
        /// Adds a Transmittance entry only for photometric rows whose step type is CalcAbsorbance,
        /// Transmittance or SpectrophotometrySpectrum.
        /// </summary>
        private static void AddTransmittanceResultValue(ResultRow resRow, Models.Result result, StepType stepType)
        {
            var photoResRow = resRow as PhotometricResultRow;
            // The specialised builders pass StepType.Unknown, so their results never get
            // transmittance through this path.
            bool isReadAndCalculateType = (stepType == StepType.CalcAbsorbance ||
                stepType == StepType.Transmittance || stepType == StepType.SpectrophotometrySpectrum);
            if (photoResRow == null || !isReadAndCalculateType)
            {
                return;
            }

            bool isTransmittance = photoResRow != null && isReadAndCalculateType;
            double? transmittance = isTransmittance ? photoResRow.Transmittance : (double?) null;

            // Add throws if a Transmittance entry already exists; in this class the entry is
            // written only here.
            result.Data.Add(CalculationDataType.Transmittance, new BaseData(CalculationDataType.Transmittance)
            {
                Data = transmittance
            });
        }

        private static void ParseWellPoint(int wellPointX, int wellPointY, Plate plate,
            PlateLayout plateLayout, IResultRules resultRules, Models.Result result, bool isMultipoint, MeasurementStep measurementStep)
        {
            // Grid coordinates need rules, the multipoint flag, a plate and a measurement step; if
            // any one is missing, WellGridPointX/Y are left as they were.
            if (resultRules != null && isMultipoint && plate != null && measurementStep != null)
            {
                uint pointCount, spotDistance;
                // The point count and spot distance come per plate and measurement step from the
                // rules; if they are not found, the grid point is set to 0,0.
                bool gotPointCount = resultRules.GetPointCountAndDistance(plate.Id, measurementStep.Id, out pointCount, out spotDistance);
                if (gotPointCount)
                {
                    uint gridPointX, gridPointY;
                    // Converts the raw well point into a grid point; when that fails, both grid
                    // coordinates fall back to 0.
                    bool gotPoint = resultRules.GetWellGridPoint(pointCount, spotDistance, wellPointX, wellPointY, out gridPointX, out gridPointY);
                    result.WellGridPointX = gotPoint ? gridPointX : 0;
                    result.WellGridPointY = gotPoint ? gridPointY : 0;                    
                }
                else
                {
                    result.WellGridPointX = 0;
                    result.WellGridPointY = 0;                    
                }
            }
            // The raw well point is always recorded, whether or not a grid point could be worked
            // out.
            result.WellPointX = wellPointX;
            result.WellPointY = wellPointY;
        }

        /// <summary>
        /// Returns at most two entries, Wavelength for excitation and WavelengthEm for emission,
        /// each only when nonzero, so 0 means "no wavelength".
        /// </summary>
        private static IEnumerable<BaseData> GetWaveLengthData(MeasurementSuperTechnologyType measType,
            int emissionWaveLength,
            int exitationwaveLength, bool hasLuminoFilters, StepType stepType)
        {
            var data = new List<BaseData>();

            // E.g. excitation 485 and emission 0 give a single Wavelength entry with 485.
            if (exitationwaveLength != 0)
            {
                data.Add(new BaseData(CalculationDataType.Wavelength) { Data = exitationwaveLength });
            }

            if (emissionWaveLength != 0)
            {
                data.Add(new BaseData(CalculationDataType.WavelengthEm) { Data = emissionWaveLength });
            }

            return data;
        }

        /// <summary>
        /// Multipoint overrides the step type, so even a spectrum step is classified as MultiPoint.
        /// </summary>
        private static MeasurementType GetMeasurementType(StepType stepType, bool isKinetic, bool isMultipoint)
        {
            if (isMultipoint)
            {
                return MeasurementType.MultiPoint;
            }
            switch (stepType)
            {
                case StepType.Fluorometry:
                case StepType.Luminometry:
                case StepType.Photometry:
                case StepType.Spectrophotometry:
                case StepType.CalcAbsorbance:
                case StepType.CalcAbsFactor:
                case StepType.Transmittance:
                    // Single-wavelength and calculated-absorbance steps map to Wavelength, or to
                    // KineticWavelength inside a kinetic loop.
                    return !isKinetic ? MeasurementType.Wavelength : MeasurementType.KineticWavelength;
                case StepType.FluorometrySpectrum:
                case StepType.SpectrophotometrySpectrum:
                case StepType.LuminometrySpectrum:
                    // Spectrum steps map to Spectrum, or to KineticSpectrum inside a kinetic loop.
                    return !isKinetic ? MeasurementType.Spectrum : MeasurementType.KineticSpectrum;
                default:
                    // Any other step type, such as a calculation step, has no measurement type
                    // here.
                    return MeasurementType.Unknown;
            }
        }
        #endregion
    }
}
