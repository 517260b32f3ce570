/*
 * Builds a three-level tree of report section view models by hand, each with a callback that
 * counts saves, and checks the ticks going down and up and the number of saves.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System.Collections.Generic;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Summary;
    using Xunit;

    /// <summary>
    /// Report sections: ticking a section ticks its subtree, the parents follow their children, and every change is kept.
    /// </summary>
    public class ReportSectionSelectionTests
    {
        [Fact]
        public void TickingCascadesDownAndParentsShowMixedChildren()
        {
            var saves = 0;
            var root = new ReportSectionSelectionViewModel(b => saves++);
            // Each link is set both ways: Parent on the child, and the child in its parent's
            // Children.
            var first = new ReportSectionSelectionViewModel(b => saves++) { Parent = root };
            var second = new ReportSectionSelectionViewModel(b => saves++) { Parent = root };
            var leaf = new ReportSectionSelectionViewModel(b => saves++) { Parent = first };
            root.Children = new List<ReportSectionSelectionViewModel> { first, second };
            first.Children.Add(leaf);

            root.IsChecked = true;
            Assert.Equal(new bool?[] { true, true, true }, new[] { first.IsChecked, second.IsChecked, leaf.IsChecked });
            leaf.IsChecked = false;
            // Unticking the leaf leaves first with no ticked child, so false, and root with one
            // unticked and one ticked child, so null.
            Assert.Equal(new bool?[] { null, false }, new[] { root.IsChecked, first.IsChecked });
            leaf.IsChecked = true;
            Assert.True(root.IsChecked);

            second.ToggleRowColumnCmd.Execute(null);
            Assert.False(second.IsRowExport);
            // Four saves for three ticks and a toggle, yet the root tick alone changes four view
            // models, so a cascade is not saved once per view model.
            Assert.Equal(4, saves);
        }
    }
}
