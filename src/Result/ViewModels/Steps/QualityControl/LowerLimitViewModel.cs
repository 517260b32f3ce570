/*
 * Shows and edits the lower limit of a QC item's rule. The text comes from the item's formatted
 * lower-limit string. A single popup reports new values, which are written straight onto the
 * shared QCItem, and then an Item notification is raised so the parent rule view model reports a
 * rule change.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using ColorUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class LowerLimitViewModel : QCRulePropertyViewModel
    {
        private LowerLimitPopupViewModel _popup;

        public LowerLimitViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId)
            : base(item, stepViewModel, viewId)
        {
            _popup = new LowerLimitPopupViewModel(viewId);
            _popup.ValueChanged += OnValueChanged;
        }

        protected override string GetText()
        {
            return Item.GetLowerLimitString();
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
                    // Unsubscribe before disposing so the popup no longer holds this view model
                    // through its event.
                    _popup.ValueChanged -= OnValueChanged;
                    _popup.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void OnValueChanged(object sender, QCPopupEventArgs<string> e)
        {
            // Every property view model of the same rule reads this same QCItem, so the new limit
            // is visible to all of them at once.
            Item.LowerLimit = e.Value;
            OnPropertyChanged(() => Item);
        }
    }
}
