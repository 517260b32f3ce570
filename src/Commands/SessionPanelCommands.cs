/*
 * Builds a table of WPF commands, keyed by application command type, that forward editing actions
 * to whatever item the session view model currently has selected. Each execute and can-execute
 * delegate reads SelectedItem again when it runs, so the commands follow selection changes without
 * being rebuilt. Clear detaches the panel: it drops the view model reference, empties the table
 * and raises a collection Reset, then sets AppCommands to null and reports that property change. A
 * command still held by a binding after Clear stays harmless, because every delegate then sees a
 * null view model and does nothing or reports false.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Commands
{
  public class SessionPanelCommands : INotifyPropertyChanged, INotifyCollectionChanged
  {
    public SessionPanelCommands(SessionViewModel sessionViewModel)
    {
      _sessionViewModel = sessionViewModel;
      // Seven entries, one per supported command type; the command parameter o is ignored by every
      // delegate, because the target is always the current selection.
      AppCommands = new Dictionary<ApplicationCommandType, ICommand>
              {
                { ApplicationCommandType.Copy, new RelayCommand(o => Copy(), o => CanCopy()) },
                { ApplicationCommandType.Cut, new RelayCommand(o => Cut(), o => CanCut()) },
                { ApplicationCommandType.Delete, new RelayCommand(o => Delete(), o => CanDelete()) },
                { ApplicationCommandType.SelectAll, new RelayCommand(o => SelectAll(), o => CanSelectAll()) },
                { ApplicationCommandType.Stop, new RelayCommand(o => Stop(), o => CanStop()) },
                { ApplicationCommandType.Undo, new RelayCommand(o => Undo(), o => CanUndo()) },
                { ApplicationCommandType.Redo, new RelayCommand(o => Redo(), o => CanRedo()) }
              };
    }

    /// <summary>
    /// Shared by every delegate below and set to null by Clear, which is why each method checks it
    /// before use.
    /// </summary>
    private SessionViewModel _sessionViewModel;

    /// <summary>
    /// The private setter means only the constructor fills it and only Clear replaces it, with
    /// null.
    /// </summary>
    public IDictionary<ApplicationCommandType, ICommand> AppCommands { get; private set; }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised only by Clear, with a Reset action, so bound lists drop their commands.
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    ///   Clears the current context.
    /// </summary>
    public void Clear()
    {
      _sessionViewModel = null;
      // Emptied before the Reset is raised so that listeners re-reading the collection find it
      // empty; only afterwards is the property itself set to null and reported.
      AppCommands.Clear();
      if (CollectionChanged != null)
      {
        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }

      AppCommands = null;
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs("AppCommands"));
      }
    }

    private void Copy()
    {
      // Repeats the can-execute checks so that a direct call with no selection, or after Clear,
      // returns quietly instead of dereferencing null.
      if (_sessionViewModel == null || _sessionViewModel.SelectedItem == null)
      {
        return;
      }

      _sessionViewModel.SelectedItem.Copy();
    }

    private bool CanCopy()
    {
      // Short-circuit order matters: the item's own CanCopy is only asked once both the view model
      // and its selection are known to be non-null.
      return _sessionViewModel != null && _sessionViewModel.SelectedItem != null &&
             _sessionViewModel.SelectedItem.CanCopy();
    }

    private void Cut()
    {
      if (_sessionViewModel == null || _sessionViewModel.SelectedItem == null)
      {
        return;
      }

      _sessionViewModel.SelectedItem.Cut();
    }

    private bool CanCut()
    {
      return _sessionViewModel != null && _sessionViewModel.SelectedItem != null &&
             _sessionViewModel.SelectedItem.CanCut();
    }

    private void Stop()
    {
      if (_sessionViewModel == null || _sessionViewModel.SelectedItem == null)
      {
        return;
      }

      _sessionViewModel.SelectedItem.Stop();
    }

    private bool CanStop()
    {
      // Same pattern as the other can-execute methods; with no selection the Stop command is
      // disabled.
      return _sessionViewModel != null && _sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanStop();
    }

    private void Delete()
    {
      if (_sessionViewModel == null || _sessionViewModel.SelectedItem == null)
      {
        return;
      }

      _sessionViewModel.SelectedItem.Delete();
    }

    private bool CanDelete()
    {
      return _sessionViewModel != null && _sessionViewModel.SelectedItem != null &&
             _sessionViewModel.SelectedItem.CanDelete();
    }

    private void SelectAll()
    {
      if (_sessionViewModel == null || _sessionViewModel.SelectedItem == null)
      {
        return;
      }

      _sessionViewModel.SelectedItem.SelectAll();
    }

    private bool CanSelectAll()
    {
      return _sessionViewModel != null && _sessionViewModel.SelectedItem != null &&
             _sessionViewModel.SelectedItem.CanSelectAll();
    }

    private void Undo()
    {
      if (_sessionViewModel == null || _sessionViewModel.SelectedItem == null)
      {
        return;
      }

      _sessionViewModel.SelectedItem.Undo();
    }

    private bool CanUndo()
    {
      return _sessionViewModel != null && _sessionViewModel.SelectedItem != null &&
             _sessionViewModel.SelectedItem.CanUndo();
    }

    private void Redo()
    {
      if (_sessionViewModel == null || _sessionViewModel.SelectedItem == null)
      {
        return;
      }

      _sessionViewModel.SelectedItem.Redo();
    }

    private bool CanRedo()
    {
      return _sessionViewModel != null && _sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanRedo();
    }
  }
}
