/*
 * Menu entry for one subject in the subject popup. Its text is the translated subject, and its
 * command passes the subject to the popup's OnRulePropertyChanged, which raises ValueChanged at
 * once.
 */
using System.Collections.Generic;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class SubjectPopupItemViewModel : IMenuItemViewModel
    {
        SubjectPopupViewModel _menu;

        public SubjectPopupItemViewModel(QCSubject subject, SubjectPopupViewModel menu)
        {
            _menu = menu;
            Subject = subject;

            MenuItems = new List<IMenuItemViewModel>();
            Command = new RelayCommand(_ =>
            {
                // A change is raised on every click, even when the subject is unchanged.
                _menu.OnRulePropertyChanged(Subject);
            });
        }

        public QCSubject Subject { get; private set; }

        public string Text { get { return Subject.Translate(); } }
        public IList<IMenuItemViewModel> MenuItems { get; set; }
        public RelayCommand Command { get; set; }
    }
}
