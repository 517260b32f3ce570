/*
 * Shows one cuvette's classification result. The cell wraps itself in a single-item result builder
 * and passes incoming results through it. It then maps the one resulting value to the step cutoff
 * limit whose order number matches, and shows that limit's color and category name. Color and
 * CategoryName are derived from CutoffLimit, so their change notifications are raised by hand
 * after each update or clear.
 */
using System;
using System.Drawing;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Classification;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
    using Well = Brimerel.MIP.UI.SessionModule.Layout.Model.Well;
    public class ClassificationResultCuvetteViewModel : ResultCuvetteViewModel,
        IClassificationResultItemViewModel, IOneDimensionalResultItemViewModel
    {
        private readonly ClassificationResultBuilder _builder;
        private readonly ClassificationStepViewModel _step;

        public ClassificationResultCuvetteViewModel(ClassificationStepViewModel step, ISelectable container, Plate plate,
            Well well, int index, Guid viewId)
            : base(container, plate, well, index, viewId)
        {
            if (step == null)
            {
                throw new ArgumentNullException(nameof(step));
            }

            _step = step;
            // The builder is given a list holding only this cell, with the step layout's
            // wavelength type, so its results and flags describe this cuvette alone.
            _builder = new ClassificationResultBuilder(
                new System.Collections.Generic.List<IKeyedNumberFormatSelectableItem>
                {
                    this
                }, _step.ResultLayout.WavelengthType);
        }


        public CutoffLimitViewModel CutoffLimit
        {
            get => Get<CutoffLimitViewModel>(nameof(CutoffLimit));
            set => Set(value, nameof(CutoffLimit));
        }

        /// <summary>
        /// Transparent while no category is assigned, for example before results arrive or after
        /// ClearResults.
        /// </summary>
        public Color Color => CutoffLimit != null ? CutoffLimit.Color : Color.Transparent;

        public string CategoryName => CutoffLimit != null ? CutoffLimit.CategoryName : string.Empty;

        public Color SampleColor => Color.Transparent;

        /// <summary>
        /// The disabled and saturated states come from the builder's current results.
        /// </summary>
        public override bool IsDisabled => _builder != null && _builder.IsDisabled;

        public override bool IsSaturated => _builder != null && _builder.IsSaturated;

        public override void ClearResults(bool notFromDialogs = false)
        {
            base.ClearResults(notFromDialogs);
            if (_builder != null)
            {
                _builder.ClearResults();
            }

            // Clearing the limit also blanks Color and CategoryName, which need explicit
            // notifications because they are computed.
            CutoffLimit = null;
            OnPropertyChanged(() => Color);
            OnPropertyChanged(() => CategoryName);
        }

        internal void SetClassification(
            System.Collections.Generic.IEnumerable<Brimerel.MIP.UI.SessionModule.Result.Models.Result> results)
        {
            _builder.AddResults(results);
            // Null when the builder produced no model; SingleOrDefault throws if it produced more
            // than one.
            var resultModel = _builder.GetResultModels().SingleOrDefault();
            if (resultModel == null)
            {
                CutoffLimit = null;
            }
            else
            {
                // The value is read as a category number: a value of 3 selects the limit whose
                // OrderNum is 3, and Single throws if none or several match.
                var categoryNumber = Convert.ToInt32(resultModel.Value);
                CutoffLimit = _step.CutoffLimits.Single(l => l.CutoffLimit.OrderNum == categoryNumber);
            }

            // The builder's flags may have changed with the new results, so bindings are told to
            // re-read them.
            OnPropertyChanged(() => IsDisabled);
            OnPropertyChanged(() => IsSaturated);
            OnPropertyChanged(() => Color);
            OnPropertyChanged(() => CategoryName);
        }
    }
}
