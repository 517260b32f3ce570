namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Security;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Brimerel.MIP.UI.Client;
    using Xunit;

    /// <summary>
    /// The checks before a run on the simulated reader, and the history export of the Dde edition, as the session view
    /// model and the history view model call them.
    /// </summary>
    public class RunChecksAndHistoryExportTests
    {
        private const string Serial = "SIM-MM-0001";

        [Fact]
        public async Task AProtocolMonitoring37DegreesOnAReaderAt37DegreesGivesNoTemperatureWarning()
        {
            var instruments = new SimulatedInstrumentFacade { DelayMilliseconds = 0 };
            var execution = new SimulatedExecutionFacade(instruments) { DelayMilliseconds = 0 };
            var session = new Session { Id = Guid.NewGuid(), Name = "Run.skax", Instrument = await instruments.GetInstrument(Serial) };
            session.Protocol.MonitoringTemperature = 370;

            // The incubator set to 37.0 °C in the panel's popup (tenths of a degree), then the checks before the run.
            await instruments.InitializeConnection(Serial);
            await instruments.ExecuteInstrumentProcedure(Serial, new ExtraDataUpdateProcedure(370));
            await execution.SetEngine(Serial);
            var infos = await execution.RunPreExecutionChecks(session, new ProtocolRules(session));
            await execution.ReleaseEngine();

            Assert.DoesNotContain(infos, i => i.Type == PreExecutionInformationType.Warning);
        }

        [Fact]
        public void TheExportedHistoryAndARecordsDetailsReadBackAsXml()
        {
            var session = new Session { Id = Guid.NewGuid(), Name = "Run.skax" };
            var entry = SessionTracker.CreateCommentEntry(session, new User { Name = "ann", Sid = "S-1" }, "opened");
            session.AddAuditTrailSession(entry);
            var path = Path.Combine(Path.GetTempPath(), "History " + Guid.NewGuid() + ".xml");

            // As Export all does: the history of every record, written to the chosen file and opened.
            var history = new SessionHistoryXmlDocument(session, DateTime.UtcNow);
            history.Open();
            foreach (var item in session.GetAuditTrailSessions())
            {
                history.AddAuditTrailElement(item.DataDump);
            }

            history.Close();
            try
            {
                AuditTrailDetailsDialogViewModelBase<AuditTrailSession>.WriteAndOpenTextFile(path, history.XmlString);
            }
            catch (Win32Exception)
            {
                // No program opens XML files here; the file is written before it is opened.
            }

            var read = new XmlDocument();
            read.Load(path);
            File.Delete(path);
            Assert.Equal(Convert.ToBase64String(entry.DataDump.CompressedXml), read.SelectSingleNode("/SessionHistory/AuditTrail/CompressedXml").InnerText);

            // A record's details: its date, user, action and comment and its data, as XML.
            var details = new XmlDocument();
            details.LoadXml(new SessionDetailsDialogViewModel(entry, true).Details);
            Assert.Equal(
                new[] { "ann", "Comment", "opened", "S-1" },
                new[] { "UserName", "Action", "Comment", "DataDump/UserSid" }.Select(n => details.SelectSingleNode("/AuditTrailSession/" + n).InnerText));
            Assert.Equal(entry.Date, XmlConvert.ToDateTime(details.SelectSingleNode("/AuditTrailSession/Date").InnerText, XmlDateTimeSerializationMode.Utc));
        }
    }
}
