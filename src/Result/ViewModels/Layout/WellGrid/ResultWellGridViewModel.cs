/*
 * Shows the measured values at the grid points inside one well of a multipoint result plate.
 * Incoming results are filtered to this plate and well and grouped by grid point, and the first
 * enabled result at each point sets that point's rounded value, coordinates and saturation flag.
 * UpdateValues resets any point that has no usable result, while AddValues leaves such points
 * unchanged. The grid listens to the plate's MinValue and MaxValue changes and pushes them into
 * the points, and it stops listening on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.Platform.Domain.General;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.WellGrid
{
	public class ResultWellGridViewModel : WellGridViewModelBase
	{
		private readonly MultipointResultPlateViewModel _plate;
		private readonly ResultWellViewModel _well;

		public ResultWellGridViewModel(MultipointResultPlateViewModel plate, ResultWellViewModel well, Guid viewId, int wellDiameterPointCount)
			: base(viewId: viewId, createPoints: false, wellDiameterPointCount: wellDiameterPointCount)
		{
			if (plate == null)
			{
				throw new ArgumentNullException("plate");
			}

			if (well == null)
			{
				throw new ArgumentNullException("well");
			}


			this._plate = plate;
			this._plate.PropertyChanged += this.Plate_OnPropertyChanged;
			this._well = well;

			// Points are created here instead of in the base constructor (createPoints: false)
			// because CreatePoint reads _plate, and a base constructor runs before this class has
			// assigned its fields.
			this.CreatePoints();
			// The same count is passed for both header dimensions, so the well is laid out as a
			// square grid of points.
			this.SetOrUpdateHeaders(wellDiameterPointCount, wellDiameterPointCount);
		}

		public void UpdateValues(IEnumerable<Result.Models.Result> results)
		{
			if (results == null)
			{
				throw new ArgumentNullException("results");
			}

			// Results are keyed by their grid point cast to ints, so they can be matched against
			// each point's Column and Row. Results from other plates or wells are dropped first.
			Dictionary<Point, List<Result.Models.Result>> points = results
				.Where(r => Equals(r.PlateId, this._plate.PlateId) && Equals(r.WellCoordinate, this._well.GetCoordinates()))
				.GroupBy(r => new Point((int)r.WellGridPointX, (int)r.WellGridPointY), g => g)
				.ToDictionary(g => g.Key, g => g.ToList());
				
			foreach (ResultWellPointViewModel pointViewModel in this.Points.Cast<ResultWellPointViewModel>())
			{
				Point point = new Point(pointViewModel.Column, pointViewModel.Row);
				// Every point gets the plate's current scale, including points that end up with no
				// result.
				pointViewModel.UpdateMinAndMaxValues(this._plate.MinValue, this._plate.MaxValue);

				if (points.ContainsKey(point))
				{
					// Disabled results are skipped. If every result at a point is disabled, the
					// point is reset as if it had none.
					Result.Models.Result result = points[point].FirstOrDefault(r => !r.IsDisabled);
					if (result != null && result.MeasurementValue != null)
					{
						// Data that is not a double gives a null Value, yet HasResult is still set
						// to true.
						pointViewModel.Value = this.GetRoundedValue(result.MeasurementValue.Data as double?);
						pointViewModel.WellPointX = result.WellPointX;
						pointViewModel.WellPointY = result.WellPointY;
						pointViewModel.IsSaturated = result.IsSaturated;
						pointViewModel.HasResult = true;
						continue;
					}
				}

				// This clears any value left from an earlier call, so after UpdateValues the grid
				// reflects only the given results.
				pointViewModel.Value = null;
				pointViewModel.WellPointX = 0;
				pointViewModel.WellPointY = 0;
				pointViewModel.IsSaturated = false;
				pointViewModel.HasResult = false;
			}
		}

		/// <summary>
		/// Unlike UpdateValues, points that are missing from these results keep their previous
		/// state, so results can be added in batches.
		/// </summary>
		public void AddValues(IEnumerable<Result.Models.Result> results)
		{
			if (results == null)
			{
				throw new ArgumentNullException("results");
			}

			Dictionary<Point, List<Result.Models.Result>> points = results
				.Where(r => Equals(r.PlateId, this._plate.PlateId) && Equals(r.WellCoordinate, this._well.GetCoordinates()))
				.GroupBy(r => new Point((int)r.WellGridPointX, (int)r.WellGridPointY), g => g)
				.ToDictionary(g => g.Key, g => g.ToList());

			foreach (ResultWellPointViewModel pointViewModel in this.Points.Cast<ResultWellPointViewModel>())
			{
				Point point = new Point(pointViewModel.Column, pointViewModel.Row);
				pointViewModel.UpdateMinAndMaxValues(this._plate.MinValue, this._plate.MaxValue);

				if (points.ContainsKey(point))
				{
					Result.Models.Result result = points[point].FirstOrDefault(r => !r.IsDisabled);
					if (result != null && result.MeasurementValue != null)
					{
						pointViewModel.Value = this.GetRoundedValue(result.MeasurementValue.Data as double?);
						pointViewModel.WellPointX = result.WellPointX;
						pointViewModel.WellPointY = result.WellPointY;
						pointViewModel.IsSaturated = result.IsSaturated;
						pointViewModel.HasResult = true;
					}
				}
			}
		}

		protected override PointViewModel CreatePoint(ISelectableGrid container, WellPoint point, int index, Guid viewId)
		{
			return new ResultWellPointViewModel(container, this._plate, point, index, viewId);
		}

		protected override void OnSelectionChanged(IList<ISelectableItem> selection)
		{
			// Result grids are display-only, so any selection change throws.
			throw new NotImplementedException("No selection implementation for results.");
		}

		protected override void OnNotifySelectionChange(IList<ISelectableItem> selection)
		{
			throw new NotImplementedException("No selection implementation for results.");
		}

		protected override void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				if (disposing)
				{
					if (this._plate != null)
					{
						// The handler is detached so the plate's event no longer holds a reference
						// to this grid after disposal.
						this._plate.PropertyChanged -= this.Plate_OnPropertyChanged;
					}
				}
			}

			base.Dispose(disposing);
		}

		private void Plate_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "MinValue" || e.PropertyName == "MaxValue")
			{
				foreach (ResultWellPointViewModel pointViewModel in this.Points.Cast<ResultWellPointViewModel>())
				{
					// The plate's scale is copied only when it differs and the plate's builder
					// already holds results. Changes that arrive while the plate has no results
					// are left for UpdateValues or AddValues to apply.
					if (e.PropertyName == "MinValue" && !Equals(pointViewModel.MinValue, this._plate.MinValue) && this._plate.ResultBuilder != null && this._plate.ResultBuilder.Results.Any())
					{
						pointViewModel.MinValue = this._plate.MinValue;
					}

					if (e.PropertyName == "MaxValue" && !Equals(pointViewModel.MaxValue, this._plate.MaxValue) && this._plate.ResultBuilder != null && this._plate.ResultBuilder.Results.Any())
					{
						pointViewModel.MaxValue = this._plate.MaxValue;
					}
				}
			}
		}

		private double? GetRoundedValue(double? value)
		{
			// Values are rounded with the owning well's number format, so grid points match the
			// precision the well itself displays.
			return global::Brimerel.MIP.Reader.Domain.ValueFormat.GetRoundedValue(value, this._well.NumberFormat, this._well.NumberFormatType);
		}
	}
}
