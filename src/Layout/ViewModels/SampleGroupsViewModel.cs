/*
 * Keeps a view's list of plate-layout sample groups and the current selection, adds and removes
 * groups through the layout manager with undo/redo, and reports validation errors on demand
 * through INotifyDataErrorInfo. Groups are held in _sampleGroups and shown sorted by name, while
 * the selection lives in a separate observable collection that the setters replace as a whole.
 * Adding takes two steps: AddNewSampleGroup turns NewName into a pending NewSampleGroup, and
 * AddSampleGroup writes a named group to the layout manager, records an undo package, selects the
 * group and publishes SampleGroupsChangedEvent. The parameterless constructor sets _copy and
 * leaves the managers unset, and UpdateValues copies name, mode and selection from another
 * instance.
 */
namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;

  using Microsoft.Practices.Prism.Events;

  using Brimerel.MIP.Platform.Common;
  using Brimerel.MIP.Platform.Domain;
  using Brimerel.MIP.UI.App.WpfUI.Common;
  using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
  using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
  using Brimerel.MIP.UI.SessionModule.Events;
  using Brimerel.MIP.UI.SessionModule.Layout.Model;

  using SampleGroup = Brimerel.MIP.UI.SessionModule.Layout.Model.SampleGroup;

  /// <summary>
  /// Errors are never stored; GetErrorsList works them out on each request, and ErrorsChanged is
  /// raised whenever a property those checks read has changed.
  /// </summary>
  public class SampleGroupsViewModel : PlateLayoutViewModelBase, INotifyDataErrorInfo
  {
    /// <summary>
    /// Names of exactly 100 characters are accepted. AddNewSampleGroup throws above this limit and
    /// AddSampleGroup shows a warning instead.
    /// </summary>
    internal const int SampleGroupNameMaxLength = 100;
    /// <summary>
    /// SetSampleGroups and UpdateSampleGroups replace this collection rather than editing it, so
    /// bindings depend on the SampleGroups change notification. Items are cast to Model.SampleGroup
    /// when read.
    /// </summary>
    protected ObservableCollection<ISampleGroup> _sampleGroups;

    private readonly ILayoutManager _layoutManager;
    private readonly UiUndoManager _undoManager;

    private readonly ICommand _addSampleGroupCommand;
    private readonly RelayCommand _addNewSampleGroupCommand;
    private readonly ICommand _cancelSampleGroupAddCommand;
    private readonly ICommand _removeSampleGroupCommand;

    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// Set only by the parameterless constructor, and while set, writes through
    /// SelectedSampleGroupObjectList are ignored.
    /// </summary>
    private readonly bool _copy;

    /// <summary>
    /// Each time this collection is replaced, the CollectionChanged handler must be detached from
    /// the old one and attached to the new one, so that in-place edits still raise ErrorsChanged
    /// for the selection.
    /// </summary>
    private ObservableCollection<object> _selectedSampleGroups;
    private string _newName;
    private SampleGroupViewModel _newSampleGroup;

    /// <summary>
    /// Leaves the layout manager, undo manager and aggregator unset, and sets _copy after the
    /// shared constructor has run.
    /// </summary>
    public SampleGroupsViewModel()
      : this(Guid.Empty)
    {
      _copy = true;
    }

    /// <summary>
    /// Dependencies are checked and stored first because SetSampleGroups reads _layoutManager.
    /// After that the groups are loaded, the first one is selected, and the first free default name
    /// is proposed.
    /// </summary>
    public SampleGroupsViewModel(IEventAggregator eventAggregator, ILayoutManager layoutManager, UiUndoManager undoManager, Guid viewId)
      : this(viewId)
    {
      if (layoutManager == null)
      {
        throw new ArgumentNullException("layoutManager");
      }

      if (undoManager == null)
      {
        throw new ArgumentNullException("undoManager");
      }

      if (eventAggregator == null)
      {
        throw new ArgumentNullException("eventAggregator");
      }

      _eventAggregator = eventAggregator;
      _layoutManager = layoutManager;
      _undoManager = undoManager;
      _copy = false;
      SetSampleGroups();
      GenerateNewName();
    }

    private SampleGroupsViewModel(Guid viewId)
      : base(viewId)
    {
      _sampleGroups = new ObservableCollection<ISampleGroup>();
      // The setter runs here and assigns an empty selection, since no groups exist yet. The next
      // line then replaces that collection with a fresh one and attaches the handler.
      UseMultipleSampleGroups = false;
      _selectedSampleGroups = new ObservableCollection<object>();
      _selectedSampleGroups.CollectionChanged += SelectedSampleGroups_CollectionChanged;

      _addSampleGroupCommand = new RelayCommand(AddSampleGroup);
      // Stays enabled only while no pending group exists.
      _addNewSampleGroupCommand = new RelayCommand(AddNewSampleGroup, CanAddNewSampleGroup);
      _cancelSampleGroupAddCommand = new RelayCommand(CancelSampleGroupAdd);
      _removeSampleGroupCommand = new RelayCommand(RemoveSampleGroup);

      _newName = string.Empty;
      _newSampleGroup = null;
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public bool HasErrors
    {
      // Passing null runs every check, so this is true when there are no groups, when nothing is
      // selected, or when the pending group reports errors.
      get { return GetErrorsList(null).Any(); }
    }

    public bool UseMultipleSampleGroups
    {
      get { return Get<bool>(); }
      set
      {
        Set<bool>(value);
        // Switching to single selection reduces the selection to the alphabetically first group,
        // or to nothing if there are no groups. Switching to multiple selection keeps the current
        // selection.
        if (!value)
        {
          if (SampleGroups.Any())
          {
            SelectedSampleGroupObjectList = new List<object> { SampleGroups.First() };
          }
          else
          {
            SelectedSampleGroupObjectList = new List<object>();
          }
        }
      }
    }

    public ICommand AddSampleGroupCommand
    {
      get { return _addSampleGroupCommand; }
    }

    public IOwnedCommand AddNewSampleGroupCommand
    {
      get { return _addNewSampleGroupCommand; }
    }

    public ICommand CancelSampleGroupAddCommand
    {
      get { return _cancelSampleGroupAddCommand; }
    }

    public ICommand RemoveSampleGroupCommand
    {
      get { return _removeSampleGroupCommand; }
    }

    /// <summary>
    /// GenerateNewName overwrites this proposed name after each reload of the groups and on cancel.
    /// </summary>
    public string NewName
    {
      get
      {
        return _newName;
      }
      set
      {
        if (Equals(_newName, value))
        {
          return;
        }

        _newName = value;
        OnPropertyChanged();
      }
    }

    public bool HasNew
    {
      get
      {
        return NewSampleGroup != null;
      }
    }

    public SampleGroupViewModel NewSampleGroup
    {
      get
      {
        return _newSampleGroup;
      }
      set
      {
        if (Equals(_newSampleGroup, value))
        {
          return;
        }

        // Changing the pending group also changes HasNew and the errors, because GetErrorsList
        // pulls errors from the pending view model.
        _newSampleGroup = value;
        OnPropertyChanged();
        OnPropertyChanged(() => HasNew);
        NotifyErrorChanged(PropertyHelper.GetPropertyName(() => NewSampleGroup));
      }
    }

    public List<SampleGroup> SampleGroups
    {
      get
      {
        // Each call builds a new list ordered by Name, so adding to or clearing the returned list
        // changes nothing that is stored.
        return _sampleGroups.Cast<SampleGroup>().OrderBy(g => g.Name).ToList();
      }
    }

    public List<SampleGroup> SelectedSampleGroups
    {
      get
      {
        // Keeps selection order rather than name order. Unlike the object-list setter, this setter
        // is not blocked by _copy.
        return _selectedSampleGroups.Cast<SampleGroup>().ToList();
      }
      set
      {
        if (_selectedSampleGroups != null)
        {
          _selectedSampleGroups.CollectionChanged -= SelectedSampleGroups_CollectionChanged;
        }

        if (value == null)
        {
          _selectedSampleGroups = new ObservableCollection<object>();
        }
        else
        {
          _selectedSampleGroups = new ObservableCollection<object>(value.Cast<object>());
        }

        _selectedSampleGroups.CollectionChanged += SelectedSampleGroups_CollectionChanged;

        OnPropertyChanged();
        OnPropertyChanged(() => SelectedSampleGroupObjectList);
        NotifyErrorChanged(PropertyHelper.GetPropertyName(() => SelectedSampleGroups));
        NotifyErrorChanged(PropertyHelper.GetPropertyName(() => SelectedSampleGroupObjectList));
      }
    }

    public List<object> SelectedSampleGroupObjectList
    {
      get
      {
        // Returns a snapshot of the selection. The setter below repeats the replace-and-rewire
        // steps and notifies both selection properties.
        return _selectedSampleGroups.ToList();
      }
      set
      {
        if (_copy)
        {
          return;
        }

        if (_selectedSampleGroups != null)
        {
          _selectedSampleGroups.CollectionChanged -= SelectedSampleGroups_CollectionChanged;
        }

        if (value == null)
        {
          _selectedSampleGroups = new ObservableCollection<object>();
        }
        else
        {
          _selectedSampleGroups = new ObservableCollection<object>(value);
        }

        _selectedSampleGroups.CollectionChanged += SelectedSampleGroups_CollectionChanged;

        OnPropertyChanged();
        OnPropertyChanged(() => SelectedSampleGroups);
        NotifyErrorChanged(PropertyHelper.GetPropertyName(() => SelectedSampleGroups));
        NotifyErrorChanged(PropertyHelper.GetPropertyName(() => SelectedSampleGroupObjectList));
      }
    }

    public IEnumerable GetErrors(string propertyName)
    {
      // A null or empty property name returns the errors of every checked property.
      return GetErrorsList(propertyName);
    }

    public List<SampleGroup> GetSelectedSampleGroups()
    {
      // Because it uses "as", any entry that is not a SampleGroup becomes null in the result
      // instead of throwing.
      return SelectedSampleGroupObjectList.Select(o => o as SampleGroup).ToList();
    }

    internal void SetSampleGroups()
    {
      if (SampleGroups.Count > 0)
      {
        SampleGroups.Clear();
      }

      // When the manager returns null, the previous _sampleGroups are kept.
      if (_layoutManager.SampleGroups != null)
      {
        var sampleGroups = ModelMapper.MapToIEnumerable<Platform.Domain.SampleGroup, Model.SampleGroup>(_layoutManager.SampleGroups).ToList();
        _sampleGroups = new ObservableCollection<ISampleGroup>(sampleGroups);
      }

      // Picks the first group in the manager's order, not the name order that SampleGroups uses.
      var selectedGroup = _sampleGroups.FirstOrDefault();
      if (selectedGroup != null)
      {
        SelectedSampleGroupObjectList = new List<object> { selectedGroup };
      }

      OnPropertyChanged(() => SampleGroups);
      NotifyErrorChanged(PropertyHelper.GetPropertyName(() => SampleGroups));
    }

    internal void UpdateValues(SampleGroupsViewModel sampleGroupsViewModel)
    {
      // The source selection is read before UseMultipleSampleGroups is set, because setting it to
      // false here collapses this instance's selection.
      var selectedSampleGroups = sampleGroupsViewModel.SelectedSampleGroupObjectList.Cast<ISampleGroup>().ToList();
      var useMultiSampleGroups = sampleGroupsViewModel.UseMultipleSampleGroups;
      NewName = sampleGroupsViewModel.NewName;
      // Example: the source has multiple selection on with A and C selected, and this instance
      // holds A and B. The result keeps A, matching by SampleGroup equality.
      UseMultipleSampleGroups = useMultiSampleGroups;
      if (useMultiSampleGroups)
      {
        // Keeps only the source's selections that also exist here; with none in common the
        // alphabetically first group is chosen, or none when this instance has no groups.
        var intersect = SampleGroups.Intersect(selectedSampleGroups);
        SelectedSampleGroupObjectList = (intersect.Any()) ? intersect.ToList<object>() : SampleGroups.Take(1).ToList<object>();
      }
      else
      {
        SelectedSampleGroupObjectList.Clear();
      }
    }

    /// <summary>
    /// Overriding dispose because of event subscription
    /// </summary>
    /// <param name="disposing">Flag for explicit disposing</param>
    protected override void Dispose(bool disposing)
    {
      // _disposed comes from the base class and prevents cleanup from running twice.
      if (!_disposed)
      {
        if (disposing)
        {
          if (_selectedSampleGroups != null)
          {
            // The handler is detached so the selection collection no longer references this
            // instance.
            _selectedSampleGroups.CollectionChanged -= SelectedSampleGroups_CollectionChanged;
          }

          // Dispose managed resources
          if (NewSampleGroup != null)
          {
            NewSampleGroup.Dispose();
          }
        }
      }

      // Call base class implementation.
      base.Dispose(disposing);
    }

    protected void AddNewSampleGroup(object param)
    {
      // This is the first step of adding: nothing is written to the layout manager, and the new
      // Guid identifies only the pending group. The duplicate check is an exact, case-sensitive
      // comparison.
      if (!string.IsNullOrEmpty(NewName))
      {
        if (NewName.Length > SampleGroupNameMaxLength)
        {
          throw new InvalidOperationException("New name for sample group is too long.");
        }

        if (SampleGroups.Any(g => string.Equals(g.Name, NewName)))
        {
          throw new InvalidOperationException("Sample group already exists with specified new name.");
        }

        var newSampleGroup = new SampleGroup { Id = Guid.NewGuid(), Name = NewName };
        var newVm = new SampleGroupViewModel(ViewId, newSampleGroup, this);
        NewSampleGroup = newVm;
      }
      else
      {
        throw new InvalidOperationException("New name cannot be empty or null.");
      }
    }

    protected void AddSampleGroup(object param)
    {
      // The name comes from the command parameter, not from NewName. Validation failures show a
      // warning and return instead of throwing.
      var name = param as string;
      if (!string.IsNullOrEmpty(name))
      {
        if (name.Length > SampleGroupNameMaxLength)
        {
          ValidationHelper.ShowMessageBox(
            Resources.SessionModule.SampleGroupNameTooLong, 
            Resources.SessionModule.AddNewSampleGroup, 
            MessageBoxButton.OK, 
            MessageBoxImage.Warning);
          return;
        }

        if (SampleGroups.Any(g => string.Equals(g.Name, name)))
        {
          ValidationHelper.ShowMessageBox(
            Resources.SessionModule.SampleGroupNameExists,
            Resources.SessionModule.AddNewSampleGroup,
            MessageBoxButton.OK,
            MessageBoxImage.Warning);
          return;
        }

        var sG = new SampleGroup { Id = Guid.NewGuid(), Name = name };
        // The snapshot must be taken before the manager changes, so that undo can restore this
        // state.
        var currentState = _layoutManager.GetState();
        var modSG = ModelMapper.Map<SampleGroup, Platform.Domain.SampleGroup>(sG);
        if (_layoutManager.AddSampleGroup(modSG))
        {
          var stateAfter = _layoutManager.GetState();
          // The action is built from the after and before states for this manager, and the package
          // starts with it so the manager state is restored before the list is reloaded.
          var deleteActionChange = _undoManager.CreateStateChangeAction(stateAfter, currentState, _layoutManager);
          var actionPackage = new UndoRedoActionPackage();
          actionPackage.AddAction(deleteActionChange);
          // Both directions reload the list from the manager, so it matches whichever state undo
          // or redo has left. It is executed now because the add has already happened.
          var collectionChangedAction = new UndoRedoAction
          {
            Execute = UpdateSampleGroups,
            UnExecute = UpdateSampleGroups
          };
          collectionChangedAction.Execute();
          actionPackage.AddAction(collectionChangedAction);

          // Set the selected sample group as part of the undo/redo action.
          var sGroupId = modSG.Id;
          // Undo drops the added group from the selection. Redo and the immediate execution change
          // nothing, because the selection is set right after.
          var selectChangedAction = new UndoRedoAction
          {
            Execute = () => { },
            UnExecute = () => { UpdateSelectedSampleGroups(sGroupId); }
          };
          selectChangedAction.Execute();
          actionPackage.AddAction(selectChangedAction);

          _undoManager.AddUndo(actionPackage);
          
          // Selects only the new group, found by id in the freshly reloaded list.
          SelectedSampleGroupObjectList = new List<object> { SampleGroups.Single(g => g.Id == sGroupId) };
          // Clearing the pending group makes AddNewSampleGroupCommand available again.
          NewSampleGroup = null;
          NotifySampleGroupChange();
        }
        else
        {
          ValidationHelper.ShowMessageBox(
            Resources.SessionModule.SampleGroupInvalidAdd, 
            Resources.SessionModule.AddNewSampleGroup, 
            MessageBoxButton.OK, 
            MessageBoxImage.Warning);
        }
      }
      else
      {
        ValidationHelper.ShowMessageBox(
          Resources.SessionModule.SampleGroupNameEmpty, 
          Resources.SessionModule.AddNewSampleGroup, 
          MessageBoxButton.OK, 
          MessageBoxImage.Warning);
      }
    }

    protected void RemoveSampleGroup(object param)
    {
      // Nothing happens when there are no groups or when the parameter is not a SampleGroup.
      if (!SampleGroups.Any())
      {
        return;
      }

      var removeSG = param as SampleGroup;
      if (removeSG == null)
      {
        return;
      }

      var modSG = ModelMapper.Map<SampleGroup, Platform.Domain.SampleGroup>(removeSG);
      var currentState = _layoutManager.GetState();
      if (_layoutManager.RemoveSampleGroup(modSG))
      {
        var stateAfter = _layoutManager.GetState();
        var deleteActionChange = _undoManager.CreateStateChangeAction(stateAfter, currentState, _layoutManager);
        var actionPackage = new UndoRedoActionPackage();
        actionPackage.AddAction(deleteActionChange);
        var collectionChangedAction = new UndoRedoAction
        {
          Execute = UpdateSampleGroups,
          UnExecute = UpdateSampleGroups
        };
        collectionChangedAction.Execute();
        actionPackage.AddAction(collectionChangedAction);

        // Set the selected sample group as part of the undo/redo action.
        var sGroupId = removeSG.Id;
        // This mirrors the add case: execute and redo drop the removed group from the selection,
        // and undo leaves the selection unchanged while the group list is reloaded.
        var selectChangedAction = new UndoRedoAction
        {
          Execute = () => { UpdateSelectedSampleGroups(sGroupId); },
          UnExecute = () => { }
        };
        selectChangedAction.Execute();
        actionPackage.AddAction(selectChangedAction);

        _undoManager.AddUndo(actionPackage);

        NotifySampleGroupChange();
      }
      else
      {
        // When the manager refuses the removal, an information box names the group and nothing is
        // recorded for undo.
        ValidationHelper.ShowMessageBox(
          string.Format(Resources.SessionModule.SampleGroupRemoveError, removeSG.Name),
          Resources.SessionModule.PipetContent,
          MessageBoxButton.OK,
          MessageBoxImage.Information);
      }
    }

    protected void CancelSampleGroupAdd(object param)
    {
      // Discards the pending group and proposes a fresh default name, because the user may have
      // edited NewName.
      GenerateNewName();
      NewSampleGroup = null;
    }

    private void NotifySampleGroupChange()
    {
      var currentSession = _layoutManager.GetSession();
      // Publishes the session's current plate layout tagged with this ViewId, so other views can
      // refresh.
      _eventAggregator.GetEvent<SampleGroupsChangedEvent>().Publish(
        new SampleGroupsChangedEventParameter(ViewId, currentSession.PlateLayout));
    }

    private bool CanAddNewSampleGroup(object obj)
    {
      return NewSampleGroup == null;
    }

    private void UpdateSampleGroups()
    {
      // Unlike SetSampleGroups, this does not change the selection. Undo and redo rely on the
      // separate selection action for that.
      var sampleGroups = ModelMapper.MapToIEnumerable<Platform.Domain.SampleGroup, Model.SampleGroup>(_layoutManager.SampleGroups);
      _sampleGroups = new ObservableCollection<ISampleGroup>(sampleGroups);
      OnPropertyChanged(() => SampleGroups);
      NotifyErrorChanged(PropertyHelper.GetPropertyName(() => NewName));

      // Generate next new name
      GenerateNewName();
    }

    private void UpdateSelectedSampleGroups(Guid removedId)
    {
      // SingleOrDefault gives null when the id is not selected, and removing null then leaves the
      // list unchanged. The setter is called either way and raises its notifications.
      var removedSelectedGroup = SelectedSampleGroupObjectList.Cast<Model.SampleGroup>().SingleOrDefault(g => g.Id == removedId);
      var selectedGroups = SelectedSampleGroupObjectList.ToList();
      selectedGroups.Remove(removedSelectedGroup);

      SelectedSampleGroupObjectList = new List<object>(selectedGroups);
    }

    private void GenerateNewName()
    {
      var groupPrefix = Resources.SessionModule.SampleGroupNamePrefix;
      var i = 1;
      string groupName = null;
      // Formats the prefix with 1, 2 and so on until the result is non-empty and unused. For
      // example, if the names for 1 and 2 exist, the name for 3 is chosen.
      while (string.IsNullOrEmpty(groupName) || SampleGroups.Any(g => string.Equals(g.Name, groupName)))
      {
        groupName = string.Format(groupPrefix, i);
        i++;
      }
      NewName = groupName;
    }

    private void NotifyErrorChanged(string viewModelPropertyName)
    {
      // The handler is checked for null because nothing may be subscribed.
      if (ErrorsChanged != null)
      {
        ErrorsChanged(this, new DataErrorsChangedEventArgs(viewModelPropertyName));
      }
    }

    private void SelectedSampleGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // In-place edits to the selection only change the error for the selection-list property, so
      // only that one is raised.
      NotifyErrorChanged(PropertyHelper.GetPropertyName(() => SelectedSampleGroupObjectList));
    }

    protected IList<string> GetErrorsList(string propertyName)
    {
      var messages = new List<string>();
      // Each block runs either for a full query (null or empty name) or when the name matches. The
      // pending group's own errors are requested with an empty name, which asks for all of them.
      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => NewSampleGroup) == propertyName)
      {
        if (NewSampleGroup != null && NewSampleGroup.HasErrors)
        {
          IEnumerable<string> errors = (IEnumerable<string>)NewSampleGroup.GetErrors(string.Empty);
          messages.AddRange(errors);
        }
      }

      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => SampleGroups) == propertyName)
      {
        // An empty group list is an error even when the manager simply has no groups yet.
        if (SampleGroups.Count == 0)
        {
          messages.Add(Resources.SessionModule.NoSampleGroupDefined);
        }
      }

      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => SelectedSampleGroupObjectList) == propertyName)
      {
        // An empty selection is an error, and this check reads the same collection that
        // SelectedSampleGroups exposes.
        if (SelectedSampleGroupObjectList.Count == 0)
        {
          messages.Add(Resources.SessionModule.NoSampleGroupsSelected);
        }
      }

      return messages;
    }
  }
}
