/*
 * Base class for the parts of a QC rule that are each shown as text and edited in a popup.
 * Subclasses supply the display text and the popup. All of them share one QCItem and the step view
 * model. The view calls OnPopupOpened so the popup loads from the current item, and OnPopupClosed
 * so the popup accepts or discards the edit.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public abstract class QCRulePropertyViewModel : ViewModelBase
    {
        public QCRulePropertyViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId) : base(viewId)
        {
            Item = item;
            StepViewModel = stepViewModel;
        }

        public QCItem Item { get; private set; }

        public string Text
        {
            get
            {
                string text = GetText();
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
                // Null or empty text from a subclass is displayed as this placeholder.
                return "???";
            }
        }

        public string Tooltip
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public IQCRulePropertyPopupViewModel Popup
        {
            // Resolved on each access, so a subclass may return a different popup depending on the
            // item's current state.
            get { return GetPopup(); }
        }

        protected QualityControlStepViewModel StepViewModel { get; private set; }

        protected abstract string GetText();

        protected abstract IQCRulePropertyPopupViewModel GetPopup();

        public void OnPopupOpened()
        {
            // The popup is refreshed from the item every time it opens, so it always starts from
            // the stored value.
            Popup.Update(Item, StepViewModel);
        }

        public void OnPopupClosed(bool accept)
        {
            Popup.Close(accept);
        }
    }
}
