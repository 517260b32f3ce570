namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Result.Helpers;
    using Brimerel.MIP.UI.SessionModule.Result.Models;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
    using Xunit;

    /// <summary>
    /// The result grid's rows: a dictionary read by column name, with the default for missing cells; its headers and cell texts.
    /// </summary>
    public class ResultGridRowTests
    {
        [Fact]
        public void RowReadsItsCellsByColumnNameAndGivesTheDefaultForMissingOnes()
        {
            var cells = new Dictionary<string, object> { { "A1", 0.5 } };
            dynamic row = new DynamicDictionary(cells, "-");
            var changed = new List<string>();
            ((DynamicDictionary)row).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            row.B1 = 1.5;

            Assert.Equal(0.5, (double)row.A1);
            Assert.Equal(1.5, cells["B1"]);
            Assert.Equal("-", ((DynamicDictionary)row).GetValue("C1"));
            Assert.Equal(new[] { "B1" }, changed);
        }

        /// <summary>
        /// An absorbance column is headed as absorbance, and a cell text with a comma decimal that the English culture can't
        /// read is shown as it is, not read with the comma as a thousands separator.
        /// </summary>
        [Fact]
        public void AnAbsorbanceColumnIsHeadedAsSuchAndACommaDecimalCellIsNotReadAsThousands()
        {
            Assert.Equal(Resources.SessionModule.ColAbsHeader, new ColumnSettings(CalculationDataType.Absorbance, 0).Header);

            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal("1,5", UIResultFormatter.Format("1,5", 2, CalculatedDataNumberFormatType.Fixed, "MeasurementValue"));
                Assert.Equal("1.50", UIResultFormatter.Format(" 1.5 ", 2, CalculatedDataNumberFormatType.Fixed, "MeasurementValue"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
