/*
 * Routes the application commands copy, cut, paste, stop, delete, select all, undo and redo, plus
 * a rename command, to whatever item is selected in a session view model's tree. Each command
 * pairs an action with a can-execute check, and both read SelectedItem when they are called.
 * Protocol steps are handled by the ProtocolTreeManager and its Clipboard, while plate layout
 * items and other tree items are called directly. Clear drops the session reference and the
 * command dictionary; after that every action returns early and every check reports false.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Commands
{
    public class SessionTreeCommands : INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// This is the only state the commands read. Clear sets it to null, which is why every
        /// method tests it first.
        /// </summary>
        private SessionViewModel _sessionViewModel;

        public SessionTreeCommands(SessionViewModel sessionViewModel)
        {
            _sessionViewModel = sessionViewModel;

            // The lambdas ignore the command parameter, so each command's behaviour depends only
            // on the current selection and clipboard. Its enabled state comes from the paired Can
            // method.
            AppCommands = new Dictionary<ApplicationCommandType, ICommand>();
            AppCommands[ApplicationCommandType.Copy] = new RelayCommand(o => Copy(), o => CanCopy());
            AppCommands[ApplicationCommandType.Cut] = new RelayCommand(o => Cut(), o => CanCut());
            AppCommands[ApplicationCommandType.Paste] = new RelayCommand(o => Paste(), o => CanPaste());
            AppCommands[ApplicationCommandType.Stop] = new RelayCommand(o => Stop(), o => CanStop());
            AppCommands[ApplicationCommandType.Delete] = new RelayCommand(o => Delete(), o => CanDelete());
            AppCommands[ApplicationCommandType.SelectAll] = new RelayCommand(o => SelectAll(), o => CanSelectAll());
            AppCommands[ApplicationCommandType.Undo] = new RelayCommand(o => Undo(), o => CanUndo());
            AppCommands[ApplicationCommandType.Redo] = new RelayCommand(o => Redo(), o => CanRedo());
            // Kept out of the dictionary and exposed through its own property, so Clear does not
            // remove it.
            RenameCommand = new RelayCommand(o => Rename(), o => CanRename());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IDictionary<ApplicationCommandType, ICommand> AppCommands { get; private set; }

        public RelayCommand RenameCommand { get; private set; }

        /// <summary>
        /// Reads the selection on every call. The is test is false for a null selection, so a true
        /// result also means SelectedItem is not null.
        /// </summary>
        private bool IsProtocolStepSelected
        {
            get
            {
                return _sessionViewModel != null && // should not happen but left here for now for safety purpose
                    _sessionViewModel.SelectedItem is IProtocolStepViewModel;
            }
        }

        /// <summary>
        /// Empties and then nulls the command dictionary so that bound views let go of the
        /// commands. Reset is raised while AppCommands still refers to the emptied dictionary, and
        /// then PropertyChanged tells listeners that the property itself is now null.
        /// </summary>
        public void Clear()
        {
            _sessionViewModel = null;
            AppCommands.Clear();

            // Copying the delegate to a local keeps the null check and the invoke on the same
            // handler list, even if a subscriber detaches in between.
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            AppCommands = null;

            var handler2 = PropertyChanged;
            if (handler2 != null)
            {
                handler2(this, new PropertyChangedEventArgs("AppCommands"));
            }
        }

        /// <summary>
        /// A selected protocol step is copied by the tree manager. Otherwise only a plate layout
        /// item receives Copy, and any other selection is left alone.
        /// </summary>
        private void Copy()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!IsProtocolStepSelected)
            {
                if (_sessionViewModel.SelectedItem is PlateLayoutTreeItemViewModel)
                {
                    _sessionViewModel.SelectedItem.Copy();
                }
            }
            else
            {
                _sessionViewModel.ProtocolTreeManager.CopyStep();
            }
        }

        /// <summary>
        /// Any protocol step enables Copy without asking the step. Other items decide through their
        /// own CanCopy, and no selection gives false.
        /// </summary>
        private bool CanCopy()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            return IsProtocolStepSelected ||
                (_sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanCopy());
        }

        /// <summary>
        /// Uses the same routing as Copy: steps go to CutStep, and plate layout items get their own
        /// Cut.
        /// </summary>
        private void Cut()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!IsProtocolStepSelected)
            {
                if (_sessionViewModel.SelectedItem is PlateLayoutTreeItemViewModel)
                {
                    _sessionViewModel.SelectedItem.Cut();
                }
            }
            else
            {
                _sessionViewModel.ProtocolTreeManager.CutStep();
            }
        }

        private bool CanCut()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            return IsProtocolStepSelected ||
                    (_sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanCut());
        }

        /// <summary>
        /// Rechecks CanPaste so that a direct call with nothing pasteable does nothing. Pasting
        /// goes only through the tree manager; no tree item is asked to paste itself.
        /// </summary>
        private void Paste()
        {
            if (_sessionViewModel == null || !CanPaste())
            {
                return;
            }

            _sessionViewModel.ProtocolTreeManager.PasteStep();
        }

        /// <summary>
        /// Needs both a protocol target and a step on the clipboard. For example, with the protocol
        /// root selected and a step as the clipboard node, the result is true; with the same
        /// clipboard and a plate layout item selected, it is false.
        /// </summary>
        private bool CanPaste()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            var selectedItem = _sessionViewModel.SelectedItem;

            return (selectedItem is IProtocolStepViewModel || selectedItem is IProtocolRootViewModel) &&
                _sessionViewModel.ProtocolTreeManager.Clipboard.Node is IProtocolStepViewModel;
        }

        /// <summary>
        /// Chooses by clipboard content, not by selection. When the protocol clipboard holds a
        /// step, Cancel is called on the clipboard whatever is selected; otherwise a selected plate
        /// layout item gets Stop.
        /// </summary>
        private void Stop()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!(_sessionViewModel.ProtocolTreeManager.Clipboard.Node is IProtocolStepViewModel))
            {
                if (_sessionViewModel.SelectedItem is PlateLayoutTreeItemViewModel)
                {
                    _sessionViewModel.SelectedItem.Stop();
                }
            }
            else
            {
                _sessionViewModel.ProtocolTreeManager.Clipboard.Cancel();
            }
        }

        /// <summary>
        /// Enabled either by a step on the clipboard or by the selected item's own CanStop.
        /// </summary>
        private bool CanStop()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            return _sessionViewModel.ProtocolTreeManager.Clipboard.Node is IProtocolStepViewModel ||
                   (_sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanStop());
        }

        /// <summary>
        /// The first branch runs when the selection is a plate layout item or when CanDelete is
        /// false, and inside it only plate layout items are deleted through their Delete.
        /// Otherwise, for example with a removable protocol step selected, the item's RemoveCommand
        /// runs with a null parameter.
        /// </summary>
        private void Delete()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!CanDelete() || _sessionViewModel.SelectedItem is PlateLayoutTreeItemViewModel)
            {
                if (_sessionViewModel.SelectedItem is PlateLayoutTreeItemViewModel)
                {
                    _sessionViewModel.SelectedItem.Delete();
                }
            }
            else
            {
                IBaseTreeViewModel selectedItem = _sessionViewModel.SelectedItem;
                if (selectedItem != null)
                {
                    selectedItem.RemoveCommand.Execute(null);
                }
            }
        }

        private bool CanDelete()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            IBaseTreeViewModel selectedItem = _sessionViewModel.SelectedItem;

            // The && short-circuits, so IsRemovable is read only when the selection is a protocol
            // step and therefore not null. Other items answer through their own CanDelete.
            return (IsProtocolStepSelected && selectedItem.IsRemovable) ||
                    (_sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanDelete());
        }

        /// <summary>
        /// Starts editing by setting IsBeingEdited on the item's EditableName. This does nothing
        /// unless there is a session and the selection is an enabled item that implements
        /// IRenameable.
        /// </summary>
        private void Rename()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!CanRename())
            {
                return;
            }

            IRenameable renameable = _sessionViewModel.SelectedItem as IRenameable;
            if (renameable == null)
            {
                return;
            }

            renameable.EditableName.IsBeingEdited = true;
        }

        private bool CanRename()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            IBaseTreeViewModel selectedItem = _sessionViewModel.SelectedItem;
            return selectedItem is IRenameable && selectedItem.IsEnabled;
        }

        /// <summary>
        /// SelectAll, Undo and Redo share one pattern. Each returns without a session, returns if
        /// the paired check fails, and then delegates to the selected item, whose own check decides
        /// whether the operation applies.
        /// </summary>
        private void SelectAll()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!CanSelectAll())
            {
                return;
            }

            if (_sessionViewModel.SelectedItem == null)
            {
                return;
            }

            _sessionViewModel.SelectedItem.SelectAll();
        }

        private bool CanSelectAll()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            return _sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanSelectAll();
        }

        /// <summary>
        /// Called when the Undo app command is invoked.
        /// </summary>
        private void Undo()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!CanUndo())
            {
                return;
            }

            if (_sessionViewModel.SelectedItem == null)
            {
                return;
            }

            _sessionViewModel.SelectedItem.Undo();
        }

        /// <summary>
        /// Determines whether the Undo app command can be executed.
        /// </summary>
        private bool CanUndo()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            // Undo is left entirely to the selected item, so with nothing selected the command is
            // disabled.
            return _sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanUndo();
        }

        /// <summary>
        /// Called when the Redo app command is invoked.
        /// </summary>
        private void Redo()
        {
            if (_sessionViewModel == null)
            {
                return;
            }

            if (!CanRedo())
            {
                return;
            }

            if (_sessionViewModel.SelectedItem == null)
            {
                return;
            }

            _sessionViewModel.SelectedItem.Redo();
        }

        /// <summary>
        /// Determines whether the Redo app command can be executed.
        /// </summary>
        private bool CanRedo()
        {
            if (_sessionViewModel == null)
            {
                return false;
            }

            return _sessionViewModel.SelectedItem != null && _sessionViewModel.SelectedItem.CanRedo();
        }
    }
}
