namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Brimerel.MIP.UI.Client;
    using Xunit;

    /// <summary>
    /// The plate layout editor behind its views: undo packages, a click on the well grid, copy and paste, and the layout
    /// of a session that ran. The editor's own view models need WPF types that Mono can't load, so the calls they make
    /// are made here on the layout manager, the undo manager and the grid selector.
    /// </summary>
    public class PlateLayoutEditingTests
    {
        private static readonly PlateTemplate Plate96 = new PlateTemplate { Id = Guid.NewGuid(), Name = "96", Type = PlateTemplateType.Plate, WellCountX = 12, WellCountY = 8 };

        private readonly Session session = new Session { Id = Guid.NewGuid(), Name = "Layout.skax", Instrument = new Instrument() };
        private readonly LayoutManager manager = new LayoutManager();
        private readonly SampleGroup group = new SampleGroup { Id = Guid.NewGuid(), Name = "Group 1" };

        public PlateLayoutEditingTests()
        {
            this.session.PlateLayout.DefaultPlateTemplate = Plate96;
            this.session.PlateLayout.SampleGroups.Add(this.group);
            this.manager.EditLayout(this.session);
        }

        /// <summary>
        /// A plate removal packed as the editor packs it, [restore the state, refresh the view]: undo and redo refresh the
        /// view after the state is back, so the view counts the plates the manager has.
        /// </summary>
        [Fact]
        public void UndoOfAPlateRemovalRestoresTheStateBeforeTheViewRefreshes()
        {
            this.AddPlate();
            var second = this.AddPlate();
            var undo = new UiUndoManager();
            var before = this.manager.GetState();
            IEnumerable<WellCoordinateEx> changed;
            Assert.True(this.manager.DeletePlate(second.Id, out changed));

            var shown = new List<int>();
            var package = new UndoRedoActionPackage();
            package.AddAction(undo.CreateStateChangeAction(this.manager.GetState(), before, this.manager));
            package.AddAction(new UndoRedoAction { Execute = () => shown.Add(this.manager.Plates.Count()), UnExecute = () => shown.Add(this.manager.Plates.Count()) });
            undo.AddUndo(package);

            undo.Undo();
            undo.Redo();

            Assert.Equal(new[] { 2, 1 }, shown);
        }

        /// <summary>
        /// Duplicates set a 2x1 selection size: a click on an empty well selects the two-well block, the selection starting
        /// before the block is checked; a block the grid refuses ends the selection and leaves it as it was.
        /// </summary>
        [Fact]
        public void WithDuplicatesAClickSelectsATwoWellBlockAndARefusedBlockEndsTheSelection()
        {
            var grid = new Grid(12, 8);
            grid.UpdateSelectionSize(new Size(2, 1));

            grid.SetEndItemCommand.Execute(grid.GetItem(3, 2));

            Assert.Equal(new[] { "C4", "C5" }, grid.SelectedItems.Select(i => i.Coordinates).OrderBy(c => c));
            Assert.Equal(new[] { "start C4", "check 3,2 2x1", "end C4" }, grid.Calls);

            grid.Calls.Clear();
            grid.SetEndItemCommand.Execute(grid.GetItem(11, 0));

            Assert.Equal(new[] { "start A12", "check 11,0 2x1", "end A12" }, grid.Calls);
            Assert.Equal(new[] { "C4", "C5" }, grid.SelectedItems.Select(i => i.Coordinates).OrderBy(c => c));
        }

        /// <summary>
        /// Copy takes the sample of the selected wells; paste into an empty well adds a replicate of the same sample there,
        /// as the clipboard pastes a copy, and undo takes the pasted replicate away again.
        /// </summary>
        [Fact]
        public void ACopiedSamplePastedIntoAnEmptyWellGetsAReplicateThere()
        {
            var plate = this.AddPlate();
            this.AddSample(plate, 0, 0, 1, 0, "S1");
            var copied = this.manager.GetWell(plate.Id, new WellCoordinate(0, 0)).Replicate.Sample;
            var undo = new UiUndoManager();
            var before = this.manager.GetState();

            this.manager.AddReplicates(copied.Id, plate.Id, new WellCoordinate(5, 5), new WellCoordinate(5, 5));
            var package = new UndoRedoActionPackage();
            package.AddAction(undo.CreateStateChangeAction(this.manager.GetState(), before, this.manager));
            undo.AddUndo(package);

            Assert.Equal("S1", this.manager.GetWell(plate.Id, new WellCoordinate(5, 5)).Replicate.Sample.Name);
            Assert.Single(this.manager.Samples);
            Assert.Equal(3, this.session.PlateLayout.GetAllWells().Count(w => w.GetFirstSample() != null));

            undo.Undo();

            Assert.Null(this.manager.GetWell(plate.Id, new WellCoordinate(5, 5)).Replicate);
        }

        /// <summary>
        /// A run on the simulated reader marks the session acquiring when it is prepared and acquired when the data is in;
        /// the manager keeps the mode of the session as it was given until it is given again, and then refuses changes.
        /// </summary>
        [Fact]
        public async Task AnExecutedSessionsLayoutRefusesChanges()
        {
            const string Serial = "SIM-MM-0001";
            var instruments = new SimulatedInstrumentFacade { DelayMilliseconds = 0 };
            var execution = new SimulatedExecutionFacade(instruments) { DelayMilliseconds = 0 };
            this.session.Instrument = await instruments.GetInstrument(Serial);
            var plate = this.AddPlate();
            var sample = this.AddSample(plate, 0, 0, 1, 0, "S1");
            var step = new PhotometricFilterMeasurementStep { Id = Guid.NewGuid(), Name = "Absorbance", Type = StepType.AbsorbanceEndpointMeasurement, Filters = new List<PhotometricFilter> { new PhotometricFilter { FilterPosition = 2, Wavelength = 450 } } };
            this.session.Protocol.ProtocolSteps.Add(step);
            var saved = new TaskCompletionSource<SessionState>();
            execution.AllDataSaved += (s, e) => saved.TrySetResult(this.session.State);

            await instruments.InitializeConnection(Serial);
            await execution.SetEngine(Serial);
            Assert.True(await execution.ExecuteSessionPrepare(this.session, new List<Guid> { step.Id }));
            Assert.True(this.session.State.HasFlag(SessionState.Acquiring));
            this.session.ExecutionStart = DateTime.UtcNow;
            Assert.False(this.manager.IsExecutedMode);
            Assert.True(execution.ExecuteSession(this.session));
            Assert.Same(saved.Task, await Task.WhenAny(saved.Task, Task.Delay(10000)));
            var state = await saved.Task;
            Assert.True(state.HasFlag(SessionState.Acquired) && !state.HasFlag(SessionState.Acquiring));

            this.manager.SetSession(this.session);
            IEnumerable<WellCoordinateEx> changed;

            Assert.True(this.manager.IsExecutedMode);
            Assert.Null(this.AddSample(plate, 4, 4, 4, 4, "S2"));
            this.manager.AddReplicates(sample.Id, plate.Id, new WellCoordinate(6, 6), new WellCoordinate(6, 6));
            Assert.Null(this.manager.GetWell(plate.Id, new WellCoordinate(6, 6)).Replicate);
            Assert.False(this.manager.DeletePlate(plate.Id, out changed));
        }

        private Plate AddPlate()
        {
            this.manager.AddPlate(string.Empty, Guid.Empty, -1);
            return this.manager.Plates.Last();
        }

        private Sample AddSample(Plate plate, int left, int top, int right, int bottom, string name)
        {
            return this.manager.AddSample(plate.Id, new WellCoordinate(left, top), new WellCoordinate(right, bottom), new[] { this.group }, SampleType.Unknown, name, 0m, 1m, string.Empty, false, null);
        }

        /// <summary>A grid of wells that, as the layout editor's plate does when pipetting, refuses blocks reaching past it, and notes the selection's steps.</summary>
        private sealed class Grid : GridSelectorViewModel
        {
            private readonly ISelectableItem[,] items;

            public Grid(int columns, int rows)
                : base(Guid.NewGuid(), false)
            {
                this.items = new ISelectableItem[columns, rows];
                for (var row = 0; row < rows; row++)
                {
                    for (var column = 0; column < columns; column++)
                    {
                        this.items[column, row] = new Cell(this, row, column, (row * columns) + column);
                    }
                }

                this.Calls = new List<string>();
            }

            public List<string> Calls { get; private set; }

            public override ISelectableItem[,] ItemArray
            {
                get { return this.items; }
            }

            protected override void OnSelectionStarting(ISelectableItem startItem, bool ctrlPressed)
            {
                this.Calls.Add("start " + startItem.Coordinates);
            }

            protected override bool CanSelectBlock(Rectangle block)
            {
                this.Calls.Add(string.Format("check {0},{1} {2}x{3}", block.X, block.Y, block.Width, block.Height));
                return base.CanSelectBlock(block);
            }

            protected override void OnSelectionEnding(ISelectableItem endItem)
            {
                this.Calls.Add("end " + endItem.Coordinates);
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
