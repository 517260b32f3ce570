/*
 * Gathers a Report from a session and its calculated results. The constructor flattens the result
 * tree into a pre-order node list, and Build maps each requested export item through
 * CreateSections to zero or more sections in the order asked. Two export commands replace the
 * request with fixed sections. Fixed sections read session properties directly. Each result step
 * becomes either a flat list or one well grid per plate, iteration, wavelength pair and well
 * point, with values formatted by NumberFormat and Format from the number settings in the UI data.
 */
namespace Brimerel.MIP.UI.Client.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>
    /// Gathers the report sections the summary tab asked for from the session and its calculated results.
    /// </summary>
    public class ReportBuilder
    {
        #region Fields

        private readonly Session session;
        private readonly ReportExportUiData uiData;
        /// <summary>
        /// All result nodes in pre-order, so the Summary and result sections follow tree order.
        /// </summary>
        private readonly List<ResultTreeNode> nodes = new List<ResultTreeNode>();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportBuilder"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="uiData">Names, laboratory and number formats from the user interface; may be null.</param>
        /// <param name="resultTree">The calculated results of the session; may be null.</param>
        public ReportBuilder(Session session, ReportExportUiData uiData, IResultTree resultTree)
        {
            this.session = session;
            // A null uiData becomes a default instance, so later member reads need no null check.
            this.uiData = uiData ?? new ReportExportUiData();
            // Only a ResultTree instance is walked. Null or any other IResultTree leaves the node
            // list empty, so the summary and result sections have no rows or do not appear.
            var tree = resultTree as ResultTree;
            if (tree != null)
            {
                tree.Roots.ForEach(this.Collect);
            }
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Builds the report: the plate layout report and the instrument report have their fixed sections, the other commands the sections asked for, in their order.
        /// </summary>
        public Report Build(IEnumerable<ReportExportType> reports, ExportCommand command)
        {
            // Created is kept in UTC, and PdfReportWriter converts it to local time. A null
            // session name gives an empty title, but SessionName stays null.
            var report = new Report
            {
                Title = this.session.Name ?? string.Empty,
                SessionId = this.session.Id,
                SessionName = this.session.Name,
                Created = DateTime.UtcNow
            };

            // A null request yields no sections unless one of the two fixed commands below
            // applies.
            IEnumerable<ReportExportType> asked = reports ?? Enumerable.Empty<ReportExportType>();
            // These two commands ignore the requested items and build a General section followed
            // by Layout or Instrument.
            if (command == ExportCommand.AreaDefinition)
            {
                asked = new[] { new ReportExportType { Type = ExportReportType.General }, new ReportExportType { Type = ExportReportType.Layout } };
            }
            else if (command == ExportCommand.InstrumentReport)
            {
                asked = new[] { new ReportExportType { Type = ExportReportType.General }, new ReportExportType { Type = ExportReportType.Instrument } };
            }

            foreach (var item in asked)
            {
                // An item may add no section, one or several, and an item listed twice yields its
                // sections twice.
                report.Sections.AddRange(this.CreateSections(item));
            }

            return report;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Uses the well's own name when set, otherwise the address from GetWellAddress.
        /// </summary>
        private static string WellName(Well well)
        {
            if (!string.IsNullOrEmpty(well.Name))
            {
                return well.Name;
            }

            return well.WellLocationY.GetWellAddress(int.MaxValue, well.WellLocationX);
        }

        private static string RowName(int row)
        {
            // 0 gives "A", 25 gives "Z", 26 gives "AA", 51 gives "AZ" and 52 gives "BA" (52 / 26 =
            // 2 gives 'B', 52 % 26 = 0 gives 'A').
            return row < 26 ? ((char)('A' + row)).ToString() : ((char)('A' + (row / 26) - 1)).ToString() + (char)('A' + (row % 26));
        }

        private static string Time(DateTime? time)
        {
            // Null and DateTime.MinValue give an empty cell. Other values are shown in local time
            // with the invariant "G" pattern, as month/day/year with a 24-hour time, and an
            // Unspecified kind is treated as UTC by ToLocalTime.
            return time.HasValue && time.Value != default(DateTime) ? time.Value.ToLocalTime().ToString("G", CultureInfo.InvariantCulture) : string.Empty;
        }

        private void Collect(ResultTreeNode node)
        {
            this.nodes.Add(node);
            node.Children.ForEach(this.Collect);
        }

        /// <summary>
        /// General and Report are aliases, as are Layout and Plate. Any type not listed here is
        /// treated as a result step and goes to Results.
        /// </summary>
        private IEnumerable<ReportSection> CreateSections(ReportExportType item)
        {
            switch (item.Type)
            {
                case ExportReportType.General:
                case ExportReportType.Report:
                    return new[] { this.General() };
                case ExportReportType.Session:
                    return new[] { this.SessionSection() };
                case ExportReportType.Instrument:
                    return new[] { this.Instrument() };
                case ExportReportType.Protocol:
                    return new[] { this.Protocol() };
                case ExportReportType.Log:
                    return new[] { this.Log() };
                case ExportReportType.Layout:
                case ExportReportType.Plate:
                    return new[] { this.Layout() };
                case ExportReportType.AuditTrail:
                    return new[] { this.AuditTrail() };
                case ExportReportType.Signature:
                    return new[] { this.Signatures() };
                case ExportReportType.Summary:
                    return new[] { this.Summary() };
                case ExportReportType.Section:
                case ExportReportType.Result:
                    // Headings of the summary tab's section tree: their steps come as entries of their own.
                    return Enumerable.Empty<ReportSection>();
                default:
                    return this.Results(item);
            }
        }

        private ReportSection General()
        {
            var section = new ReportSection(ExportReportType.General, "General", "Item", "Value");
            // Application name and version fall back to platform values only when the UI gives
            // null. Other null fields become empty cells through ReportSection.Add.
            section.Add("Application", this.uiData.ApplicationName ?? PlatformVariables.ApplicationNameMediumLong);
            section.Add("Version", this.uiData.ApplicationVersion ?? PlatformVariables.ApplicationVersionLong);
            section.Add("Laboratory", this.uiData.LaboratoryName);
            section.Add("Address", this.uiData.LaboratoryAddress);
            section.Add("Email", this.uiData.LaboratoryEmail);
            section.Add("Phone", this.uiData.LaboratoryPhoneNumber);
            section.Add("Session", this.session.Name);
            // A fresh time is taken here, so it can differ slightly from Report.Created.
            section.Add("Report created", Time(DateTime.UtcNow));
            return section;
        }

        private ReportSection SessionSection()
        {
            var section = new ReportSection(ExportReportType.Session, "Session", "Item", "Value");
            section.Add("Name", this.session.Name);
            section.Add("Description", this.session.Description);
            // Id and State become text through the invariant conversion in ReportSection.Add.
            section.Add("Identifier", this.session.Id);
            section.Add("State", this.session.State);
            section.Add("Created by", this.session.User != null ? this.session.User.Name : null);
            section.Add("Run by", this.session.ExecutedBy != null ? this.session.ExecutedBy.Name : null);
            section.Add("Run started", Time(this.session.ExecutionStart));
            section.Add("Run ended", Time(this.session.ExecutionEnd));
            section.Add("File", this.session.GetLoadedPath());
            return section;
        }

        private ReportSection Instrument()
        {
            var section = new ReportSection(ExportReportType.Instrument, "Instrument", "Item", "Value");
            var instrument = this.session.Instrument;
            // Without an instrument the section keeps only its header row, and each module gets
            // its own "Module" row.
            if (instrument != null)
            {
                section.Add("Name", instrument.Name);
                section.Add("Serial number", instrument.SerialNumber);
                section.Add("Model", instrument.InstrumentType != null ? instrument.InstrumentType.Name : null);
                section.Add("Simulator", instrument.IsSimulator ? "Yes" : "No");
                foreach (var module in instrument.Modules)
                {
                    section.Add("Module", module.Name);
                }
            }

            return section;
        }

        private ReportSection Protocol()
        {
            var section = new ReportSection(ExportReportType.Protocol, "Protocol", "No.", "Step", "Type", "Calculated from");
            var number = 1;
            foreach (var step in this.session.Protocol.Steps)
            {
                // Numbers start at 1 in protocol order, and "Calculated from" names the parent
                // step when there is one.
                section.Add(number++, step.Name, step.Type, step.Parent != null ? step.Parent.Name : null);
            }

            return section;
        }

        private ReportSection Log()
        {
            var section = new ReportSection(ExportReportType.Log, "Run log", "Time", "Severity", "Event", "Information");
            // Entries are sorted by EntryTime, and FillViewData runs on each one before its
            // displayed properties are read.
            foreach (var log in this.session.ExecutionLogs.OrderBy(l => l.EntryTime))
            {
                log.FillViewData(this.session, null);
                section.Add(log.TimeStamp, log.Severity, log.Event, log.Info);
            }

            return section;
        }

        private ReportSection Layout()
        {
            var section = new ReportSection(ExportReportType.Layout, "Plate layout", "Plate", "Well", "Sample", "Sample type", "Concentration", "Dilution");
            foreach (var plate in this.session.PlateLayout.Plates)
            {
                // Wells are listed row by row, then column by column. Wells without a sample are
                // skipped, and only the first sample of a well appears.
                foreach (var well in plate.Wells.OrderBy(w => w.WellLocationY).ThenBy(w => w.WellLocationX))
                {
                    var sample = well.GetFirstSample();
                    if (sample != null)
                    {
                        section.Add(plate.Name, WellName(well), sample.Name, sample.SampleType, sample.Concentration, sample.Dilution);
                    }
                }
            }

            return section;
        }

        private ReportSection AuditTrail()
        {
            var section = new ReportSection(ExportReportType.AuditTrail, "Audit trail", "Date", "User", "Action", "Comment");
            // Audit entries and signatures keep the order in which the session returns them.
            foreach (var entry in this.session.GetAuditTrailSessions())
            {
                section.Add(Time(entry.Date), entry.UserName, entry.Action, entry.Comment);
            }

            return section;
        }

        private ReportSection Signatures()
        {
            var section = new ReportSection(ExportReportType.Signature, "Signatures", "Date", "Name", "On behalf of", "Comment");
            foreach (var signature in this.session.GetSignatures())
            {
                section.Add(Time(signature.Date), signature.PrintName, signature.BehalfOf, signature.Comment);
            }

            return section;
        }

        private ReportSection Summary()
        {
            var section = new ReportSection(ExportReportType.Summary, "Summary", "Step", "Type", "Results", "Errors");
            // Only nodes with a calculation are listed. The result count is 0 when the calculation
            // has no item, and errors are joined, so messages "A" and "B" give "A; B".
            foreach (var node in this.nodes.Where(n => n.Calculation != null))
            {
                var errors = node.Calculation.Errors ?? new List<ValidationError>();
                section.Add(node.Step.Name, node.Step.Type, node.Calculation.Item != null ? node.Calculation.Item.ResultData.Count : 0, string.Join("; ", errors.Select(e => e.Message)));
            }

            return section;
        }

        private IEnumerable<ReportSection> Results(ReportExportType item)
        {
            // An empty ResultGuid takes every calculated node, otherwise only nodes whose step Id
            // matches. This iterator runs only when Build's AddRange enumerates it.
            var chosen = this.nodes.Where(n => n.Calculation != null && n.Calculation.Item != null && (item.ResultGuid == Guid.Empty || n.Step.Id == item.ResultGuid));
            foreach (var node in chosen)
            {
                // Rows without a value are dropped before both layouts.
                var rows = node.Calculation.Item.ResultData.Where(r => r.Value != null).ToList();
                var format = this.NumberFormat(node);
                // A grid needs a well position for every row, so one row without a well forces the
                // list layout, as does an explicit list request.
                if (item.ExportList || rows.Any(r => r.Well == null))
                {
                    yield return this.ResultList(item, node, rows, format);
                }
                else
                {
                    foreach (var grid in this.ResultGrids(item, node, rows, format))
                    {
                        yield return grid;
                    }
                }
            }
        }

        private ReportSection ResultList(ReportExportType item, ResultTreeNode node, List<ResultRow> rows, string format)
        {
            // The time column appears when asked for or whenever the data is kinetic.
            var withTimes = item.ExportTimes || node.Calculation.Item.IsKinetic;
            var columns = new List<string> { "Plate", "Well", "Sample", "Iteration" };
            if (withTimes)
            {
                columns.Add("Time (s)");
            }

            columns.AddRange(new[] { "Excitation", "Emission", "Value", "Unit" });
            var section = new ReportSection(item.Type, node.Step.Name, columns.ToArray());
            // Rows are sorted by plate number, iteration, well row and well column, and a missing
            // plate or well sorts as 0.
            foreach (var row in rows.OrderBy(r => r.Plate != null ? r.Plate.PlateNumber : 0).ThenBy(r => r.Iteration).ThenBy(r => r.Well != null ? r.Well.WellLocationY : 0).ThenBy(r => r.Well != null ? r.Well.WellLocationX : 0))
            {
                var cells = new List<object>
                {
                    row.Plate != null ? row.Plate.Name : null,
                    row.Well != null ? WellName(row.Well) : null,
                    row.Sample != null ? row.Sample.Name : null,
                    row.Iteration + 1
                };
                if (withTimes)
                {
                    // The time is divided by 1000 for the seconds column, so 12345 becomes "12.3",
                    // and NaN leaves the cell empty.
                    cells.Add(double.IsNaN(row.MeasurementTime) ? string.Empty : (row.MeasurementTime / 1000).ToString("0.0", CultureInfo.InvariantCulture));
                }

                cells.AddRange(new object[] { row.ExcitationWavelength, row.EmissionWavelength, this.Format(row, format), row.Value.Unit });
                section.Add(cells.ToArray());
            }

            return section;
        }

        private IEnumerable<ReportSection> ResultGrids(ReportExportType item, ResultTreeNode node, List<ResultRow> rows, string format)
        {
            // The well point is part of the key, so measurements at different points inside the
            // wells become separate grids.
            var groups = rows.GroupBy(r => new { Plate = r.Plate, r.Iteration, r.ExcitationWavelength, r.EmissionWavelength, r.WellPointX, r.WellPointY });
            // Groups are sorted by plate number and iteration only, so groups that differ in
            // wavelength or well point keep the order in which they first appear.
            foreach (var group in groups.OrderBy(g => g.Key.Plate != null ? g.Key.Plate.PlateNumber : 0).ThenBy(g => g.Key.Iteration))
            {
                var template = (group.Key.Plate != null ? group.Key.Plate.PlateTemplate : null) ?? this.session.PlateLayout.DefaultPlateTemplate;
                // The grid covers at least the template and also the largest well position, so a
                // 12 by 8 template with wells up to X = 13 gets 14 columns.
                var columnCount = Math.Max(template != null ? template.WellCountX : 0, group.Max(r => r.Well.WellLocationX) + 1);
                var rowCount = Math.Max(template != null ? template.WellCountY : 0, group.Max(r => r.Well.WellLocationY) + 1);
                var title = node.Step.Name;
                if (group.Key.Plate != null)
                {
                    title += " - " + group.Key.Plate.Name;
                }

                if (node.Calculation.Item.IsKinetic)
                {
                    title += " - iteration " + (group.Key.Iteration + 1);
                }

                if (group.Key.ExcitationWavelength != 0 || group.Key.EmissionWavelength != 0)
                {
                    // Excitation 485 with emission 520 adds " - 485/520 nm", and emission 0 adds "
                    // - 485 nm".
                    title += " - " + group.Key.ExcitationWavelength + (group.Key.EmissionWavelength != 0 ? "/" + group.Key.EmissionWavelength : string.Empty) + " nm";
                }

                // The header row has an empty corner cell, then the column numbers 1 to
                // columnCount.
                var section = new ReportSection(item.Type, title, new[] { string.Empty }.Concat(Enumerable.Range(1, columnCount).Select(c => c.ToString(CultureInfo.InvariantCulture))).ToArray());
                // Positions without a row stay null and become empty cells. If two rows share a
                // position, the later one wins.
                var values = new string[rowCount, columnCount];
                foreach (var row in group)
                {
                    values[row.Well.WellLocationY, row.Well.WellLocationX] = this.Format(row, format);
                }

                for (var y = 0; y < rowCount; y++)
                {
                    var cells = new object[columnCount + 1];
                    // The first cell of each grid row is its letter from RowName.
                    cells[0] = RowName(y);
                    for (var x = 0; x < columnCount; x++)
                    {
                        cells[x + 1] = values[y, x];
                    }

                    section.Add(cells);
                }

                yield return section;
            }
        }

        private string Format(ResultRow row, string format)
        {
            var classified = row as ClassificationResultRow;
            // Classification rows show their category, other rows show the number in the given
            // format, and disabled rows are put in parentheses, as in "(1.235)".
            var text = classified != null ? classified.Category : row.Value.Value.ToString(format, CultureInfo.InvariantCulture);
            return row.Disabled ? "(" + text + ")" : text;
        }

        /// <summary>
        /// Result steps use the calculated-data settings. Scientific gives "E" plus the decimals,
        /// as in "E2", which turns 1.23456 into "1.23E+000". Exact and General give the round-trip
        /// "R". Any other type falls through to "F". Other steps take their decimals by technology
        /// type, with photometric as the default.
        /// </summary>
        private string NumberFormat(ResultTreeNode node)
        {
            int decimals;
            if (node.Step is ResultStep)
            {
                decimals = this.uiData.CalculatedDataNumberFormat;
                // The setting is compared with the enum names ordinally, so only an exact,
                // case-matching name takes effect.
                if (string.Equals(this.uiData.CalculatedDataNumberFormatType, CalculatedDataNumberFormatType.Scientific.ToString(), StringComparison.Ordinal))
                {
                    return "E" + decimals.ToString(CultureInfo.InvariantCulture);
                }

                if (string.Equals(this.uiData.CalculatedDataNumberFormatType, CalculatedDataNumberFormatType.Exact.ToString(), StringComparison.Ordinal)
                    || string.Equals(this.uiData.CalculatedDataNumberFormatType, CalculatedDataNumberFormatType.General.ToString(), StringComparison.Ordinal))
                {
                    return "R";
                }
            }
            else
            {
                switch (node.Calculation.Item.TechnologyType)
                {
                    case MeasurementSuperTechnologyType.Fluorescence:
                        decimals = this.uiData.FluorometricDataNumberFormat;
                        break;
                    case MeasurementSuperTechnologyType.TimeResolvedFluorescence:
                        decimals = this.uiData.TrfDataNumberFormat;
                        break;
                    case MeasurementSuperTechnologyType.Luminescence:
                        decimals = this.uiData.LuminescenceDataNumberFormat;
                        break;
                    case MeasurementSuperTechnologyType.Alpha:
                        decimals = this.uiData.AlphaScreenDataNumberFormat;
                        break;
                    default:
                        decimals = this.uiData.PhotometricDataNumberFormat;
                        break;
                }
            }

            // Negative decimals are clamped to 0, so -1 gives "F0", and 3 gives "F3", which turns
            // 1.23456 into "1.235".
            return "F" + Math.Max(0, decimals).ToString(CultureInfo.InvariantCulture);
        }

        #endregion Private methods
    }
}
