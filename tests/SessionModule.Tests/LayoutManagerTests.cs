/*
 * Checks the layout manager that stands behind the plate layout editor: pipetting, undo, refused
 * wells, blanks, replicates, template changes and sample groups. Each test gets a fresh session
 * and manager, set up with a 96-well template and one group before EditLayout. The helpers add a
 * plate, pipette unknown samples into rectangular blocks, and map the first plate to the editor's
 * model to read each well's sample name.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.SessionModule.Layout;
    using Xunit;
    using Model = Brimerel.MIP.UI.SessionModule.Layout.Model;

    /// <summary>
    /// The layout manager behind the plate layout editor: pipetting as the editor does it, and the rules of wells, samples, templates and groups.
    /// </summary>
    public class LayoutManagerTests
    {
        /// <summary>
        /// The template is static, so every test shares the same 12 by 8 template object.
        /// </summary>
        private static readonly PlateTemplate Plate96 = new PlateTemplate { Id = Guid.NewGuid(), Name = "96", Type = PlateTemplateType.Well, WellCountX = 12, WellCountY = 8 };

        /// <summary>
        /// xUnit creates a new instance for each test, so these fields start fresh every time.
        /// </summary>
        private readonly Session session = new Session { Instrument = new Instrument() };
        private readonly LayoutManager manager = new LayoutManager();
        private readonly SampleGroup group = new SampleGroup { Id = Guid.NewGuid(), Name = "Group 1" };

        public LayoutManagerTests()
        {
            this.session.PlateLayout.DefaultPlateTemplate = Plate96;
            this.session.PlateLayout.SampleGroups.Add(this.group);
            // The template and group are set on the session first, and the manager later reports
            // "Group 1" among its groups.
            this.manager.EditLayout(this.session);
        }

        /// <summary>
        /// The layout editor's view models and well view models need WPF types that Mono can't load: the pipetting here makes
        /// the calls the editor makes (state, a sample per block, undo entry) and reads the wells back through its model map.
        /// </summary>
        [Fact]
        public void PipettedSamplesFillTheirBlocksOfWellsInTheEditorModelAndUndoEmptiesThem()
        {
            var plate = this.AddPlate();
            var undo = new UiUndoManager();
            // The state is captured before pipetting so that undo can return to it.
            // CreateStateChangeAction takes the new state first and the old one second.
            var before = this.manager.GetState();
            // Blocks run from corner to corner: the first fills columns 0 and 1 of row 0, and the
            // second fills columns 0 to 2 of row 2.
            this.AddSample(plate, 0, 0, 1, 0, "Unknown0001");
            this.AddSample(plate, 0, 2, 2, 2, "Unknown0002");
            var package = new UndoRedoActionPackage();
            package.AddAction(undo.CreateStateChangeAction(this.manager.GetState(), before, this.manager));
            undo.AddUndo(package);

            var shown = this.ShowInEditorModel();
            // (2,0) lies outside the first block, so it stays empty.
            Assert.Equal(new[] { "Unknown0001", "Unknown0001", "Unknown0002", "Unknown0002", "Unknown0002", null }, new[] { shown(0, 0), shown(1, 0), shown(0, 2), shown(1, 2), shown(2, 2), shown(2, 0) });
            // Five wells hold only two distinct samples: each block is one sample, not one sample
            // per well.
            Assert.Equal(2, this.session.PlateLayout.GetAllWells().Select(w => w.GetFirstSample()).Where(s => s != null).Distinct().Count());

            // Undo restores the state from before pipetting, leaving no samples and an empty
            // (0,0).
            undo.Undo();

            Assert.Empty(this.manager.Samples);
            Assert.Null(this.ShowInEditorModel()(0, 0));
        }

        [Fact]
        public void ATakenWellRefusesAnotherSampleOrReplicate()
        {
            var plate = this.AddPlate();
            var sample = this.AddSample(plate, 0, 0, 1, 0, "S1");

            // (1,0) already holds S1, so adding a replicate there is refused.
            Assert.False(this.manager.AddReplicate(sample.Id, plate.Id, new WellCoordinate(1, 0)));
            // The block overlaps a taken well, so the whole sample is refused (null), and its free
            // well (2,0) stays empty too.
            Assert.Null(this.AddSample(plate, 1, 0, 2, 0, "S2"));
            Assert.Null(this.manager.GetWell(plate.Id, new WellCoordinate(2, 0)).Replicate);
            Assert.True(this.manager.AddReplicate(sample.Id, plate.Id, new WellCoordinate(2, 0)));
            Assert.Same(sample, this.manager.GetWell(plate.Id, new WellCoordinate(2, 0)).Replicate.Sample);
        }

        [Fact]
        public void ABlankPipettedUnderTheNameOfABlankJoinsIt()
        {
            var plate = this.AddPlate();
            var blank = this.manager.AddSample(plate.Id, new WellCoordinate(0, 0), new WellCoordinate(0, 0), new[] { this.group }, SampleType.Blank, "Blank1", 0m, 0m, string.Empty, false, null);

            // A blank pipetted under an existing blank's name returns that same blank.
            Assert.Same(blank, this.manager.AddSample(plate.Id, new WellCoordinate(5, 5), new WellCoordinate(5, 5), new[] { this.group }, SampleType.Blank, "Blank1", 0m, 0m, string.Empty, false, null));
            // An unknown named "Blank1" is a new sample, so the count is 2.
            Assert.NotSame(blank, this.AddSample(plate, 6, 6, 6, 6, "Blank1"));
            Assert.Equal(2, this.manager.Samples.Count());
        }

        [Fact]
        public void DeletingTheLastReplicateRemovesTheSampleAndEmptiesItsSpecificBlank()
        {
            var plate = this.AddPlate();
            // S1 fills (1,0) and (2,0), and the last two arguments give it a blank in (0,0).
            var sample = this.manager.AddSample(plate.Id, new WellCoordinate(1, 0), new WellCoordinate(2, 0), new[] { this.group }, SampleType.Unknown, "S1", 0m, 1m, string.Empty, true, new WellCoordinate(0, 0));

            // Deleting one of two replicates returns only that well, and the sample stays.
            var first = this.manager.DeleteReplicates(plate.Id, new WellCoordinate(1, 0), new WellCoordinate(1, 0));
            Assert.Equal(new[] { 1 }, first.Select(c => c.X));
            Assert.NotNull(this.manager.GetSample(sample.Id));

            var last = this.manager.DeleteReplicates(new List<WellCoordinateEx> { new WellCoordinateEx(plate.Id, 2, 0) });

            // Deleting the last replicate returns both its own well and the blank's well, and
            // removes every sample.
            Assert.Equal(new[] { 0, 2 }, last.Select(c => c.X).OrderBy(x => x));
            Assert.Empty(this.manager.Samples);
        }

        [Fact]
        public void ASmallerTemplateDropsOnlyTheSamplesOutsideIt()
        {
            var plate = this.AddPlate();
            this.AddSample(plate, 0, 0, 0, 0, "Inside");
            this.AddSample(plate, 10, 0, 11, 0, "Outside");
            var plate24 = new PlateTemplate { Id = Guid.NewGuid(), Type = PlateTemplateType.Well, WellCountX = 6, WellCountY = 4 };

            // A 24 by 16 template needs no clearing. "Outside" sits in columns 10 and 11, beyond
            // the six columns of a 6 by 4 template, so that one does.
            Assert.False(this.manager.SetTemplateRequiresClearingSamples(new PlateTemplate { Id = Guid.NewGuid(), Type = PlateTemplateType.Well, WellCountX = 24, WellCountY = 16 }));
            Assert.True(this.manager.SetTemplateRequiresClearingSamples(plate24));

            this.manager.SetTemplate(plate24);

            Assert.Equal(new[] { "Inside" }, this.manager.Samples.Select(s => s.Name));
            // The plate's well array is resized to the new template, 6 by 4.
            Assert.Equal(new[] { 6, 4 }, new[] { this.manager.GetWells(plate.Id).GetLength(0), this.manager.GetWells(plate.Id).GetLength(1) });
        }

        [Fact]
        public void AGroupNameIsTakenOnceAndAGroupInUseStays()
        {
            var plate = this.AddPlate();
            this.AddSample(plate, 0, 0, 0, 0, "S1");
            var other = new SampleGroup { Id = Guid.NewGuid(), Name = "Group 2" };

            // A name already taken is refused even under a new Id.
            Assert.False(this.manager.AddSampleGroup(new SampleGroup { Id = Guid.NewGuid(), Name = "Group 1" }));
            Assert.True(this.manager.AddSampleGroup(other));
            // S1 belongs to this group, so the group cannot be removed.
            Assert.False(this.manager.RemoveSampleGroup(this.group));
            Assert.True(this.manager.RemoveSampleGroup(other));
            Assert.Equal(new[] { "Group 1" }, this.manager.SampleGroups.Select(g => g.Name));
        }

        /// <summary>Maps the first plate to the layout editor's model as the editor does; returns the name of the sample in a well.</summary>
        private Func<int, int, string> ShowInEditorModel()
        {
            // The mappings are created before each Map call.
            ModelMapper.CreatePlateLayoutMappings();
            var plate = ModelMapper.Map<Plate, Model.Plate>(this.manager.Plates.First());
            // Single throws if the mapped plate lacks a well at that coordinate, and an empty well
            // gives null.
            return (x, y) => plate.Wells.Single(w => w.WellLocationX == x && w.WellLocationY == y).Replicate?.Sample.Name;
        }

        private Plate AddPlate()
        {
            this.manager.AddPlate(string.Empty, Guid.Empty, -1);
            // The new plate is read back as the last plate in the list.
            return this.manager.Plates.Last();
        }

        private Sample AddSample(Plate plate, int left, int top, int right, int bottom, string name)
        {
            // Every sample from this helper is an unknown in the test's group. A refused block
            // returns null, as the taken-well test shows.
            return this.manager.AddSample(plate.Id, new WellCoordinate(left, top), new WellCoordinate(right, bottom), new[] { this.group }, SampleType.Unknown, name, 0m, 1m, string.Empty, false, null);
        }
    }
}
