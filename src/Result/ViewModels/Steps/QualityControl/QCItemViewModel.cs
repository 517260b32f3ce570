/*
 * Wraps one QC item from the quality-control step's item list. It exposes the item's pass and fail
 * texts and colors, owns the QCRuleViewModel that edits its rule, and reports edits through a
 * single ItemChanged event. Rule edits arrive through the rule's RuleTemplateChanged, and text or
 * color edits call the same NotifyItemChange. Validation errors shown for Rule are taken from the
 * parent entity's QCItems errors and filtered by this item's Index. Removal is only requested
 * through an event, for the owner to carry out.
 */
using System;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Resources = Brimerel.MIP.UI.SessionModule.Result.Properties.Resources;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using ColorUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class QCItemViewModel : EntityControlViewModel<QualityControlStepViewModel, QualityControlStep>
    {
        private QualityControlStepViewModel _stepViewModel;

        public QCItemViewModel(QCItem item, int index, QualityControlStepViewModel stepViewModel, Guid viewId) : base(stepViewModel, viewId)
        {
            Item = item;
            Index = index;
            _stepViewModel = stepViewModel;
            // The command only raises RemoveItemRequested; taking the item out of its collection
            // is left to whoever handles the event.
            RemoveCommand = new RelayCommand((o) => RemoveItemRequested?.Invoke(this, EventArgs.Empty));
            // Rule is built here so that it is never null afterwards; Dispose relies on that.
            UpdateRule();

            // Errors displayed for the Rule property come from RuleValidatorHandler, not from a
            // matching property on the model.
            ValidationManager.HandlerEngine.AddValidationHandler(PropertyHelper.GetPropertyName(() => Rule), RuleValidatorHandler);
        }

        public event EventHandler<EventArgs> RemoveItemRequested;

        public RelayCommand RemoveCommand { get; private set; }

        public event EventHandler<EventArgs> ItemChanged;

        public QCItem Item { get; private set; }

        /// <summary>
        /// Must equal the CollectionIndex that the parent's QCItems errors use for this item,
        /// otherwise RuleValidatorHandler picks up another item's errors or none.
        /// </summary>
        public int Index { get; set; }

        public QCRuleViewModel Rule { get; private set; }

        public string PassedText
        {
            get { return Item.TextPassed; }
            set
            {
                Item.TextPassed = value;
                OnPropertyChanged("PassedText");
                // Null sender and args are passed, so ItemChanged handlers get this view model as
                // sender but null event args.
                NotifyItemChange(null, null);
            }
        }

        public string FailedText
        {
            get { return Item.TextFailed; }
            set
            {
                Item.TextFailed = value;
                OnPropertyChanged("FailedText");
                NotifyItemChange(null, null);
            }
        }

        public IList<System.Drawing.Color> AvailableColors
        {
            get { return ColorUtilities.GetColors(); }
        }

        public System.Drawing.Color PassedColor
        {
            get
            {
                var color = System.Drawing.Color.FromArgb(Item.ColorPassed);
                // Only red, green and blue are compared, so a stored value whose alpha differs
                // from a palette entry still selects that entry; if no palette color matches,
                // default(Color) is returned.
                return AvailableColors.FirstOrDefault(x => x.R == color.R && x.G == color.G && x.B == color.B);
            }
            set
            {
                // ToArgb also stores alpha, even though the getter ignores it when matching.
                Item.ColorPassed = value.ToArgb();
                OnPropertyChanged("PassedColor");
                NotifyItemChange(null, null);
            }
        }

        public System.Drawing.Color FailedColor
        {
            get
            {
                var color = System.Drawing.Color.FromArgb(Item.ColorFailed);
                return AvailableColors.FirstOrDefault(x => x.R == color.R && x.G == color.G && x.B == color.B);
            }
            set
            {
                Item.ColorFailed = value.ToArgb();
                OnPropertyChanged("FailedColor");
                NotifyItemChange(null, null);
            }
        }

        public void RunValidationHandler()
        {
            NotifyErrorsChanged();
        }

        protected override void NotifyErrorsChanged()
        {
            base.NotifyErrorsChanged();
            // After the base refresh, the Rule handler is run again so that errors bound to Rule
            // follow the entity's current QCItems errors.
            ValidationManager.HandlerEngine.RunValidationHandler(PropertyHelper.GetPropertyName(() => Rule));
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Detach before disposing so the rule no longer reaches this view model
                    // through its event.
                    Rule.RuleTemplateChanged -= NotifyItemChange;
                    Rule.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void UpdateRule()
        {
            Rule = new QCRuleViewModel(Item, _stepViewModel, ViewId);
            Rule.RuleTemplateChanged += NotifyItemChange;
            OnPropertyChanged(() => Rule);
        }

        private List<ValidationError> RuleValidatorHandler()
        {
            // Errors for all items are kept on the parent entity under the QCItems property name,
            // and each one is tagged with a CollectionIndex.
            var propName = PropertyHelper.GetPropertyName(() => ModelOrDummy.QCItems);

            //Early abort when no errors
            if (!EntityViewModel.ValidationErrors.TryGetValue(propName, out var validationErrors))
            {
                return null;
            }

            //Map valid ValidationError instances for this view model to the handler return type
            return validationErrors.Where(x => x.CollectionIndex == Index).ToList();
        }

        private void NotifyItemChange(object s, EventArgs e)
        {
            // The rule's PropertyChangedEventArgs are passed on unchanged; text and color setters
            // pass null.
            ItemChanged?.Invoke(this, e);
        }
    }
}
