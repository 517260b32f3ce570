// Stand-in for ComponentOne's C1.WPF.Excel (C1XLBook, XLSheet, XLCell): a workbook of sheets whose cells are
// written to a real .xlsx file by ClosedXML.
using System.Collections.Generic;
using CX = ClosedXML.Excel;

namespace C1.WPF.Excel
{
    /// <summary>
    /// A workbook: a list of sheets saved as one .xlsx file.
    /// </summary>
    public class C1XLBook
    {
        /// <summary>
        /// Creates a book with one empty sheet.
        /// </summary>
        public C1XLBook()
        {
            this.Sheets = new List<XLSheet> { new XLSheet { Name = "Sheet1" } };
        }

        /// <summary>
        /// The book's sheets; a new book has one.
        /// </summary>
        public IList<XLSheet> Sheets { get; }

        /// <summary>
        /// Writes the book to <paramref name="fileName"/> as an Excel workbook.
        /// </summary>
        public void Save(string fileName)
        {
            using (var book = new CX.XLWorkbook())
            {
                foreach (var sheet in this.Sheets)
                {
                    var target = book.Worksheets.Add(sheet.Name);
                    foreach (var cell in sheet.Cells)
                    {
                        target.Cell(cell.Key.Key + 1, cell.Key.Value + 1).Value = CX.XLCellValue.FromObject(cell.Value.Value);
                    }
                }

                book.SaveAs(fileName);
            }
        }
    }

    /// <summary>
    /// One sheet: cells addressed by zero-based row and column.
    /// </summary>
    public class XLSheet
    {
        private readonly Dictionary<KeyValuePair<int, int>, XLCell> cells = new Dictionary<KeyValuePair<int, int>, XLCell>();

        /// <summary>
        /// The sheet's name (its tab caption).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The cell at a zero-based row and column, created on first use.
        /// </summary>
        public XLCell this[int row, int column]
        {
            get
            {
                XLCell cell;
                var key = new KeyValuePair<int, int>(row, column);
                if (!this.cells.TryGetValue(key, out cell))
                {
                    cell = new XLCell();
                    this.cells[key] = cell;
                }

                return cell;
            }
        }

        internal IEnumerable<KeyValuePair<KeyValuePair<int, int>, XLCell>> Cells
        {
            get { return this.cells; }
        }
    }

    /// <summary>
    /// One cell of a sheet.
    /// </summary>
    public class XLCell
    {
        /// <summary>
        /// The cell's value: text, a number, a date or a boolean.
        /// </summary>
        public object Value { get; set; }
    }
}
