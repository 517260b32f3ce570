namespace Brimerel.MIP.UI.App.WpfUI.Common.Reporting.Sheets
{
    using System.Collections.Generic;
    using C1.WPF.Excel;

    /// <summary>
    /// Writes a result table to a sheet: the field names in the first row, then one row per result row.
    /// </summary>
    public class ResultGridSheet
    {
        private readonly IList<string> fields;
        private readonly IList<IList<object>> rows;
        private readonly XLSheet sheet;

        /// <summary>Creates the writer of a table into a sheet.</summary>
        public ResultGridSheet(IList<string> fields, IList<IList<object>> rows, XLSheet sheet)
        {
            this.fields = fields;
            this.rows = rows;
            this.sheet = sheet;
        }

        /// <summary>Fills the sheet.</summary>
        public void CreateSheetData()
        {
            for (var column = 0; column < this.fields.Count; column++)
            {
                this.sheet[0, column].Value = this.fields[column];
            }

            for (var row = 0; row < this.rows.Count; row++)
            {
                for (var column = 0; column < this.rows[row].Count; column++)
                {
                    this.sheet[row + 1, column].Value = this.rows[row][column];
                }
            }
        }
    }
}
