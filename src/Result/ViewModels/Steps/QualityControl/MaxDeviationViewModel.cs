/*
 * Shows and edits a QC rule's maximum deviation. When the item has no value, the text is left
 * empty so that the shared base shows its placeholder. The single popup writes the chosen string
 * back onto the item, and the following Item notification travels up to the rule view model as a
 * rule change.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using ColorUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class MaxDeviationViewModel : QCRulePropertyViewModel
    {
        private MaxDeviationPopupViewModel _popup;

        public MaxDeviationViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId)
            : base(item, stepViewModel, viewId)
        {
            _popup = new MaxDeviationPopupViewModel(viewId);
            _popup.ValueChanged += OnValueChanged;
        }

        protected override string GetText()
        {
            // With a null or empty MaxDeviation the method returns an empty string, so the base
            // Text shows "???" instead of formatting a missing value.
            if (!string.IsNullOrEmpty(Item.MaxDeviation))
            {
                return Item.GetMaxDeviationString();
            }

            return string.Empty;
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
            // The string is stored unchanged on the shared item; the Item notification is what
            // makes QCRuleViewModel raise RuleTemplateChanged.
            Item.MaxDeviation = e.Value;
            OnPropertyChanged(() => Item);
        }
    }
}
