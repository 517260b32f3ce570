namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Threading.Tasks;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.Client;
    using Xunit;

    /// <summary>
    /// The checks before a run on the simulated reader, as the session view model calls them.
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
    }
}
