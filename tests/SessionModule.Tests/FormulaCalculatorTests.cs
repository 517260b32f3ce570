/*
 * Checks that the result step's formula calculator lists variables from the layout's samples and
 * edits the formula at the cursor. Reset takes the layout and optionally the sample groups, and
 * RefreshVariablesCommand builds the list from them. The chosen variable is inserted through
 * AddVariableCommand, and the formula's own commands then edit the text at the selection.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls;
    using Xunit;

    /// <summary>
    /// The formula calculator of result steps: variables from the layout's samples, typed in at the cursor.
    /// </summary>
    public class FormulaCalculatorTests
    {
        [Fact]
        public void VariablesComeFromTheGroupsSamplesAndGoIntoTheFormulaAtTheCursor()
        {
            var group = new SampleGroup { Id = Guid.NewGuid() };
            var s1 = new Sample { Name = "S1", Groups = { group } };
            var plate = new Plate();
            // S1 fills B1 (row Y=1) and A1, and S2 fills A2 outside the group.
            plate.Wells.Add(new Well { WellLocationY = 1, Replicate = new Replicate { Sample = s1 } });
            plate.Wells.Add(new Well { Replicate = new Replicate { Sample = s1 } });
            plate.Wells.Add(new Well { WellLocationX = 1, Replicate = new Replicate { Sample = new Sample { Name = "S2" } } });
            var layout = new PlateLayout { DefaultPlateTemplate = new PlateTemplate { Type = PlateTemplateType.Plate, WellCountX = 12, WellCountY = 8 }, Plates = { plate } };
            var calculator = new MiniCalculatorViewModel(Guid.Empty);

            calculator.Reset(layout, new List<SampleGroup> { group });
            calculator.RefreshVariablesCommand.Execute(null);
            // Each sample gives its name plus one entry per well, and A1 is listed before B1
            // although B1 was added first.
            Assert.Equal(new[] { "S1", "S1 A1", "S1 B1" }, calculator.VariableItems);
            // With no variable selected, adding one is blocked.
            Assert.False(calculator.AddVariableCommand.CanExecute(null));
            // Reset without groups lists every sample, S2 included.
            calculator.Reset(layout);
            calculator.RefreshVariablesCommand.Execute(null);
            Assert.Contains("S2", calculator.VariableItems);

            calculator.SelectedVariableItem = "S1 B1";
            calculator.AddVariableCommand.Execute(null);
            var formula = calculator.CalculatorFormula;
            // Trace: the formula is "[S1 B1]". Once all of it is selected, "log()" wraps it as
            // "log([S1 B1])", and "*2" is appended after it. One step left puts the cursor between
            // "*" and "2", and Del removes the "*" before it.
            formula.FormulaSelection.SelectAndNotify(0, formula.Formula.Length);
            formula.AddSymbolCommand.Execute("log()");
            formula.AddSymbolCommand.Execute("*2");
            formula.CursorLeftCommand.Execute(null);
            formula.DelCommand.Execute(null);

            Assert.Equal("log([S1 B1])2", formula.Formula);
        }
    }
}
