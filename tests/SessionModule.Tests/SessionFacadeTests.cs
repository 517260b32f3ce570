/*
 * Each test gets a fresh temporary folder, a factory whose data folder lies inside it, a session
 * facade, and a session file that the constructor writes and then reads back from disk. The tests
 * save through UpdateSession, SessionSaveAs and SessionSaveAsNew, export through
 * SummaryTreeManager or the facade's GetExportData, fill and verify Excel workbooks, and change
 * settings through the settings facade. Written files are read back with XDocument, ClosedXML or
 * PdfSharp to check what they hold. The mocked authorization supplies the user "ann" with SID
 * "S-1", whom audit entries are expected to name. Dispose releases the facade and then deletes the
 * whole folder.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Security;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.SessionModule.General;
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Summary;
    using ClosedXML.Excel;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using PdfSharp.Pdf.IO;
    using Xunit;
    using ReaderFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;

    /// <summary>
    /// The session facade the factory hands a session tab: saving in the session file format with the audit trail,
    /// Save As New for a run again, the exports of the summary tab, and the errors the module shows.
    /// </summary>
    public class SessionFacadeTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each test instance's files apart, because xUnit builds a new
        /// instance for every test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SessionFacadeTests " + Guid.NewGuid());
        private readonly FacadeFactory factory;
        private readonly ReaderFacade facade;
        private readonly Session session;
        private readonly string path;

        /// <summary>Writes an executed session with a plate, a measurement step, raw values and a signature, and opens it as the module does.</summary>
        public SessionFacadeTests()
        {
            Directory.CreateDirectory(this.folder);
            var authorization = new Mock<IAuthorization>();
            authorization.Setup(a => a.GetCurrentUser()).Returns(new User { Name = "ann", Sid = "S-1" });
            // Only GetCurrentUser is set up, and the login facade is an empty mock. Because the
            // data folder sits inside the test folder, whatever the factory writes there is
            // removed by Dispose.
            this.factory = new FacadeFactory(new Mock<ILoginFacade>().Object, authorization.Object, Path.Combine(this.folder, "data"));
            this.facade = this.factory.GetSessionFacade("reader");

            // Executed state with a start and an end make this a finished run; the Save As New
            // test expects its copy to report IsExecutingOrExecuted as false.
            var written = new Session { Id = Guid.NewGuid(), Name = "Run.skax", State = SessionState.Executed, ExecutionStart = DateTime.UtcNow, ExecutionEnd = DateTime.UtcNow, Instrument = new Instrument { Name = "Reader 1" } };
            written.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            var plate = new Plate { Id = Guid.NewGuid(), Name = "Plate 1" };
            // Zero-based X = 2 and Y = 1 are expected to appear as well B3 in the exports: Y = 1
            // gives row B and X = 2 gives column 3.
            plate.Wells.Add(new Well { Id = Guid.NewGuid(), WellLocationX = 2, WellLocationY = 1, Replicate = new ReaderReplicate { Id = Guid.NewGuid(), Sample = new Sample { Id = Guid.NewGuid(), Name = "S1" } } });
            written.PlateLayout.Plates.Add(plate);
            written.Protocol.ProtocolSteps.Add(new PhotometricFilterMeasurementStep { Id = Guid.NewGuid(), Name = "Abs", Type = StepType.AbsorbanceEndpointMeasurement });
            // StepID is left unset here; the report test sets it to the Abs step's Id.
            written.MeasurementValues.Add(new MeasurementData { PlateId = plate.Id, WellX = 2, WellY = 1, MeasurementValue = 0.5 });
            // An after-run signature, which Save As New is expected to leave off the copy while
            // the open session keeps it.
            written.AddSignature(new SessionSignature { Id = Guid.NewGuid(), PrintName = "ann", AfterRunSigned = true });
            this.path = Path.Combine(this.folder, "Run.skax");
            // The using block closes the file before GetSession opens it.
            using (var stream = File.Create(this.path))
            {
                SessionSerializer.Serialize(written, stream);
            }

            // The tests work on the session as read back from the file rather than on the written
            // object, so it carries the loaded path that UpdateSession saves to.
            this.session = SessionExtensionMethods.GetSession(this.path, true, true, true, true);
        }

        [Fact]
        public void ASessionOpenedFromAFileIsChangedSavedAndReadBackWithTheAuditEntryOfTheUser()
        {
            // Collects every UpdateSessionEvent result, so the test can check that exactly one
            // event is raised and that it reports success.
            var events = new List<bool>();
            this.facade.UpdateSessionEvent += (s, e) => events.Add(e.Success);
            this.session.Description = "changed";
            // This value has no PlateId; the file read back is still expected to list it after
            // 0.5, in the order it was added.
            this.session.MeasurementValues.Add(new MeasurementData { WellX = 3, MeasurementValue = 0.7 });
            // The test expects UpdateSession to clear this flag once the file is written.
            this.session.IsDirty = true;

            // "checked" is the save comment and is expected to become the comment of the new audit
            // entry.
            var result = this.facade.UpdateSession(this.session, "checked").Result;
            // The path should come first in the recent list that the settings facade from the same
            // factory returns.
            this.facade.UpdateRecentSession(this.session);

            Assert.True(result.Success);
            Assert.Equal(new[] { true }, events);
            Assert.False(this.session.IsDirty);
            var read = SessionExtensionMethods.GetSession(this.path, true, true, true, true);
            Assert.Equal("changed", read.Description);
            Assert.Equal(new[] { 0.5, 0.7 }, read.MeasurementValues.Select(v => v.MeasurementValue));
            // The constructor writes no audit entries, so Single expects just the one this save
            // adds, made by the mocked user.
            var entry = read.GetAuditTrailSessions().Single();
            Assert.Equal(new object[] { "ann", "checked", AuditTrailActionType.SessionSaved }, new object[] { entry.UserName, entry.Comment, entry.Action });
            Assert.Equal(this.path, ((SettingsFacade)this.factory.GetSettingsFacade(string.Empty)).GetRecentSessions().First());
        }

        [Fact]
        public void SaveAsNewWritesACopyWithANewIdAndNoRunDataAndLeavesTheOpenSessionAsItWas()
        {
            var renamed = false;
            // Save As New must not raise SessionUpdated; the last assertion expects this flag to
            // be false.
            this.facade.SessionUpdated += (s, e) => renamed = true;
            var newPath = Path.Combine(this.folder, "Again.skax");

            var result = this.facade.SessionSaveAsNew(this.session, string.Empty, newPath).Result;

            Assert.True(result.Success);
            var copy = result.Session;
            Assert.NotEqual(this.session.Id, copy.Id);
            // Its file is its own: its tab saves to it and runs from it, and doesn't ask for another name.
            Assert.Equal(new object[] { SessionState.Loaded, "Again.skax", newPath, false }, new object[] { copy.State, copy.Name, copy.GetLoadedPath(), copy.IsExecutingOrExecuted });
            // Run data is dropped from the copy, but the plate layout is kept, as the check of S1
            // below shows.
            Assert.Empty(copy.MeasurementValues);
            Assert.Empty(copy.Signatures);
            var read = SessionExtensionMethods.GetSession(newPath, true, true, true, true);
            Assert.Equal(copy.Id, read.Id);
            Assert.Empty(read.MeasurementValues);
            Assert.Equal("S1", read.PlateLayout.Plates.Single().Wells.Single().GetFirstSample().Name);
            // The open session keeps its name, its one measurement value and its one signature.
            Assert.Equal(new object[] { "Run.skax", 1, 1, false }, new object[] { this.session.Name, this.session.MeasurementValues.Count, this.session.Signatures.Count, renamed });
        }

        [Fact]
        public void AnExportOfTheSummaryTabGivesXmlUnderASessionsRootAndTheReportsReadBackAsWorkbookAndPdf()
        {
            var settingsFacade = this.factory.GetSettingsFacade(string.Empty);
            // Calls the singleton's handler directly with a successful event, as the settings test
            // does through UpdateApplicationSettingsEvent, so the singleton holds current settings
            // before the export.
            ApplicationSettingsSingleton.Instance.OnAppSettingsUpdated(settingsFacade, new GenericEvent<bool> { Success = true });
            var recalculated = 0;
            // The XML export is expected to ask for exactly one recalculation.
            this.facade.RecalculateResultsEvent += (s, e) => recalculated++;
            // The callbacks are empty and the other arguments null, since these exports don't call
            // on them.
            var summary = new SummaryTreeManager(this.session, this.facade, null, new EventAggregator(), this.session.Id, (c, f, a, g, l, t) => { }, null, e => { }, null);
            summary.CreateTree();

            var xml = summary.GetExportData(ExportCommand.ExportSessionXml, exportView: true, stepId: this.session.Protocol.ProtocolSteps[0].Id).Result;

            Assert.True(xml.Success);
            Assert.Equal(1, recalculated);
            // SessionExportData holds the raw bytes of an XML document whose root is Sessions,
            // with a Session element carrying the session Id.
            var root = XDocument.Load(new MemoryStream(xml.SessionExportData)).Root;
            Assert.Equal("Sessions", root.Name.LocalName);
            Assert.Equal(this.session.Id.ToString(), root.Element("Session").Attribute("Id").Value);

            // The same two sections are requested for both the workbook and the PDF.
            var sections = new List<ReportExportType> { new ReportExportType { Type = ExportReportType.Session }, new ReportExportType { Type = ExportReportType.Layout } };
            var workbook = this.facade.GetExportData(this.session, sections, null, ExportCommand.ExportExcelWorkbook, null).Result;
            var pdf = this.facade.GetExportData(this.session, sections, null, ExportCommand.ExportPdf, null).Result;

            var file = Path.Combine(this.folder, "export.xlsx");
            File.WriteAllBytes(file, workbook.SessionExportData);
            using (var book = new XLWorkbook(file))
            {
                var layout = book.Worksheet("Plate layout");
                // Row 3 of the Plate layout sheet holds the plate name, the well (B3, from X = 2
                // and Y = 1) and the sample name.
                Assert.Equal(new[] { "Plate 1", "B3", "S1" }, Enumerable.Range(1, 3).Select(c => layout.Cell(3, c).GetString()));
                Assert.Equal("Run.skax", book.Worksheet("Session").Cell(3, 2).GetString());
            }

            using (var document = PdfReader.Open(new MemoryStream(pdf.SessionExportData), PdfDocumentOpenMode.Import))
            {
                // For these two sections of this one-plate session, the PDF is expected to be a
                // single page titled with the session name.
                Assert.Equal(1, document.PageCount);
                Assert.Equal("Run.skax", document.Info.Title);
            }
        }

        [Fact]
        public async Task TheReportOfTheSummaryTabHasEachChosenStepsResultsOnce()
        {
            ApplicationSettingsSingleton.Instance.OnAppSettingsUpdated(this.factory.GetSettingsFacade(string.Empty), new GenericEvent<bool> { Success = true });
            // Ties the only measurement value to the Abs step, so that step has results for the
            // report.
            this.session.MeasurementValues.Single().StepID = this.session.Protocol.ProtocolSteps[0].Id;
            var summary = new SummaryTreeManager(this.session, this.facade, null, new EventAggregator(), this.session.Id, (c, f, a, g, l, t) => { }, null, e => { }, null);
            // The executor is an empty mock, because building the protocol tree here doesn't run
            // anything.
            var protocol = new ProtocolTreeManager(this.session, this.facade, new EventAggregator(), new Mock<ISessionExecutor>().Object, this.session.Id);
            protocol.CreateTree();

            // The section tree as SessionViewModel builds it: a Results heading with a checked entry per step.
            summary.CreateTree().CreateReportSections(false, protocol.ProtocolTree.Roots);
            var xml = await summary.GetExportData(ExportCommand.ExportSessionXml);

            var titles = XDocument.Load(new MemoryStream(xml.SessionExportData)).Descendants("Section").Select(s => s.Attribute("Title").Value).ToList();
            // Exactly one section title is expected for the step, made of the step name and the
            // plate name joined by " - "; a repeated section would give two.
            Assert.Equal(new[] { "Abs - Plate 1" }, titles.Where(t => t.StartsWith("Abs")));
        }

        [Fact]
        public void AnExcelTemplateIsFilledAndAVerificationWorkbookIsKnownByItsSessionFile()
        {
            var template = Path.Combine(this.folder, "template.xlsx");
            using (var book = new XLWorkbook())
            {
                book.AddWorksheet("Cover").Cell(1, 1).Value = "kept";
                // "old" in I9 tests whether the export clears a sheet it rewrites.
                book.AddWorksheet("Plate layout").Cell(9, 9).Value = "old";
                book.SaveAs(template);
            }

            var filled = this.facade.GetExportData(this.session, new List<ReportExportType> { new ReportExportType { Type = ExportReportType.Layout } }, null, ExportCommand.Template, template).Result;
            var verification = this.facade.ExportVerificationResults(this.session, null, File.ReadAllBytes(template)).Result;

            using (var book = new XLWorkbook(new MemoryStream(filled.SessionExportData)))
            {
                Assert.Equal("kept", book.Worksheet("Cover").Cell(1, 1).GetString());
                // The Cover sheet survives untouched, S1 lands in row 3, column 3 as in the plain
                // export, and the template's old I9 value is gone.
                Assert.Equal(new[] { "S1", string.Empty }, new[] { book.Worksheet("Plate layout").Cell(3, 3).GetString(), book.Worksheet("Plate layout").Cell(9, 9).GetString() });
            }

            // Only the workbook made by ExportVerificationResults is expected to match the session
            // file; the plain template and three arbitrary bytes give false rather than an
            // exception.
            Assert.True(this.facade.VerifyExcelFile(this.path, verification).Result);
            Assert.False(this.facade.VerifyExcelFile(this.path, File.ReadAllBytes(template)).Result);
            Assert.False(this.facade.VerifyExcelFile(this.path, new byte[] { 1, 2, 3 }).Result);
            // A template path that doesn't exist is expected to give an unsuccessful result, not
            // an exception.
            Assert.False(this.facade.GetExportData(this.session, new List<ReportExportType>(), null, ExportCommand.Template, Path.Combine(this.folder, "missing.xlsx")).Result.Success);
        }

        [Fact]
        public void AReadOnlySessionSavedAsAnotherFileCanBeSavedThere()
        {
            // The read-only attribute is set only while the file loads and is cleared at once, so
            // the later recursive Directory.Delete in Dispose can remove the file; the flag should
            // already be on the loaded session.
            File.SetAttributes(this.path, FileAttributes.ReadOnly);
            var readOnly = SessionExtensionMethods.GetSession(this.path, true, true, true, true);
            File.SetAttributes(this.path, FileAttributes.Normal);
            Assert.True(readOnly.GetReadOnlyFlag());

            Assert.True(this.facade.SessionSaveAs(readOnly, "copy", Path.Combine(this.folder, "Copy.skax")).Result.Success);

            // Saving under a new path is expected to clear the session's read-only flag.
            Assert.False(readOnly.GetReadOnlyFlag());
        }

        [Fact]
        public async Task TheExcelFiguresExportWritesTheFilledTemplateToItsDatedFile()
        {
            var template = Path.Combine(this.folder, "figures.xlsx");
            using (var book = new XLWorkbook())
            {
                book.AddWorksheet("Cover").Cell(1, 1).Value = "kept";
                book.SaveAs(template);
            }

            var summary = new SummaryTreeManager(this.session, this.facade, null, new EventAggregator(), this.session.Id, (c, f, a, g, l, t) => { }, null, e => { }, null);
            summary.CreateTree();
            var file = Path.Combine(this.folder, "figures 1.xlsx");

            // As SessionViewModel.SaveExport does for the ribbon's Excel figures command.
            Assert.True((await summary.GetExportData(ExportCommand.CommandExportExcelFigures, true, this.session.Protocol.ProtocolSteps[0].Id, false, template)).Success);
            summary.Save(ExportCommand.CommandExportExcelFigures, file, false);

            using (var book = new XLWorkbook(file))
            {
                Assert.Equal("kept", book.Worksheet("Cover").Cell(1, 1).GetString());
            }
        }

        [Fact]
        public void SavingIntoAFolderThatDoesNotExistGivesTheErrorTheModuleOffersSaveAsForAndChangesNothing()
        {
            // The "gone" folder is never created, so the save has nowhere to write.
            var missing = Path.Combine(this.folder, "gone", "Run.skax");
            this.session.SetLoadedPath(missing);
            var failures = new List<bool>();
            this.facade.UpdateSessionEvent += (s, e) => failures.Add(e.Success);

            var result = this.facade.UpdateSession(this.session, "c").Result;

            Assert.False(result.Success);
            Assert.Equal(SessionSaveError.FileNotFound, result.ErrorCode);
            // The message is expected to name the missing folder, not just the file.
            Assert.Contains(Path.Combine(this.folder, "gone"), result.Message);
            Assert.Equal(new[] { false }, failures);
            // A failed save must add no audit entry to the open session.
            Assert.Empty(this.session.AuditTrails);
            // The failed save must not create the folder either.
            Assert.False(Directory.Exists(Path.GetDirectoryName(missing)));
        }

        [Fact]
        public void ChangedSettingsReachTheModuleThroughTheEventAndAreKeptInTheDataFolder()
        {
            var settings = (SettingsFacade)this.factory.GetSettingsFacade(string.Empty);
            // The singleton outlives the test, so the handler is removed again at the end.
            settings.UpdateApplicationSettingsEvent += ApplicationSettingsSingleton.Instance.OnAppSettingsUpdated;
            // CommentRequired starts true in a fresh data folder.
            Assert.True(settings.GetApplicationSettings().Result.CommentRequired);

            settings.UpdateApplicationSettings(new ApplicationSettings { CommentRequired = false, LaboratoryName = "Lab" }).Wait();

            Assert.Equal("Lab", ApplicationSettingsSingleton.Instance.ApplicationSettings.LaboratoryName);
            // The session facade from the same factory is expected to read the changed settings
            // back.
            Assert.False(this.facade.GetApplicationSettings().Result.CommentRequired);
            settings.UpdateApplicationSettingsEvent -= ApplicationSettingsSingleton.Instance.OnAppSettingsUpdated;
        }

        /// <summary>Releases the facade as the module does on close and deletes the files.</summary>
        public void Dispose()
        {
            // The facade is released before the folder is deleted.
            this.factory.DisposeFacade(this.facade);
            Directory.Delete(this.folder, true);
        }
    }
}
