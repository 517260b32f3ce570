using System;
using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls
{
    /// <summary>Provides a formula text selection ranage.</summary>
    public class FormulaTextSelection : ITextSelection
    {
        /// <summary>Occurs when the selection has been modified.</summary>
        public event EventHandler<EventArgs> TextSelectionChanged;

        #region Properties

        /// <summary>Gets the selection start.</summary>
        public int SelectionStart { get; private set; }

        /// <summary>Gets the selection length.</summary>
        public int SelectionLength { get; private set; }

        #endregion Properties

        #region Public Methods

        /// <summary>Selects a range within a control.</summary>
        /// <param name="start">The start location of the selection.</param>
        /// <param name="length">The number of characters to select.</param>
        public void Select(int start, int length)
        {
            // An unchanged range returns early; SelectAndNotify still raises the event, so views
            // resync either way.
            if (SelectionStart == start && SelectionLength == length)
            {
                return;
            }

            SelectionStart = start;
            SelectionLength = length;
        }

        /// <summary>Selects a range within a control and notifies of the change.</summary>
        /// <param name="start">The start location of the selection.</param>
        /// <param name="length">The number of characters to select.</param>
        public void SelectAndNotify(int start, int length)
        {
            Select(start, length);
            OnTextSelectionChanged();
        }

        /// <summary>Gets the selected text.</summary>
        /// <param name="text">The tex that should be unged to retrieve the selection.</param>
        public string GetSelectedText(string text)
        {
            // Only a start past the end is checked; the length is limited to the text that
            // remains after the start.
            if (SelectionStart >= text.Length || SelectionLength == 0)
            {
                return string.Empty;
            }

            return text.Substring(SelectionStart, Math.Min(SelectionLength, text.Length - SelectionStart));
        }

        #endregion Public Methods

        #region Private Methods

        private void OnTextSelectionChanged()
        {
            if (TextSelectionChanged != null)
            {
                TextSelectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion Private Methods
    }
}
