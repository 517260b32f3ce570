namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System.Collections.Generic;
    using Brimerel.MIP.UI.SessionModule.Result.Models;
    using Xunit;

    /// <summary>
    /// The result grid's rows: a dictionary read by column name, with the default for missing cells.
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
    }
}
