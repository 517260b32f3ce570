namespace Brimerel.MIP.UI.Client.Reporting
{
    using System;
    using System.IO;
    using Brimerel.MIP.Platform.Domain;
    using ClosedXML.Excel;

    /// <summary>
    /// The verification workbook of a verification session: its worksheet "Verification" names the session
    /// (cell A1 "Session", cell B1 the session's identifier), and the session's results are written into its worksheet "Results".
    /// </summary>
    public static class VerificationWorkbook
    {
        /// <summary>The worksheet that names the session.</summary>
        public const string VerificationSheet = "Verification";

        /// <summary>The worksheet the results are written into.</summary>
        public const string ResultsSheet = "Results";

        /// <summary>Returns whether the workbook names the session; false for bytes that are not a workbook.</summary>
        public static bool IsMadeFor(byte[] workbook, Session session)
        {
            try
            {
                using (var stream = new MemoryStream(workbook ?? new byte[0]))
                using (var book = new XLWorkbook(stream))
                {
                    IXLWorksheet sheet;
                    Guid id;
                    return book.Worksheets.TryGetWorksheet(VerificationSheet, out sheet)
                        && Guid.TryParse(sheet.Cell(1, 2).GetString(), out id)
                        && id == session.Id;
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is FormatException || e is ArgumentException || e is InvalidOperationException || e is IOException)
            {
                return false;
            }
        }

        /// <summary>Writes the report's result sections, one after another, into the Results worksheet, names the session, and returns the workbook.</summary>
        public static byte[] WriteResults(byte[] workbook, Session session, Report report)
        {
            using (var input = new MemoryStream(workbook ?? new byte[0]))
            using (var book = workbook != null && workbook.Length > 0 ? new XLWorkbook(input) : new XLWorkbook())
            {
                IXLWorksheet names;
                if (!book.Worksheets.TryGetWorksheet(VerificationSheet, out names))
                {
                    names = book.Worksheets.Add(VerificationSheet);
                }

                names.Cell(1, 1).Value = "Session";
                names.Cell(1, 2).Value = session.Id.ToString();

                IXLWorksheet results;
                if (book.Worksheets.TryGetWorksheet(ResultsSheet, out results))
                {
                    results.Clear();
                }
                else
                {
                    results = book.Worksheets.Add(ResultsSheet);
                }

                var row = 1;
                foreach (var section in report.Sections)
                {
                    results.Cell(row, 1).Value = section.Title;
                    results.Cell(row, 1).Style.Font.Bold = true;
                    row++;
                    for (var c = 0; c < section.Columns.Count; c++)
                    {
                        results.Cell(row, c + 1).Value = section.Columns[c];
                    }

                    row++;
                    foreach (var cells in section.Rows)
                    {
                        for (var c = 0; c < cells.Length; c++)
                        {
                            double number;
                            if (double.TryParse(cells[c], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number) && !double.IsNaN(number) && !double.IsInfinity(number))
                            {
                                results.Cell(row, c + 1).Value = number;
                            }
                            else
                            {
                                results.Cell(row, c + 1).Value = cells[c];
                            }
                        }

                        row++;
                    }

                    row++;
                }

                using (var output = new MemoryStream())
                {
                    book.SaveAs(output);
                    return output.ToArray();
                }
            }
        }
    }
}
