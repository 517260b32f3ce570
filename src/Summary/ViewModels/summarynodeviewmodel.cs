/*
 * Tree node that holds the summary tabs built from a summary response and keeps column sorting
 * across rebuilds. Update replaces the tabs with one grid tab per replicate plus one combined tab
 * for all step items. It reapplies each item's saved sort and marks the node dirty. The tabs are
 * only refreshed once the node is both selected and dirty. When any tab's sort changes, the sort
 * of every tab is collected into the saved layout, which the next Update reads back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels
{
    using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    public class SummaryNodeViewModel : BaseTreeViewModel
    {
        public event EventHandler RefreshRequested;

        public event EventHandler SummaryLayoutChanged;

        public event EventHandler SummaryNodeActivated;

        /// <summary>
        /// Set by Update and cleared by TryRefresh, so the tabs refresh once per update and only
        /// while the node is selected.
        /// </summary>
        private bool _isDirty;
        private bool _hasData;
        private ObservableCollection<ISummaryTabViewModel> _tabs;
        /// <summary>
        /// The last collected column sort for each item handle; it can also be set from outside
        /// through CurrentSummaryLayout before Update runs.
        /// </summary>
        private SummaryLayout _savedSummaryLayout;
        private SummaryItemViewModelFactory _vmFactory = new SummaryItemViewModelFactory();

        public SummaryNodeViewModel(Guid viewId)
            : base(viewId)
        {
            Name = SessionModule.SummaryNodeName;
            Tabs = new ObservableCollection<ISummaryTabViewModel>();
            OnSelected = OnNodeSelected;
            // Stays hidden until CalculationResultsReceived makes it visible.
            IsVisible = false;
        }

        public ObservableCollection<ISummaryTabViewModel> Tabs
        {
            get { return _tabs; }
            private set
            {
                // Swapping in a new collection disposes every tab in the old one, which for a
                // GeneralTabViewModel also ends its grid subscription. No change notification is
                // raised here; OnTabsCreated raises it.
                var old = _tabs;
                _tabs = value;
                if (old != null)
                {
                    foreach (var tab in old)
                    {
                        tab.Dispose();
                    }
                }
            }
        }

        public SummaryLayout CurrentSummaryLayout
        {
            get { return _savedSummaryLayout; }
            set { _savedSummaryLayout = value; }
        }

        public bool IsGeneratingSummary
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool HasData
        {
            get { return _hasData; }
            private set
            {
                // Notification is raised only on a real change.
                if (_hasData == value)
                {
                    return;
                }

                _hasData = value;
                OnPropertyChanged();
            }
        }

        public bool ResultsReceived
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public SessionViewModel SessionViewModel { get; set; }

        public void CalculationResultsReceived()
        {
            ResultsReceived = true;
            IsVisible = true;

            // it should not display lastly, summary still needs to be updated. 
            HasData = false;
        }

        public void SetLoading(bool isLoading)
        {
            foreach (var tab in Tabs)
            {
                tab.IsLoading = isLoading;
            }
        }

        public void Update(SummaryResponse summaryResponse)
        {
            // The current tabs are unhooked before they are replaced and disposed, so a discarded
            // tab can no longer trigger a layout save.
            AboutToCreateTabs();
            var replicateVms = CreateReplicateViewModels(summaryResponse.Replicates);
            var stepVms = CreateStepViewModels(summaryResponse.Steps);

            var allTabs = new List<ISummaryTabViewModel>();
            allTabs.AddRange(replicateVms);
            allTabs.AddRange(stepVms);
            // Replicate tabs come first, then the step tab. For example, three replicates plus
            // steps give four tabs.
            Tabs = new ObservableCollection<ISummaryTabViewModel>(allTabs);

            // in absence of repeate step, there are not step tabs.
            if (Tabs.Any())
            {
                IsSummaryChild = false;
                IsLastInList = true;
            }

            OnTabsCreated();
            // Setting _isDirty before TryRefresh makes the new tabs refresh now if the node is
            // selected, or on its next selection otherwise.
            _isDirty = true;
            HasData = Tabs.Count != 0;
            TryRefresh();
        }

        #region Override

        public override void ActivateViewModel(Session session)
        {
            base.ActivateViewModel();
            OnSummaryNodeActivated();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Clears the selection callback set in the constructor, so a disposed node no longer
            // runs TryRefresh.
            OnSelected = null;
            if (_tabs != null)
            {
                foreach (var viewModel in _tabs)
                {
                    viewModel.Dispose();
                }
            }
        }

        #endregion

        protected virtual void OnSummaryNodeActivated()
        {
            var handler = SummaryNodeActivated;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void OnNodeSelected(IBaseTreeViewModel obj)
        {
            TryRefresh();
        }

        private IList<ISummaryTabViewModel> CreateReplicateViewModels(IList<SummaryItem> replicates)
        {
            var ret = new List<ISummaryTabViewModel>();
            foreach (var item in replicates)
            {
                var grid = new DynamicSummaryGridViewModel
                {
                    ShowTitle = false,
                    IsSortingAllowed = true
                };
                var vm = new GeneralTabViewModel(grid)
                {
                    Name = item.Name,
                };
                vm.Grid.Update(item, GetSavedColumnSortInfo(item.Handle));
                ret.Add(vm);
            }

            return ret;
        }

        private IList<ISummaryTabViewModel> CreateStepViewModels(IList<StepSummary> steps)
        {
            // An empty step list gives no tab. A non-empty list whose steps hold no items still
            // gives one tab, with an empty item list.
            if (steps.Count == 0)
            {
                return new List<ISummaryTabViewModel>();
            }

            var items = new List<ISummaryItemViewModel>();
            foreach (var item in steps.SelectMany(x => x.Items))
            {
                var vm = _vmFactory.CreateViewModel(item, this.SessionViewModel);
                vm.Update(item, GetSavedColumnSortInfo(item.Handle));
                items.Add(vm);
            }

            return new List<ISummaryTabViewModel>()
            {
                new SpecialTabViewModel(items)
            };
        }

        /// <summary>
        /// To save the expensive resource, update work is executed when node is selected.
        /// </summary>
        private void TryRefresh()
        {
            // Both conditions are needed: an unselected node just stays dirty, and a clean node
            // does not refresh again when it is selected again.
            if (!IsSelected || !_isDirty)
            {
                return;
            }

            _isDirty = false;
            foreach (var tab in Tabs)
            {
                tab.Refresh();
            }

            // Raised only after every tab has refreshed. SummaryNodeView handles it by selecting
            // the first tab when none is selected.
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        private SummaryLayout GetSummaryLayout()
        {
            var ret = new Dictionary<SummaryItemHandle, List<ColumnSortInfo>>();

            foreach (var tab in Tabs)
            {
                foreach (var x in tab.SortInfo)
                {
                    // All tabs' sort entries are merged into one dictionary; if two tabs report
                    // the same handle, the later tab's entry wins.
                    ret[x.Key] = x.Value;
                }
            }

            return new SummaryLayout()
            {
                ColumnFieldSortOrder = ret
            };
        }

        private void TryAddColumnSortInfo(ISummaryItemViewModel vm, ref Dictionary<SummaryItemHandle, IList<ColumnSortInfo>> ret)
        {
            if (vm.ItemHandle == null || vm.SortInfoProvider == null)
            {
                return;
            }

            ret[vm.ItemHandle] = vm.SortInfoProvider.SortInfo;
        }

        private void SaveSummaryLayout()
        {
            _savedSummaryLayout = GetSummaryLayout();
        }

        private List<ColumnSortInfo> GetSavedColumnSortInfo(SummaryItemHandle handle)
        {
            if (_savedSummaryLayout == null)
            {
                return null;
            }

            // When no key matches, FirstOrDefault returns a default pair whose Value is null. So
            // an item with no saved entry gets null, just as every item does when nothing has been
            // saved yet.
            return _savedSummaryLayout.ColumnFieldSortOrder.FirstOrDefault(x => x.Key.Equals(handle)).Value;
        }

        private void AboutToCreateTabs()
        {
            foreach (var tab in Tabs)
            {
                tab.ColumnSortInfoChanged -= OnColumnSortInfoChanged;
            }
        }

        private void OnTabsCreated()
        {
            foreach (var tab in Tabs)
            {
                tab.ColumnSortInfoChanged += OnColumnSortInfoChanged;
            }

            // The Tabs notification is raised here because the private setter raises none.
            OnPropertyChanged(() => Tabs);
            OnPropertyChanged(() => HasData);
        }

        private void OnColumnSortInfoChanged(object sender, EventArgs e)
        {
            // A change in any one tab saves the sort of all tabs, not only the sender's, before
            // listeners are told the layout changed.
            SaveSummaryLayout();
            SummaryLayoutChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
