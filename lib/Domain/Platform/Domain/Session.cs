using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain.Security;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The state of a session, as flags.
    /// </summary>
    [Flags]
    public enum SessionState
    {
        /// <summary>Never saved.</summary>
        New = 0,
        /// <summary>Read from a file.</summary>
        Loaded = 1,
        /// <summary>The run completed.</summary>
        Executed = 2,
        /// <summary>The run was aborted.</summary>
        Aborted = 4,
        /// <summary>The run is being aborted, or was interrupted.</summary>
        AbortingInternal = 8,
        /// <summary>Locked against editing.</summary>
        Locked = 16,
        /// <summary>Opened for viewing only.</summary>
        Opened = 32,
        /// <summary>The layout has no plate.</summary>
        NoPlate = 64,
        /// <summary>Changes are not saved.</summary>
        NotSaved = 128,
        /// <summary>Data is being acquired.</summary>
        Acquiring = 256,
        /// <summary>Data was acquired.</summary>
        Acquired = 512,
        /// <summary>Signed before a run.</summary>
        LoadedSignature = 1024,
        /// <summary>Signed after a run.</summary>
        ExecutedSignature = 2048,
    }

    /// <summary>
    /// A line of the run log.
    /// </summary>
    [Serializable]
    public class ExecutionLog
    {
        /// <summary>Gets or sets when the entry was made (UTC).</summary>
        public DateTime EntryTime { get; set; }

        /// <summary>Gets or sets the severity.</summary>
        public Severity Severity { get; set; }

        /// <summary>Gets or sets the step the entry is about, or an empty id.</summary>
        public Guid StepId { get; set; }

        /// <summary>Gets or sets the time stamp as shown.</summary>
        public string TimeStamp { get; set; }

        /// <summary>Gets or sets the event as shown.</summary>
        public string Event { get; set; }

        /// <summary>Gets or sets the details.</summary>
        public string Info { get; set; }

        /// <summary>Fills the shown time stamp from the entry time and the event from the step name where they are empty.</summary>
        public void FillViewData(Session session, IInsturmentCapability capability)
        {
            if (string.IsNullOrEmpty(this.TimeStamp))
            {
                this.TimeStamp = this.EntryTime.ToLocalTime().ToString("G");
            }

            if (string.IsNullOrEmpty(this.Event) && session != null && session.Protocol != null)
            {
                var step = session.Protocol.GetProtocolStep(this.StepId);
                this.Event = step != null ? step.Name : session.Name;
            }
        }
    }

    /// <summary>
    /// A session: the instrument, the plate layout, the protocol with its result steps, the run data and its history.
    /// </summary>
    [Serializable]
    public class Session : Entity
    {
        /// <summary>Initializes a new instance of the <see cref="Session"/> class.</summary>
        public Session()
        {
            this.Protocol = new Protocol();
            this.PlateLayout = new PlateLayout();
            this.ExecutionLogs = new List<ExecutionLog>();
            this.AuditTrails = new List<AuditTrailSession>();
            this.Signatures = new List<SessionSignature>();
            this.MeasurementValues = new List<Reader.ResultDataStructures.MeasurementData>();
        }

        /// <summary>Gets or sets the name (the file name).</summary>
        public string Name { get; set; }

        /// <summary>Gets the name without its extension.</summary>
        [XmlIgnore]
        public string NameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension(this.Name ?? string.Empty); }
        }

        /// <summary>Gets or sets the description.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the state flags.</summary>
        public SessionState State { get; set; }

        /// <summary>Gets or sets whether this is a verification session.</summary>
        public bool Verification { get; set; }

        /// <summary>Gets or sets the user who created the session.</summary>
        public User User { get; set; }

        /// <summary>Gets or sets the user who ran the session.</summary>
        public User ExecutedBy { get; set; }

        /// <summary>Gets or sets when the run started (UTC), or null before the run.</summary>
        public DateTime? ExecutionStart { get; set; }

        /// <summary>Gets or sets when the run ended (UTC), or the default value.</summary>
        public DateTime ExecutionEnd { get; set; }

        /// <summary>Gets or sets the instrument.</summary>
        public Instrument Instrument { get; set; }

        /// <summary>Gets or sets the plate layout.</summary>
        public PlateLayout PlateLayout { get; set; }

        /// <summary>Gets or sets the protocol.</summary>
        public Protocol Protocol { get; set; }

        /// <summary>Gets or sets the run log.</summary>
        public List<ExecutionLog> ExecutionLogs { get; set; }

        /// <summary>Gets or sets the audit trail.</summary>
        public List<AuditTrailSession> AuditTrails { get; set; }

        /// <summary>Gets or sets the signatures.</summary>
        public List<SessionSignature> Signatures { get; set; }

        /// <summary>Gets or sets the raw values measured by the run.</summary>
        public List<Reader.ResultDataStructures.MeasurementData> MeasurementValues { get; set; }

        /// <summary>Gets or sets the view settings kept with the session (see <c>GetXmlData</c>).</summary>
        public string XmlData { get; set; }

        /// <summary>Gets or sets whether the session has unsaved changes.</summary>
        [XmlIgnore]
        public bool IsDirty { get; set; }

        /// <summary>Gets or sets whether the session is locked against editing.</summary>
        [XmlIgnore]
        public bool IsLocked
        {
            get { return this.State.HasFlag(SessionState.Locked); }
            set { this.State = value ? this.State | SessionState.Locked : this.State & ~SessionState.Locked; }
        }

        /// <summary>Gets whether the run started and did not end.</summary>
        [XmlIgnore]
        public bool IsExecuting
        {
            get { return this.ExecutionStart.HasValue && this.ExecutionEnd == default(DateTime); }
        }

        /// <summary>Gets whether the run ended.</summary>
        [XmlIgnore]
        public bool IsExecuted
        {
            get { return this.ExecutionEnd != default(DateTime); }
        }

        /// <summary>Gets whether the run started.</summary>
        [XmlIgnore]
        public bool IsExecutingOrExecuted
        {
            get { return this.IsExecuting || this.IsExecuted; }
        }

        /// <summary>Gets whether the run was aborted or interrupted.</summary>
        [XmlIgnore]
        public bool IsAborted
        {
            get { return (this.State & (SessionState.Aborted | SessionState.AbortingInternal)) != 0; }
        }

        /// <summary>Gets or sets the path the session was read from or last saved to.</summary>
        [XmlIgnore]
        internal string LoadedPath { get; set; }

        /// <summary>Gets or sets whether the file could not be written.</summary>
        [XmlIgnore]
        internal bool ReadOnly { get; set; }
    }
}
