using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Layout.Model;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well
{
	/// <summary>
	/// Well that plots its results as a graph; state flags come from the graph result builder,
	/// which is assigned after construction.
	/// </summary>
	public class GraphResultWellViewModel : ResultWellViewModel, ITwoDimensionalResultItemViewModel
	{
		public GraphResultWellViewModel(WellResultType resultType, ISelectable container, Brimerel.MIP.UI.SessionModule.Layout.Model.Well well, int index, Guid viewId)
			: base(resultType: resultType, container: container, well: well, index: index, viewId: viewId)
		{
			this.Graph = new ResultGraphViewModel(this.ViewId);
		}

		public ResultGraphViewModel Graph
		{
			get
			{
				return this.Get<ResultGraphViewModel>("Graph");
			}

			private set
			{
				this.Set(value, "Graph");
			}
		}

		public override bool IsDisabled
		{
			get
			{
				// Before a builder is assigned every flag reads false.
				return this.GraphResultBuilder != null && this.GraphResultBuilder.IsDisabled;
			}
		}

		public override bool IsSaturated
		{
			get
			{
				return this.GraphResultBuilder != null && this.GraphResultBuilder.IsSaturated;
			}
		}

		public override bool HasDisabledResults
		{
			get
			{
				return this.GraphResultBuilder != null && this.GraphResultBuilder.HasDisabledResults;
			}
		}

		public override bool HasEnabledResults
		{
			get
			{
				return this.GraphResultBuilder != null && this.GraphResultBuilder.HasEnabledResults;
			}
		}

		public override bool IsTooltipVisible
		{
			// The user wants a tooltip, however the result layouts initially have no data. We collect this data AFTER the control has been loaded.
			// Because of this we need to wait with displaying the tooltip, until the control has been loaded.
			// Therefore we have a second condition that checks for empty control.
			get
			{
				// HasData guards against showing a tooltip before the loaded control has collected
				// data.
				return this.HasData && this.GraphResultBuilder != null && (
					this.GraphResultBuilder.HasEnabledResults ||
					this.GraphResultBuilder.HasDisabledResults);
			}
		}

		/// <summary>
		/// Set from outside; ClearResults, AddResults and UpdateMinAndMaxValues assume it is not
		/// null.
		/// </summary>
		internal IGraphResultBuilder GraphResultBuilder
		{
			get
			{
				return this.Get<IGraphResultBuilder>("GraphResultBuilder");
			}
			
			set
			{
				this.Set(value, "GraphResultBuilder");
			}
		}

		public override void ClearResults(bool notFromDialogs = false)
		{
			base.ClearResults(notFromDialogs: notFromDialogs);
			// Clearing and the property notifications run together on the dispatcher so bindings
			// see a consistent empty state.
			DispatcherHelper.ExecuteNow(() =>
			{
				this.GraphResultBuilder.ClearResults();

				if (this.Graph != null)
				{
					this.Graph.ClearData(this.Coordinates);
					// The graph range is taken again from the builder after clearing.
					this.Graph.UpdateMinAndMaxValues(this.GraphResultBuilder);
				}

				this.OnPropertyChanged(() => this.IsDisabled);
				this.OnPropertyChanged(() => this.IsSaturated);
				this.OnPropertyChanged(() => this.HasEnabledResults);
				this.OnPropertyChanged(() => this.HasDisabledResults);
				this.OnPropertyChanged(() => this.IsTooltipVisible);
			});
		}

		/// <summary>
		/// Add and update results, to be displayed on this object.
		/// Will also re-predict if necessary.
		/// </summary>
		public override void AddResults(IEnumerable<Result.Models.Result> results, double? minXValue = null, double? maxXValue = null, double? minYValue = null, double? maxYValue = null, double? minZValue = null, double? maxZValue = null)
		{
			IList<Result.Models.Result> resultSelection = (results as IList<Result.Models.Result>) ?? results.ToList<Result.Models.Result>(); // results might be enumerated several times, so we cast it to list here (only if it isn't already one). Note that this in-advance materialized result collection is passed down the chain from here.

			// Ranges and number format go to the builder before the results, so the new results
			// are built with them.
			this.UpdateMinAndMaxValues(minXValue, maxXValue, minYValue, maxYValue, minZValue, maxZValue);
			this.GraphResultBuilder.UpdateNumberFormatting(this.NumberFormat, this.NumberFormatType);
			// Only the materialized list is passed on, so the input is enumerated once here.
			this.GraphResultBuilder.AddResults(resultSelection, false, false);

			if (this.Graph != null)
			{
				// UpdateAll means earlier models may have changed, so the whole graph is rebuilt
				// instead of appended to.
				if (this.GraphResultBuilder.UpdateAll)
				{
					// Clear and resolve all data.
					this.Graph.ClearData(null);
					this.Graph.AddData(this.GraphResultBuilder.GetResultModels(), null);
				}
				else
				{
					// No new predictions must be made by the builders => Just add new data.
					this.Graph.AddData(this.GraphResultBuilder.GetNewestResultModels(), null);
				}
			}

			this.OnPropertyChanged(() => this.IsDisabled);
			this.OnPropertyChanged(() => this.IsSaturated);
			this.OnPropertyChanged(() => this.HasEnabledResults);
			this.OnPropertyChanged(() => this.HasDisabledResults);
			this.OnPropertyChanged(() => this.IsTooltipVisible);
		}

		/// <summary>
		/// Explicitly defines the minimum and maximum values displayed on the X and Y axis.
		/// Also defines the minimum and maximum color bar values.
		/// </summary>
		internal override void UpdateMinAndMaxValues(double? minX = null, double? maxX = null, double? minY = null, double? maxY = null, double? minZ = null, double? maxZ = null)
		{
			base.UpdateMinAndMaxValues(minX, maxX, minY, maxY, minZ, maxZ);

			// Only three-dimensional builders take the Z range; other builders ignore minZ and
			// maxZ.
			if (this.GraphResultBuilder is IThreeDGraphResultBuilder)
			{
				(this.GraphResultBuilder as IThreeDGraphResultBuilder).UpdateMinAndMaxValues(minX, maxX, minY, maxY, minZ, maxZ);
			}
			else
			{
				this.GraphResultBuilder.UpdateMinAndMaxValues(minX, maxX, minY, maxY);
			}

			if (this.Graph != null)
			{
				// The graph reads its range back from the builder, so the builder must be updated
				// first.
				this.Graph.UpdateMinAndMaxValues(this.GraphResultBuilder);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				if (disposing)
				{
					if (this.Graph != null)
					{
						// The graph is owned by this well and is disposed and dropped here.
						this.Graph.Dispose();
						this.Graph = null;
					}
				}
			}

			base.Dispose(disposing);
		}
	}
}
