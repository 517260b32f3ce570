using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    /// <summary>
    /// Event args used for when the add item context menu needs to create the stepped item.
    /// </summary>
    public class AddContextMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddContextMenuEventArgs"/> class.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="comparison">The comparison.</param>
        public AddContextMenuEventArgs(QCSubject subject, QCComparison comparison)
        {
            Subject = subject;
            Comparison = comparison;
        }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        public QCSubject Subject { get; private set; }

        /// <summary>
        /// Gets the comparison.
        /// </summary>
        public QCComparison Comparison { get; private set; }
    }

    /// <summary>
    /// Top-level add menu: one parent entry per subject, with a child per comparison; choosing a
    /// child raises AddRequested.
    /// </summary>
    public class AddItemContextMenu : ViewModelBase
    {
        QualityControlStepViewModel _stepViewModel;

        /// <summary>
        /// Shared by several subjects; the same list instance is used by each key.
        /// </summary>
        private static IList<QCComparison> _defaultComparisons = new List<QCComparison>()
                {
                    QCComparison.LessThan,
                    QCComparison.GreaterThan,
                    QCComparison.Between,
                    QCComparison.NotBetween,
                    QCComparison.LessOrGreaterThan,
                    QCComparison.GreaterOrEqual
                };

        private static Dictionary<QCSubject, IList<QCComparison>> _menu = new Dictionary<QCSubject, IList<QCComparison>>()
            {
                 {QCSubject.AbsoluteDeviation, _defaultComparisons},
                 {QCSubject.SSmd, _defaultComparisons},
                 {QCSubject.CVPercent, _defaultComparisons},
                 {QCSubject.MaxDeviation, _defaultComparisons},
                 {QCSubject.PlusMinus, _defaultComparisons},
                 {QCSubject.Range, _defaultComparisons},
                 {QCSubject.Sample, new List<QCComparison>()},
                 {QCSubject.StdDev, _defaultComparisons},
                 {QCSubject.User, new List<QCComparison>()},
            };

        public AddItemContextMenu(QualityControlStepViewModel stepViewModel, Guid viewId) : base(viewId)
        {
            _stepViewModel = stepViewModel;
            CreateContextMenu();
        }

        public event EventHandler<AddContextMenuEventArgs> AddRequested;

        /// <summary>
        /// Gets the menu items.
        /// </summary>
        public IList<IMenuItemViewModel> AddMenuItems { get; private set; }

        /// <summary>
        /// Called when an item is selected, to notify anyone listening that the comparison type
        /// was selected.  This will allow the class that is listening to this to
        /// create the item.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="comparison">The comparison.</param>
        public void OnItemSelected(QCSubject subject, QCComparison comparison)
        {
            // The menu does not make the rule itself; with no subscriber the choice is lost.
            if (AddRequested != null)
                AddRequested(this, new AddContextMenuEventArgs(subject, comparison));
        }

        private void CreateContextMenu()
        {
            List<IMenuItemViewModel> list = new List<IMenuItemViewModel>();

            // Entries follow the order of the dictionary keys.
            foreach (QCSubject type in _menu.Keys)
                list.Add(CreateMenuItem(type, _menu[type]));

            AddMenuItems = new ObservableCollection<IMenuItemViewModel>(list);
        }

        private AddMenuItemViewModel CreateMenuItem(QCSubject subject, IList<QCComparison> comparisons)
        {
            var parent = new AddMenuItemViewModel(subject, this);
            // Children are built with the subject as well, so each click carries both values.
            var children = comparisons.Select(x => new AddMenuItemViewModel(subject, x, this)); 

            parent.MenuItems = new ObservableCollection<IMenuItemViewModel>(children);

            return parent;
        }
    }

}
