/*
 * Fits curves per sample group for two steps: the standard curve step reads the concentrations of
 * non-standard samples off a fit of the standards, and the dose response step reports the dose at
 * each enabled effective dose level. Both steps go through FitGroups. It checks the shared
 * settings, keeps the rows at the chosen wavelength, and fits each chosen group in axis space. It
 * stores each group's fit, graph data and standard rows on the calculation, keyed by group id.
 * FittedCurve holds a fit with its log flags and its observed X and Y range, and converts values
 * between measured units and axis space.
 */
namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>The curve steps: standard curve and dose response, fitted per sample group.</summary>
    public partial class ResultCalculationContext
    {
        /// <summary>Fits the standards of each sample group (concentration against value) and reads the concentrations of the other samples from the curve.</summary>
        private void StandardCurve(StandardCurveCalculation calculation, StandardCurveStep step, List<ResultRow> rows)
        {
            // FitGroups returns only the groups that got a curve, so a group whose fit failed gets
            // no target rows here.
            var fitted = this.FitGroups(calculation, step, rows, step != null ? step.FitType : null);
            foreach (var group in fitted)
            {
                var curve = group.Curve;
                var targets = new List<CurveFitResultRow>();
                // Every non-standard row of the group becomes a Target row, disabled ones
                // included; its value starts as NaN and Read sets it from the curve using the
                // row's measured value.
                foreach (var row in group.Rows.Where(r => r.Sample.SampleType != SampleType.Standard))
                {
                    var target = ResultRows.Copy<CurveFitResultRow>(row, double.NaN);
                    target.RowType = CurveFitRowType.Target;
                    targets.Add(Read(target, group.Group, ResultRows.ValueOf(row), curve, step));
                }

                // An average row per sample for the views that read averages; the step's result data keeps the replicates.
                var averages = new List<CurveFitResultRow>();
                // Grouping by sample id gives one average per sample. Only usable replicates enter
                // the mean, and a sample with none is marked disabled. For example, replicates 0.8
                // and 1.0 give AVG 0.9, which Read then turns into a concentration.
                foreach (var sample in group.Rows.Where(r => r.Sample.SampleType != SampleType.Standard).GroupBy(r => r.Sample.Id))
                {
                    var values = sample.Where(ResultRows.IsUsable).Select(ResultRows.ValueOf).ToList();
                    var average = ResultRows.Copy<CurveFitAverageRow>(sample.First(), double.NaN);
                    // Clearing the result id, well and replicate makes the row stand for the whole
                    // sample rather than one well.
                    average.ResultId = null;
                    average.Well = null;
                    average.Replicate = null;
                    average.Disabled = values.Count == 0;
                    average.RowType = CurveFitRowType.Average;
                    average.AVG = ResultRows.Mean(values);
                    averages.Add(Read(average, group.Group, average.AVG, curve, step));
                }

                // TargetRows keeps both targets and averages, but ResultData gets only the raw
                // standard replicates and the targets, not the averages.
                calculation.TargetRows[group.Group.Id] = targets.Concat(averages).ToList();
                // FitGroups fills StandardRows for every group it returns, so this lookup finds an
                // entry; the Raw filter leaves out the standard average rows.
                calculation.Item.ResultData.AddRange(calculation.StandardRows[group.Group.Id].Where(r => r.RowType == CurveFitRowType.Raw));
                calculation.Item.ResultData.AddRange(targets);
            }
        }

        /// <summary>Fits the dose response curve of each sample group and reports the dose of each effective dose level.</summary>
        private void DoseResponse(DoseResponseCalculation calculation, DoseResponseStep step, List<ResultRow> rows)
        {
            // Runs only when a step exists: with every level disabled there would be no dose to
            // report.
            if (step != null && !step.EDValues.Any(e => e.Enabled))
            {
                calculation.AddError("EDValues", "Choose at least one effective dose level.");
                return;
            }

            // A missing fit type defaults to a four-parameter logistic; a null step passes null,
            // so FitGroups adds the fit type error.
            var fitted = this.FitGroups(calculation, step, rows, step != null ? step.FitType ?? CurveFitTypes.FourPLogistic : (CurveFitTypes?)null);
            foreach (var group in fitted)
            {
                var curve = group.Curve;
                // For the 4PL and 5PL fits, parameters 0 and 3 are taken as bottom and top in axis
                // space and untransformed to measured units. Other models use the curve's response
                // at the lowest and highest fitted concentration instead.
                var logistic = curve.Fit.FitType == CurveFitTypes.FourPLogistic || curve.Fit.FitType == CurveFitTypes.FivePLogistic;
                var bottom = logistic ? curve.Untransform(curve.Fit.Parameters[0], false) : curve.Response(curve.MinX);
                var top = logistic ? curve.Untransform(curve.Fit.Parameters[3], false) : curve.Response(curve.MaxX);
                // UseMaximumValue replaces the top with the highest averaged standard response, so
                // the levels scale to the data rather than to the fitted top.
                if (step.UseMaximumValue == true)
                {
                    top = curve.MaxY;
                }

                // The group's first row is the template for every level's row; well and replicate
                // are cleared below.
                var first = group.Rows.First();
                var targets = new List<DoseResponseResultRow>();
                // Levels are reported in ascending order of their percentage.
                foreach (var level in step.EDValues.Where(e => e.Enabled).OrderBy(e => e.Value))
                {
                    // Each level is a percentage of the span from bottom to top. For example,
                    // bottom 0.1, top 2.1 and level 50 give response 1.1, and the row's value is
                    // the concentration the curve gives for 1.1.
                    var response = bottom + ((top - bottom) * level.Value / 100.0);
                    var row = ResultRows.Copy<DoseResponseResultRow>(first, curve.Concentration(response));
                    // The id is built from the step id and a key of group id and level, such as
                    // "<group id>|50".
                    row.ResultId = ResultRows.StableId(step.Id, group.Group.Id + "|" + level.Value);
                    row.Well = null;
                    row.Replicate = null;
                    row.Disabled = false;
                    row.SampleGroup = group.Group.Name;
                    row.SampleGroups = new List<SampleGroup> { group.Group };
                    row.ParentValue = response;
                    row.EDLevel = level.Value;
                    targets.Add(row);
                }

                calculation.TargetRows[group.Group.Id] = targets;
                calculation.Item.ResultData.AddRange(targets);
            }
        }

        /// <summary>
        /// Checks the settings shared by the curve steps and fits each sample group; returns the groups
        /// that got a curve, with their standard rows filled in.
        /// </summary>
        private List<FittedGroup> FitGroups<TR>(CurveFitCalculation<TR> calculation, CurveFitStep step, List<ResultRow> rows, CurveFitTypes? fitType)
            where TR : ResultRow
        {
            var result = new List<FittedGroup>();
            // Without settings no error checks run and no group is fitted.
            if (!HasSettings(calculation, step))
            {
                return result;
            }

            // The checks up to HasErrors all run, so each missing setting gets its own error
            // before the method stops.
            if (!fitType.HasValue)
            {
                calculation.AddError("FitType", "Choose the fit type.");
            }

            if (step.SampleGroups == null || step.SampleGroups.Count == 0)
            {
                calculation.AddError("SampleGroups", "Choose the sample groups to fit.");
            }

            // Rows without a sample are dropped because the grouping below reads r.Sample.
            rows = ResultRows.AtWavelength(rows, step.ExcitationWavelength, step.EmissionWavelength).Where(r => r.Sample != null).ToList();
            // More than one wavelength pair left after the filter would mix readings in one fit.
            if (rows.Select(ResultRows.WavelengthKey).Distinct().Count() > 1)
            {
                calculation.AddError("ExcitationWavelength", "Choose the wavelength to fit.");
            }

            var standardCurve = step as StandardCurveStep;
            // With a saved curve, the points come from the saved curve instead of the group's
            // standards.
            var saved = standardCurve != null && standardCurve.UseSavedCurve == true;
            if (saved && (standardCurve.SavedCurve == null || standardCurve.SavedCurve.CurvePoints.Count == 0))
            {
                calculation.AddError("SavedCurve", "Choose the saved curve.");
            }

            if (calculation.HasErrors)
            {
                return result;
            }

            foreach (var group in step.SampleGroups)
            {
                // A sample that belongs to several chosen groups is used in each of them.
                var groupRows = rows.Where(r => r.Sample.Groups.Any(g => g.Id == group.Id)).ToList();
                var standards = groupRows.Where(r => r.Sample.SampleType == SampleType.Standard).ToList();
                // For standards, only usable rows count; the sample concentration is X and the
                // measured value is Y.
                var points = saved
                    ? standardCurve.SavedCurve.CurvePoints.Select(p => Tuple.Create((double)p.XValue, (double)p.YValue)).ToList()
                    : standards.Where(ResultRows.IsUsable).Select(r => Tuple.Create((double)r.Sample.Concentration, ResultRows.ValueOf(r))).ToList();
                // The axis transformations are fitted in for a line (a log-log line); the logistic and
                // other models carry their own shape and only draw on the chosen axes.
                var logX = step.XAxisTransformation == ScaleType.Logarithmic;
                var logY = step.YAxisTransformation == ScaleType.Logarithmic;
                var linear = fitType.Value == CurveFitTypes.Linear;
                // Only a linear fit works in log axis space; LogSpacing follows the X axis choice
                // alone, so graph points are spaced logarithmically even for a logistic fit. For a
                // linear log-log fit, the points (10, 100) and (100, 1000) reach the fitter as (1,
                // 2) and (2, 3).
                var curve = new FittedCurve(linear && logX, linear && logY, logX);
                // The warnings flag points that a log axis cannot show; those points are then
                // dropped from the fit.
                var graph = new GraphData
                {
                    LogXWarning = logX && points.Any(p => p.Item1 <= 0),
                    LogYWarning = logY && points.Any(p => p.Item2 <= 0)
                };
                points = points.Where(p => (!logX || p.Item1 > 0) && (!logY || p.Item2 > 0)).ToList();
                double? lower = null;
                double? upper = null;
                // A fixed limit is the lowest (or highest) Y of the kept points when set to auto,
                // or otherwise the given value, with 0 if that is unset. It is moved into the
                // fit's Y space and needs at least one point.
                if (step.HasFixedLowerLimit == true && points.Count > 0)
                {
                    lower = curve.Transform(step.IsFixedLowerLimitAuto == true ? points.Min(p => p.Item2) : step.FixedLowerLimitValue ?? 0, false);
                }

                if (step.HasFixedUpperLimit == true && points.Count > 0)
                {
                    upper = curve.Transform(step.IsFixedUpperLimitAuto == true ? points.Max(p => p.Item2) : step.FixedUpperLimitValue ?? 0, false);
                }

                // Forcing through the origin applies only to a linear fit in a standard curve
                // step.
                var throughOrigin = standardCurve != null && standardCurve.ForceThroughOrigin == true && fitType.Value == CurveFitTypes.Linear;
                curve.Fit = CurveFitter.Fit(
                    fitType.Value,
                    points.Select(p => curve.Transform(p.Item1, true)).ToArray(),
                    points.Select(p => curve.Transform(p.Item2, false)).ToArray(),
                    throughOrigin,
                    lower,
                    upper);
                // A null fit is reported for this group only; the loop goes on with the other
                // groups.
                if (curve.Fit == null)
                {
                    calculation.AddError("FitType", string.Format("The standards of '{0}' are too few to fit the curve, or the fit does not converge.", group.Name), group.Id);
                    continue;
                }

                // MinY and MaxY come from the mean response per concentration, so one high
                // replicate does not widen the range Read treats as interpolated. For example,
                // points (1, 0.9), (1, 1.1) and (10, 2) give MinY 1.0 and MaxY 2.
                var averages = points.GroupBy(p => p.Item1).Select(g => Tuple.Create(g.Key, g.Average(p => p.Item2))).ToList();
                curve.MinX = points.Min(p => p.Item1);
                curve.MaxX = points.Max(p => p.Item1);
                curve.MinY = averages.Min(p => p.Item2);
                curve.MaxY = averages.Max(p => p.Item2);
                // The interpolation curve spans exactly the fitted X range.
                graph.InterpolationCurve = curve.Points(curve.MinX, curve.MaxX);
                // With log spacing, the extrapolation range halves the lowest X and doubles the
                // highest. Otherwise, both ends widen by 20% of the span, and the low end stops at
                // zero when MinX is not negative; for example, 0 to 10 becomes 0 to 12.
                graph.ExtrapolationCurve = curve.LogSpacing
                    ? curve.Points(curve.MinX / 2, curve.MaxX * 2)
                    : curve.Points(curve.MinX >= 0 ? Math.Max(0, curve.MinX - ((curve.MaxX - curve.MinX) * 0.2)) : curve.MinX - ((curve.MaxX - curve.MinX) * 0.2), curve.MaxX + ((curve.MaxX - curve.MinX) * 0.2));
                calculation.CurveFits[group.Id] = curve.Fit;
                calculation.GraphData[group.Id] = graph;
                // A saved curve has no standards of this run, so it gets no standard rows.
                calculation.StandardRows[group.Id] = StandardRows(curve, group, saved ? new List<ResultRow>() : standards);
                result.Add(new FittedGroup { Group = group, Curve = curve, Rows = groupRows });
            }

            return result;
        }

        /// <summary>Builds the rows of each standard replicate and the average of each standard sample.</summary>
        private static List<CurveFitResultRow> StandardRows(FittedCurve curve, SampleGroup group, List<ResultRow> standards)
        {
            var rows = new List<CurveFitResultRow>();
            // Each sample adds its average row first and then its replicate rows; StandardCurve
            // later keeps only the Raw replicates for ResultData.
            foreach (var sample in standards.GroupBy(r => r.Sample.Id))
            {
                var first = sample.First();
                var values = sample.Where(ResultRows.IsUsable).Select(ResultRows.ValueOf).ToList();
                var average = ResultRows.Mean(values);
                // The average row's value is the concentration the curve gives for the mean of the
                // usable replicates; a sample with none is marked disabled.
                var averageRow = ResultRows.Copy<CurveFitAverageRow>(first, curve.Concentration(average));
                averageRow.ResultId = null;
                averageRow.Well = null;
                averageRow.Replicate = null;
                averageRow.Disabled = values.Count == 0;
                averageRow.RowType = CurveFitRowType.Average;
                averageRow.AVG = average;
                rows.Add(Fill(averageRow, group, first.Sample, average, curve));
                foreach (var replicate in sample)
                {
                    // Every replicate is listed, unusable ones included; each gets its own
                    // concentration from its value through Fill.
                    var repRow = ResultRows.Copy<CurveFitResultRow>(replicate, double.NaN);
                    repRow.RowType = CurveFitRowType.Raw;
                    rows.Add(Fill(repRow, group, replicate.Sample, ResultRows.ValueOf(replicate), curve));
                }
            }

            return rows;
        }

        /// <summary>Reads the concentration of a sample's value from the curve; outside the standards' values only when the step extrapolates.</summary>
        private static CurveFitResultRow Read(CurveFitResultRow row, SampleGroup group, double value, FittedCurve curve, StandardCurveStep step)
        {
            row.FitGroup = group.Id;
            row.Concentration = (double)row.Sample.Concentration;
            row.ParentValue = value;
            // Extrapolated means outside the averaged standard response range, not outside the
            // fit's own limits. For example, with MinY 0.2 and MaxY 2.0, a value of 2.5 is
            // extrapolated and gets NaN unless the step allows extrapolation.
            row.IsExtrapolated = value < curve.MinY || value > curve.MaxY;
            row.FittedConcentration = row.IsExtrapolated && step.Extrapolate != true ? double.NaN : curve.Concentration(value);
            row.Value.Value = row.FittedConcentration;
            row.Value.Unit = row.Sample.Unit;
            return row;
        }

        /// <summary>
        /// Does the same as Read but without the extrapolation check, so standards always get a
        /// concentration from the curve.
        /// </summary>
        private static CurveFitResultRow Fill(CurveFitResultRow row, SampleGroup group, Sample sample, double value, FittedCurve curve)
        {
            row.FitGroup = group.Id;
            row.Concentration = (double)sample.Concentration;
            row.ParentValue = value;
            row.FittedConcentration = curve.Concentration(value);
            row.Value.Value = row.FittedConcentration;
            row.Value.Unit = sample.Unit;
            return row;
        }

        /// <summary>A sample group with its curve and rows.</summary>
        private class FittedGroup
        {
            public SampleGroup Group { get; set; }

            public FittedCurve Curve { get; set; }

            public List<ResultRow> Rows { get; set; }
        }

        /// <summary>A fit in (possibly logarithmic) axis space, read back in measured units.</summary>
        private class FittedCurve
        {
            /// <summary>
            /// logX and logY choose whether the fit's axes are log10; logSpacing only affects how
            /// Points spaces X.
            /// </summary>
            public FittedCurve(bool logX, bool logY, bool logSpacing)
            {
                this.LogX = logX;
                this.LogY = logY;
                this.LogSpacing = logSpacing;
            }

            public bool LogSpacing { get; private set; }

            public bool LogX { get; private set; }

            public bool LogY { get; private set; }

            public CurveFit Fit { get; set; }

            public double MinX { get; set; }

            public double MaxX { get; set; }

            public double MinY { get; set; }

            public double MaxY { get; set; }

            public double Transform(double value, bool x)
            {
                // The log of a value that is zero or less is not finite, which is why FitGroups
                // drops such points before transforming.
                return (x ? this.LogX : this.LogY) ? Math.Log10(value) : value;
            }

            public double Untransform(double value, bool x)
            {
                return (x ? this.LogX : this.LogY) ? Math.Pow(10, value) : value;
            }

            public double Concentration(double value)
            {
                // Goes from a measured response to axis space, inverts the fit, and returns to
                // measured X. For a log-log line, a response of 1000 becomes 3, the inverse gives
                // 2, and the result is 100.
                return this.Untransform(CurveFitter.Inverse(this.Fit, this.Transform(value, false)), true);
            }

            public double Response(double concentration)
            {
                return this.Untransform(CurveFitter.Evaluate(this.Fit, this.Transform(concentration, true)), false);
            }

            /// <summary>
            /// Returns 100 samples of the curve, with X in row 0 and the response in row 1.
            /// </summary>
            public double[,] Points(double from, double to)
            {
                const int Count = 100;
                var points = new double[2, Count];
                for (var i = 0; i < Count; i++)
                {
                    // Log spacing is geometric when from is positive: from 1 to 100, x is 100
                    // raised to i/99, giving 1 first and 100 last. Otherwise the points are evenly
                    // spaced.
                    var x = this.LogSpacing && from > 0 ? from * Math.Pow(to / from, i / (Count - 1.0)) : from + ((to - from) * i / (Count - 1.0));
                    points[0, i] = x;
                    points[1, i] = this.Response(x);
                }

                return points;
            }
        }
    }
}
