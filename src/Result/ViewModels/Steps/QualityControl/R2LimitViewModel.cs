/*
 * Shows a QC item's R2 limit as text and owns the popup that edits it; a value accepted in the
 * popup is written to the item and announced as a change of Item.
 */
using System;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class R2LimitViewModel : QCRulePropertyViewModel
    {
        private R2LimitPopupViewModel _popup;

        public R2LimitViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId) : base(item, stepViewModel, viewId)
        {
            _popup = new R2LimitPopupViewModel(viewId); 
            _popup.ValueChanged += OnValueChanged; 
        }

        /// <summary>
        /// Empty text when no limit is stored; otherwise the item formats it.
        /// </summary>
        protected override string GetText()
        {
            if (!string.IsNullOrEmpty(Item.R2Limit))
            {
                return Item.GetR2LimitString();
            }

            return string.Empty;
        }

        protected override IQCRulePropertyPopupViewModel GetPopup()
        {
            return _popup;
        }

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribes before disposing the popup it created.
                    _popup.ValueChanged -= OnValueChanged;
                    _popup.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event Subscribers
        private void OnValueChanged(object sender, QCPopupEventArgs<string> e)
        {
            // Stores the popup's string unchanged and raises change for Item so bound text is
            // refreshed.
            Item.R2Limit = e.Value;
            OnPropertyChanged(() => Item);
        }
        #endregion
    }
}
