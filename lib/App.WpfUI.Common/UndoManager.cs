namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

    /// <summary>
    /// Keeps the undo and redo stacks of user actions.
    /// </summary>
    public class UndoManager : NotifyBase
    {
        private readonly Stack<UndoRedoActionPackage> undos = new Stack<UndoRedoActionPackage>();
        private readonly Stack<UndoRedoActionPackage> redos = new Stack<UndoRedoActionPackage>();

        /// <summary>Raised when an action was added.</summary>
        public event EventHandler UndoAdded;

        /// <summary>Raised after an undo.</summary>
        public event EventHandler UndoExecuted;

        /// <summary>Raised after a redo.</summary>
        public event EventHandler RedoExecuted;

        /// <summary>Gets whether there is something to undo.</summary>
        public bool HasUndos
        {
            get { return this.undos.Count > 0; }
        }

        /// <summary>Gets whether there is something to redo.</summary>
        public bool HasRedos
        {
            get { return this.redos.Count > 0; }
        }

        /// <summary>Records an action that has been done; the redo stack is dropped.</summary>
        public void AddUndo(UndoRedoActionPackage package)
        {
            if (package == null || !package.HasActions)
            {
                return;
            }

            this.undos.Push(package);
            this.redos.Clear();
            this.OnStacksChanged();
            Raise(this.UndoAdded);
        }

        /// <summary>Undoes the last action.</summary>
        public void Undo()
        {
            if (!this.HasUndos)
            {
                return;
            }

            var package = this.undos.Pop();
            package.Undo();
            this.redos.Push(package);
            this.OnStacksChanged();
            Raise(this.UndoExecuted);
        }

        /// <summary>Redoes the last undone action.</summary>
        public void Redo()
        {
            if (!this.HasRedos)
            {
                return;
            }

            var package = this.redos.Pop();
            package.Redo();
            this.undos.Push(package);
            this.OnStacksChanged();
            Raise(this.RedoExecuted);
        }

        /// <summary>Forgets every action.</summary>
        public void ClearAll()
        {
            this.undos.Clear();
            this.redos.Clear();
            this.OnStacksChanged();
        }

        /// <summary>Called when the stacks changed.</summary>
        protected virtual void OnStacksChanged()
        {
            this.OnPropertyChanged("HasUndos");
            this.OnPropertyChanged("HasRedos");
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// An undo manager with undo and redo commands for the view.
    /// </summary>
    public class UiUndoManager : UndoManager, IDisposable
    {
        /// <summary>Creates the manager and its commands.</summary>
        public UiUndoManager()
        {
            this.UndoCommand = new RelayCommand(o => this.Undo(), this.CanUndo);
            this.RedoCommand = new RelayCommand(o => this.Redo(), this.CanRedo);
        }

        /// <summary>Gets the undo command.</summary>
        public RelayCommand UndoCommand { get; private set; }

        /// <summary>Gets the redo command.</summary>
        public RelayCommand RedoCommand { get; private set; }

        /// <summary>Whether the manager has been disposed.</summary>
        protected bool _disposed { get; private set; }

        /// <summary>Creates the action that moves the layout between two states.</summary>
        public UndoRedoAction CreateStateChangeAction(LayoutManagerState newState, LayoutManagerState oldState, ILayoutManager layoutManager)
        {
            return new UndoRedoAction
            {
                Execute = () => Restore(layoutManager, newState),
                UnExecute = () => Restore(layoutManager, oldState)
            };
        }

        /// <summary>Releases the commands.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Whether an undo is possible now.</summary>
        protected virtual bool CanUndo(object param)
        {
            return this.HasUndos;
        }

        /// <summary>Whether a redo is possible now.</summary>
        protected virtual bool CanRedo(object param)
        {
            return this.HasRedos;
        }

        /// <summary>Makes the layout manager edit a fresh copy of the saved layout, so the saved state stays unchanged.</summary>
        private static void Restore(ILayoutManager layoutManager, LayoutManagerState state)
        {
            var session = layoutManager.GetSession();
            session.PlateLayout = SessionSerializer.Copy(new Session { PlateLayout = state.Layout }).PlateLayout;

            layoutManager.EditLayout(session);
        }

        /// <summary>Refreshes the commands.</summary>
        protected override void OnStacksChanged()
        {
            base.OnStacksChanged();
            this.UndoCommand.RaiseCanExecuteChanged();
            this.RedoCommand.RaiseCanExecuteChanged();
        }

        /// <summary>Releases the commands' delegates.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                this.UndoCommand.ClearDelegates();
                this.RedoCommand.ClearDelegates();
                this._disposed = true;
            }
        }
    }
}
