/*
 * Runs the processing steps on rows already read: quality control rules, classification into
 * cutoff categories, a custom formula per row, merging other steps' results, and a graph of chosen
 * wells. Quality control, classification and the custom formula share a layout formula language.
 * In it, EvaluateLayoutFormula and LayoutVariable resolve bracketed sample and well names to means
 * of usable values, and EvaluateLayoutFormula records each formula's results on the calculation
 * item. Each step first calls HasSettings and checks its own settings, adding errors keyed by the
 * setting's name. It then appends its rows to the calculation item's ResultData.
 */
namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>The processing steps: quality control, classification, custom formula, merge and graph.</summary>
    public partial class ResultCalculationContext
    {
        /// <summary>
        /// A bracket variable ending in this suffix, leading space included, stands for each well
        /// of a sample, as in "[S1 SET]".
        /// </summary>
        private const string SetMarker = " SET";

        /// <summary>Checks each quality control rule on its subject (a formula of samples and replicates) and gives a row per checked value.</summary>
        private void QualityControl(Calculation calculation, QualityControlStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            if (step.QCItems == null || step.QCItems.Count == 0)
            {
                calculation.AddError("QCItems", "Add at least one rule.");
                return;
            }

            // All rules are checked on the rows at the step's wavelength.
            rows = ResultRows.AtWavelength(rows, step.ExcitationWavelength, step.EmissionWavelength).ToList();
            for (var index = 0; index < step.QCItems.Count; index++)
            {
                var item = step.QCItems[index];
                // A FormulaException fails only this rule. It is reported with the rule's 1-based
                // number and its index, and the other rules still run; other exception types are
                // not caught.
                try
                {
                    this.CheckRule(calculation, item, index, rows);
                }
                catch (FormulaException e)
                {
                    calculation.AddError("QCItems", string.Format("Rule {0}: {1}", index + 1, e.Message), Guid.Empty, index);
                }
            }
        }

        private void CheckRule(Calculation calculation, QCItem item, int index, List<ResultRow> rows)
        {
            var subjects = new List<Tuple<string, double>>();
            // Each order item is a formula reduced to its first result and taken in OrderNumber
            // order; fewer than two items cannot show an order.
            if (item.QCSubject == QCSubject.MonotoneOrder)
            {
                foreach (var order in (item.OrderItems ?? new List<QCOrderItem>()).OrderBy(o => o.OrderNumber))
                {
                    subjects.Add(Tuple.Create(order.Item, this.EvaluateLayoutFormula(calculation, order.Item, rows).First().Item2));
                }

                if (subjects.Count < 2)
                {
                    throw new FormulaException("Give at least two items to order.");
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(item.XFactor))
                {
                    throw new FormulaException("The subject is missing.");
                }

                // The subject can give several results when it uses a SET variable, one per well.
                subjects = this.EvaluateLayoutFormula(calculation, item.XFactor, rows);
            }

            var values = subjects.Select(s => s.Item2).ToList();
            // Limits are formulas too, and blank text means no limit; a limit that gives several
            // results uses only the first.
            Func<string, double?> limit = text => string.IsNullOrWhiteSpace(text) ? (double?)null : this.EvaluateLayoutFormula(calculation, text, rows).First().Item2;
            var lower = limit(item.LowerLimit);
            var upper = limit(item.UpperLimit);
            var deviation = limit(item.MaxDeviation);
            var checks = new List<Tuple<string, double, bool>>();
            switch (item.QCSubject)
            {
                // The CV and SD rules make a single check on the statistic over all subject
                // values, tagged with the subject formula.
                case QCSubject.CV:
                case QCSubject.CVPercent:
                case QCSubject.SignalCV:
                    checks.Add(Tuple.Create(item.XFactor, ResultRows.CoefficientOfVariation(values), Compare(item, ResultRows.CoefficientOfVariation(values), lower, upper)));
                    break;
                case QCSubject.SD:
                case QCSubject.StdDev:
                    checks.Add(Tuple.Create(item.XFactor, ResultRows.StandardDeviation(values), Compare(item, ResultRows.StandardDeviation(values), lower, upper)));
                    break;
                case QCSubject.AbsoluteDeviation:
                case QCSubject.MaxDeviation:
                case QCSubject.PlusMinus:
                    // Each value must lie within the deviation of the center, which is the center
                    // point for PlusMinus and the mean otherwise. For example, values 9, 10 and 14
                    // have mean 11; with deviation 2, 9 and 10 pass and 14 fails.
                    if (!deviation.HasValue)
                    {
                        throw new FormulaException("The allowed deviation is missing.");
                    }

                    var center = item.QCSubject == QCSubject.PlusMinus ? limit(item.CenterPoint) : ResultRows.Mean(values);
                    if (!center.HasValue)
                    {
                        throw new FormulaException("The center value is missing.");
                    }

                    checks.AddRange(subjects.Select(s => Tuple.Create(s.Item1, s.Item2, Math.Abs(s.Item2 - center.Value) <= deviation.Value)));
                    break;
                case QCSubject.MonotoneOrder:
                    // The order must rise strictly, and the first item always passes; for example,
                    // 1, 3, 3 fails at the third item.
                    checks.AddRange(subjects.Select((s, i) => Tuple.Create(s.Item1, s.Item2, i == 0 || s.Item2 > subjects[i - 1].Item2)));
                    break;
                default:
                    // Any other subject compares each value on its own against the limits.
                    checks.AddRange(subjects.Select(s => Tuple.Create(s.Item1, s.Item2, Compare(item, s.Item2, lower, upper))));
                    break;
            }

            // The rule text joins the given limits with " - " and is trimmed, so missing parts
            // leave no trailing spaces.
            var rule = string.Format("{0} {1} {2} {3}", item.QCSubject.Translate(), item.XFactor ?? item.GetOrderString(), item.Comparison.Translate(), string.Join(" - ", new[] { item.LowerLimit, item.UpperLimit, item.MaxDeviation }.Where(t => !string.IsNullOrWhiteSpace(t)))).Trim();
            foreach (var check in checks)
            {
                // One result row per check; its result id is built from the step id and
                // "index|tag".
                calculation.Item.ResultData.Add(new QualityControlResultRow
                {
                    Id = Guid.NewGuid(),
                    ResultId = ResultRows.StableId(calculation.Step.Id, index + "|" + check.Item1),
                    SampleGroups = new List<SampleGroup>(),
                    Rule = rule,
                    RuleIndex = index,
                    Tag = check.Item1,
                    Passed = check.Item3,
                    Text = check.Item3 ? item.TextPassed : item.TextFailed,
                    Color = check.Item3 ? item.ColorPassed : item.ColorFailed,
                    Value = new ResultValue { Value = check.Item2, ResultValueType = ResultValueTypes.Value },
                    MeasurementTime = double.NaN
                });
            }
        }

        private static bool Compare(QCItem item, double value, double? lower, double? upper)
        {
            // The one-sided comparisons use the lower limit when it is given, and the upper limit
            // otherwise.
            var single = lower ?? upper;
            // A NaN value fails before any limit is read, so it fails even when a needed limit is
            // missing.
            if (double.IsNaN(value))
            {
                return false;
            }

            // The default case is an inclusive range check: with limits 1 and 2, the value 2.0
            // passes.
            switch (item.Comparison)
            {
                case QCComparison.LessThan:
                    return value < Required(single);
                case QCComparison.GreaterThan:
                    return value > Required(single);
                case QCComparison.GreaterOrEqual:
                    return value >= Required(single);
                case QCComparison.NotBetween:
                case QCComparison.NotInbetween:
                    // Both "not between" forms pass only values strictly outside the limits.
                    return value < Required(lower) || value > Required(upper);
                case QCComparison.LessOrGreaterThan:
                    return value < Required(lower) || value > Required(upper);
                default:
                    return value >= Required(lower) && value <= Required(upper);
            }
        }

        /// <summary>
        /// A missing limit raises a FormulaException, which QualityControl reports on that rule.
        /// </summary>
        private static double Required(double? limit)
        {
            if (!limit.HasValue)
            {
                throw new FormulaException("A limit is missing.");
            }

            return limit.Value;
        }

        /// <summary>
        /// Evaluates a formula of layout variables: "[S1]" the mean of sample S1, "[S1 A1]" its well A1
        /// and "[S1 SET]" each of its wells in turn (one result per well, tagged with the well).
        /// </summary>
        private List<Tuple<string, double>> EvaluateLayoutFormula(Calculation calculation, string formula, List<ResultRow> rows)
        {
            // Only the first SET variable in the formula is expanded; any other bracket name goes
            // to LayoutVariable.
            var set = FormulaEvaluator.GetBracketVariables(formula).FirstOrDefault(v => v.EndsWith(SetMarker, StringComparison.Ordinal));
            var results = new List<Tuple<string, double>>();
            if (set == null)
            {
                // Without a set, there is one result, tagged with the formula text itself.
                var value = FormulaEvaluator.Evaluate(formula, name => LayoutVariable(name, rows));
                results.Add(Tuple.Create(formula, value));
            }
            else
            {
                var sampleName = set.Substring(0, set.Length - SetMarker.Length);
                // The usable rows of the named sample are grouped by well. Each well's mean stands
                // in for the set variable, and the tag puts the well into the formula text, so
                // "[S1 SET] / 2" becomes "[S1 A1] / 2".
                foreach (var well in rows.Where(r => r.Sample != null && r.Sample.Name == sampleName && ResultRows.IsUsable(r)).GroupBy(r => ResultRows.WellKey(r)))
                {
                    var tag = sampleName + " " + ResultRows.WellAddress(well.First().Well);
                    var wellValue = ResultRows.Mean(well.Select(ResultRows.ValueOf));
                    var value = FormulaEvaluator.Evaluate(formula, name => name == set ? wellValue : LayoutVariable(name, rows));
                    results.Add(Tuple.Create(formula.Replace("[" + set + "]", "[" + tag + "]"), value));
                }

                // A sample with no usable wells gives no result at all, so it is an error.
                if (results.Count == 0)
                {
                    throw new FormulaException(string.Format("'{0}' has no enabled values.", sampleName));
                }
            }

            // The results are keyed by formula text, so a later evaluation of the same text
            // replaces the earlier results.
            calculation.Item.CalculatedExpressions[formula] = results.Select(r => r.Item2).ToList();
            return results;
        }

        private static double LayoutVariable(string name, List<ResultRow> rows)
        {
            // The name is first matched as a whole sample name. Failing that, it is split at the
            // last space into sample and well address, so "Blank 1 B2" means sample "Blank 1" at
            // well B2.
            var sampleRows = rows.Where(r => r.Sample != null && r.Sample.Name == name).ToList();
            if (sampleRows.Count == 0)
            {
                var split = name.LastIndexOf(' ');
                if (split > 0)
                {
                    var sample = name.Substring(0, split);
                    var address = name.Substring(split + 1);
                    sampleRows = rows.Where(r => r.Sample != null && r.Sample.Name == sample && ResultRows.WellAddress(r.Well) == address).ToList();
                }
            }

            if (sampleRows.Count == 0)
            {
                throw new FormulaException(string.Format("'{0}' is not a sample or well of the layout.", name));
            }

            // Disabled rows make a name valid but are left out of the mean.
            return ResultRows.Mean(sampleRows.Where(ResultRows.IsUsable).Select(ResultRows.ValueOf));
        }

        /// <summary>
        /// Evaluates the cutoff limit formulas of all limits but the bottom one, and gives each value the order number,
        /// category and color of the highest limit it reaches; a value that reaches none falls in the bottom category.
        /// </summary>
        private void Classification(ClassificationCalculation calculation, ClassificationStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            if (step.CutOffLimits == null || step.CutOffLimits.Count == 0)
            {
                calculation.AddError("CutOffLimits", "Add at least one cutoff limit.");
                return;
            }

            rows = ResultRows.AtWavelength(rows, step.ExcitationWavelength, step.EmissionWavelength).ToList();
            // The bottom limit is the one with the lowest OrderNum; its formula is never
            // evaluated.
            var bottom = step.CutOffLimits.OrderBy(l => l.OrderNum).First();
            foreach (var limit in step.CutOffLimits.OrderBy(l => l.OrderNum).Skip(1))
            {
                try
                {
                    // Each limit's formula is reduced to its first result.
                    calculation.CutoffLimitValues[limit] = this.EvaluateLayoutFormula(calculation, limit.Formula, rows).First().Item2;
                }
                catch (FormulaException e)
                {
                    calculation.AddError("CutOffLimits", string.Format("{0}: {1}", limit.CategoryName, e.Message), Guid.Empty, step.CutOffLimits.IndexOf(limit));
                }
            }

            // Any error, including an earlier one on this calculation, stops the step before rows
            // are classified.
            if (calculation.HasErrors)
            {
                return;
            }

            // Limits are ranked by their evaluated value, not by OrderNum. For example, with Low
            // at 0.5 and High at 1.0, the value 0.7 is Low, 1.2 is High and 0.3 falls into the
            // bottom category.
            var ordered = calculation.CutoffLimitValues.OrderBy(l => l.Value).ToList();
            foreach (var row in ResultRows.InGroups(rows, step.SampleGroups))
            {
                var value = ResultRows.ValueOf(row);
                // A NaN value gets no category: a NaN value, an empty category and color 0.
                var reached = double.IsNaN(value) ? null : ordered.LastOrDefault(l => value >= l.Value).Key ?? bottom;
                var result = ResultRows.Copy<ClassificationResultRow>(row, reached != null ? reached.OrderNum : double.NaN);
                result.Category = reached != null ? reached.CategoryName : string.Empty;
                result.Color = reached != null ? reached.Color : 0;
                calculation.Item.ResultData.Add(result);
            }
        }

        /// <summary>Evaluates the formula for each value, its variables read from their data sources for the same well.</summary>
        private void CustomFormula(Calculation calculation, CustomFormulaStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(step.Formula))
            {
                calculation.AddError("Formula", "The formula is empty.");
                return;
            }

            // Variables are matched by name ignoring case; of duplicate names the first is kept,
            // and a null name becomes the empty key.
            var variables = (step.Variables ?? new List<FormulaVariable>()).GroupBy(v => v.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            // No row is calculated when any variable's data source step counts as removed.
            if (variables.Values.Count(v => this.IsRemoved(calculation, v.DataSourceStep, "Variables")) > 0)
            {
                return;
            }

            foreach (var row in ResultRows.InGroups(rows, step.SampleGroups))
            {
                double value;
                try
                {
                    value = FormulaEvaluator.Evaluate(step.Formula, name =>
                    {
                        FormulaVariable variable;
                        // Names that are not variables resolve as samples or wells over all the
                        // step's input rows, not only the grouped ones.
                        return variables.TryGetValue(name, out variable) ? this.VariableValue(variable, step, row) : LayoutVariable(name, rows);
                    });
                }
                catch (FormulaException e)
                {
                    // The first formula error stops the step; rows already added stay in
                    // ResultData.
                    calculation.AddError("Formula", e.Message);
                    return;
                }

                calculation.Item.ResultData.Add(ResultRows.Copy(row, value));
            }
        }

        private double VariableValue(FormulaVariable variable, CustomFormulaStep step, ResultRow row)
        {
            // Without its own data source, a variable reads the parent step's rows. Only rows at
            // the variable's wavelength and in the same iteration as the row are kept, so kinetic
            // reads pair up per time point.
            var source = variable.DataSourceStep ?? step.Parent;
            var rows = ResultRows.AtWavelength(this.RowsOf(source), variable.ExcitationWavelength, variable.EmissionWavelength)
                .Where(r => r.Iteration == row.Iteration).ToList();
            List<ResultRow> matched;
            // Matching goes in this order: by replicate, then by sample (the row's own sample for
            // the statistic fields), and otherwise by same well.
            if (variable.Replicate != null)
            {
                matched = rows.Where(r => r.Replicate != null && r.Replicate.Id == variable.Replicate.Id).ToList();
            }
            else if (variable.Sample != null || variable.Field == ResultField.Average || variable.Field == ResultField.SD || variable.Field == ResultField.CV)
            {
                var sample = variable.Sample ?? row.Sample;
                matched = rows.Where(r => ResultRows.IsOf(r, sample)).ToList();
            }
            else
            {
                matched = rows.Where(r => ResultRows.WellKey(r) == ResultRows.WellKey(row)).ToList();
                // When the variable names no wavelength and the well has several, the row's own
                // wavelength picks between them.
                if (!variable.ExcitationWavelength.HasValue && !variable.EmissionWavelength.HasValue && matched.Count > 1)
                {
                    matched = matched.Where(r => ResultRows.WavelengthKey(r) == ResultRows.WavelengthKey(row)).ToList();
                }
            }

            if (matched.Count == 0)
            {
                throw new FormulaException(string.Format("'{0}' has no value for well {1}.", variable.Name, ResultRows.WellAddress(row.Well)));
            }

            // A statistics row among the matches is preferred over computing the statistic from
            // the usable values.
            var statistics = matched.OfType<AverageRowSDCVResultRow>().FirstOrDefault();
            var values = matched.Where(ResultRows.IsUsable).Select(ResultRows.ValueOf).ToList();
            switch (variable.Field)
            {
                case ResultField.SD:
                    return statistics != null ? statistics.SD : ResultRows.StandardDeviation(values);
                case ResultField.CV:
                    return statistics != null ? statistics.CV : ResultRows.CoefficientOfVariation(values);
                case ResultField.Average:
                    return statistics != null ? statistics.AVG : ResultRows.Mean(values);
                default:
                    return ResultRows.Mean(values);
            }
        }

        /// <summary>Puts the rows of the chosen steps together.</summary>
        private void Merge(Calculation calculation, MergeDataStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            if (step.Steps == null || step.Steps.Count == 0)
            {
                calculation.AddError("Steps", "Choose the steps to merge.");
                return;
            }

            // Nothing is merged when any chosen step counts as removed.
            if (step.Steps.Count(source => this.IsRemoved(calculation, source, "Steps")) > 0)
            {
                return;
            }

            foreach (var source in step.Steps)
            {
                // Each source step is calculated again. An error-level error stops the merge, and
                // rows of earlier sources already added remain.
                var merged = this.Calculate(source);
                if (merged.Errors.Any(e => e.Severity >= Severity.Error))
                {
                    calculation.AddError("Steps", string.Format("The step '{0}' has errors.", source.Name));
                    return;
                }

                calculation.Item.ResultData.AddRange(merged.Item.ResultData.Select(r => ResultRows.Copy(r, ResultRows.ValueOf(r))));
            }

            // The wavelength info is rebuilt from the merged rows, which can mix the wavelengths
            // of several steps.
            calculation.Item.WavelengthInfo = ResultRows.BuildWavelengthInfo(null, calculation.Item.TechnologyType, calculation.Item.IsSpectral, calculation.Item.ResultData);
        }

        /// <summary>Draws the values of the chosen wells: a line per well over time or wavelength, or a bar per well.</summary>
        private void Graph(GraphCalculation calculation, GraphStep step, List<ResultRow> rows)
        {
            if (!HasSettings(calculation, step))
            {
                return;
            }

            if (step.Wells == null || step.Wells.Count == 0)
            {
                calculation.AddError("Wells", "Choose the wells to draw.");
                return;
            }

            // A well is chosen when its id matches a non-empty chosen id, or when its X and Y
            // location match.
            rows = ResultRows.AtWavelength(rows, step.ExcitationWavelength, step.EmissionWavelength)
                .Where(r => r.Well != null && step.Wells.Any(w => (w.Id != Guid.Empty && w.Id == r.Well.Id) || (w.WellLocationX == r.Well.WellLocationX && w.WellLocationY == r.Well.WellLocationY)))
                .ToList();
            // More than one iteration makes a kinetic line graph, and one iteration with several
            // wavelengths makes a spectral line graph. Otherwise there is one bar per well.
            var kinetic = rows.Select(r => r.Iteration).Distinct().Count() > 1;
            var spectral = !kinetic && rows.Select(ResultRows.WavelengthKey).Distinct().Count() > 1;
            var data = calculation.GraphData;
            data.GraphType = kinetic || spectral ? GraphCalculationType.Line : GraphCalculationType.Bar;
            data.Title = step.GraphTitle;
            data.XTitle = step.XTitle;
            data.YTitle = step.YTitle;
            var seriesId = 0;
            // In kinetic mode each well and wavelength pair is its own series, so each wavelength
            // gets a separate line.
            foreach (var well in rows.GroupBy(r => ResultRows.WellKey(r) + (kinetic ? "|" + ResultRows.WavelengthKey(r) : string.Empty)))
            {
                var first = well.First();
                var series = new GraphSeries { Name = ResultRows.WellAddress(first.Well) + (first.Sample != null ? " " + first.Sample.Name : string.Empty) };
                foreach (var row in well.Where(ResultRows.IsUsable).OrderBy(r => r.Iteration).ThenBy(r => r.ExcitationWavelength).ThenBy(r => r.EmissionWavelength))
                {
                    // Kinetic X is the measurement time divided by 1000, or the iteration when the
                    // time is NaN. Spectral X is the emission wavelength when it is set and all
                    // rows share one excitation wavelength, and the excitation wavelength
                    // otherwise. Bars use the series index.
                    var x = kinetic ? (double.IsNaN(row.MeasurementTime) ? row.Iteration : row.MeasurementTime / 1000.0)
                        : spectral ? (row.EmissionWavelength != 0 && rows.Select(r => r.ExcitationWavelength).Distinct().Count() == 1 ? row.EmissionWavelength : row.ExcitationWavelength)
                        : seriesId;
                    series.Points.Add(new ChartDataModel { SeriesId = seriesId, XValue = x, YValue = ResultRows.ValueOf(row) });
                }

                data.Series.Add(series);
                seriesId++;
                // All rows of the well go into ResultData, including those the graph leaves out as
                // unusable.
                calculation.Item.ResultData.AddRange(well.Select(r => ResultRows.Copy(r, ResultRows.ValueOf(r))));
            }
        }
    }
}
