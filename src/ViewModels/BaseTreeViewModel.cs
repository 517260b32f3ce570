using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    /// Base class for use with multi-selectable tree views.
    /// </summary>
    public abstract class BaseTreeViewModel : ViewModelBase, IBaseTreeViewModel
    {

        #region Public events
        /// <summary>
        /// Occurs when a remove process has started.
        /// </summary>
        public event EventHandler<EventArgs> RemoveRequested;
        #endregion

        #region Private Members
        /// <summary>
        /// Indicates if this node is currently selected.
        /// </summary>
        private bool _isSelected;

        private string _name = string.Empty;
        private BaseTreeViewModel _parent;

        #endregion

        #region Constructor(s) and Destructor(s)
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="viewId"></param>
        protected BaseTreeViewModel(Guid viewId)
            : base(viewId)
        {
            Children = new ObservableCollection<IBaseTreeViewModel>();
            // Nodes start expanded and cannot be collapsed until IsCollapseAllowed is set.
            IsExpanded = true;
            IsCollapseAllowed = false;
            IsUpDownVisible = true;
            IsDeleteVisible = true;
            // Nodes cannot be removed by default, and the remove command throws until a subclass
            // enables IsRemovable.
            IsRemovable = false;
            IsVisible = true;
            RemoveCommand = new RelayCommand((_) => Remove());
            Ribbon = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the node
        /// </summary>
        public string Name { get { return GetName(); } set { SetName(value); OnPropertyChanged("Name"); } }

        /// <summary>
        /// Gets or sets the unique identifier of the node.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the child/children of this node
        /// </summary>
        public ObservableCollection<IBaseTreeViewModel> Children
        {
            get { return Get<ObservableCollection<IBaseTreeViewModel>>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the parent of this node
        /// </summary>
        public IBaseTreeViewModel Parent
        {
            get { return _parent; }
            set
            {
                // AboutToChangeParent fires while the old parent is still set, so handlers can
                // unsubscribe from it before the parent changes.
                if (AboutToChangeParent != null)
                    AboutToChangeParent(this, EventArgs.Empty);
                // A parent that is not a BaseTreeViewModel is stored as null.
                _parent = value as BaseTreeViewModel;
                if (ParentChanged != null)
                    ParentChanged(this, EventArgs.Empty);
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Gets or sets the ribbon for for context sensitive commands of this node
        /// </summary>
        public virtual CategoryModel Ribbon { get; set; }

        /// <summary>
        /// Gets or sets the type of the clicked treeview item.
        /// </summary>
        public TreeViewItemType Type { get; set; }

        /// <summary>
        /// Gets or sets the type of the Summary Node.
        /// </summary>
        public SummaryNodeType SummaryType { get; set; }

        /// <summary>
        /// Gets or sets the function called when node is selected
        /// </summary>
        public Action<IBaseTreeViewModel> OnSelected { get; set; }

        /// <summary>
        /// Gets or sets if this node is currently selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(() => IsSelected);
                // IsBusy is set on every assignment, including deselection, and is not cleared
                // here.
                IsBusy = true;
                // The selection callback runs only when the node becomes selected.
                if (OnSelected != null && _isSelected) { OnSelected(this); }
            }
        }

        /// <summary>
        /// Gets or sets if this node is visible or not
        /// </summary>
        public bool IsVisible
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets if this node can be renamed.
        /// </summary>
        public bool CanBeRenamed
        {
            // Renaming follows the enabled state.
            get { return IsEnabled; }
        }

        /// <summary>
        /// Gets or sets if the move up/down buttons are visible.
        /// </summary>
        public bool IsUpDownVisible
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets if the delete button is visible.
        /// </summary>
        public bool IsDeleteVisible
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets if the view model should be removable.
        /// </summary>
        public bool IsRemovable
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets whether or not the tree node is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return Get<bool>(); }
            set
            {
                // Setting IsEnabled also overwrites IsVerificationEnabled with the same value.
                IsVerificationEnabled = value;
                Set(value);
            }
        }

        /// <summary>
        /// Gets whether or not the IsEnable property is allowed to Change
        /// </summary>
        public bool IsVerificationEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        /// <summary>
        /// Gets if the node is actually executing or not
        /// </summary>
        public bool IsExecuting
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets if this node is cut (for move/copy operations)
        /// </summary>
        public bool IsCut
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets if this node is expanded or not (displaying children)
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                // A collapse request is refused while collapsing is not allowed, and the change
                // notification makes the bound view spring back to expanded.
                if (value == false && IsCollapseAllowed == false)
                {
                    OnPropertyChanged(() => IsExpanded);
                    return;
                }

                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets if this item can be collapsed
        /// </summary>
        public bool IsCollapseAllowed { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// Gets if this node is the last child within its parent
        /// </summary>
        public bool IsLastChild { get { return (Parent != null && Parent.Children.Last() == this) || IsLastInList; } }

        /// <summary>
        /// Gets or sets if this node is the last one in the flatten list of items
        /// </summary>
        public bool IsLastInList { get { return Get<bool>(); } set { Set(value); OnPropertyChanged(() => IsLastChild); } }

        /// <summary>
        /// Gets if this is a SummaryChild node or not
        /// </summary>
        public bool IsSummaryChild { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// Gets or sets the command that will call <see cref="IBaseTreeViewModel.Remove"/> method.
        /// </summary>
        public RelayCommand RemoveCommand { get; private set; }

        #endregion

        #region Public Methods

        /// <see cref="IDropTarget.DragOver"/>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            // By default no node accepts drops; subclasses override this to allow them.
            dropInfo.Effects = DragDropEffects.None;
        }

        /// <see cref="IDropTarget.Drop"/>
        public virtual void Drop(IDropInfo dropInfo)
        {

        }

        /// <summary>
        /// Called when leaving this view
        /// </summary>
        public override void LeaveViewModel()
        {
            base.LeaveViewModel();
        }

        /// <summary>
        /// Will inform the children when their IsLastChild is possibly changed.
        /// </summary>
        public virtual void ChildrenChanged()
        {
            foreach (var child in Children)
            {
                // The cast assumes every child derives from BaseTreeViewModel; any other child
                // throws InvalidCastException.
                var castedChild = (BaseTreeViewModel)child;
                // The notification is raised on each child, because IsLastChild depends on the
                // child's position within this collection.
                castedChild.OnPropertyChanged(() => IsLastChild);
            }
        }

        /// <summary>
        /// Called when this node is being moved (up/down operation)
        /// </summary>
        public virtual void NodeMoved() { }

        /// <see cref="IBaseTreeViewModel.UpdatePlateTemplate(PlateTemplate, bool)"/>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="plateTemplate"/> is <c>null</c>.</exception>
        public void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged)
        {
            if (null == plateTemplate)
            {
                throw new ArgumentNullException("plateTemplate");
            }
            OnPlateTemplateUpdated(plateTemplate, platesChanged);
        }

        /// <see cref="IBaseTreeViewModel.UpdateInstrument(Instrument)"/>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="instrument"/> is <c>null</c>.</exception>
        public void UpdateInstrument(Instrument instrument)
        {
            if (null == instrument)
            {
                throw new ArgumentNullException("instrument");
            }
            OnInstrumentUpdated(instrument);
        }

        /// <see cref="IBaseTreeViewModel.PlatesChanged(PlateLayout)"/>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="plateLayout"/> is <c>null</c>.</exception>
        public void PlatesChanged(PlateLayout plateLayout)
        {
            if (null == plateLayout)
            {
                throw new ArgumentNullException("plateLayout");
            }
            OnPlatesChanged(plateLayout);
        }

        /// <see cref="IBaseTreeViewModel.SampleGroupsChanged(PlateLayout)"/>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="plateLayout"/> is <c>null</c>.</exception>
        public void SampleGroupsChanged(PlateLayout plateLayout)
        {
            if (null == plateLayout)
            {
                throw new ArgumentNullException("plateLayout");
            }
            OnSampleGroupsChanged(plateLayout);
        }

        /// <summary>
        /// Called when Stop button is clicked
        /// </summary>
        public void Stop()
        {
            OnStop();
        }

        /// <see cref="IBaseTreeViewModel.CanStop"/>
        public virtual bool CanStop()
        {
            return false;
        }

        /// <see cref="IBaseTreeViewModel.Copy"/>
        public void Copy()
        {
            OnCopy();
        }

        /// <see cref="IBaseTreeViewModel.CanCopy"/>
        public virtual bool CanCopy()
        {
            return false;
        }

        /// <see cref="IBaseTreeViewModel.Cut"/>
        public void Cut()
        {
            OnCut();
        }

        /// <see cref="IBaseTreeViewModel.CanCut"/>
        public virtual bool CanCut()
        {
            return false;
        }

        /// <see cref="IBaseTreeViewModel.Delete"/>
        public void Delete()
        {
            OnDelete();
        }

        /// <see cref="IBaseTreeViewModel.CanDelete"/>
        public virtual bool CanDelete()
        {
            return false;
        }

        /// <see cref="IBaseTreeViewModel.SelectAll"/>
        public void SelectAll()
        {
            OnSelectAll();
        }

        /// <see cref="IBaseTreeViewModel.CanSelectAll"/>
        public virtual bool CanSelectAll()
        {
            return false;
        }

        /// <see cref="IBaseTreeViewModel.Undo"/>
        public void Undo()
        {
            OnUndo();
        }

        /// <see cref="IBaseTreeViewModel.CanUndo"/>
        public virtual bool CanUndo()
        {
            return false;
        }

        /// <see cref="IBaseTreeViewModel.Redo"/>
        public void Redo()
        {
            OnRedo();
        }

        /// <see cref="IBaseTreeViewModel.CanRedo"/>
        public virtual bool CanRedo()
        { return false; }

        /// <see cref="IBaseTreeViewModel.SessionSigned"/>
        public void SessionSigned(Session session)
        {
            OnSessionSigned(session);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Override to add custom behavior (see remarks).
        /// </summary>
        /// <remarks>
        /// <para>
        /// Default implementation does nothing since no sessions can be signed.
        /// </para>
        /// <para>
        /// Typically, only <see cref="SessionRootViewModel"/> will have a sinature but any node in the tree can implement this method
        /// if it needs to act on <see cref="IBaseTreeViewModel.SessionSigned"/> calls.
        /// </para>
        /// </remarks>
        /// <param name="session">Session associated to this signature.</param>
        protected virtual void OnSessionSigned(Session session) { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnPlatesChanged(PlateLayout plateLayout) { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnSampleGroupsChanged(PlateLayout plateLayout) { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged) { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnInstrumentUpdated(Instrument instrument) { }

        /// <summary>
        /// Call if stop functionality is available for TreeViewModel
        /// </summary>
        protected virtual void OnStop() { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnCopy() { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnCut() { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnDelete() { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnSelectAll() { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnUndo() { }

        /// <summary>
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void OnRedo() { }

        /// <summary>
        /// raise the removal request
        /// </summary>
        protected virtual void Remove()
        {
            if (!IsRemovable)
            {
                throw new System.NotSupportedException(
                    string.Format("Removing '{0}' tree view model is not allowed", Name));
            }
            // The removal itself is left to the RemoveRequested subscribers; the node only raises
            // the request.
            if (RemoveRequested != null) { RemoveRequested(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Get the name of the node
        /// </summary>
        /// <returns></returns>
        protected virtual string GetName()
        {
            return _name;
        }

        /// <summary>
        /// Set the name of the node
        /// </summary>
        /// <param name="name">The name to set</param>
        protected virtual void SetName(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Sets current node to busy while executing this action.
        /// </summary>
        /// <param name="action"></param>
        protected void ExecuteBusyInBackground(Action action)
        {
            // The busy flag frames the action, but if the action throws, IsBusy is not reset.
            DispatcherHelper.ExecuteInBackground(async () =>
            {
                IsBusy = true;
                //This is just to force UI to "freeze if needed"
                await Task.Delay(10);
                action();
                IsBusy = false;
            });
        }

        /// <summary>
        /// Method to clean up resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to releases only unmanaged resources
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        #region Region Events
        /// <summary>
        /// Occurs right before Parent is changed
        /// This is used to unsubscribe from PropertyChanged event
        /// </summary>
        public event EventHandler<EventArgs> AboutToChangeParent;

        /// <summary>
        /// Occurs after the Parent is changed
        /// This is used to subscribe to the new parents's PropertyChanged event
        /// </summary>
        public event EventHandler<EventArgs> ParentChanged;
        #endregion
    }// end class
}// end namespace
