/*
 * Shows and edits the upper limit of a QC item's rule. The text comes from the item's formatted
 * upper-limit string. A single popup reports new values, which are written directly onto the
 * shared QCItem, and then an Item notification is raised for the parent rule view model to
 * forward.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using ColorUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class UpperLimitViewModel : QCRulePropertyViewModel
    {
        private UpperLimitPopupViewModel _popup;

        public UpperLimitViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId)
            : base(item, stepViewModel, viewId)
        {
            _popup = new UpperLimitPopupViewModel(viewId);
            _popup.ValueChanged += OnValueChanged;
        }

        protected override string GetText()
        {
            return Item.GetUpperLimitString();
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
                    // Remove the handler before disposing so that the popup drops its reference to
                    // this view model.
                    _popup.ValueChanged -= OnValueChanged;
                    _popup.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void OnValueChanged(object sender, QCPopupEventArgs<string> e)
        {
            // Stored as the popup's string, unchanged; the other property view models see it on
            // the same shared item.
            Item.UpperLimit = e.Value;
            OnPropertyChanged(() => Item);
        }
    }
}
