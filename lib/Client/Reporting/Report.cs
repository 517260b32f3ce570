namespace Brimerel.MIP.UI.Client.Reporting
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// A report before it is written in a format: a title and its sections, each a table of text.
    /// </summary>
    public class Report
    {
        /// <summary>Initializes a new instance of the <see cref="Report"/> class.</summary>
        public Report()
        {
            this.Sections = new List<ReportSection>();
        }

        /// <summary>Gets or sets the title.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets the session reported.</summary>
        public Guid SessionId { get; set; }

        /// <summary>Gets or sets the name of the session.</summary>
        public string SessionName { get; set; }

        /// <summary>Gets or sets when the report was made (UTC).</summary>
        public DateTime Created { get; set; }

        /// <summary>Gets the sections.</summary>
        public List<ReportSection> Sections { get; private set; }
    }

    /// <summary>
    /// A section of a report: a heading and a table.
    /// </summary>
    public class ReportSection
    {
        /// <summary>Initializes a new instance of the <see cref="ReportSection"/> class.</summary>
        public ReportSection(ExportReportType type, string title, params string[] columns)
        {
            this.Type = type;
            this.Title = title;
            this.Columns = new List<string>(columns);
            this.Rows = new List<string[]>();
        }

        /// <summary>Gets the kind of section.</summary>
        public ExportReportType Type { get; private set; }

        /// <summary>Gets the heading.</summary>
        public string Title { get; private set; }

        /// <summary>Gets the column headings.</summary>
        public List<string> Columns { get; private set; }

        /// <summary>Gets the rows, one text per column.</summary>
        public List<string[]> Rows { get; private set; }

        /// <summary>Adds a row.</summary>
        public void Add(params object[] cells)
        {
            var row = new string[cells.Length];
            for (var i = 0; i < cells.Length; i++)
            {
                row[i] = cells[i] == null ? string.Empty : Convert.ToString(cells[i], System.Globalization.CultureInfo.InvariantCulture);
            }

            this.Rows.Add(row);
        }
    }
}
