/*
 * Holds a list of column names and a list of row value lists, and exports them as an Excel
 * workbook by handing them to a ResultGridSheet that fills the workbook's first sheet before the
 * book is saved.
 */
using System.Collections.Generic;
using C1.WPF.Excel;
using Brimerel.MIP.UI.App.WpfUI.Common.Reporting;
using Brimerel.MIP.UI.App.WpfUI.Common.Reporting.Sheets;

namespace Brimerel.MIP.UI.SessionModule.Result.Reporting
{
    public class ResultGridReport : IReport
    {
        private IList<string> _fields;
        private IList<IList<object>> _rows;

        public ResultGridReport(IList<string> fields, IList<IList<object>> rows)
        {
            _fields = fields;
            _rows = rows;
        }

        public void ExportToExcel(string path)
        {
            var book = new C1XLBook();

            // one sheet
            var sheet = new ResultGridSheet(_fields, _rows, book.Sheets[0]);
            // Sheet data must be written before Save so the saved file contains the grid.
            sheet.CreateSheetData();

            book.Save(path);
        }

        public void ExportToTxt(string path)
        {
            throw new System.NotImplementedException();
        }

        public void ExportToPdf(string path)
        {
            throw new System.NotImplementedException();
        }

        public void Preview()
        {
            throw new System.NotImplementedException();
        }
    }
}
