namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.Shell;
    using Xunit;

    /// <summary>
    /// The host example's start as far as it loads under Mono (the module class itself holds WPF delegate types):
    /// its exports meet the module's imports, its session file opens as a session tab, and its sign-in takes the configured user only.
    /// </summary>
    public class ShellStartTests : IDisposable
    {
        private readonly string unreadable = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".skax");

        [Fact]
        public void TheExampleComposesTheModulesImportsAndOpensExampleSkaxAsASessionTab()
        {
            using (var host = new ShellHost(ShellSettings.Read()))
            using (var container = new CompositionContainer())
            {
                container.ComposeParts(host);
                var imports = typeof(SessionModule).GetConstructors().Single(c => c.IsDefined(typeof(ImportingConstructorAttribute), false)).GetParameters();
                Assert.All(imports, i => Assert.NotNull(container.GetExportedValue<object>(AttributedModelServices.GetContractName(i.ParameterType))));
            }

            // What the module's open handler and view action read off the file: the view id, the tab's caption and
            // the parts without which the invalid-data view is shown.
            var example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sessions", "Example.skax");
            var session = SessionExtensionMethods.GetSession(example, true, true, true, true);
            Assert.NotEqual(Guid.Empty, session.Id);
            Assert.Equal("Example.skax", Path.GetFileName(session.GetLoadedPath()));
            Assert.Equal(96, session.PlateLayout.DefaultPlateTemplate.WellCount);
            var measurement = Assert.IsType<PhotometricFilterMeasurementStep>(session.Protocol.Steps.Single());
            Assert.Equal(StepType.AbsorbanceEndpointMeasurement, measurement.Type);

            // The simulated reader serves the session's instrument, and the step is valid on it.
            var served = new SimulatedInstrumentFacade().GetInstrument(session.Instrument.SerialNumber).Result;
            Assert.Equal(session.Instrument.InstrumentType.Identifier, InstrumentIdentification.GetProduct(served.InstrumentType));
            Assert.True(new ProtocolRules(session).ValidateStep(measurement, new List<ValidationError>()));
            var samples = session.PlateLayout.GetAllSamples(false);
            Assert.Equal(new[] { 1, 7, 40 }, new[] { SampleType.Blank, SampleType.Standard, SampleType.Unknown }.Select(t => samples.Count(s => s.SampleType == t)));
            Assert.All(samples.Where(s => s.SampleType == SampleType.Standard), s => Assert.True(s.Concentration > 0));
            Assert.Equal(96, session.PlateLayout.GetAllWells().Count(w => w.GetFirstSample() != null));

            // The layout editor shows a layout only when it has sample groups, and selects its template among those the settings offer.
            Assert.All(samples, s => Assert.Equal(session.PlateLayout.SampleGroups.Single().Id, s.Groups.Single().Id));
            Assert.Contains(new SettingsFacade(Path.GetTempPath()).GetPlateTemplates().Result, t => t.Id == session.PlateLayout.DefaultPlateTemplate.Id);

            // A file that is not a session gives no session: the view id is empty and the view is the invalid-data one.
            File.WriteAllText(this.unreadable, "not a session");
            var none = SessionExtensionMethods.GetSession(this.unreadable, true, true, true, true);
            Assert.Null(none);
            Assert.Null(none.GetLoadedPath());
        }

        [Fact]
        public void TheConfiguredUserSignsInThroughTheFactorysLoginFacadeAndAWrongPasswordIsRefused()
        {
            using (var host = new ShellHost(ShellSettings.Read()))
            {
                var login = host.FacadeFactory.GetLoginFacade();

                var user = login.Authenticate("Analyst", "example");

                Assert.Same(host.Authorization.GetCurrentUser(), user);
                Assert.True(host.Authorization.HasRightsForAll(Activity.SessionEdit, Activity.SessionSave, Activity.SessionExecute, Activity.ExportResults));
                Assert.Null(login.Authenticate("analyst", "Example"));
                Assert.Null(login.Authenticate("someone", "example"));
            }
        }

        /// <summary>Removes the unreadable file.</summary>
        public void Dispose()
        {
            File.Delete(this.unreadable);
        }
    }
}
