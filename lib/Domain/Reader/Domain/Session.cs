namespace Brimerel.MIP.Reader.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>Session facade of the reader: the platform facade plus result calculation and summary.</summary>
    public interface ISessionFacade : Brimerel.MIP.Platform.Domain.ISessionFacade
    {
        /// <summary>Raised with the result tree after every <see cref="RecalculateResults"/>.</summary>
        event EventHandler<GenericEvent<RecalculateResponse>> RecalculateResultsEvent;

        /// <summary>Raised with the summary after every <see cref="GetSummary"/>.</summary>
        event EventHandler<GenericEvent<SummaryResponse>> GetSummaryEvent;

        /// <summary>Calculates the results of the session and raises <see cref="RecalculateResultsEvent"/>.</summary>
        /// <param name="session">The session.</param>
        /// <param name="requester">The step that asked, or empty for all steps.</param>
        /// <param name="forceFullRecalculation">Whether every step is recalculated, not only the changed ones.</param>
        /// <param name="bypassCalculation">Whether the last results are returned without calculating.</param>
        Task RecalculateResults(Session session, Guid requester, bool forceFullRecalculation, bool bypassCalculation);

        /// <summary>Returns the steps whose results change when the requester's results change.</summary>
        Task<IEnumerable<Guid>> GetItemsToRecalculate(Session session, Guid requester);

        /// <summary>Disables or enables results; returns the changed results.</summary>
        Task<object> SetResultDisable(Session session, List<Guid> resultIds, bool disabled);

        /// <summary>Returns whether removing the step changes the results of other steps.</summary>
        Task<bool> StepRemoveNeedsRecalculation(Session session, Guid stepId);

        /// <summary>Builds the summary of a result tree and raises <see cref="GetSummaryEvent"/>.</summary>
        Task<SummaryResponse> GetSummary(Session session, IResultTree resultTree);

        /// <summary>Raised with the curve after every <see cref="SaveCurve"/>.</summary>
        event EventHandler<GenericEvent<Curve>> CurveSavedEvent;

        /// <summary>Raised when a saved curve changed.</summary>
        event EventHandler<Curve> CurvesUpdated;

        /// <summary>Saves a standard curve to the curve library and raises <see cref="CurveSavedEvent"/>.</summary>
        Task SaveCurve(Curve curve);

        /// <summary>Returns the saved curves of a technology and instrument model.</summary>
        Task<IEnumerable<Curve>> GetCompatibleCurves(MeasurementSuperTechnologyType technologyType, InstrumentType instrumentType);

        /// <summary>Returns the K factors of path length correction.</summary>
        Task<IEnumerable<KFactor>> GetKFactors();
    }

    /// <summary>View model of a measurement step.</summary>
    public interface IMeasurementStepViewModel
    {
        /// <summary>Returns the model as T, or null when it is not one.</summary>
        T GetModel<T>() where T : Entity;
    }

    /// <summary>The calculated results of a session.</summary>
    public interface IResultTree
    {
    }

    /// <summary>Answer of a recalculation.</summary>
    public class RecalculateResponse
    {
        /// <summary>Gets or sets the result tree.</summary>
        public IResultTree ResultTree { get; set; }

        /// <summary>Gets or sets the step that asked for the recalculation (empty for all).</summary>
        public Guid Requester { get; set; }
    }

    /// <summary>Grid and export settings of a session, saved with it.</summary>
    public class SessionXmlData
    {
        /// <summary>Initializes a new instance of the <see cref="SessionXmlData"/> class.</summary>
        public SessionXmlData()
        {
            this.StepGridSettings = new Dictionary<Guid, Dictionary<Guid, SessionXmlModel>>();
            this.StepInitialGridSettings = new Dictionary<Guid, Dictionary<Guid, SessionXmlModel>>();
            this.AutoExportSettings = new SessionXmlModel();
        }

        /// <summary>Gets or sets the grid layouts by step and grid.</summary>
        public Dictionary<Guid, Dictionary<Guid, SessionXmlModel>> StepGridSettings { get; set; }

        /// <summary>Gets or sets the initial grid layouts by step and grid.</summary>
        public Dictionary<Guid, Dictionary<Guid, SessionXmlModel>> StepInitialGridSettings { get; set; }

        /// <summary>Gets or sets the automatic export settings.</summary>
        public SessionXmlModel AutoExportSettings { get; set; }

        /// <summary>Gets or sets the layout of the summary.</summary>
        public SummaryLayout SummaryLayout { get; set; }
    }

    /// <summary>One saved grid layout or the automatic export settings.</summary>
    public class SessionXmlModel
    {
        /// <summary>Gets or sets the grid layout.</summary>
        public string XmlData { get; set; }

        /// <summary>Gets or sets whether grouping is shown.</summary>
        public bool IsGroupingEnabled { get; set; }

        /// <summary>Gets or sets whether the report is printed.</summary>
        public bool IsPrintChecked { get; set; }

        /// <summary>Gets or sets whether the report is sent by email.</summary>
        public bool IsSendEmailChecked { get; set; }

        /// <summary>Gets or sets whether the report is saved to a file.</summary>
        public bool IsSaveFileChecked { get; set; }

        /// <summary>Gets or sets the email address.</summary>
        public string SendToEmailAddress { get; set; }

        /// <summary>Gets or sets the export file.</summary>
        public string ExportFile { get; set; }

        /// <summary>Gets or sets the export template file.</summary>
        public string TemplateFile { get; set; }

        /// <summary>Gets or sets how the export file is written.</summary>
        public SaveOptions FileWriteOption { get; set; }

        /// <summary>Gets or sets the report sections: type, four options and step type.</summary>
        public List<Tuple<ExportReportType, bool, bool, bool, bool, StepType>> ReportResultSections { get; set; }

        /// <summary>Gets or sets the folder of verification files.</summary>
        public string VerificationFilePath { get; set; }
    }
}
