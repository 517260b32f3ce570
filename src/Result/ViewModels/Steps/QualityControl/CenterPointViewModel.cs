/*
 * Shows and edits the center point of a QC item's rule. The text is the item's own formatted
 * center string, and one popup is created and reused. When the popup reports a value, the item is
 * updated in place and a PropertyChanged for Item is raised, which the owning QCRuleViewModel
 * forwards as a rule change.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using ColorUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class CenterPointViewModel : QCRulePropertyViewModel
    {
        private CenterPointPopupViewModel _popup;

        public CenterPointViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId)
            : base(item, stepViewModel, viewId)
        {
            _popup = new CenterPointPopupViewModel(viewId);
            _popup.ValueChanged += OnValueChanged;
        }

        protected override string GetText()
        {
            return Item.GetCenterString();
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
                    // Detaching first drops the popup's reference back to this view model before
                    // the popup itself is disposed.
                    _popup.ValueChanged -= OnValueChanged;
                    _popup.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void OnValueChanged(object sender, QCPopupEventArgs<string> e)
        {
            // The popup's string is stored as given, with no parsing or range check at this level.
            Item.CenterPoint = e.Value;
            OnPropertyChanged(() => Item);
        }
    }
}
