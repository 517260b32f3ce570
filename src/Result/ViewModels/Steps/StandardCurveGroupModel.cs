/*
 * Specializes a curve-fit group for standard-curve steps. Target rows are split into replicate
 * rows, which are returned, average rows, which are exposed read-only, and replicates of unknown
 * or repeated samples with finite values. Each filter call rebuilds the private lists, so they
 * hold only the latest call's rows. Reset and Reload re-announce the axis label after the base
 * work. The save command turns the usable standards into curve points and hands them to
 * subscribers of the save request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using SessionModuleResource = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class StandardCurveGroupModel : CurveFitGroupLayoutModel<StandardCurveStepViewModel, StandardCurveStep, CurveFitResultRow>
    {
        /// <summary>
        /// Backing list for ResultAverages; it is cleared and refilled by every GetFilteredResults
        /// call.
        /// </summary>
        private readonly List<CurveFitResultRow> _resultAverages;

        /// <summary>
        /// Replicate rows of unknown or repeated samples whose fitted concentration and parent
        /// value are both finite, rebuilt with each filter call.
        /// </summary>
        private readonly List<CurveFitResultRow> _validUnknowns;

        public StandardCurveGroupModel(StandardCurveStepViewModel ownerModele, Action<List<Guid>,bool> disableAction, IAuthorization authorization)
            : base(ownerModele,disableAction,authorization)
        {
            _resultAverages = new List<CurveFitResultRow>();
            _validUnknowns = new List<CurveFitResultRow>();
            // Initial wrapper, so the property is not null before the first filter call.
            ResultAverages = new ReadOnlyCollection<CurveFitResultRow>(_resultAverages);
            SaveCurveCommand = new RelayCommand(SaveCurve);
        }

        /// <summary>
        /// The point list is null when Standards is null or when any enabled, unsaturated standard
        /// has a NaN or infinite value.
        /// </summary>
        public event EventHandler<List<CurvePoint>> SaveCurveRequest;

        /// <summary>
        /// Results with Average Values
        /// </summary>
        public ReadOnlyCollection<CurveFitResultRow> ResultAverages { get; private set; }

        public RelayCommand SaveCurveCommand { get; private set; }

        public string XAxisLabel
        {
            get
            {
                // Plain concatenation of the resource text and StandardUnit; no separator is added
                // here.
                return SessionModuleResource.Concentration + StandardUnit;
            }
        }

        public override void Reset(SampleGroup sampleGroup, Session session, ICurveFit curveFits, IGraphData graphData,CurveFitGraphSetting settings, List<CurveFitResultRow> standardRows,List<CurveFitResultRow> targetRows,List<ValidationError> errors)
        {
            base.Reset(sampleGroup,session,curveFits,graphData, settings,standardRows, targetRows, errors);
            // Raised after the base reset, so bindings read the label against the state the base
            // has just set.
            OnPropertyChanged(() => XAxisLabel);
        }

        protected override void Reload(ICurveFit curveFits, IGraphData graphData, CurveFitGraphSetting settings, List<CurveFitResultRow> standardRows)
        {
            base.Reload(curveFits, graphData, settings, standardRows);
            OnPropertyChanged(() => XAxisLabel);
        }

        protected override List<CurveFitResultRow> GetFilteredResults(List<CurveFitResultRow> targetRows)
        {
            _resultAverages.Clear();
            _validUnknowns.Clear();
            var rows = new List<CurveFitResultRow>();
            if (targetRows != null)
            {
                // OrderBy is stable, so rows sharing a sample name keep their input order; a row
                // with a null Sample would throw here.
                rows.AddRange(targetRows.Where(r => r.RowType == CurveFitRowType.Reps).OrderBy(s => s.Sample.Name));
                _resultAverages.AddRange(targetRows.Where(r => r.RowType == CurveFitRowType.Average).OrderBy(s => s.Sample.Name));

                // Unlike GetValidResults, this filter keeps disabled and saturated rows.
                _validUnknowns.AddRange(rows.Where(r => (r.Sample.SampleType == SampleType.Unknown || r.Sample.SampleType == SampleType.RepeatedSample) && !double.IsNaN(r.FittedConcentration) &&
                                                        !double.IsInfinity(r.FittedConcentration) && !double.IsNaN(r.ParentValue) && !double.IsInfinity(r.ParentValue)));
            }
            // A new wrapper over the refilled list, so views bound to the property read it again.
            ResultAverages = new ReadOnlyCollection<CurveFitResultRow>(_resultAverages);
            OnCollectionChanged(ResultAverages);
            OnPropertyChanged(() => ResultAverages);

            return rows;
        }

        protected override List<CurveFitResultRow> GetValidResults(List<CurveFitResultRow> targetRows)
        {
            var valid = new List<CurveFitResultRow>();
            if (targetRows != null)
            {
                // Example: an unknown Reps row with fitted concentration 12.5 and parent value 0.8
                // that is neither disabled nor saturated is kept. The same row with parent value
                // NaN or Saturated true is dropped. Null input gives an empty list.
                valid.AddRange(targetRows.Where(r => r.RowType == CurveFitRowType.Reps && (r.Sample.SampleType == SampleType.Unknown || r.Sample.SampleType == SampleType.RepeatedSample)
                                                     && r.Disabled == false && r.Saturated == false && !double.IsNaN(r.FittedConcentration) && !double.IsInfinity(r.FittedConcentration)
                                                     && !double.IsNaN(r.ParentValue) && !double.IsInfinity(r.ParentValue)));
            }
            return valid;
        }

        private static List<CurvePoint> CreateCurvePoints(IEnumerable<CurveFitResultRow> standardReplicateRows)
        {
            if (standardReplicateRows == null)
            {
                return null;
            }
            var curvePoints = new List<CurvePoint>();
            // Disabled or saturated standards are skipped without voiding the curve, and an empty
            // input yields an empty list rather than null.
            foreach (var standardReplicateRow in standardReplicateRows.Where(r => r.Disabled == false && r.Saturated == false))
            {
                if (double.IsNaN(standardReplicateRow.Concentration) == false && double.IsNaN(standardReplicateRow.ParentValue) == false &&
                    double.IsInfinity(standardReplicateRow.Concentration) == false && double.IsInfinity(standardReplicateRow.ParentValue) == false)
                {
                    // Each point gets a fresh Guid. Convert.ToDecimal throws OverflowException for
                    // doubles beyond decimal range, such as 1e30.
                    curvePoints.Add(new CurvePoint { Id = Guid.NewGuid(), Name = standardReplicateRow.Sample.Name, XUnit = standardReplicateRow.Sample.Unit, XValue = Convert.ToDecimal(standardReplicateRow.Concentration), YValue = Convert.ToDecimal(standardReplicateRow.ParentValue) });
                }
                else
                {
                    // One NaN or infinite concentration or response among the usable standards voids the whole
                    // curve, so the handler receives null rather than a partial point set.
                    return null;
                }
            }
            return curvePoints;
        }

        private void SaveCurve(object parameter)
        {
            // The handler is copied locally so an unsubscribe between the check and the call
            // cannot cause a null invocation. With no subscriber, no points are built.
            var handler = SaveCurveRequest;
            if (handler != null)
            {
                handler(this, CreateCurvePoints(Standards));
            }
        }
    }
}
