/*
 * Adds plate-layout rules to UiUndoManager's undo and redo availability. Both are blocked while
 * the layout is locked, and redo is also blocked while its clipboard holds content. SetListeners
 * subscribes to the layout and clipboard change notifications so the relay commands re-query
 * CanExecute when IsLocked or HasContent changes. Dispose removes those handlers.
 */
using System;
using System.ComponentModel;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public class PlateLayoutUndoManager : UiUndoManager, IDisposable
    {
        private readonly PlateLayoutViewModel _plateLayout;

        public PlateLayoutUndoManager(PlateLayoutViewModel plateLayout)
        {
            if (plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }

            _plateLayout = plateLayout;
        }

        /// <summary>
        /// Not called by the constructor; the layout's Clipboard must be non-null when it runs.
        /// Each call adds another pair of handlers, while Dispose removes one pair.
        /// </summary>
        internal void SetListeners()
        {
            _plateLayout.PropertyChanged += PlateLayout_PropertyChanged;
            _plateLayout.Clipboard.PropertyChanged += Clipboard_PropertyChanged;
        }

        protected override bool CanRedo(object param)
        {
            // For example, with the layout unlocked but the clipboard holding content, redo is
            // refused even if base would allow it.
            return base.CanRedo(param) && !_plateLayout.IsLocked && !_plateLayout.Clipboard.HasContent;
        }

        protected override bool CanUndo(object param)
        {
            return base.CanUndo(param) && !_plateLayout.IsLocked;
        }

        #region Disposable Pattern

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _plateLayout.PropertyChanged -= PlateLayout_PropertyChanged;
                    _plateLayout.Clipboard.PropertyChanged -= Clipboard_PropertyChanged;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Routes the explicit interface call to the base class's public Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        #endregion
        private void PlateLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsLocked affects both CanUndo and CanRedo, so both commands must be re-queried.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.IsLocked))
            {
                ((RelayCommand)UndoCommand).RaiseCanExecuteChanged();
                ((RelayCommand)RedoCommand).RaiseCanExecuteChanged();
            }
        }

        private void Clipboard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CanRedo depends on clipboard content, so undo is left alone.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.Clipboard.HasContent))
            {
                ((RelayCommand)RedoCommand).RaiseCanExecuteChanged();
            }
        }
    }
}
