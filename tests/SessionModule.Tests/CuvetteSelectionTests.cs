namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Linq;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Xunit;

    /// <summary>
    /// The cuvettes of a cuvette layout in their one-row grid. The layout editor's cuvette view models need WPF types that
    /// Mono can't load (their plate layout builds a pipetting panel that does), so the grid here holds items that move
    /// as the cuvettes do when the row is renumbered: UpdatePosition(index, 0), the index being the column.
    /// </summary>
    public class CuvetteSelectionTests
    {
        /// <summary>
        /// After the row is renumbered, as adding or removing a cuvette does, the second cuvette sits in the second column
        /// of the one row and a click selects it.
        /// </summary>
        [Fact]
        public void ASecondCuvetteIsSelectableAfterTheRowIsRenumbered()
        {
            var row = new CuvetteRow(3);
            row.Renumber();

            row.SetEndItemCommand.Execute(row.ItemArray[1, 0]);

            var selected = Assert.Single(row.SelectedItems);
            Assert.Same(row.ItemArray[1, 0], selected);
            Assert.Equal("A2", selected.Coordinates);
        }

        /// <summary>A single row of cuvettes, one column each.</summary>
        private sealed class CuvetteRow : GridSelectorViewModel
        {
            private readonly Cuvette[] cuvettes;

            private readonly ISelectableItem[,] items;

            public CuvetteRow(int count)
                : base(Guid.NewGuid(), false)
            {
                this.cuvettes = Enumerable.Range(0, count).Select(i => new Cuvette(this, i)).ToArray();
                this.items = new ISelectableItem[count, 1];
                for (var index = 0; index < count; index++)
                {
                    this.items[index, 0] = this.cuvettes[index];
                }
            }

            public override ISelectableItem[,] ItemArray
            {
                get { return this.items; }
            }

            /// <summary>Gives each cuvette its index again, as the cuvettes view does after a cuvette is added or removed.</summary>
            public void Renumber()
            {
                for (var index = 0; index < this.cuvettes.Length; index++)
                {
                    this.cuvettes[index].UpdateIndexAndPosition(index);
                }
            }
        }

        /// <summary>A cuvette: row 0, its index the column.</summary>
        private sealed class Cuvette : SelectableItemViewModelBase
        {
            public Cuvette(ISelectable row, int index)
                : base(row, 0, index, index, Guid.Empty)
            {
            }

            /// <summary>Moves the cuvette as the cuvette view models move theirs.</summary>
            public void UpdateIndexAndPosition(int index)
            {
                this.UpdatePosition(index, 0);
                this.UpdateIndex(index);
            }
        }
    }
}
