/*
 * Covers ContentCalculationViewModel, which steps a concentration series by an operator and a
 * step, reads typed values one line per sample and reports errors through ErrorsChanged and
 * GetErrors, and SampleNameValidator's character check. Where no further series value can be made,
 * the view model returns null rather than throwing.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.UI.SessionModule.Layout.Utilities;
    using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
    using Xunit;
    using Strings = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;
    using ValueType = Brimerel.MIP.UI.SessionModule.Layout.ViewModels.ValueType;

    /// <summary>
    /// The rules behind pipetting and editing samples: concentration series, typed value lists and sample names.
    /// </summary>
    public class PipettingRulesTests
    {
        [Fact]
        public void SeriesStepsFromTheInitialValueAndEndsWhereNoValueCanFollow()
        {
            // The first assertion holds with an Initial of 1: 1 / 4 = 0.25, then 0.25 / 4 =
            // 0.0625.
            var calculation = new ContentCalculationViewModel { Operator = "/", Step = 4 };

            Assert.Equal(0.0625m, calculation.CalculateNextValue(calculation.CalculateNextValue(calculation.Initial).Value));
            // This is the smallest positive decimal; a quarter of it rounds to zero in decimal, so
            // no next value is given.
            Assert.Null(calculation.CalculateNextValue(0.0000000000000000000000000001m));
            calculation.Operator = "*";
            // decimal.MaxValue * 4 would overflow, and the result is null instead of an exception.
            Assert.Null(calculation.CalculateNextValue(decimal.MaxValue));
            calculation.Operator = "-";
            // 3 - 4 = -1; a negative next value gives null.
            Assert.Null(calculation.CalculateNextValue(3m));
            // An unknown operator is refused by the setter, which keeps the previous operator.
            Assert.Throws<ArgumentException>(() => calculation.Operator = "%");
            Assert.Equal("-", calculation.Operator);
            calculation.Operator = "/";
            calculation.Step = 0;
            // Division by a zero step gives null rather than a DivideByZeroException.
            Assert.Null(calculation.CalculateNextValue(3m));
        }

        [Fact]
        public void TypedValuesAreReadPerSampleAndUnusableOnesGiveNone()
        {
            // Values are split by line and GetNextValue(n) reads line n, counting from 1; the
            // blank line, 1E-40 and "abc" give null.
            var calculation = new ContentCalculationViewModel { ValueType = ValueType.Values, Values = "2\n \n1E-40\nabc" };

            Assert.Equal(new decimal?[] { 2m, null, null, null }, Enumerable.Range(1, 4).Select(n => calculation.GetNextValue(n)));
            Assert.Contains(string.Format(Strings.ConcentrationValueInvalidSyntax, "abc"), calculation.GetErrors("Values").Cast<string>());
            // Spaces around a value are trimmed before it is parsed.
            Assert.Equal(3m, new ContentCalculationViewModel { ValueType = ValueType.Values, Values = " 3 " }.GetNextValue(1));
        }

        [Fact]
        public void AZeroStepIsAnErrorOnlyForDivisionAndTheOperatorRaisesItsRecheck()
        {
            // A zero step alone is no error while the operator is still the default.
            var calculation = new ContentCalculationViewModel { Step = 0 };
            var rechecked = new List<string>();
            calculation.ErrorsChanged += (s, e) => rechecked.Add(e.PropertyName);
            Assert.False(calculation.HasErrors);

            // Setting the operator rechecks Step, so its error appears without Step itself
            // changing.
            calculation.Operator = "/";

            Assert.Contains("Step", rechecked);
            Assert.Equal(new[] { Strings.DivideByZeroError }, calculation.GetErrors("Step").Cast<string>());
            Assert.True(calculation.HasErrors);
        }

        [Fact]
        public void SampleNamesRejectTheFirstReservedCharacter()
        {
            var validator = new SampleNameValidator();
            char invalid;

            // The out parameter reports '*', the first offending character from the left.
            Assert.False(validator.ValidateSampleNameCharacters("A*[1", out invalid));
            Assert.Equal('*', invalid);
            Assert.True(validator.ValidateSampleNameCharacters("Std 1", out invalid));
            // A null name passes the check.
            Assert.True(validator.ValidateSampleNameCharacters(null, out invalid));
        }
    }
}
