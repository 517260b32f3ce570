/*
 * Popup for choosing a QC item's subject from a fixed menu. The menu is built once in the
 * constructor from the static _menu list, with each entry wrapped in a SubjectPopupItemViewModel
 * that keeps a reference to this popup. The current value is read from the item's QCSubject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Resources=Brimerel.MIP.UI.SessionModule.Result.Properties.Resources;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class SubjectPopupViewModel : QCRulePropertyPopupViewModel<QCSubject>
    {
        public SubjectPopupViewModel(Guid viewId) : base(viewId)
        {
            CreateContextMenu();
        }

        protected override QCSubject GetRulePropertyValue(QCItem item)
        {
            return item.QCSubject;
        }

        /// <summary>
        /// Closing has nothing to commit or roll back here, whether or not the edit was accepted.
        /// </summary>
        protected override void OnClosed(bool accept)
        {
        }

        private void CreateContextMenu()
        {
            var viewModels = new List<IMenuItemViewModel>();

            // Static field initializers run before the first instance constructor, so _menu is
            // already filled when this loop runs.
            foreach (var subject in _menu)
            {
                viewModels.Add(new SubjectPopupItemViewModel(subject, this));
            }
            MenuItems = new ObservableCollection<IMenuItemViewModel>(viewModels);
        }

        /// <summary>
        /// Menu order follows this list, and these nine subjects are the only ones offered.
        /// </summary>
        private static List<QCSubject> _menu=new List<QCSubject>
        {
            QCSubject.SignalCV, QCSubject.OD,QCSubject.CutOffSignal, QCSubject.CutOffIndex, QCSubject.CutOffxFactor,
            QCSubject.PositiveControl, QCSubject.Neutralize,
            QCSubject.XFactor, QCSubject.SignalToBackground
        };
    }
}
