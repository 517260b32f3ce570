/*
 * Chart view model that keeps one SeriesViewModel per series id in a range-aware observable
 * collection and exposes their combined points and the axis ranges. AddData appends incoming
 * points to existing series or creates new ones through the overridable CreateSeries. It then
 * refills the collection silently and raises a single reset on the dispatcher. ClearData and
 * Dispose both dispose every series, and UpdateMinAndMaxValues reads the axis bounds from a graph
 * result builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    public class GraphViewModel : App.WpfUI.Common.ViewModelBase
    {
        private readonly object _lock= new object();

        public GraphViewModel(Guid viewId): base(viewId)
        {
            Serieses = new RangeHandlingObservableCollection<SeriesViewModel>();
        }

        #region Properties
        
        public RangeHandlingObservableCollection<SeriesViewModel> Serieses
        {
            get { return Get<RangeHandlingObservableCollection<SeriesViewModel>>(); }
            private set { Set(value); }
        }

        public IEnumerable<ResultChartDataModel> SeriesData
        {
            // Builds a new flattened list of every series' points on each read, casting them to
            // ResultChartDataModel.
            get { return Serieses.SelectMany(s=>s.SeriesData).Cast<ResultChartDataModel>().ToList(); }
        }


        public double MinYValue
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public double MaxYValue
        {
            get { return Get<double>(); }
            set { Set(value); }
        }


        public double MinXValue
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public double MaxXValue
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public bool ShowLegend
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        #endregion

        /// <summary>
        /// Serieses is raised again after the bounds change, so bound charts refresh against the
        /// new ranges.
        /// </summary>
        public virtual void UpdateMinAndMaxValues(IGraphResultBuilder builder)
        {
            MinXValue = builder.GetMinXValue();
            MaxXValue = builder.GetMaxXValue();
            MinYValue = builder.GetMinYValue();
            MaxYValue = builder.GetMaxYValue();
            OnPropertyChanged(()=>Serieses);
        }

        public void ClearData(string wellAddress = null)
        {
            // Series are disposed before the collection is emptied on the dispatcher. SeriesData
            // is then raised so bindings see the empty result.
            Serieses.ForEach(s => s.Dispose());

            DispatcherHelper.ExecuteNow(() => Serieses.Clear());

            OnPropertyChanged(() => SeriesData);
        }

        public void AddData(IEnumerable<ResultChartDataModel> data, string wellAddress = null)
        {
            if (data == null) return;
            // Reuses the input when it is already a list, so it is enumerated only once.
            var chartDatas = data as IList<ResultChartDataModel> ?? data.ToList();
            if (!chartDatas.Any())
            {
                return;
            }

            var allSerieses = new List<SeriesViewModel>();
            // Indexes the existing series by id, so incoming points extend them instead of
            // creating a second series with the same id.
            var oldSeriesByIds = Serieses.ToDictionary(s => s.SeriesId);
            // Groups are handled in ascending id order; for example, points with ids 3, 1, 3 give
            // group 1 and then group 3.
            foreach (var g in chartDatas.GroupBy(d => d.SeriesId).OrderBy(g => g.Key))
            {
                SeriesViewModel series = null;
                if (oldSeriesByIds.ContainsKey(g.Key))
                {
                    series = oldSeriesByIds[g.Key];
                    g.ForEach(d => series.SeriesData.Add(d));
                }
                else
                {
                    series = CreateSeries(g.Key, g);
                }

                if (series != null)
                {
                    allSerieses.Add(series);
                }
            }

            //to disabled chart redraw
            var otherSerieses = Serieses.Except(allSerieses);
            // Series that received no new points are kept, so this method only adds or extends
            // series and never drops them.
            allSerieses.AddRange(otherSerieses);

            // Refilled without per-item notifications; the single NotifyReset below stands in for
            // them.
            Serieses.ClearWithoutNotify();

            foreach (var serieses in allSerieses.OrderBy(s=>s.SeriesId))
            {
                // SeriesIndex is the position in id order; for example, ids 1, 3 and 7 get indexes
                // 0, 1 and 2.
                serieses.SeriesIndex = Serieses.Count; 
                Serieses.AddWithoutNotify(serieses);
            }

            DispatcherHelper.ExecuteNow(() => Serieses.NotifyReset());

            OnPropertyChanged(() => Serieses);
            OnPropertyChanged(() => SeriesData);
            // Raised by name because IsSaturated is declared in ResultGraphViewModel, not on this
            // class.
            OnPropertyChanged("IsSaturated");
        }

        protected virtual SeriesViewModel CreateSeries(int id, IEnumerable<ChartDataModel> data)
        {
            return new SeriesViewModel(id, this, data, ViewId);
        }
        
        /// <summary>
        /// Series are disposed only on an explicit dispose that has not already run; the base
        /// dispose is called in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Serieses != null)
                    {
                        Serieses.ForEach(s => s.Dispose());
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
