/*
 * Loads a saved session's run log into the output view model, appends one live row, and checks the
 * rows' order, event names, severity and time stamp.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Xunit;

    /// <summary>
    /// The run log under the results: a saved session's log oldest first and named by its steps, then live rows as they come.
    /// </summary>
    public class RunLogTests
    {
        [Fact]
        public void TheSavedLogIsShownInTimeOrderAndLiveRowsFollow()
        {
            var step = new ShakeStep { Id = Guid.NewGuid(), Name = "Shake 1" };
            var session = new Session { Name = "Run.skax" };
            session.Protocol.ProtocolSteps.Add(step);
            session.ExecutionLogs.Add(new ExecutionLog { EntryTime = new DateTime(2026, 1, 1, 10, 5, 0), Severity = Severity.Error, StepId = step.Id, Info = "jam" });
            // The 10:00 entry is added after the 10:05 one, so "start" coming before "jam" shows
            // that SetRunLog orders rows by EntryTime, not by the order of the list.
            session.ExecutionLogs.Add(new ExecutionLog { EntryTime = new DateTime(2026, 1, 1, 10, 0, 0), Info = "start" });
            var output = new InstrumentOutputViewModel();

            output.SetRunLog(session, null);
            output.AddRunLogRow(new ExecutionLog { Event = "Abort", Info = "user", Severity = Severity.Warning });

            var log = output.Log;
            Assert.Equal(new[] { "start", "jam", "user" }, log.Select(r => r.Message));
            // A saved row with no StepId is expected to be named after the session, one with a
            // StepId after its step, and a live row after its Event.
            Assert.Equal(new[] { "Run.skax", "Shake 1", "Abort" }, log.Select(r => r.EventStr));
            Assert.Equal(Severity.Error, log[1].ErrorType);
            Assert.False(string.IsNullOrEmpty(log[0].TimeStamp));
        }
    }
}
