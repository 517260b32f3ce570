/*
 * Checks the session file round trip. A Session built in memory is written with SessionSerializer
 * to a temporary .skax file. It is read back through SessionExtensionMethods.GetSession, whose
 * four flags choose which parts are read. The first test expects these to survive: the id, the
 * state, the references shared between samples, groups and wells, the step parent chain and the
 * extra XML data. The second expects null for a missing or non-session file, no audit trails or
 * logs when the flags are off, and the read-only flag when the file has that attribute.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Xunit;

    /// <summary>
    /// The session file (.skax) that opening a session tab reads: written by the model's serializer, read back whole.
    /// </summary>
    public class SessionFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own Guid path and never
        /// shares the file with another. The file does not exist until a test writes it, and the
        /// missing-file case relies on that.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".skax");

        [Fact]
        public void OpeningReadsBackTheSessionTheModelWroteWithItsReferencesJoined()
        {
            var group = new SampleGroup { Id = Guid.NewGuid(), Name = "G1" };
            var blank = new Sample { Id = Guid.NewGuid(), Name = "B1", IsSpecificBlank = true };
            var sample = new Sample { Id = Guid.NewGuid(), Name = "S1", SampleType = SampleType.Standard, Concentration = 2.5m, Groups = { group }, SpecificBlank = blank };
            var replicate = new ReaderReplicate { Id = Guid.NewGuid(), Sample = sample };
            var plate = new Plate { Id = Guid.NewGuid(), Name = "Plate 1" };
            plate.Wells.Add(new Well { Id = Guid.NewGuid(), Replicate = replicate, WellLocationX = 0 });
            // This well has its own replicate that points at the same sample, so after reading,
            // both wells must give one Sample object rather than two equal copies.
            plate.Wells.Add(new Well { Id = Guid.NewGuid(), Replicate = new ReaderReplicate { Id = Guid.NewGuid(), Sample = sample }, WellLocationX = 1 });
            var loop = new KineticLoopStep { Id = Guid.NewGuid(), Name = "Loop", Type = StepType.KineticLoop, LoopCount = 3 };
            var measurement = new PhotometricFilterMeasurementStep { Id = Guid.NewGuid(), Name = "Abs", Type = StepType.AbsorbanceEndpointMeasurement, Parent = loop };
            // The chain loop, measurement, average spans both ProtocolSteps and ResultSteps, so
            // reading must rejoin the parents across both lists.
            var average = new AverageSDCVStep { Id = Guid.NewGuid(), Name = "Avg", Type = StepType.ResultStatistics, Parent = measurement };
            var written = new Session { Id = Guid.NewGuid(), Name = "Run.skax", Description = "d", State = SessionState.Executed };
            written.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            written.PlateLayout.SampleGroups.Add(group);
            written.PlateLayout.Plates.Add(plate);
            written.Protocol.ProtocolSteps.AddRange(new ProtocolStep[] { loop, measurement });
            written.Protocol.ResultSteps.Add(average);
            written.Protocol.WellInterval = TimeSpan.FromSeconds(2);
            written.AddAuditTrailSession(new AuditTrailSession { Id = Guid.NewGuid(), Comment = "c" });
            written.SetXmlData(new SessionXmlData { AutoExportSettings = new SessionXmlModel { ExportFile = "out.xlsx" } });
            using (var stream = File.Create(this.path))
            {
                SessionSerializer.Serialize(written, stream);
            }

            var read = SessionExtensionMethods.GetSession(this.path, true, true, true, true);

            Assert.Equal(written.Id, read.Id);
            // Reading adds the Loaded flag to the stored Executed state.
            Assert.Equal(SessionState.Executed | SessionState.Loaded, read.State);
            Assert.Equal(this.path, read.GetLoadedPath());
            Assert.False(read.GetReadOnlyFlag());
            var wells = read.PlateLayout.Plates.Single().Wells;
            Assert.Same(wells[0].GetFirstSample(), wells[1].GetFirstSample());
            Assert.Same(read.PlateLayout.SampleGroups.Single(), wells[0].GetFirstSample().Groups.Single());
            // B1 sits in no well and is reached only through S1's SpecificBlank, yet it is still
            // listed, after S1.
            Assert.Equal(new[] { "S1", "B1" }, read.PlateLayout.GetAllSamples(false).Select(s => s.Name));
            Assert.Equal(2.5m, wells[0].GetFirstSample().Concentration);
            var steps = read.Protocol.Steps.ToList();
            Assert.Equal(new[] { typeof(KineticLoopStep), typeof(PhotometricFilterMeasurementStep), typeof(AverageSDCVStep) }, steps.Select(s => s.GetType()));
            Assert.Same(steps[0], steps[1].Parent);
            Assert.Same(steps[1], steps[2].Parent);
            Assert.True(((ProtocolStep)steps[1]).IsInsideKineticLoop());
            Assert.Equal(3, ((KineticLoopStep)steps[0]).LoopCount);
            Assert.Equal(TimeSpan.FromSeconds(2), read.Protocol.WellInterval);
            Assert.Equal("c", read.GetAuditTrailSessions().Single().Comment);
            Assert.Equal("out.xlsx", read.GetXmlData().AutoExportSettings.ExportFile);
        }

        [Fact]
        public void OpeningGivesNoSessionForAMissingOrForeignFileAndDropsWhatWasNotAskedFor()
        {
            Assert.Null(SessionExtensionMethods.GetSession(this.path, true, true, true, true));
            // Well-formed XML that is not a session must also give null.
            File.WriteAllText(this.path, "<Protocol />");
            Assert.Null(SessionExtensionMethods.GetSession(this.path, true, true, true, true));

            var written = new Session();
            written.AddAuditTrailSession(new AuditTrailSession());
            written.ExecutionLogs.Add(new ExecutionLog { Severity = Severity.Warning });
            using (var stream = File.Create(this.path))
            {
                SessionSerializer.Serialize(written, stream);
            }

            // With all four flags off, the stored audit trail and warning log are not read.
            var read = SessionExtensionMethods.GetSession(this.path, false, false, false, false);
            Assert.False(read.HasAuditTrails());
            Assert.False(read.GetExecutionErrorOrWarningFlag());
            // Turning off only the fourth flag still brings the warning log back, so the log
            // depends on one of the first three flags.
            Assert.True(SessionExtensionMethods.GetSession(this.path, true, true, true, false).GetExecutionErrorOrWarningFlag());
            File.SetAttributes(this.path, FileAttributes.ReadOnly);
            Assert.True(SessionExtensionMethods.GetSession(this.path, true, true, true, true).GetReadOnlyFlag());
        }

        /// <summary>Removes the file.</summary>
        public void Dispose()
        {
            if (File.Exists(this.path))
            {
                // File.Delete refuses a read-only file, and the second test leaves the file
                // read-only.
                File.SetAttributes(this.path, FileAttributes.Normal);
                File.Delete(this.path);
            }
        }
    }
}
