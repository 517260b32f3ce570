namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>
    /// The result calculation engine behind the session facade: calculates the result tree of a
    /// session from its raw values and plate layout, keeps the user's disabled results, builds the
    /// summary and keeps the saved standard curves and K factors in a file of the data folder.
    /// </summary>
    public class ResultCalculationEngine
    {
        /// <summary>The name of the file of saved curves and K factors in the data folder.</summary>
        public const string CurveFileName = "Curves.xml";

        private readonly string dataFolder;

        private readonly object sync = new object();

        private readonly Dictionary<Guid, ResultTree> lastTrees = new Dictionary<Guid, ResultTree>();

        private readonly Dictionary<Guid, HashSet<Guid>> disabledIds = new Dictionary<Guid, HashSet<Guid>>();

        /// <summary>Initializes a new instance of the <see cref="ResultCalculationEngine"/> class.</summary>
        /// <param name="dataFolder">The folder of the saved-curves and K-factor file.</param>
        public ResultCalculationEngine(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        #region Results

        /// <summary>
        /// Calculates the results of the session: one tree per protocol step with measured values, a node per
        /// result step under it. Every step is calculated from the current data; with
        /// <paramref name="bypassCalculation"/> the last tree of the session is returned when there is one,
        /// without the steps removed since.
        /// </summary>
        public IResultTree Calculate(Session session, Guid requester, bool forceFullRecalculation, bool bypassCalculation)
        {
            lock (this.sync)
            {
                ResultTree tree;
                if (bypassCalculation && this.lastTrees.TryGetValue(session.Id, out tree))
                {
                    // A step removed since (the module bypasses the calculation when a removal changes no other step) leaves with its branch.
                    var steps = new HashSet<Guid>(session.Protocol.Steps.Select(s => s.Id));
                    Prune(tree.Roots, steps);
                    return tree;
                }

                var context = new ResultCalculationContext(session, this.DisabledIdsOf(session));
                tree = new ResultTree();
                var measured = new HashSet<Guid>((session.MeasurementValues ?? new List<MeasurementData>()).Select(v => v.StepID));
                foreach (var step in session.Protocol.ProtocolSteps.Where(s => measured.Contains(s.Id)))
                {
                    tree.Roots.Add(this.BuildNode(session, context, step));
                }

                this.lastTrees[session.Id] = tree;
                return tree;
            }
        }

        /// <summary>Returns the steps whose results change with the requester's: the requester, the steps under it and the steps that take it as a data source; every step for an empty requester.</summary>
        public IEnumerable<Guid> GetItemsToRecalculate(Session session, Guid requester)
        {
            if (requester == Guid.Empty)
            {
                return session.Protocol.Steps.Select(s => s.Id).ToList();
            }

            return Dependents(session, requester, true).ToList();
        }

        /// <summary>
        /// Marks results disabled or enabled: a raw value keeps its mark on the session's measured
        /// value (saved with the session), a calculated row (statistics, reductions) with this engine.
        /// Returns the identifiers whose mark changed.
        /// </summary>
        public object SetResultDisable(Session session, List<Guid> resultIds, bool disabled)
        {
            lock (this.sync)
            {
                var changed = new List<Guid>();
                var marks = this.DisabledIdsOf(session);
                foreach (var id in resultIds ?? new List<Guid>())
                {
                    var values = session.MeasurementValues.Where(v => v.ResultId == id).ToList();
                    if (values.Count > 0)
                    {
                        if (values.Any(v => v.Disabled != disabled))
                        {
                            values.ForEach(v => v.Disabled = disabled);
                            changed.Add(id);
                        }
                    }
                    else if (disabled ? marks.Add(id) : marks.Remove(id))
                    {
                        changed.Add(id);
                    }
                }

                if (changed.Count > 0)
                {
                    session.IsDirty = true;
                }

                return changed;
            }
        }

        /// <summary>Returns whether removing the step changes the results of steps outside its own branch (steps that take it as a data source).</summary>
        public bool StepRemoveNeedsRecalculation(Session session, Guid stepId)
        {
            var branch = Dependents(session, stepId, false);
            return Dependents(session, stepId, true).Any(id => !branch.Contains(id));
        }

        #endregion

        #region Summary

        /// <summary>
        /// Builds the summary of a result tree: one grid of every well with a column per step, and per
        /// standard curve sample group, dose response step and quality control step an item of its own.
        /// </summary>
        public SummaryResponse GetSummary(Session session, IResultTree resultTree)
        {
            return ResultSummaryBuilder.Build(session, resultTree as ResultTree);
        }

        #endregion

        #region Saved curves and K factors

        /// <summary>Saves a standard curve to the curve library, replacing a curve with the same identifier.</summary>
        public void SaveCurve(Curve curve)
        {
            lock (this.sync)
            {
                var library = this.ReadLibrary();
                if (curve.Id == Guid.Empty)
                {
                    curve.Id = Guid.NewGuid();
                }

                if (curve.CreationDate == default(DateTime))
                {
                    curve.CreationDate = DateTime.UtcNow;
                }

                library.Curves.RemoveAll(c => c.Id == curve.Id);
                library.Curves.Add(curve);
                this.WriteLibrary(library);
            }
        }

        /// <summary>Returns the saved curves measured with the technology on the instrument model (or saved for any model).</summary>
        public IEnumerable<Curve> GetCompatibleCurves(MeasurementSuperTechnologyType technologyType, InstrumentType instrumentType)
        {
            lock (this.sync)
            {
                return this.ReadLibrary().Curves
                    .Where(c => c.MeasurementTechnologyType == (int)technologyType)
                    .Where(c => instrumentType == null || c.InstrumentTypeId == Guid.Empty || c.InstrumentTypeId == instrumentType.Id)
                    .OrderBy(c => c.Name)
                    .ToList();
            }
        }

        /// <summary>Returns the K factors of path length correction: those of the file, or water's when the file has none.</summary>
        public IEnumerable<KFactor> GetKFactors()
        {
            lock (this.sync)
            {
                var factors = this.ReadLibrary().KFactors;
                if (factors.Count == 0)
                {
                    factors.Add(new KFactor { Id = new Guid("5f0e3c1a-7d1b-4c57-9a51-0d6c3f0b2a11"), Name = "Water", Description = "Water, 977 nm - 900 nm", Value = 0.18 });
                }

                return factors;
            }
        }

        #endregion

        #region Private

        /// <summary>Returns the steps that calculate from the step: under it and, with <paramref name="withDataSources"/>, those that take it (or a step under it) as a data source.</summary>
        private static HashSet<Guid> Dependents(Session session, Guid stepId, bool withDataSources)
        {
            var found = new HashSet<Guid> { stepId };
            var steps = session.Protocol.Steps.ToList();
            bool added;
            do
            {
                added = false;
                foreach (var step in steps.Where(s => !found.Contains(s.Id)))
                {
                    var sources = new List<Step> { step.Parent };
                    if (withDataSources)
                    {
                        sources.AddRange(DataSources(step));
                    }

                    if (sources.Any(s => s != null && found.Contains(s.Id)))
                    {
                        found.Add(step.Id);
                        added = true;
                    }
                }
            }
            while (added);
            return found;
        }

        private static void Prune(List<ResultTreeNode> nodes, HashSet<Guid> steps)
        {
            nodes.RemoveAll(n => !steps.Contains(n.Step.Id));
            nodes.ForEach(n => Prune(n.Children, steps));
        }

        private static IEnumerable<Step> DataSources(Step step)
        {
            var basic = step as BasicCalculationStep;
            if (basic != null)
            {
                return new[] { basic.DataSourceA, basic.DataSourceB };
            }

            var merge = step as MergeDataStep;
            if (merge != null)
            {
                return merge.Steps ?? new List<Step>();
            }

            var formula = step as CustomFormulaStep;
            if (formula != null)
            {
                return (formula.Variables ?? new List<FormulaVariable>()).Select(v => v.DataSourceStep);
            }

            return new Step[0];
        }

        private ResultTreeNode BuildNode(Session session, ResultCalculationContext context, Step step)
        {
            var node = new ResultTreeNode(step, context.Calculate(step));
            foreach (var child in session.Protocol.ResultSteps.Where(s => s.Parent != null && s.Parent.Id == step.Id).OrderBy(s => s.OrderNumber))
            {
                node.Children.Add(this.BuildNode(session, context, child));
            }

            return node;
        }

        private HashSet<Guid> DisabledIdsOf(Session session)
        {
            HashSet<Guid> marks;
            if (!this.disabledIds.TryGetValue(session.Id, out marks))
            {
                marks = new HashSet<Guid>();
                this.disabledIds[session.Id] = marks;
            }

            return marks;
        }

        private CurveLibrary ReadLibrary()
        {
            var path = Path.Combine(this.dataFolder, CurveFileName);
            if (!File.Exists(path))
            {
                return new CurveLibrary();
            }

            using (var stream = File.OpenRead(path))
            {
                return (CurveLibrary)new XmlSerializer(typeof(CurveLibrary)).Deserialize(stream);
            }
        }

        private void WriteLibrary(CurveLibrary library)
        {
            Directory.CreateDirectory(this.dataFolder);
            using (var stream = File.Create(Path.Combine(this.dataFolder, CurveFileName)))
            {
                new XmlSerializer(typeof(CurveLibrary)).Serialize(stream, library);
            }
        }

        #endregion
    }

    /// <summary>The saved standard curves and K factors, as kept in the curve file.</summary>
    public class CurveLibrary
    {
        /// <summary>Initializes a new instance of the <see cref="CurveLibrary"/> class.</summary>
        public CurveLibrary()
        {
            this.Curves = new List<Curve>();
            this.KFactors = new List<KFactor>();
        }

        /// <summary>Gets or sets the saved curves.</summary>
        public List<Curve> Curves { get; set; }

        /// <summary>Gets or sets the K factors.</summary>
        public List<KFactor> KFactors { get; set; }
    }
}
