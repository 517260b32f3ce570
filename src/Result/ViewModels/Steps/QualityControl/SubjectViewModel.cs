/*
 * Shows the subject of a QC item as translated text and edits it through a SubjectPopupViewModel.
 * Choosing a subject also resets the item's order items and its X and Y factors before a single
 * Item notification is raised. That notification reaches QCRuleViewModel and becomes one rule
 * change.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Reader.Domain;
using static Brimerel.MIP.UI.SessionModule.Result.Utilities.ColorUtilities;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class SubjectViewModel : QCRulePropertyViewModel
    {
        private SubjectPopupViewModel _popup;
        public SubjectViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId)
            : base(item, stepViewModel, viewId)
        {
            _popup = new SubjectPopupViewModel(viewId);
            _popup.ValueChanged += OnSubjectChanged;
        }

        protected override string GetText()
        {

            // Translate turns the enum value into display text; there is no empty-text case here,
            // unlike the other properties.
            return Item.QCSubject.Translate();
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
                    _popup.Dispose();
                    _popup.ValueChanged -= OnSubjectChanged;
                }
            }
            base.Dispose(disposing);
        }
        private void OnSubjectChanged(object sender, QCPopupEventArgs<QCSubject> e)
        {
            // Order items and both factors are cleared so that values entered for the previous
            // subject are not kept. XFactorViewModel chooses its popup from the subject, so the
            // cleared X factor is next edited in the popup that matches the new subject.
            Item.QCSubject = e.Value;
            Item.OrderItems = new List<QCOrderItem>();
            Item.XFactor = string.Empty;
            Item.YFactor = string.Empty;
            OnPropertyChanged(() => Item);
        }
    }
}
