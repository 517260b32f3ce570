/*
 * Describes one chart series of result data, holding a display name and a Wavelength taken from
 * the series points. Wavelength is recomputed whenever SeriesData changes, through a handler
 * attached in the constructors and detached in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
	public class ResultSeriesViewModel : SeriesViewModel
	{
		/// <summary>
		/// Chains to the constructor that takes models, then replaces its default numbered name
		/// with the given one.
		/// </summary>
		public ResultSeriesViewModel(int seriesId, string seriesName, GraphViewModel graph, IEnumerable<ResultChartDataModel> models, Guid viewId)
			: this(seriesId, graph, models, viewId)
		{
			Name = seriesName;
		}

		public ResultSeriesViewModel(int seriesId, GraphViewModel graph, Guid viewId)
			: base(seriesId, graph, viewId)
		{
			Name = string.Format(Resources.SessionModule.SeriesName, seriesId);
			SeriesData.CollectionChanged += SeriesData_CollectionChanged;

			// Wavelength is the lowest point wavelength passed through Convert.ToInt32. For
			// example, points at 620 and 450 give 450, and an empty series gives 0.
			Wavelength = SeriesData.Any() ? Convert.ToInt32(SeriesData.Cast<ResultChartDataModel>().OrderBy(d => d.Wavelength.Value).First().Wavelength.Value) : 0;
		}

		public ResultSeriesViewModel(int seriesId, GraphViewModel graph, IEnumerable<ResultChartDataModel> models, Guid viewId)
			: base(seriesId, graph, models, viewId)
		{
			Name = string.Format(Resources.SessionModule.SeriesName, seriesId);
			SeriesData.CollectionChanged += SeriesData_CollectionChanged;

			Wavelength = SeriesData.Any() ? Convert.ToInt32(SeriesData.Cast<ResultChartDataModel>().OrderBy(d => d.Wavelength.Value).First().Wavelength.Value) : 0;
		}

		public string Name
		{
			get
			{
				return Get<string>();
			}
			set
			{
				Set(value);
			}
		}

		public int Wavelength
		{
			get
			{
				return Get<int>();
			}
			private set
			{
				Set(value);
			}
		}

		public bool IsSaturated
		{
			get
			{
				if (SeriesData != null)
				{
					// True when at least one point is saturated; with no data it is false.
					return SeriesData.Cast<ResultChartDataModel>().Any(m => m.IsSaturated);
				}

				return false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && SeriesData != null)
			{
				SeriesData.CollectionChanged -= SeriesData_CollectionChanged;
			}

			base.Dispose(disposing);
		}

		private void SeriesData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Uses the same derivation as the constructors, so after points are added or removed
			// Wavelength follows the lowest remaining one.
			Wavelength = SeriesData.Any() ? Convert.ToInt32(SeriesData.Cast<ResultChartDataModel>().OrderBy(d => d.Wavelength.Value).First().Wavelength.Value) : 0;
		}
	}
}
