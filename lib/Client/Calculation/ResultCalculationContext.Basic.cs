/*
 * Implements six result steps of the calculation context. Each reads the rows handed to it, or for
 * the basic calculation the rows of its data sources, appends derived rows to
 * calculation.Item.ResultData and records problems with AddError instead of throwing. All except
 * statistics copy each input row through ResultRows.Copy with a new value, so well, sample,
 * iteration and wavelength carry over; statistics builds one row per sample. The steps with
 * settings check them with HasSettings and return before computing once errors are found. Related
 * rows are matched through key strings built from well, iteration and wavelength.
 */
namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>The basic result steps: blank subtraction, statistics, basic calculation, dilution, normalization and path length correction.</summary>
    public partial class ResultCalculationContext
    {
        /// <summary>Subtracts from each value the mean of the blanks (per plate where the plate has blanks), or the sample's specific blank.</summary>
        private void BlankSubtraction(Calculation calculation, List<ResultRow> rows)
        {
            // Samples that are themselves specific blanks are left out of the general blanks, so a
            // specific blank is not averaged into the plate blank.
            var blanks = rows.Where(r => r.Sample != null && r.Sample.SampleType == SampleType.Blank && !r.Sample.IsSpecificBlank).ToList();
            // The step fails only when there is neither a general blank nor any sample with a
            // specific blank.
            if (blanks.Count == 0 && !rows.Any(r => r.Sample != null && r.Sample.SpecificBlank != null))
            {
                calculation.AddError("Blank", "The plate layout has no blanks.");
                return;
            }

            // The blank for a row is the mean of usable candidates with the same iteration and
            // wavelength, so each iteration and wavelength is blanked with its own blanks.
            Func<IEnumerable<ResultRow>, ResultRow, double> blankOf = (candidates, row) => ResultRows.Mean(candidates
                .Where(b => ResultRows.IsUsable(b) && b.Iteration == row.Iteration && ResultRows.WavelengthKey(b) == ResultRows.WavelengthKey(row))
                .Select(ResultRows.ValueOf));
            foreach (var row in rows)
            {
                double blank;
                if (row.Sample != null && row.Sample.SpecificBlank != null)
                {
                    blank = blankOf(rows.Where(b => ResultRows.IsOf(b, row.Sample.SpecificBlank)), row);
                }
                else
                {
                    // Blanks on the row's own plate take precedence; only when that plate has
                    // none, or the row has no plate, is the mean of all blanks used. Example:
                    // plate 1 blanks 0.10 and 0.12 give 0.11 for its wells even if plate 2 blanks
                    // read 0.20.
                    var onPlate = blanks.Where(b => b.Plate != null && row.Plate != null && b.Plate.Id == row.Plate.Id).ToList();
                    blank = blankOf(onPlate.Count > 0 ? onPlate : blanks, row);
                }

                // Every row is emitted, blanks included, each minus the blank mean that applies to
                // it.
                calculation.Item.ResultData.Add(ResultRows.Copy(row, ResultRows.ValueOf(row) - blank));
            }
        }

        /// <summary>Calculates mean, SD and CV of each sample's enabled replicates.</summary>
        private void Statistics(Calculation calculation, List<ResultRow> rows)
        {
            calculation.Item.ResultDataType = ResultDataType.Aggregated | ResultDataType.Plate;
            foreach (var group in BySample(rows))
            {
                var first = group.First();
                var usable = group.Where(ResultRows.IsUsable).ToList();
                var values = usable.Select(ResultRows.ValueOf).ToList();
                // ResultId comes from the step id and the group key, and IsMarked is checked
                // against it, not against the new random Id set below.
                var id = ResultRows.StableId(calculation.Step.Id, group.Key);
                var average = ResultRows.Mean(values);
                // The row is disabled when no replicate is usable or its ResultId is marked, and
                // saturated when any replicate is, even a disabled one.
                calculation.Item.ResultData.Add(new AverageRowSDCVResultRow
                {
                    Id = Guid.NewGuid(),
                    ResultId = id,
                    Plate = first.Plate,
                    Sample = first.Sample,
                    SampleGroups = first.SampleGroups,
                    Iteration = first.Iteration,
                    MeasurementTime = ResultRows.Mean(usable.Select(r => r.MeasurementTime)),
                    ExcitationWavelength = first.ExcitationWavelength,
                    EmissionWavelength = first.EmissionWavelength,
                    AVG = average,
                    SD = ResultRows.StandardDeviation(values),
                    CV = ResultRows.CoefficientOfVariation(values),
                    Value = new ResultValue { Value = average, ResultValueType = ResultValueTypes.Value },
                    Disabled = usable.Count == 0 || this.IsMarked(id),
                    Saturated = group.Any(r => r.Saturated)
                });
            }
        }

        /// <summary>Combines each value of source A with the value of the same well in source B, or with the factor.</summary>
        private void BasicCalculation(Calculation calculation, BasicCalculationStep step)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            // Without an explicit source A the step's parent is used.
            var sourceA = step.DataSourceA ?? step.Parent;
            if (sourceA == null)
            {
                calculation.AddError("DataSourceA", "The first data source is missing.");
            }

            // The factor stands in for source B only when B is absent; when both are set, B is
            // used and the factor is ignored.
            if (step.DataSourceB == null && !step.Factor.HasValue)
            {
                calculation.AddError("DataSourceB", "The second data source or a factor is missing.");
            }

            this.IsRemoved(calculation, step.DataSourceA, "DataSourceA");
            this.IsRemoved(calculation, step.DataSourceB, "DataSourceB");

            Func<double, double, double> operation;
            switch (step.CalculationType)
            {
                case CalculationType.Subtraction:
                    operation = (a, b) => a - b;
                    break;
                case CalculationType.Multiplication:
                    operation = (a, b) => a * b;
                    break;
                case CalculationType.Division:
                // Ratio is computed exactly like division.
                case CalculationType.Ratio:
                    operation = (a, b) => a / b;
                    break;
                default:
                    operation = null;
                    calculation.AddError("CalculationType", "Choose subtraction, division, multiplication or ratio.");
                    break;
            }

            // All setting checks run before this return, so several errors can be reported
            // together.
            if (calculation.HasErrors)
            {
                return;
            }

            var rowsA = ResultRows.AtWavelength(this.RowsOf(sourceA), step.ExcitationWavelengthA, step.EmissionWavelengthA).ToList();
            Dictionary<string, ResultRow> rowsB = null;
            // When both B wavelengths are 0 the key also includes the wavelength, so A and B rows
            // pair only at equal wavelengths; with a B wavelength set, pairing is by well and
            // iteration only, so e.g. A at 450 can be divided by B at 620.
            var matchWavelengths = step.ExcitationWavelengthB == 0 && step.EmissionWavelengthB == 0;
            Func<ResultRow, string> keyB = r => ResultRows.WellKey(r) + "|" + r.Iteration + (matchWavelengths ? "|" + ResultRows.WavelengthKey(r) : string.Empty);
            if (step.DataSourceB != null)
            {
                rowsB = new Dictionary<string, ResultRow>();
                foreach (var row in ResultRows.AtWavelength(this.RowsOf(step.DataSourceB), step.ExcitationWavelengthB, step.EmissionWavelengthB))
                {
                    // A later B row with the same key overwrites the earlier one.
                    rowsB[keyB(row)] = row;
                }
            }

            foreach (var row in rowsA)
            {
                ResultRow other = null;
                // A rows with no partner in B are dropped rather than failing the step.
                if (rowsB != null && !rowsB.TryGetValue(keyB(row), out other))
                {
                    continue;
                }

                // Factor.Value is reached only when B is absent, and the check above ensures a
                // factor exists then.
                var b = other != null ? ResultRows.ValueOf(other) : step.Factor.Value;
                var result = ResultRows.Copy(row, operation(ResultRows.ValueOf(row), b));
                // The result is disabled or saturated if either input row is.
                result.Disabled = row.Disabled || (other != null && other.Disabled);
                result.Saturated = row.Saturated || (other != null && other.Saturated);
                calculation.Item.ResultData.Add(result);
            }

            // No output at all is an error, e.g. when A and B share no wells at the chosen
            // wavelengths or source A has no rows.
            if (calculation.Item.ResultData.Count == 0)
            {
                calculation.AddError("DataSourceB", "The data sources have no wells in common at the chosen wavelengths.");
            }
        }

        /// <summary>Multiplies each value with its sample's dilution.</summary>
        private void DilutionCorrection(Calculation calculation, List<ResultRow> rows)
        {
            foreach (var row in rows)
            {
                // A missing sample or a dilution of 0 or less counts as 1 and leaves the value
                // unchanged; e.g. dilution 4 turns 0.25 into 1.0 and stores 4 as the factor.
                var factor = row.Sample != null && row.Sample.Dilution > 0 ? (double)row.Sample.Dilution : 1;
                var result = ResultRows.Copy(row, ResultRows.ValueOf(row) * factor);
                result.DilutionFactor = factor;
                calculation.Item.ResultData.Add(result);
            }
        }

        /// <summary>Divides each value by the mean of the reference sample (the sample of the replicate B0, as the normalization view stores it) or by the largest value, as a ratio or in percent.</summary>
        private void Normalization(Calculation calculation, NormalizationStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            // The flag is nullable; only true selects the maximum, and the same holds for IsRatio
            // below.
            var useMax = step.UseMaxValue == true;
            if (!useMax && step.B0 == null)
            {
                calculation.AddError("B0", "Choose the reference well or the maximum value.");
                return;
            }

            // Ratio gives value / reference; otherwise percent, e.g. 0.5 against a reference of
            // 2.0 gives 25.
            var scale = step.IsRatio == true ? 1 : 100;
            // Reference rows are all usable rows in max mode, or else those of B0's sample, or of
            // B0's replicate id when B0 has no sample. References are kept per iteration and
            // wavelength: the largest value in max mode, the mean otherwise.
            var references = rows.Where(ResultRows.IsUsable)
                .Where(r => useMax || (step.B0.Sample != null ? ResultRows.IsOf(r, step.B0.Sample) : r.Replicate != null && r.Replicate.Id == step.B0.Id))
                .GroupBy(r => r.Iteration + "|" + ResultRows.WavelengthKey(r))
                .ToDictionary(g => g.Key, g => useMax ? g.Max(r => ResultRows.ValueOf(r)) : ResultRows.Mean(g.Select(ResultRows.ValueOf)));
            if (references.Count == 0)
            {
                calculation.AddError("B0", "The reference well has no enabled values.");
                return;
            }

            // Only rows in the step's sample groups are output, though references came from all
            // rows; a row whose iteration and wavelength has no reference gets NaN instead of an
            // error.
            foreach (var row in ResultRows.InGroups(rows, step.SampleGroups))
            {
                double reference;
                if (!references.TryGetValue(row.Iteration + "|" + ResultRows.WavelengthKey(row), out reference))
                {
                    reference = double.NaN;
                }

                calculation.Item.ResultData.Add(ResultRows.Copy(row, ResultRows.ValueOf(row) / reference * scale));
            }
        }

        /// <summary>
        /// Corrects absorbances to a 1 cm path: the path of each well is (A(high) - A(low)) / K from the
        /// two reference wavelengths when a K factor is given, otherwise the path length given.
        /// </summary>
        private void PathlengthCorrection(Calculation calculation, PathlengthCorrectionStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            // Distinct excitation wavelengths in ascending order; with exactly one, it is the
            // wavelength corrected by default.
            var wavelengths = rows.Select(r => r.ExcitationWavelength).Distinct().OrderBy(w => w).ToList();
            var selected = step.SelectedWavelength ?? (wavelengths.Count == 1 ? wavelengths[0] : (int?)null);
            if (!selected.HasValue)
            {
                calculation.AddError("SelectedWavelength", "Choose the wavelength to correct.");
            }

            // The two highest wavelengths other than the selected one are the references, highest
            // first, so references[0] is high and references[1] low; e.g. 260, 900 and 977 with
            // 260 selected give 977 and 900.
            var references = wavelengths.Where(w => w != selected).OrderByDescending(w => w).Take(2).ToList();
            // The K method is used only with a non-zero K and two reference wavelengths; otherwise
            // the given path length must be positive.
            var useK = step.KFactor.HasValue && step.KFactor.Value != 0 && references.Count == 2;
            if (!useK && !(step.PathLength.HasValue && step.PathLength.Value > 0))
            {
                calculation.AddError("PathLength", "Give the path length, or a K factor with two reference wavelengths.");
            }

            var concentrations = step.CalculateConcentrations == true;
            if (concentrations && !(step.FormulaFactor.HasValue && step.FormulaFactor.Value != 0))
            {
                calculation.AddError("FormulaFactor", "Give the factor of the concentration formula.");
            }

            if (calculation.HasErrors)
            {
                return;
            }

            // Rows are grouped per well and iteration so the reference readings of the same well
            // and iteration can be found.
            var byWell = rows.GroupBy(r => ResultRows.WellKey(r) + "|" + r.Iteration).ToDictionary(g => g.Key, g => g.ToList());
            // Only rows at the selected wavelength produce output; rows at the reference
            // wavelengths are not passed on.
            foreach (var row in rows.Where(r => r.ExcitationWavelength == selected.Value))
            {
                // With K, the path from the references replaces the given length, e.g. A(977)
                // 0.30, A(900) 0.12 and K 0.18 give 1.0 cm; a well missing either reference gets
                // NaN.
                var path = step.PathLength ?? double.NaN;
                if (useK)
                {
                    var well = byWell[ResultRows.WellKey(row) + "|" + row.Iteration];
                    var high = well.FirstOrDefault(r => r.ExcitationWavelength == references[0]);
                    var low = well.FirstOrDefault(r => r.ExcitationWavelength == references[1]);
                    path = high != null && low != null ? (ResultRows.ValueOf(high) - ResultRows.ValueOf(low)) / step.KFactor.Value : double.NaN;
                }

                var blanked = ResultRows.ValueOf(row);
                // The absorbance is scaled to a 1 cm path, e.g. 0.5 over a 0.5 cm path gives 1.0.
                var corrected = blanked / path;
                double? concentration = null;
                if (concentrations)
                {
                    // The default formula multiplies by the factor, otherwise it divides; e.g.
                    // corrected 1.0 and factor 50 give 50 with the default formula or 0.02
                    // without.
                    concentration = step.UseDefaultFormula == true ? corrected * step.FormulaFactor.Value : corrected / step.FormulaFactor.Value;
                }

                // The row's value is the concentration only when one was calculated and the
                // absorbance is not chosen for later steps; then it carries the step's unit,
                // otherwise the unit is cleared.
                var useAbs = !concentration.HasValue || step.UseAbsInSubCalculations == true;
                var result = ResultRows.Copy<PLCResultRow>(row, useAbs ? corrected : concentration.Value);
                result.BlankedAbs = blanked;
                result.CorrectedAbs = corrected;
                result.CalculatedConcentration = concentration;
                result.Value.Unit = useAbs ? null : step.Unit;
                calculation.Item.ResultData.Add(result);
            }
        }
    }
}
