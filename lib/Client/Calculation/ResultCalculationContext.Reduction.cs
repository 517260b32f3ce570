/*
 * Reduces the parent step's rows to one result row per series: kinetic readings per well and
 * wavelength, spectra per well, iteration and fixed wavelength, and multipoint points per well
 * position. Each reduction first checks the step settings and the shape of the data, recording
 * errors on the calculation. All three build their output rows through ReducedRow. ReducedRow
 * copies the first source row and gives it an identifier built from the step id and the series
 * key, and that identifier is what IsMarked looks up. The kinetic reduction also writes the mean,
 * SD and CV of each sample onto its rows. Each reduction clears the item flag that no longer
 * applies once the data is reduced.
 */
namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>The reduction steps: kinetic, spectral and multipoint data reduced to one value per well.</summary>
    public partial class ResultCalculationContext
    {
        /// <summary>Reduces the readings of each well (in the chosen reading range) to one value: a rate, a mean, a range, a time or a baseline corrected value.</summary>
        private void KineticReduction(Calculation calculation, KineticReductionStep step, List<ResultRow> rows)
        {
            // step is null when the cast in CalculateResultStep met a step of another settings
            // class; HasSettings records that error.
            if (!HasSettings(calculation, step))
            {
                return;
            }

            // With fewer than two distinct iterations there is only one time point, so no rate or
            // time can be found.
            if (rows.Select(r => r.Iteration).Distinct().Count() < 2)
            {
                calculation.AddError("CalculationType", "The data has no kinetic readings.");
                return;
            }

            // An unset window means three consecutive readings.
            var window = step.KineticWindow ?? 3;
            var type = step.CalculationType;
            // These checks record errors without returning; the HasErrors check after the loop
            // discards the reduced rows.
            if ((type == CalculationType.KineticReductionWindow || type == CalculationType.KineticDependentCalculation) && window < 2)
            {
                calculation.AddError("KineticWindow", "The window needs at least two readings.");
            }

            if ((type == CalculationType.KineticReductionAbove || type == CalculationType.KineticReductionBelow) && !step.ChangeValue.HasValue)
            {
                calculation.AddError("ChangeValue", "Give the limit to search for.");
            }

            // Treats MeasurementTime as milliseconds: the divisor is 1 per millisecond, 60000 per
            // minute and 1000 otherwise (seconds); 90000 ms per minute gives 1.5.
            var divisor = step.RateUnit == KineticRateUnit.PerMilliSecond ? 1.0 : step.RateUnit == KineticRateUnit.PerMinute ? 60000.0 : 1000.0;
            var reduced = new List<KineticReductionResultRow>();
            // Each well and wavelength is one series holding all its iterations.
            foreach (var series in rows.GroupBy(r => ResultRows.WellKey(r) + "|" + ResultRows.WavelengthKey(r)))
            {
                var all = series.OrderBy(r => r.Iteration).ToList();
                // ReadingsBegin and ReadingsEnd are 1-based and inclusive, clamped to the series
                // length; with 10 readings, begin 3 and end 5 skip 2 and take 3.
                var begin = Math.Max(1, step.ReadingsBegin ?? 1);
                var end = Math.Min(all.Count, step.ReadingsEnd ?? all.Count);
                // Unusable rows are dropped only after the range is cut, so the range positions
                // count every reading; end below begin gives an empty range.
                var range = all.Skip(begin - 1).Take(Math.Max(0, end - begin + 1)).Where(ResultRows.IsUsable).ToList();
                // A reading without a time falls back to its iteration number, which is not
                // divided.
                var t = range.Select(r => double.IsNaN(r.MeasurementTime) ? r.Iteration : r.MeasurementTime / divisor).ToArray();
                var v = range.Select(ResultRows.ValueOf).ToArray();
                // Zero base subtracts the first value in the range from each value: 0.4, 0.5, 0.7
                // become 0, 0.1, 0.3.
                if (step.UseZeroBase == true && v.Length > 0)
                {
                    var zero = v[0];
                    v = v.Select(x => x - zero).ToArray();
                }

                var valueType = ResultValueTypes.Value;
                double value;
                switch (type)
                {
                    case CalculationType.KineticReductionSingle:
                        value = Slope(t, v, 0, t.Length);
                        valueType = ResultValueTypes.Slope;
                        break;
                    case CalculationType.KineticReductionWindow:
                    case CalculationType.KineticDependentCalculation:
                        // Takes the steepest slope over every run of window consecutive readings;
                        // 5 readings and a window of 3 try starts 0, 1 and 2. Fewer readings than
                        // the window give NaN.
                        value = Enumerable.Range(0, Math.Max(0, t.Length - window + 1)).Select(i => Slope(t, v, i, window)).DefaultIfEmpty(double.NaN).Max();
                        valueType = ResultValueTypes.Slope;
                        break;
                    case CalculationType.KineticRange:
                        value = ResultRows.Mean(v);
                        break;
                    case CalculationType.Range1ByMinMax:
                        value = v.Length > 0 ? v.Max() - v.Min() : double.NaN;
                        break;
                    case CalculationType.BaselineCorrect:
                        // Reading is 1-based, defaults to the last one and is clamped to the
                        // length; v = 0.2, 0.5, 0.9 with reading 2 gives 0.3.
                        var reading = Math.Min(v.Length, step.Reading ?? v.Length);
                        value = v.Length > 0 && reading > 0 ? v[reading - 1] - v[0] : double.NaN;
                        break;
                    case CalculationType.KineticReductionSlopeZero:
                        // Finds the first reading that does not rise over the one before it.
                        // FirstOrDefault yields 0 when none is found, and since the range starts
                        // at 1, 0 means no such reading. v = 1, 2, 3, 3 gives i = 3 and the time
                        // t[2].
                        var flat = Enumerable.Range(1, Math.Max(0, v.Length - 1)).FirstOrDefault(i => v[i] - v[i - 1] <= 0);
                        value = flat > 0 ? t[flat - 1] : double.NaN;
                        break;
                    case CalculationType.KineticReductionAbove:
                    case CalculationType.KineticReductionBelow:
                        value = TimeToLimit(step, type == CalculationType.KineticReductionAbove, t, v);
                        break;
                    case CalculationType.TimeToMax:
                        // IndexOf takes the first occurrence, so equal maxima resolve to the
                        // earliest time.
                        value = v.Length > 0 ? t[Array.IndexOf(v, v.Max())] : double.NaN;
                        break;
                    case CalculationType.TimeToMin:
                        value = v.Length > 0 ? t[Array.IndexOf(v, v.Min())] : double.NaN;
                        break;
                    default:
                        calculation.AddError("CalculationType", string.Format("{0} is not a kinetic reduction.", type));
                        return;
                }

                // The row is built from every reading of the series, not only the range, so it is
                // disabled only when all readings are.
                var row = this.ReducedRow<KineticReductionResultRow>(calculation, all, series.Key, value);
                row.Value.ResultValueType = valueType;
                reduced.Add(row);
            }

            // Any error discards every reduced row, since they are added to the item only below.
            if (calculation.HasErrors)
            {
                return;
            }

            // Mean, SD and CV are taken over the usable reduced values of each sample, iteration
            // and wavelength. Every row of that group receives the same figures.
            foreach (var group in BySample(reduced))
            {
                var values = group.Where(ResultRows.IsUsable).Select(ResultRows.ValueOf).ToList();
                foreach (var row in group.Cast<KineticReductionResultRow>())
                {
                    row.AVG = ResultRows.Mean(values);
                    row.SD = ResultRows.StandardDeviation(values);
                    row.CV = ResultRows.CoefficientOfVariation(values);
                }
            }

            // The output has one row per well and wavelength, so it is no longer kinetic.
            calculation.Item.IsKinetic = false;
            calculation.Item.IsPseudoKinetic = false;
            calculation.Item.ResultData.AddRange(reduced);
        }

        /// <summary>Reduces the spectrum of each well (between the start and end wavelengths) to one value: maximum, minimum, peak, intensity at a wavelength or a ratio.</summary>
        private void SpectralReduction(Calculation calculation, SpectralReductionStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            // More than one excitation wavelength means excitation was scanned; otherwise the
            // emission wavelength is the scanned one.
            var scansExcitation = rows.Select(r => r.ExcitationWavelength).Distinct().Count() > 1;
            Func<ResultRow, int> scanned = r => scansExcitation ? r.ExcitationWavelength : r.EmissionWavelength;
            // A spectrum needs at least two scanned wavelengths.
            if (rows.Select(scanned).Distinct().Count() < 2)
            {
                calculation.AddError("CalculationType", "The data is not a spectrum.");
                return;
            }

            var type = step.CalculationType;
            // These types read values at a chosen wavelength, not across the range.
            var needsStart = type == CalculationType.IntensityAtWavelength || type == CalculationType.ConcentrationAtWavelength
                || type == CalculationType.RATIOvsTIME || type == CalculationType.RATIOvsWAVELENGTH;
            if (needsStart && !step.StartWavelength.HasValue)
            {
                calculation.AddError("StartWavelength", "Choose the wavelength.");
            }

            if (type == CalculationType.RATIOvsTIME && !step.EndWavelength.HasValue)
            {
                calculation.AddError("EndWavelength", "Choose the second wavelength.");
            }

            if (type == CalculationType.RATIOvsWAVELENGTH && step.Reference == null)
            {
                calculation.AddError("Reference", "Choose the reference well.");
            }

            if (calculation.HasErrors)
            {
                return;
            }

            // at averages the usable rows at exactly the given scanned wavelength; it ignores the
            // start–end range.
            Func<IEnumerable<ResultRow>, int, double> at = (spectrum, wavelength) => ResultRows.Mean(spectrum.Where(r => scanned(r) == wavelength && ResultRows.IsUsable(r)).Select(ResultRows.ValueOf));
            // The reference rows are those of the chosen replicate, across all iterations.
            var reference = type == CalculationType.RATIOvsWAVELENGTH
                ? rows.Where(r => r.Replicate != null && r.Replicate.Id == step.Reference.Id).ToList()
                : new List<ResultRow>();
            // One spectrum per well, iteration and the wavelength that was held fixed.
            foreach (var series in rows.GroupBy(r => ResultRows.WellKey(r) + "|" + r.Iteration + "|" + (scansExcitation ? r.EmissionWavelength : r.ExcitationWavelength)))
            {
                var all = series.OrderBy(scanned).ToList();
                // A missing start or end wavelength leaves that side of the range open.
                var inRange = all.Where(r => ResultRows.IsUsable(r) && scanned(r) >= (step.StartWavelength ?? int.MinValue) && scanned(r) <= (step.EndWavelength ?? int.MaxValue)).ToList();
                ResultRow found = null;
                double value;
                switch (type)
                {
                    case CalculationType.MaximumSingleWaveLength:
                    case CalculationType.MAXMIN:
                        // The sort is stable and all is ordered by wavelength, so equal maxima
                        // resolve to the lowest wavelength.
                        found = inRange.OrderByDescending(ResultRows.ValueOf).FirstOrDefault();
                        value = found != null ? ResultRows.ValueOf(found) : double.NaN;
                        break;
                    case CalculationType.MINMAX:
                        found = inRange.OrderBy(ResultRows.ValueOf).FirstOrDefault();
                        value = found != null ? ResultRows.ValueOf(found) : double.NaN;
                        break;
                    case CalculationType.PEAKSEARCH:
                        // A peak is an interior point at least as high as its left neighbour and
                        // higher than its right one. The end points never qualify, and a plateau
                        // counts at its last point: 1, 3, 3, 2 peaks at index 2. The highest peak
                        // that meets the threshold wins.
                        found = Enumerable.Range(1, Math.Max(0, inRange.Count - 2))
                            .Where(i => ResultRows.ValueOf(inRange[i]) >= ResultRows.ValueOf(inRange[i - 1]) && ResultRows.ValueOf(inRange[i]) > ResultRows.ValueOf(inRange[i + 1]))
                            .Select(i => inRange[i])
                            .Where(r => !step.Threshold.HasValue || ResultRows.ValueOf(r) >= step.Threshold.Value)
                            .OrderByDescending(ResultRows.ValueOf)
                            .FirstOrDefault();
                        value = found != null ? ResultRows.ValueOf(found) : double.NaN;
                        break;
                    case CalculationType.IntensityAtWavelength:
                    case CalculationType.ConcentrationAtWavelength:
                        value = at(all, step.StartWavelength.Value);
                        break;
                    case CalculationType.RATIOvsTIME:
                        // The ratio of the intensities at two wavelengths within the same
                        // spectrum.
                        value = at(all, step.StartWavelength.Value) / at(all, step.EndWavelength.Value);
                        break;
                    case CalculationType.RATIOvsWAVELENGTH:
                        var first = all.First();
                        // Divides by the reference well's intensity at the same wavelength and the
                        // same iteration as this spectrum.
                        value = at(all, step.StartWavelength.Value) / at(reference.Where(r => r.Iteration == first.Iteration), step.StartWavelength.Value);
                        break;
                    default:
                        calculation.AddError("CalculationType", string.Format("{0} is not a spectral reduction.", type));
                        return;
                }

                var row = this.ReducedRow<ResultRow>(calculation, all, series.Key, value);
                // Max, min and peak report the wavelength they found; the other types report the
                // start wavelength, or 0.
                var wavelength = found != null ? scanned(found) : (step.StartWavelength ?? 0);
                if (scansExcitation)
                {
                    row.ExcitationWavelength = wavelength;
                }
                else
                {
                    row.EmissionWavelength = wavelength;
                }

                calculation.Item.ResultData.Add(row);
            }

            // The scanned wavelength has collapsed to one value per row, so the wavelength info is
            // rebuilt from the new rows.
            calculation.Item.WavelengthInfo = ResultRows.BuildWavelengthInfo(null, calculation.Item.TechnologyType, false, calculation.Item.ResultData);
        }

        /// <summary>Reduces the points of each multipoint well to one value: mean (pass through), maximum (MAXMIN) or minimum (MINMAX).</summary>
        private void MultipointReduction(Calculation calculation, MultipointReductionStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            // Data counts as multipoint when the parent item says so or any row has a nonzero
            // point offset.
            if (!calculation.ParentItem.IsMultipoint && !rows.Any(r => r.WellPointX != 0 || r.WellPointY != 0))
            {
                calculation.AddError("CalculationType", "The data has no multipoint wells.");
                return;
            }

            Func<List<double>, double> reduce;
            switch (step.CalculationType)
            {
                case CalculationType.PassThrough:
                    // PassThrough takes the mean of a well's points.
                    reduce = ResultRows.Mean;
                    break;
                case CalculationType.MAXMIN:
                    reduce = v => v.Count > 0 ? v.Max() : double.NaN;
                    break;
                case CalculationType.MINMAX:
                    reduce = v => v.Count > 0 ? v.Min() : double.NaN;
                    break;
                default:
                    calculation.AddError("CalculationType", string.Format("{0} is not a multipoint reduction.", step.CalculationType));
                    return;
            }

            // The point coordinates are left out of the key, so all points of a well fall into one
            // group. Rows without a plate share Guid.Empty.
            foreach (var series in rows.GroupBy(r => (r.Plate != null ? r.Plate.Id : Guid.Empty) + "|" + r.Well.WellLocationX + "|" + r.Well.WellLocationY + "|" + r.Iteration + "|" + ResultRows.WavelengthKey(r)))
            {
                var all = series.ToList();
                var row = this.ReducedRow<ResultRow>(calculation, all, series.Key, reduce(all.Where(ResultRows.IsUsable).Select(ResultRows.ValueOf).ToList()));
                // The reduced row stands for the whole well, at point 0, 0.
                row.WellPointX = 0;
                row.WellPointY = 0;
                calculation.Item.ResultData.Add(row);
            }

            calculation.Item.IsMultipoint = false;
        }

        /// <summary>Builds the one row a reduction leaves of a well's rows; it keeps its disabled mark under an identifier of its own.</summary>
        private T ReducedRow<T>(Calculation calculation, List<ResultRow> sources, string key, double value) where T : ResultRow, new()
        {
            // sources[0] serves as the template; GroupBy never yields an empty group, so it
            // exists.
            var row = ResultRows.Copy<T>(sources[0], value);
            row.ResultId = ResultRows.StableId(calculation.Step.Id, key);
            // The row is disabled when the user marked this reduced identifier or when every
            // source row is disabled.
            row.Disabled = this.IsMarked(row.ResultId.Value) || sources.All(r => r.Disabled);
            // One saturated source is enough to mark the reduced row saturated.
            row.Saturated = sources.Any(r => r.Saturated);
            return row;
        }

        private static double Slope(double[] t, double[] v, int start, int count)
        {
            // A run of fewer than two points, or one past the end of the data, gives NaN.
            if (count < 2 || start + count > t.Length)
            {
                return double.NaN;
            }

            // Least-squares line through the run; Item2 of MathNet's Fit.Line is the slope.
            var line = MathNet.Numerics.Fit.Line(t.Skip(start).Take(count).ToArray(), v.Skip(start).Take(count).ToArray());
            return line.Item2;
        }

        private static double TimeToLimit(KineticReductionStep step, bool above, double[] t, double[] v)
        {
            if (v.Length == 0)
            {
                return double.NaN;
            }

            // Percent sets the limit relative to the first value: 10% on 2 gives 2.2 above or 1.8
            // below. Math.Abs keeps the direction for a negative start, so -2 gives -1.8 above.
            var limit = step.KineticChangeType == KineticChangeType.Percent ? v[0] + (Math.Abs(v[0]) * step.ChangeValue.Value / 100) : step.ChangeValue.Value;
            if (!above && step.KineticChangeType == KineticChangeType.Percent)
            {
                limit = v[0] - (Math.Abs(v[0]) * step.ChangeValue.Value / 100);
            }

            // FromBeginning false scans from the last reading back and finds the latest crossing;
            // null or true scans forward.
            var order = step.FromBeginning == false ? Enumerable.Range(0, v.Length).Reverse() : Enumerable.Range(0, v.Length);
            foreach (var i in order)
            {
                if (above ? v[i] >= limit : v[i] <= limit)
                {
                    // Returns the time of the matching reading itself, without interpolating
                    // between readings.
                    return t[i];
                }
            }

            return double.NaN;
        }
    }
}
