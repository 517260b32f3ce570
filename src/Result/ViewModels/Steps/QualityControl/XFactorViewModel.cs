/*
 * Shows and edits the X factor of a QC item. The text is a localized wildcard name when the stored
 * value is a wildcard, and otherwise the item's formatted X factor. Two popups exist side by side:
 * a formula popup used when the subject is XFactor, and a default popup for all other subjects.
 * Both write the chosen string back through the same handler.
 */
using System;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using ColorUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;
using SampleSelectionUtilities=Brimerel.MIP.UI.SessionModule.Result.Utilities.SampleSelectionUtilities;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class XFactorViewModel : QCRulePropertyViewModel
    {
        private XFactorPopupViewModel _defaultPopup;
        private XFactorFormulaPopupViewModel _formulaPopup;
        public XFactorViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId) : base(item, stepViewModel, viewId)
        {
            _defaultPopup = new XFactorPopupViewModel(viewId);
            _defaultPopup.ValueChanged += OnValueChanged;
            _formulaPopup = new XFactorFormulaPopupViewModel(viewId);
            _formulaPopup.ValueChanged += OnValueChanged;
        }

        protected override string GetText()
        {
            // GetLocalizedWildcard returns true, together with localized text, when Item.XFactor
            // is a wildcard; otherwise the formatted value is used.
            if (SampleSelectionUtilities.GetLocalizedWildcard(Item.XFactor, out string locText))
            {
                return locText;
            }
            return Item.GetXFactorString();
        }

        protected override IQCRulePropertyPopupViewModel GetPopup()
        {
            // Chosen on every access, so after SubjectViewModel switches the subject to or from
            // XFactor, the next popup to open is the other one.
            if (Item.QCSubject == QCSubject.XFactor)
            {
                return _formulaPopup;
            }
            else
            {
                return _defaultPopup;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Both popups stay subscribed for the whole lifetime of this view model, so
                    // both must be detached here.
                    _defaultPopup.ValueChanged -= OnValueChanged;
                    _formulaPopup.ValueChanged -= OnValueChanged;
                    _defaultPopup.Dispose();
                    _formulaPopup.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void OnValueChanged(object sender, QCPopupEventArgs<string> e)
        {
            // Either popup ends up here, so the stored X factor is the same field whichever popup
            // produced it.
            Item.XFactor = e.Value;
            OnPropertyChanged(() => Item);
        }
    }
}
