namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Xunit;

    /// <summary>
    /// A click on a plate's row or column header, as PlateControl hands it to the grid selector.
    /// </summary>
    public class PlateHeaderSelectionTests
    {
        /// <summary>
        /// With vertical duplicates a column header click selects the column in two-well blocks, leaving out the block the
        /// grid refuses (a filled well, as the plate refuses it when pipetting), and the header's ending hook runs once the
        /// header selection is over; Ctrl and a row header add the row's wells.
        /// </summary>
        [Fact]
        public void AHeaderClickSelectsItsWellsInBlocksOfTheSelectionSize()
        {
            var grid = new Grid(12, 8);
            grid.UpdateSelectionSize(new Size(1, 2));

            grid.SelectHeader(grid.ColumnHeaderSelector.Headers[2], false);

            Assert.Equal(new[] { "A3", "B3", "C3", "D3", "G3", "H3" }, grid.SelectedItems.Select(i => i.Coordinates).OrderBy(c => c));
            Assert.All(grid.SelectedItems, i => Assert.Equal(new Size(1, 2), i.SelectionBlock.Size));
            Assert.Equal(new[] { "start 3", "end after header" }, grid.Calls);

            grid.UpdateSelectionSize(new Size(1, 1));
            grid.SelectHeader(grid.RowHeaderSelector.Headers[7], true);

            Assert.Equal(17, grid.SelectedItems.Count);
            Assert.True(grid.RowHeaderSelector.Headers[7].IsSelected);
        }

        /// <summary>A grid that refuses blocks holding its filled well E3 and notes the header hooks.</summary>
        private sealed class Grid : GridSelectorViewModel
        {
            private readonly ISelectableItem[,] items;

            public Grid(int columns, int rows)
                : base(Guid.NewGuid(), true)
            {
                this.items = new ISelectableItem[columns, rows];
                for (var row = 0; row < rows; row++)
                {
                    for (var column = 0; column < columns; column++)
                    {
                        this.items[column, row] = new Cell(this, row, column, (row * columns) + column);
                    }
                }

                this.SetOrUpdateHeaders(columns, rows);
                this.Calls = new List<string>();
            }

            public List<string> Calls { get; private set; }

            public override ISelectableItem[,] ItemArray
            {
                get { return this.items; }
            }

            public override void OnHeaderSelectionStarting(IHeaderViewModel startHeader, bool isCtrlPressed)
            {
                base.OnHeaderSelectionStarting(startHeader, isCtrlPressed);
                this.Calls.Add("start " + ((HeaderViewModel)startHeader).Text);
            }

            public override void OnHeaderSelectionEnding(IList<IHeaderViewModel> headers, HeaderType headerType)
            {
                this.Calls.Add(this._isSelectingFromHeader ? "end during header" : "end after header");
            }

            protected override bool CanSelectBlock(Rectangle block)
            {
                return base.CanSelectBlock(block) && !block.Contains(2, 4);
            }
        }

        private sealed class Cell : SelectableItemViewModelBase
        {
            public Cell(ISelectable grid, int row, int column, int index)
                : base(grid, row, column, index, Guid.Empty)
            {
            }
        }
    }
}
