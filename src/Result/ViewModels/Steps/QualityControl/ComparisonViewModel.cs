/*
 * Shows a rule's comparison as translated text. Through its own comparison popup, it writes a
 * newly chosen comparison back into the QCItem. The popup's ValueChanged subscription is made in
 * the constructor and released in Dispose.
 */
using System;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class ComparisonViewModel : QCRulePropertyViewModel
    {
        private ComparisonPopupViewModel _popup;

        public ComparisonViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId)
            : base(item, stepViewModel, viewId)
        {
            _popup = new ComparisonPopupViewModel(viewId);
            _popup.ValueChanged += OnComparisonChanged;
        }

        protected override string GetText()
        {
            return Item.Comparison.Translate();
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
                    // Unsubscribe before disposing the popup so the popup keeps no reference to
                    // this view model. The _disposed guard skips both steps on a second call.
                    _popup.ValueChanged -= OnComparisonChanged;
                    _popup.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void OnComparisonChanged(object sender, QCPopupEventArgs<QCComparison> e)
        {
            Item.Comparison = e.Value;
            // Lower limit, upper limit, max deviation, center point and R2 limit are cleared
            // because their values were entered for the previous comparison. The Item notification
            // then signals the change.
            Item.LowerLimit = string.Empty;
            Item.UpperLimit = string.Empty;
            Item.MaxDeviation = string.Empty;
            Item.CenterPoint = string.Empty;
            Item.R2Limit = string.Empty;
            OnPropertyChanged(() => Item);
        }
    }
}
