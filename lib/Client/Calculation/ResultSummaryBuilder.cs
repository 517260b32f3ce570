/*
 * Turns a calculated result tree into the summary tab's content. Build flattens the tree into a
 * node list, parents before children, and sends each node that has a calculation down one path by
 * step type. Standard curve, dose response and quality control steps each get their own summary
 * items. Every other step adds a column to one shared grid, and rows from different steps that
 * describe the same well value meet in the same grid row. The grid and each step's items are added
 * to the response only when they hold something.
 */
namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>Builds the summary the summary tab shows from a calculated result tree.</summary>
    public static class ResultSummaryBuilder
    {
        /// <summary>
        /// These field names are the keys of the column tuples (field, header) and also the keys of
        /// each row's cell dictionary, so the two must match.
        /// </summary>
        private const string PlateField = "Plate";
        private const string WellField = "Well";
        private const string SampleField = "Sample";
        private const string TypeField = "SampleType";

        /// <summary>
        /// Returns the summary: one grid of every well (a column per step with rows of its own wells),
        /// and per step an item for each standard curve sample group, dose response and quality control.
        /// </summary>
        public static SummaryResponse Build(Session session, ResultTree tree)
        {
            var response = new SummaryResponse();
            // A null tree gives an empty response rather than an error.
            if (tree == null)
            {
                return response;
            }

            var nodes = new List<ResultTreeNode>();
            // Collect walks depth first, so grid columns appear in tree order with a parent's step
            // before its children's.
            tree.Roots.ForEach(root => Collect(root, nodes));
            var grid = new SummaryItem { Name = "Results", Type = SummaryItemType.DynamicGrid, Handle = new SummaryItemHandle { StepId = Guid.Empty, Index = 0 } };
            grid.FixedColumns.Add(Tuple.Create(PlateField, "Plate"));
            grid.FixedColumns.Add(Tuple.Create(WellField, "Well"));
            grid.FixedColumns.Add(Tuple.Create(SampleField, "Sample"));
            grid.FixedColumns.Add(Tuple.Create(TypeField, "Type"));
            // Grid rows are keyed by AddGridColumn's well value key, so every step writes its
            // cells into the dictionary of the matching row.
            var rows = new Dictionary<string, IDictionary<string, SummaryCell>>();
            // Nodes without a calculation add nothing.
            foreach (var node in nodes.Where(n => n.Calculation != null))
            {
                var type = node.Step.Type;
                var stepSummary = new StepSummary();
                if (type == StepType.ResultStandardCurve)
                {
                    AddCurveItems(stepSummary, node, (IStandardCurveCalculation)node.Calculation);
                }
                else if (type == StepType.ResultDoseResponse)
                {
                    AddDoseResponseItem(stepSummary, node, (IDoseResponseCalculation)node.Calculation);
                }
                else if (type == StepType.ResultQualityControl)
                {
                    AddQualityControlItem(stepSummary, node);
                }
                else
                {
                    AddGridColumn(grid, rows, node);
                }

                // Steps whose helpers returned early or skipped every group leave no empty entry
                // in the response.
                if (stepSummary.Items.Count > 0)
                {
                    response.Steps.Add(stepSummary);
                }
            }

            grid.Rows = rows.Values.ToList();
            // With no plain result step there is no column beyond the fixed ones, so the grid is
            // left out.
            if (grid.StepColumns.Count > 0)
            {
                response.Replicates.Add(grid);
            }

            return response;
        }

        private static void Collect(ResultTreeNode node, List<ResultTreeNode> nodes)
        {
            nodes.Add(node);
            node.Children.ForEach(child => Collect(child, nodes));
        }

        private static void AddGridColumn(SummaryItem grid, Dictionary<string, IDictionary<string, SummaryCell>> rows, ResultTreeNode node)
        {
            // The "N" format gives the step id as 32 hex digits without hyphens, which makes a
            // unique cell key per step.
            var field = node.Step.Id.ToString("N");
            grid.StepColumns.Add(Tuple.Create(field, node.Step.Name));
            foreach (var row in node.Calculation.Item.ResultData)
            {
                // The key adds the sample id to the well, point, iteration and wavelength parts,
                // so two samples sharing a well stay on separate rows.
                var key = ResultRows.WellKey(row) + "|" + (row.Sample != null ? row.Sample.Id : Guid.Empty) + "|" + row.Iteration + "|" + ResultRows.WavelengthKey(row);
                IDictionary<string, SummaryCell> cells;
                if (!rows.TryGetValue(key, out cells))
                {
                    // Only the first step to reach a key fills the fixed cells. A placeholder well
                    // with an empty id, which BuildRawRows makes when the layout has no matching
                    // well, shows no address.
                    cells = new Dictionary<string, SummaryCell>
                    {
                        { PlateField, new SummaryCell(row.Plate != null ? row.Plate.Name : string.Empty) },
                        { WellField, new SummaryCell(row.Well != null && row.Well.Id != Guid.Empty ? ResultRows.WellAddress(row.Well) : string.Empty) },
                        { SampleField, new SummaryCell(row.Sample != null ? row.Sample.Name : string.Empty) },
                        { TypeField, new SummaryCell(row.Sample != null ? row.Sample.SampleType.GetLocalizedSampleType() : string.Empty) }
                    };
                    rows[key] = cells;
                }

                var classified = row as ClassificationResultRow;
                // Disabled rows show an empty cell, classification rows show their category, and
                // other rows show their number, which is NaN when the row has no value.
                cells[field] = new SummaryCell(row.Disabled ? (object)string.Empty : classified != null ? (object)classified.Category : ResultRows.ValueOf(row));
            }
        }

        private static void AddCurveItems(StepSummary stepSummary, ResultTreeNode node, IStandardCurveCalculation calculation)
        {
            var step = node.Step as StandardCurveStep;
            var index = 0;
            // A step that is not a StandardCurveStep has no groups, so it adds no items.
            foreach (var group in step != null ? step.SampleGroups : new List<SampleGroup>())
            {
                // Groups that have no fitted curve get no item.
                if (!calculation.CurveFits.ContainsKey(group.Id))
                {
                    continue;
                }

                // Index grows only for groups that get an item, so handles count 0, 1, 2… over the
                // items actually shown.
                var item = new StandardCurveSummaryItem
                {
                    Name = node.Step.Name + " - " + group.Name,
                    Type = SummaryItemType.StandardCurve,
                    Handle = new SummaryItemHandle { StepId = node.Step.Id, Index = index++ },
                    SampleGroupId = group.Id,
                    StandardCurve = calculation
                };
                item.FixedColumns.Add(Tuple.Create(SampleField, "Sample"));
                item.FixedColumns.Add(Tuple.Create(WellField, "Well"));
                item.StepColumns.Add(Tuple.Create("Value", "Value"));
                item.StepColumns.Add(Tuple.Create("Concentration", "Concentration"));
                List<CurveFitResultRow> targets;
                // Average rows are left out, so the table lists the individual replicates. A group
                // with no target rows still gets an item with an empty table.
                foreach (var row in (calculation.TargetRows.TryGetValue(group.Id, out targets) ? targets : new List<CurveFitResultRow>()).Where(r => r.RowType != CurveFitRowType.Average))
                {
                    item.Rows.Add(new Dictionary<string, SummaryCell>
                    {
                        { SampleField, new SummaryCell(row.Sample.Name) },
                        { WellField, new SummaryCell(ResultRows.WellAddress(row.Well)) },
                        { "Value", new SummaryCell(row.ParentValue) },
                        { "Concentration", new SummaryCell(row.FittedConcentration) }
                    });
                }

                stepSummary.Items.Add(item);
            }
        }

        private static void AddDoseResponseItem(StepSummary stepSummary, ResultTreeNode node, IDoseResponseCalculation calculation)
        {
            // With no fitted curve there is nothing to report, so no item is added.
            if (calculation.CurveFits.Count == 0)
            {
                return;
            }

            var item = new DoseResponseSummaryItem
            {
                Name = node.Step.Name,
                Type = SummaryItemType.DoseResponse,
                Handle = new SummaryItemHandle { StepId = node.Step.Id, Index = 0 },
                DoseResponse = calculation
            };
            item.FixedColumns.Add(Tuple.Create("SampleGroup", "Sample group"));
            item.StepColumns.Add(Tuple.Create("EDLevel", "ED level"));
            item.StepColumns.Add(Tuple.Create("Dose", "Dose"));
            // Target rows of every key are flattened into one table. An EDLevel of 50 shows as
            // "ED50", and a dose without a value shows as NaN.
            foreach (var row in calculation.TargetRows.SelectMany(t => t.Value))
            {
                item.Rows.Add(new Dictionary<string, SummaryCell>
                {
                    { "SampleGroup", new SummaryCell(row.SampleGroup) },
                    { "EDLevel", new SummaryCell("ED" + row.EDLevel) },
                    { "Dose", new SummaryCell(ResultRows.ValueOf(row)) }
                });
            }

            stepSummary.Items.Add(item);
        }

        private static void AddQualityControlItem(StepSummary stepSummary, ResultTreeNode node)
        {
            var rows = node.Calculation.Item.ResultData.OfType<QualityControlResultRow>().ToList();
            if (rows.Count == 0)
            {
                return;
            }

            var item = new SummaryItem
            {
                Name = node.Step.Name,
                Type = SummaryItemType.QCCurve,
                Handle = new SummaryItemHandle { StepId = node.Step.Id, Index = 0 }
            };
            item.StepColumns.Add(Tuple.Create("Rule", "Rule"));
            item.StepColumns.Add(Tuple.Create("Result", "Result"));
            // Each rule index becomes one row, however many result rows it has.
            foreach (var rule in rows.GroupBy(r => r.RuleIndex))
            {
                var passed = rule.All(r => r.Passed);
                // The verdict row is the first failing row when any row failed, otherwise the
                // first row. For rows that pass, fail and pass, the second one gives the rule name
                // and text.
                var verdict = rule.First(r => r.Passed == passed);
                item.Rows.Add(new Dictionary<string, SummaryCell>
                {
                    { "Rule", new SummaryCell(verdict.Rule) },
                    { "Result", new SummaryCell(verdict.Text ?? (passed ? "Passed" : "Failed")) }
                });
            }

            stepSummary.Items.Add(item);
        }
    }
}
