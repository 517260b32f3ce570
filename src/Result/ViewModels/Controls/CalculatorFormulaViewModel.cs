using System;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls
{
    /// <summary>Provides a view model for a calculator formula control.</summary>
    public class CalculatorFormulaViewModel : ViewModelBase
    {
        /// <summary>Initialises a new instance of the Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls.CalculatorFormulaViewModel class.</summary>
        public CalculatorFormulaViewModel(Guid viewId)
            : base(viewId)
        {
            // The formula starts empty and its setter turns null into empty, so the editing code
            // never has to check for null.
            Formula = string.Empty;
            FormulaSelection = new FormulaTextSelection();

            AddSymbolCommand = new RelayCommand(o => AddSymbol(o as string));
            CursorLeftCommand = new RelayCommand(o => MoveCursor(-1));
            CursorRightCommand = new RelayCommand(o => MoveCursor(+1));
            DelCommand = new RelayCommand(o => DeleteCharacter());
        }

        /// <summary>Gets the left cursor movement command.</summary>
        public RelayCommand CursorLeftCommand { get; private set; }

        /// <summary>Gets the right cursor movement command.</summary>
        public RelayCommand CursorRightCommand { get; private set; }

        /// <summary>Gets the delete character command.</summary>
        public RelayCommand DelCommand { get; private set; }

        /// <summary>Gets the add symbol command.</summary>
        public RelayCommand AddSymbolCommand { get; private set; }

        /// <summary>Gets or sets the formula.</summary>
        public string Formula
        {
            get { return Get<string>(); }
            set { Set(value ?? string.Empty); }
        }

        /// <summary>Gets the information relating to the selection.</summary>
        public FormulaTextSelection FormulaSelection { get; private set; }

        /// <summary>Adds the given symbol to the formula.</summary>
        /// <param name="symbol">The symbol to add to the formula.</param>
        public void AddSymbol(string symbol)
        {
            symbol = GetAugmentedSymbol(symbol);
            string formulaToEdit = GetFormulaToBeEdited();

            // add, if no selection, or replace selection
            int originalCursorPosition = FormulaSelection.SelectionStart;

            // A negative start is clamped to 0, so a symbol then goes at the front.
            originalCursorPosition = Math.Max(originalCursorPosition, 0);

            // A start at or past the end appends, so a stale cursor after a deletion cannot make
            // Insert throw.
            if (originalCursorPosition < formulaToEdit.Length) // insert in the middle
            {
                formulaToEdit = formulaToEdit.Insert(originalCursorPosition, symbol);
            }
            else // Append at the end
            {
                formulaToEdit += symbol;
            }

            // The cursor moves only after the formula is stored. The position is based on the text
            // with the selection removed, which begins at the original start.
            Formula = formulaToEdit;
            UpdateFormulaCursorPosition(originalCursorPosition, symbol);
        }

        private string GetFormulaToBeEdited()
        {
            string formulaToEdit = Formula;
            if (FormulaSelection.GetSelectedText(formulaToEdit).Length > 0) // removing the specific selection
            {
                formulaToEdit = formulaToEdit.Remove(FormulaSelection.SelectionStart, FormulaSelection.SelectionLength);
            }
            return formulaToEdit;
        }

        private string GetAugmentedSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return string.Empty;
            }

            if (symbol.Last() == ')')
            {
                // The selected text is wrapped as the argument: with "2+x" and "x" selected,
                // "log()" becomes "log(x)".
                symbol = symbol.Insert(symbol.Length - 1, FormulaSelection.GetSelectedText(Formula)); // extend e.g. log() symbol with the selection
            }

            return symbol;
        }

        private void UpdateFormulaCursorPosition(int originalPosition, string addedSymbol)
        {
            if (string.IsNullOrEmpty(Formula) || string.IsNullOrEmpty(addedSymbol))
            {
                return;
            }

            int cursorSpaces = addedSymbol.Length;

            // For a function symbol the cursor lands before its closing bracket: adding "log()" at
            // 0 gives a cursor at 4, inside the brackets. A bare "()" counts as length 2 and so
            // skips past it.
            if (addedSymbol.Length > 2 && addedSymbol.IndexOf("()") != -1)
            {
                cursorSpaces--;
            }

            int newPosition = originalPosition + cursorSpaces;
            FormulaSelection.SelectAndNotify(newPosition, 0);
        }

        private void DeleteCharacter()
        {
            // if deleting highlighted, then start from highlighted position else if deleting normally start from previous position from cursor
            int start = FormulaSelection.SelectionLength > 0 ? FormulaSelection.SelectionStart : FormulaSelection.SelectionStart - 1;
            int length = Math.Max(FormulaSelection.SelectionLength, 1); // choose to edit highlighted area or just the single character

            // This guards against a stale selection lying beyond the formula after an external
            // change.
            if (start < 0 || start >= Formula.Length)
            {
                return;
            }

            Formula = Formula.Remove(start, length);
            FormulaSelection.SelectAndNotify(start, 0);
        }

        private void MoveCursor(int delta)
        {
            int startPos = FormulaSelection.SelectionStart + delta;

            // The cursor is clamped to the range 0 to the formula length, so it can sit just after
            // the last character.
            startPos = Math.Min(startPos, Formula.Length);
            startPos = Math.Max(startPos, 0);

            FormulaSelection.SelectAndNotify(startPos, 0);
        }
    }
}
