/*
 * Holds one chart series: its points, its id, and the axis bounds it reads live from the owning
 * graph. The constructor subscribes weakly to the graph's PropertyChanged, and
 * Graph_PropertyChanged re-raises the four bound names on the series. Bindings to the series
 * therefore refresh when the graph's range changes. Equality and hashing use SeriesId alone.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class SeriesViewModel : ViewModelBase, IEquatable<SeriesViewModel>
    {
        /// <summary>
        /// Source of the axis bounds; it is never null because the constructor checks it.
        /// </summary>
        protected readonly GraphViewModel _graph;

        public SeriesViewModel(int seriesId, GraphViewModel graph, Guid viewId)
            : base(viewId)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            _graph = graph;

            // The weak subscription lets this series be collected while the graph lives on, so
            // Dispose does not need to unsubscribe. nameof(PropertyChanged) gives
            // "PropertyChanged", the event name the manager looks up on GraphViewModel.
            WeakEventManager<GraphViewModel, PropertyChangedEventArgs>.AddHandler(_graph, nameof(PropertyChanged), Graph_PropertyChanged);
            SeriesId = seriesId;
            // The collection must exist before the overload below chains here and calls AddRange
            // on it.
            SeriesData = new RangeHandlingObservableCollection<ChartDataModel>();
        }

        public SeriesViewModel(int seriesId, GraphViewModel graph, IEnumerable<ChartDataModel> models, Guid viewId)
            : this(seriesId, graph, viewId)
        {
            SeriesData.AddRange(models);
        }

        public int SeriesId
        {
            get { return Get<int>(); }
            private set { Set(value); }
        }

        public double MinYValue => _graph.MinYValue;

        public double MaxYValue => _graph.MaxYValue;

        public double MinXValue => _graph.MinXValue;

        public double MaxXValue => _graph.MaxXValue;

        /// <summary>
        /// A plain settable position that raises no change notification and is not part of
        /// equality.
        /// </summary>
        public int SeriesIndex { get; set; }

        public RangeHandlingObservableCollection<ChartDataModel> SeriesData
        {
            get { return Get<RangeHandlingObservableCollection<ChartDataModel>>(); }
            private set { Set(value); }
        }
        #region IEquatable implementation

        public bool Equals(SeriesViewModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            // Only SeriesId counts, so two series with the same id but different data are equal.
            return ReferenceEquals(this, other) || object.Equals(SeriesId, other.SeriesId);
        }

        #endregion

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as SeriesViewModel;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            return SeriesId.GetHashCode();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Relays a graph change only when its name matches one of the four bound properties. This
        /// relies on the series properties sharing the graph's property names; for example, a graph
        /// change to MaxXValue is re-raised as this series' MaxXValue. Other graph changes are
        /// ignored.
        /// </summary>
        private void Graph_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MinYValue))
            {
                OnPropertyChanged(() => MinYValue);
            }
            if (e.PropertyName == nameof(MinXValue))
            {
                OnPropertyChanged(() => MinXValue);
            }
            if (e.PropertyName == nameof(MaxYValue))
            {
                OnPropertyChanged(() => MaxYValue);
            }
            if (e.PropertyName == nameof(MaxXValue))
            {
                OnPropertyChanged(() => MaxXValue);
            }
        }
    }
}
