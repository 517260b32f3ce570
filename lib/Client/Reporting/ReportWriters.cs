namespace Brimerel.MIP.UI.Client.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Brimerel.MIP.Platform.Domain;
    using ClosedXML.Excel;

    /// <summary>
    /// Writes a report in the form each export command asks for.
    /// </summary>
    public static class ReportWriters
    {
        #region Public methods

        /// <summary>
        /// Writes the report: PDF for the PDF commands, an .xlsx workbook for the Excel commands (into the template when one is given),
        /// XML under a Sessions root, tab separated text for the transfer data, and an XPS document for the preview and print commands.
        /// </summary>
        public static byte[] Write(Report report, ExportCommand command, string templateFile)
        {
            switch (command)
            {
                case ExportCommand.ExportPdf:
                case ExportCommand.ExportDetailedResult:
                    return PdfReportWriter.Write(report);
                case ExportCommand.ExportExcelWorkbook:
                case ExportCommand.Template:
                    return WriteWorkbook(report, templateFile);
                case ExportCommand.ExportSessionXml:
                    return WriteXml(report);
                case ExportCommand.ExportTransferData:
                    return WriteText(report);
                default:
                    return XpsReportWriter.Write(report);
            }
        }

        /// <summary>Writes the report as tab separated text: per section its heading, the column headings and the rows, then an empty line.</summary>
        public static byte[] WriteText(Report report)
        {
            var text = new StringBuilder();
            foreach (var section in report.Sections)
            {
                text.AppendLine(Clean(section.Title));
                text.AppendLine(string.Join("\t", section.Columns.Select(Clean)));
                foreach (var row in section.Rows)
                {
                    text.AppendLine(string.Join("\t", row.Select(Clean)));
                }

                text.AppendLine();
            }

            return new UTF8Encoding(false).GetBytes(text.ToString());
        }

        /// <summary>Writes the report as XML: a Sessions root holding one Session element with a Section element per section.</summary>
        public static byte[] WriteXml(Report report)
        {
            var sessionElement = new XElement(
                "Session",
                new XAttribute("Id", report.SessionId),
                new XAttribute("Name", report.SessionName ?? string.Empty),
                new XAttribute("Exported", report.Created.ToString("o", CultureInfo.InvariantCulture)));
            foreach (var section in report.Sections)
            {
                sessionElement.Add(new XElement(
                    "Section",
                    new XAttribute("Type", section.Type),
                    new XAttribute("Title", section.Title ?? string.Empty),
                    section.Rows.Select(row => new XElement(
                        "Row",
                        row.Select((cell, i) => new XElement("Value", new XAttribute("Column", i < section.Columns.Count ? section.Columns[i] : string.Empty), cell))))));
            }

            using (var stream = new MemoryStream())
            {
                new XDocument(new XElement("Sessions", sessionElement)).Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the report as an .xlsx workbook, a worksheet per section. With a template the sections are filled into it:
        /// a worksheet of the section's name is emptied and written, the template's other worksheets stay.
        /// </summary>
        public static byte[] WriteWorkbook(Report report, string templateFile)
        {
            using (var workbook = !string.IsNullOrEmpty(templateFile) ? new XLWorkbook(templateFile) : new XLWorkbook())
            {
                var written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var section in report.Sections)
                {
                    var name = SheetName(section.Title, written);
                    written.Add(name);
                    IXLWorksheet sheet;
                    if (workbook.Worksheets.TryGetWorksheet(name, out sheet))
                    {
                        sheet.Clear();
                    }
                    else
                    {
                        sheet = workbook.Worksheets.Add(name);
                    }

                    FillSheet(sheet, section);
                }

                if (workbook.Worksheets.Count == 0)
                {
                    workbook.Worksheets.Add("Report").Cell(1, 1).Value = report.Title;
                }

                using (var stream = new MemoryStream())
                {
                    workbook.SaveAs(stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>Writes a section into a worksheet: the heading in the first row, the column headings in the second, then the rows; numbers as numbers.</summary>
        public static void FillSheet(IXLWorksheet sheet, ReportSection section)
        {
            sheet.Cell(1, 1).Value = section.Title;
            sheet.Cell(1, 1).Style.Font.Bold = true;
            for (var c = 0; c < section.Columns.Count; c++)
            {
                sheet.Cell(2, c + 1).Value = section.Columns[c];
                sheet.Cell(2, c + 1).Style.Font.Bold = true;
            }

            for (var r = 0; r < section.Rows.Count; r++)
            {
                var row = section.Rows[r];
                for (var c = 0; c < row.Length; c++)
                {
                    var cell = sheet.Cell(r + 3, c + 1);
                    double number;
                    if (double.TryParse(row[c], NumberStyles.Float, CultureInfo.InvariantCulture, out number) && !double.IsNaN(number) && !double.IsInfinity(number))
                    {
                        cell.Value = number;
                        var point = row[c].IndexOf('.');
                        if (point >= 0 && row[c].IndexOfAny(new[] { 'E', 'e' }) < 0)
                        {
                            cell.Style.NumberFormat.Format = "0." + new string('0', row[c].Length - point - 1);
                        }
                    }
                    else
                    {
                        cell.Value = row[c];
                    }
                }
            }
        }

        #endregion Public methods

        #region Private methods

        private static string Clean(string text)
        {
            return (text ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private static string SheetName(string title, ICollection<string> taken)
        {
            var name = new string((title ?? string.Empty).Select(ch => "[]:*?/\\'".IndexOf(ch) >= 0 ? '_' : ch).ToArray()).Trim();
            if (name.Length == 0)
            {
                name = "Sheet";
            }

            name = name.Length > 31 ? name.Substring(0, 31) : name;
            var candidate = name;
            for (var i = 2; taken.Contains(candidate); i++)
            {
                var suffix = " (" + i + ")";
                candidate = (name.Length + suffix.Length > 31 ? name.Substring(0, 31 - suffix.Length) : name) + suffix;
            }

            return candidate;
        }

        #endregion Private methods
    }
}
