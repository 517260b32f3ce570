/*
 * Presents one cuvette's measurement results in a result layout, and hands the result bookkeeping
 * and state flags to a one-dimensional result builder. AddResults gives the builder the current
 * number format before it gives it the results. It then swaps in a new MeasurementValues
 * collection built from the builder's models. The number format and its type follow the data type
 * of the layout's result entity, so both are raised again when that data type or the application
 * settings change. The subscription on the result entity made in the constructor is removed again
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
	public class ResultCuvetteViewModel : CuvetteViewModelBase, IOneDimensionalResultItemViewModel, Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.IKeyedNumberFormatSelectableItem
	{
		/// <summary>
		/// Guards the replacing and clearing of MeasurementValues, which AddResults and
		/// ClearResults both do.
		/// </summary>
		private readonly object _measurementValueLock = new object();

		public ResultCuvetteViewModel(ISelectable container, SessionModule.Layout.Model.Plate plate, SessionModule.Layout.Model.Well well, int index, Guid viewId) : base(container, plate, well, index, viewId)
		{
			MeasurementValues = new ObservableCollection<MeasurementValueModel>();

			// Only a ResultCuvettesViewModel container exposes the result entity. Other containers
			// get no subscription, and NumberFormat then falls back to its default.
			if (Container is ResultCuvettesViewModel)
			{
				((ResultCuvettesViewModel)Container).ResultLayout.ResultEntity.PropertyChanged += ResultEntityOnPropertyChanged;
			}
		}

		public IOneDimensionalResultBuilder ResultBuilder
		{
			get
			{
				return Get<IOneDimensionalResultBuilder>();
			}
			set
			{
				Set(value);
			}
		}

		public int NumberFormat
		{
			get
			{
				// Picks the settings value for the result entity's data type. Any type outside the
				// five listed ones uses the calculated setting, and without settings or the
				// expected container the value is 4.
				if (ApplicationSettings != null && Container is ResultCuvettesViewModel)
				{
					switch (((ResultCuvettesViewModel)Container).ResultLayout.ResultEntity.DataType)
					{
						case MeasurementResultDataType.Absorbance:
							return ApplicationSettings.PhotometricDataNumberFormat;

						case MeasurementResultDataType.AlphaScreen:
							return ApplicationSettings.AlphaScreenDataNumberFormat;

						case MeasurementResultDataType.Fluorescence:
							return ApplicationSettings.FluorometricDataNumberFormat;

						case MeasurementResultDataType.Luminescence:
							return ApplicationSettings.LuminescenceDataNumberFormat;

						case MeasurementResultDataType.TRF:
							return ApplicationSettings.TrfDataNumberFormat;

						default:
							return ApplicationSettings.CalculatedDataNumberFormat;
					}
				}

				return 4;
			}
		}

		/// <summary>
		/// Absorbance and the other raw types are always formatted as values; only other types
		/// read the type from settings.
		/// </summary>
		public Brimerel.MIP.Reader.Domain.CalculatedDataNumberFormatType NumberFormatType
		{
			get
			{
				if (ApplicationSettings != null && Container is ResultCuvettesViewModel)
				{
					switch (((ResultCuvettesViewModel)Container).ResultLayout.ResultEntity.DataType)
					{
						case MeasurementResultDataType.Absorbance:
							return Reader.Domain.CalculatedDataNumberFormatType.Value;

						case MeasurementResultDataType.AlphaScreen:
							return Reader.Domain.CalculatedDataNumberFormatType.Value;

						case MeasurementResultDataType.Fluorescence:
							return Reader.Domain.CalculatedDataNumberFormatType.Value;

						case MeasurementResultDataType.Luminescence:
							return Reader.Domain.CalculatedDataNumberFormatType.Value;

						case MeasurementResultDataType.TRF:
							return Reader.Domain.CalculatedDataNumberFormatType.Value;

						default:
							// Enum.Parse reads the stored setting as an enum member name and
							// throws if it names none.
							return (Reader.Domain.CalculatedDataNumberFormatType)Enum.Parse(typeof(Reader.Domain.CalculatedDataNumberFormatType), ApplicationSettings.CalculatedDataNumberFormatType);
					}
				}

				return Reader.Domain.CalculatedDataNumberFormatType.Value;
			}
		}

		public virtual bool IsTooltipVisible
		{
			get
			{
				// The tooltip shows once the builder holds any result, enabled or disabled.
				return ResultBuilder != null && (ResultBuilder.HasEnabledResults || ResultBuilder.HasDisabledResults);
			}
		}

		public virtual bool IsDisabled
		{
			get
			{
				return ResultBuilder != null && ResultBuilder.IsDisabled;
			}
		}

		public virtual bool IsSaturated
		{
			get
			{
				return ResultBuilder != null && ResultBuilder.IsSaturated;
			}
		}

		public virtual bool HasDisabledResults
		{
			get
			{
				return ResultBuilder != null && ResultBuilder.HasDisabledResults;
			}
		}

		public virtual bool HasEnabledResults
		{
			get
			{
				return ResultBuilder != null && ResultBuilder.HasEnabledResults;
			}
		}

		public int MeasurementValueCount
		{
			get
			{
				if (MeasurementValues == null)
				{
					return 0;
				}

				// Every value counts twice when any one of them shows a transmittance value. For
				// example, three values with one showing transmittance give 6, and with none they
				// give 3.
				return ((MeasurementValues.Any(x => x.ShowTransmittanceValue) ? 2 : 1) * MeasurementValues.Count);
			}
		}

		public ObservableCollection<MeasurementValueModel> MeasurementValues
		{
			get
			{
				return Get<ObservableCollection<MeasurementValueModel>>();
			}
			private set
			{
				Set(value);
			}
		}

		public virtual void AddResults(IEnumerable<Result.Models.Result> results, double? minXValue = null, double? maxXValue = null, double? minYValue = null, double? maxYValue = null, double? minZValue = null, double? maxZValue = null)
		{
			if (ResultBuilder == null)
			{
				throw new InvalidOperationException("Result builder is missing.");
			}

			// The sequence is enumerated once unless it already is a list, so the builder always
			// receives a list.
			IList<Result.Models.Result> resultList = results as IList<Result.Models.Result> ?? results.ToList();

			// The format is handed to the builder before the results, and the models are read back
			// from it only after both steps.
			ResultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
			ResultBuilder.AddResults(resultList);

			lock (_measurementValueLock)
			{
				// The collection is replaced as a whole rather than filled in place.
				MeasurementValues = ResultBuilder.GetResultModels().ToObservable();
			}

			// These flags are computed from the builder on each read, so each one is raised
			// explicitly after the builder changes.
			OnPropertyChanged(() => IsDisabled);
			OnPropertyChanged(() => IsSaturated);
			OnPropertyChanged(() => HasEnabledResults);
			OnPropertyChanged(() => HasDisabledResults);
			OnPropertyChanged(() => IsTooltipVisible);
			OnPropertyChanged(() => MeasurementValueCount);
		}

		public virtual void ClearResults(bool notFromDialogs = false)
		{
			// Unlike AddResults, this clears the existing collection in place inside
			// DispatcherHelper.ExecuteNow. The builder is cleared only if one is set.
			DispatcherHelper.ExecuteNow(() =>
			{
				lock (_measurementValueLock)
				{
					MeasurementValues.Clear();
				}

				if (ResultBuilder != null)
				{
					ResultBuilder.ClearResults();
				}

				OnPropertyChanged(() => IsDisabled);
				OnPropertyChanged(() => IsSaturated);
				OnPropertyChanged(() => HasEnabledResults);
				OnPropertyChanged(() => HasDisabledResults);
				OnPropertyChanged(() => IsTooltipVisible);
				OnPropertyChanged(() => MeasurementValueCount);
			});
		}

		/// <summary>
		/// Lets callers refresh the disabled flag when the builder's disabled state changes outside
		/// AddResults and ClearResults.
		/// </summary>
		public void UpdateDisabledState()
		{
			OnPropertyChanged(() => IsDisabled);
		}

		internal virtual void UpdateMinAndMaxValues(double? minX = null, double? maxX = null, double? minY = null, double? maxY = null, double? minZ = null, double? maxZ = null)
		{
		}

		protected override void OnApplicationSettingsChanged()
		{
			base.OnApplicationSettingsChanged();

			// Both format properties read ApplicationSettings, so they are raised again whenever
			// the settings change.
			OnPropertyChanged(() => NumberFormat);
			OnPropertyChanged(() => NumberFormatType);
		}

		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Undoes the constructor's subscription on the same condition, so the result
					// entity keeps no handler pointing at a disposed cuvette.
					if (Container is ResultCuvettesViewModel)
					{
						((ResultCuvettesViewModel)Container).ResultLayout.ResultEntity.PropertyChanged -= ResultEntityOnPropertyChanged;
					}
				}
			}

			base.Dispose(disposing);
		}

		private void ResultEntityOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of data type alters which format setting applies.
			if (e.PropertyName == "DataType")
			{
				OnPropertyChanged(() => NumberFormat);
				OnPropertyChanged(() => NumberFormatType);
			}
		}
	}
}
