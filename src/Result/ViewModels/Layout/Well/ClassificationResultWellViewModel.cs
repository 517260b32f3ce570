/*
 * Shows one well's classification outcome. Results go into a builder that covers only this well,
 * and the first result value is parsed as a category number. That number picks the step's cutoff
 * limit with the same OrderNum, and Color and CategoryName are read from that limit. ClearResults
 * and SetClassification both replace CutoffLimit and then raise change notifications, so bound
 * views can re-read the derived properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Classification;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Layout.Model;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well
{
	public class ClassificationResultWellViewModel : ResultWellViewModel, IClassificationResultItemViewModel
	{
		private readonly ClassificationResultBuilder _builder;
		private readonly ClassificationStepViewModel _step;

		public ClassificationResultWellViewModel(ClassificationStepViewModel step, WellResultType resultType, ISelectable container, Brimerel.MIP.UI.SessionModule.Layout.Model.Well well, int index, Guid viewId)
			: base(resultType: resultType, container: container, well: well, index: index, viewId: viewId)
		{
			if (step == null)
			{
				throw new ArgumentNullException("step");
			}
			
			// The builder gets a one-item list holding just this well, plus the step's wavelength
			// type, so its results and saturation state belong to this well alone. Both
			// constructors build it the same way.
			this._builder = new ClassificationResultBuilder(new List<IKeyedNumberFormatSelectableItem> { this }, step.ResultLayout.WavelengthType);
			this._step = step;
		}

		public ClassificationResultWellViewModel(ClassificationStepViewModel step, WellResultType resultType, ResultPlateViewModel resultPlate, int index, int column, int row, Guid viewId)
			: base(resultType: resultType, resultPlate: resultPlate, index: index, column: column, row: row, viewId: viewId)
		{
			if (step == null)
			{
				throw new ArgumentNullException("step");
			}

			this._builder = new ClassificationResultBuilder(new List<IKeyedNumberFormatSelectableItem> { this }, step.ResultLayout.WavelengthType);
			this._step = step;
		}

		public CutoffLimitViewModel CutoffLimit
		{
			get
			{
				return this.Get<CutoffLimitViewModel>("CutoffLimit");
			}

			set
			{
				this.Set(value, "CutoffLimit");
				// Color has no stored value of its own because it is computed from CutoffLimit, so
				// its change is raised here. CategoryName is not raised here, so callers raise it
				// themselves.
				this.OnPropertyChanged(() => this.Color);
			}
		}

		public Color Color
		{
			get
			{
				// With no category assigned, the well shows Transparent instead of a category
				// color.
				return (this.CutoffLimit == null) ? Color.Transparent : this.CutoffLimit.Color;
			}
		}

		public string CategoryName
		{
			get
			{
				return (this.CutoffLimit == null) ? string.Empty : this.CutoffLimit.CategoryName;
			}
		}

		public Color SampleColor
		{
			get
			{
				return Color.Transparent;
			}
		}

		public override bool IsSaturated
		{
			get
			{
				// The null check keeps this getter from throwing if it is read before the
				// constructor has assigned the builder.
				return this._builder != null && this._builder.IsSaturated;
			}
		}

		public override void ClearResults(bool notFromDialogs = false)
		{
			base.ClearResults(notFromDialogs: notFromDialogs);
			// The builder is cleared through DispatcherHelper.ExecuteNow. Setting CutoffLimit to
			// null afterwards also raises Color through the setter.
			DispatcherHelper.ExecuteNow(this._builder.ClearResults);
			this.CutoffLimit = null;
			this.OnPropertyChanged(() => this.IsDisabled);
			this.OnPropertyChanged(() => this.IsSaturated);
			this.OnPropertyChanged(() => this.CategoryName);
		}

		internal void SetClassification(IEnumerable<Models.Result> results)
		{
			this._builder.ReplaceResults(results);

			// Only the first result model counts. A missing model or an empty value leaves the
			// well without a category.
			MeasurementValueModel result = this._builder.GetResultModels().FirstOrDefault();
			if (result != null && !string.IsNullOrEmpty(result.Value))
			{
				double doubleValue;
				if (double.TryParse(result.Value, out doubleValue) && !double.IsNaN(doubleValue))
				{
					// Convert.ToInt32 rounds to the nearest integer, with halves going to the even
					// number: "3" gives 3, 2.5 gives 2 and 3.5 gives 4. Values outside the int
					// range, including infinities, throw OverflowException. Single needs exactly
					// one cutoff limit with that OrderNum and throws InvalidOperationException if
					// there are none or several.
					int categoryNumber = Convert.ToInt32(doubleValue);
					this.CutoffLimit = this._step.CutoffLimits.Single(l => l.CutoffLimit.OrderNum == categoryNumber);
				}
				else
				{
					// Text that does not parse in the current culture, or that parses to NaN,
					// clears the category.
					this.CutoffLimit = null;
				}
			} 
			else
			{
				this.CutoffLimit = null;
			}

			// Color is raised here as well, because the CutoffLimit setter is skipped when the
			// value does not change.
			this.OnPropertyChanged(() => this.IsDisabled);
			this.OnPropertyChanged(() => this.IsSaturated);
			this.OnPropertyChanged(() => this.Color);
			this.OnPropertyChanged(() => this.CategoryName);
		}
	}
}
