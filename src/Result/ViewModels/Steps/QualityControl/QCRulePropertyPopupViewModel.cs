/*
 * Base for the popups that each edit one property of a QC rule. Subclasses report a chosen value
 * of type T through ValueChanged, either at once through OnRulePropertyChanged, as the menu item
 * view models do, or from their OnClosed override. OK and Cancel both go through Close, which
 * hides the popup first and then lets the subclass decide whether to raise.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public abstract class QCRulePropertyPopupViewModel<T> : ViewModelBase, IQCRulePropertyPopupViewModel
    {
        public event EventHandler<QCPopupEventArgs<T>> ValueChanged;

        public QCRulePropertyPopupViewModel(Guid viewId)
            : base(viewId)
        {
            OkCommand = new RelayCommand(o =>
            {
                Close(true);
            });
            CancelCommand = new RelayCommand(o =>
            {
                Close(false);
            });
        }

        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public IList<IMenuItemViewModel> MenuItems { get; set; }

        public bool IsOpen
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Does nothing here. Subclasses override it to load their state from the item and the step
        /// view model.
        /// </summary>
        public virtual void Update(QCItem item, QualityControlStepViewModel stepViewModel)
        {
        }

        public void OnRulePropertyChanged(T value)
        {
            RaiseValueChanged(value);
        }

        public void Close(bool accept)
        {
            IsOpen = false;
            OnClosed(accept);
        }

        protected abstract T GetRulePropertyValue(QCItem item);
        protected abstract void OnClosed(bool accept);

        protected void RaiseValueChanged(T value)
        {
            if (ValueChanged != null)
                ValueChanged(this, new QCPopupEventArgs<T>(value));
        }
    }
}
