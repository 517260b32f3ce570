/*
 * Shows a rule's sample order as the text from GetOrderString. When its own order popup is
 * accepted, it replaces the item's OrderItems. The ValueChanged subscription is released in
 * Dispose before the popup is disposed.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class OrderViewModel : QCRulePropertyViewModel
    {
        private OrderPopupViewModel _popup;

        public OrderViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId)
            : base(item, stepViewModel, viewId)
        {
            _popup = new OrderPopupViewModel(viewId);
            _popup.ValueChanged += OnOrderChanged;
        }

        protected override string GetText()
        {
            return Item.GetOrderString();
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
                    _popup.ValueChanged -= OnOrderChanged;
                    _popup.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void OnOrderChanged(object sender, QCPopupEventArgs<List<QCOrderItem>> e)
        {
            // The value is the popup's ToList copy of OrderItems, so the item receives a new list
            // rather than the popup's collection. The Item notification then signals the change.
            Item.OrderItems = e.Value;
            OnPropertyChanged(() => Item);
        }
    }
}
