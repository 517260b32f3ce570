/*
 * Holds the measurement points for one well in a multipoint read and keeps three views of them in
 * step: the raw result list, a result builder and a grid of point values. SetResults replaces the
 * well's points, AddResults appends a batch, and ClearResults empties everything. A private lock
 * guards the list, the builder and the grid together. AvgValue is the rounded mean of the enabled
 * points, or 0 when there are none. State flags are derived from the stored results, and change
 * notifications for them are raised after each update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.WellGrid;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well
{
    public class MultipointResultWellViewModel : ResultWellViewModel
    {
        #region Fields

        /// <summary>
        /// Serialises changes to _results, ResultBuilder and ResultWellGrid, so readers never see
        /// the three out of step.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Holds every matching point for this well, disabled ones included; only the grid and
        /// AvgValue leave disabled points out.
        /// </summary>
        protected List<Models.Result> _results;
        private Platform.Domain.PlateTemplate _plateTemplate;

        #endregion

        #region Constructor

        /// <summary>
        /// The plate template is required; the grid is given the container as a
        /// MultipointResultPlateViewModel, or null if the container is some other type.
        /// </summary>
        public MultipointResultWellViewModel(ISelectable container, Platform.Domain.PlateTemplate plateTemplate, global::Brimerel.MIP.UI.SessionModule.Layout.Model.Well well, int index, Guid viewId, int wellDiameterPointCount)
                : base(WellResultType.Other, container, well, index, viewId)
        {
            if (plateTemplate == null)
            {
                throw new ArgumentNullException("plateTemplate");
            }

            _results = new List<Models.Result>();
            _plateTemplate = plateTemplate;
            ResultWellGrid = new ResultWellGridViewModel(container as MultipointResultPlateViewModel, this, viewId, wellDiameterPointCount);
        }

        public MultipointResultWellViewModel(ResultPlateViewModel resultPlate, Platform.Domain.PlateTemplate plateTemplate, int index, int column, int row, Guid viewId, int wellDiameterPointCount)
                : base(WellResultType.Other, resultPlate, index, column, row, viewId)
        {
            if (plateTemplate == null)
            {
                throw new ArgumentNullException("plateTemplate");
            }

            _results = new List<Models.Result>();
            _plateTemplate = plateTemplate;
            ResultWellGrid = new ResultWellGridViewModel(resultPlate as MultipointResultPlateViewModel, this, viewId, wellDiameterPointCount);
        }
        #endregion

        #region Properties

        public ResultWellGridViewModel ResultWellGrid { get; private set; }

        /// <summary>
        /// A well with no results reports not disabled; it is disabled only when it has at least
        /// one point and every point is disabled.
        /// </summary>
        public override bool IsDisabled
        {
            get
            {
                return _results.Any() && _results.All(r => r.IsDisabled);
            }
        }

        public override bool IsSaturated
        {
            get
            {
                return _results.Any(r => r.IsSaturated);
            }
        }

        public double AvgValue
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public bool IsResultWellGridVisible
        {
            get
            {
                return _results.Any();
            }
        }

        public override bool IsTooltipVisible
        {
            get
            {
                return IsResultWellGridVisible;
            }
        }

        /// <summary>
        /// AsReadOnly wraps the live list instead of copying it, so the view reflects later changes
        /// made under the lock.
        /// </summary>
        internal IEnumerable<Models.Result> Results
        {
            get
            {
                return _results.AsReadOnly();
            }
        }

        internal Platform.Domain.PlateTemplate PlateTemplate
        {
            get
            {
                return _plateTemplate;
            }
        }

        #endregion

        #region Methods

        public override void ClearResults(bool notFromDialogs = false)
        {
            // Clearing runs synchronously through the dispatcher, presumably on the UI thread,
            // before the base clear and the notifications.
            DispatcherHelper.ExecuteNow(() =>
                {
                    lock (_lock)
                    {
                        _results.Clear();
                        ResultBuilder.ClearResults();
                        // The grid gets an empty list rather than being left with stale point
                        // values.
                        ResultWellGrid.UpdateValues(new List<Models.Result>());
                    }
                });

            base.ClearResults(notFromDialogs);
            OnPropertyChanged(() => IsDisabled);
            OnPropertyChanged(() => IsSaturated);
        }

        /// <summary>
        /// Static form of SetResults: the well and the grid it updates are passed in separately,
        /// and the instance SetResults passes its own ResultWellGrid.
        /// </summary>
        internal static void SetResults(MultipointResultWellViewModel well, ResultWellGridViewModel wellGrid, IEnumerable<Models.Result> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            // Keeps only results whose X matches Column and Y matches Row and that have a
            // measurement value. For example, points 1.0 and 3.0 enabled plus 5.0 disabled at this
            // well's position give AvgValue 2.0 before rounding; all three are stored, but the
            // grid gets two.
            var measurementResults = results.Where(r => r.WellCoordinate.X == well.Column && r.WellCoordinate.Y == well.Row && r.MeasurementValue != null).ToList();

            var enabledResults = measurementResults.Where(r => !r.IsDisabled).ToList();
            // AvgValue is set outside the lock, before the stored list is replaced.
            well.AvgValue = enabledResults.Any()
                                ? ValueFormat.GetRoundedValue(enabledResults.Average(r => Convert.ToDouble(r.MeasurementValue.Data)), well.NumberFormat, well.NumberFormatType)
                                : 0d;

            lock (well._lock)
            {
                // Replaces the stored points: both the list and the builder are cleared before the
                // new set is added.
                well._results.Clear();
                well._results.AddRange(measurementResults);
                well.ResultBuilder.ClearResults();
                // Formatting is pushed to the builder before adding results, so the new points
                // pick up the well's current number format.
                well.ResultBuilder.UpdateNumberFormatting(well.NumberFormat, well.NumberFormatType);
                well.ResultBuilder.AddResults(measurementResults);
                wellGrid.UpdateValues(enabledResults);
            }

            // Notifications are raised after the lock is released, so handlers that read the state
            // do not run while it is held.
            well.OnPropertyChanged(() => well.IsResultWellGridVisible);
            well.OnPropertyChanged(() => well.IsTooltipVisible);
            well.OnPropertyChanged(() => well.IsDisabled);
            well.OnPropertyChanged(() => well.IsSaturated);
        }

        internal void SetResults(IEnumerable<Models.Result> results)
        {
            SetResults(this, ResultWellGrid, results);
        }

        internal void AddResults(IEnumerable<Models.Result> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            var measurementResults = results.Where(r => r.WellCoordinate.X == Column && r.WellCoordinate.Y == Row && r.MeasurementValue != null).ToList();

            // A batch with no points for this well changes nothing and raises no notifications.
            if (!measurementResults.Any())
            {
                return;
            }

            List<Models.Result> allEnabledResults;
            lock (_lock)
            {
                _results.AddRange(measurementResults);
                ResultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
                ResultBuilder.AddResults(measurementResults);
                // This snapshot of enabled points is taken inside the lock, so the average cannot
                // mix in a concurrent change. For example, held points 2.0 and 4.0 plus a new 6.0,
                // all enabled, average to 4.0 before rounding.
                allEnabledResults = _results.Where(r => !r.IsDisabled).ToList();
            }

            // Only this batch's enabled points go to the grid, because AddValues appends to what
            // the grid already shows.
            var enabledResults = measurementResults.Where(r => !r.IsDisabled).ToList();
            // The average covers all enabled points held by the well, including this batch.
            AvgValue = allEnabledResults.Any()
                           ? GetRoundedValue(allEnabledResults.Average(r => Convert.ToDouble(r.MeasurementValue.Data)))
                           : 0d;

            lock (_lock)
            {
                ResultWellGrid.AddValues(enabledResults);
            }

            OnPropertyChanged(() => IsResultWellGridVisible);
            OnPropertyChanged(() => IsTooltipVisible);
            OnPropertyChanged(() => IsDisabled);
            OnPropertyChanged(() => IsSaturated);
        }

        /// <summary>
        /// The owned grid is disposed only on an explicit dispose and only once; the base cleanup
        /// always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (ResultWellGrid != null)
                    {
                        ResultWellGrid.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Rounds using this well's current number format and format type.
        /// </summary>
        private double GetRoundedValue(double value)
        {
            return ValueFormat.GetRoundedValue(value, NumberFormat, NumberFormatType);
        }
        #endregion

    }
}
