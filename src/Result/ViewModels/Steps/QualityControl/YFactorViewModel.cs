/*
 * Shows and edits the Y factor of a QC item. The text is a localized wildcard name when the stored
 * value is a wildcard, and otherwise the item's formatted Y factor. One popup writes the chosen
 * string back onto the shared item, and the Item notification then reaches the rule view model as
 * a rule change.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using ColorUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;
using SampleSelectionUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.SampleSelectionUtilities;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class YFactorViewModel : QCRulePropertyViewModel
    {
        private YFactorPopupViewModel _popup;
        public YFactorViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId) : base(item, stepViewModel, viewId)
        {
            _popup = new YFactorPopupViewModel(viewId);
            _popup.ValueChanged += OnValueChanged;
        }

        protected override string GetText()
        {
            // When Item.YFactor is a wildcard, its localized name is shown instead of the
            // formatted value.
            if (SampleSelectionUtilities.GetLocalizedWildcard(Item.YFactor, out string locText))
            {
                return locText;
            }
            return Item.GetYFactorString();
        }

        protected override IQCRulePropertyPopupViewModel GetPopup()
        {
            return _popup;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The handler is removed before the popup is disposed, matching the
                    // subscription made in the constructor.
                    _popup.ValueChanged -= OnValueChanged;
                    _popup.Dispose();

                }
            }
            base.Dispose(disposing);
        }

        private void OnValueChanged(object sender, QCPopupEventArgs<string> e)
        {
            // SubjectViewModel clears this same field when the subject changes, so a value set
            // here lasts only until the next subject change.
            Item.YFactor = e.Value;
            OnPropertyChanged(() => Item);
        }
    }
}
