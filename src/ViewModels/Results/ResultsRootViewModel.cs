/*
 * Serves as the root of the results tree, holding the run-log output view model and the summary
 * tree manager whose root node carries the auto-export options. GetGridSettings walks every result
 * node and collects the serialized grid layouts for each step, plus the auto-export choices, into
 * one SessionXmlData. InitializeAutoExportSettings does the reverse, copying saved auto-export
 * settings from a session back onto the summary root node. SummaryTreeManager must be assigned
 * before either method is called, since both dereference it. Disposal releases the output view
 * model.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Platform.Domain;
    using Reader.Domain;
    using Summary;
    using Brimerel.MIP.UI.SessionModule.Summary;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

    public class ResultsRootViewModel : BaseTreeViewModel
    {
        #region Constructors

        public ResultsRootViewModel(Guid viewId)
            : base(viewId)
        {
            InstrumentOutputVM = new InstrumentOutputViewModel();
            // Until the kids get sorted out and added, we're not loaded
            IsBusy = true;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// AddRunLogData and SetRunLog both forward to this instance, so it must be present when
        /// they run.
        /// </summary>
        public InstrumentOutputViewModel InstrumentOutputVM { get; set; }

        public SummaryTreeManager SummaryTreeManager { get; set; }

        #endregion

        #region Public methods

        public void AddRunLogData(ExecutionLog execLog)
        {
            InstrumentOutputVM.AddRunLogRow(execLog);
        }

        public void SetRunLog(Session session, IInsturmentCapability capability)
        {
            InstrumentOutputVM.SetRunLog(session, capability);
        }

        /// <summary>
        /// With the default id (the save path), every step is included but unvisited grids are
        /// skipped. With a specific id, only that step is included, and unvisited grids are taken
        /// from their stored streams. Every flattened node must implement IResultEntityViewModel,
        /// or the cast throws during enumeration.
        /// </summary>
        public SessionXmlData GetGridSettings(Guid stepId = default(Guid))
        {
            SessionXmlData sessionXmlData = new SessionXmlData();
            var resultEntities = Children.Flatten().Cast<IResultEntityViewModel>();
            if (stepId != default(Guid))
            {
                resultEntities = resultEntities.Where(x => x.Id == stepId).ToList();
            }

            foreach (var result in resultEntities)
            {
                var grids = result != null ? result.GetGrids() : new Dictionary<Guid, ResultsGridViewModel>();

                var gridSettings = new Dictionary<Guid, SessionXmlModel>();
                var initialGridSettings = new Dictionary<Guid, SessionXmlModel>();

                foreach (var kvp in grids)
                {
                    Guid skey = kvp.Key;
                    ResultsGridViewModel value = kvp.Value;

                    // On the save path an unvisited grid contributes nothing, so its key is absent
                    // from both dictionaries for that step.
                    if (!value.HasBeenVisited)
                    {
                        // Retrieving the settings from database is not required when we save the results.
                        if (stepId == default(Guid))
                        {
                            continue;
                        }
                    }

                    // User did not visit this page, has a layout saved, and has an initial layout saved
                    // use the one that's already in the database and don't re-serialize
                    // Minor optimization that allows user to not wait for serialization
                    if (!value.HasBeenVisited &&
                        value.LayoutStream != null && value.InitialLayoutStream != null)
                    {
                        if (stepId != default(Guid))
                        {
                            // The buffers are copied so that reading and disposing the readers
                            // leaves the grid's own streams untouched. ToArray copies the whole
                            // buffer regardless of the current position.
                            var copiedLayoutStream = new System.IO.MemoryStream(value.LayoutStream.ToArray());
                            var copiedInitialLayoutStream = new System.IO.MemoryStream(value.InitialLayoutStream.ToArray());
                            copiedLayoutStream.Position = 0;
                            copiedInitialLayoutStream.Position = 0;
                            string layout = string.Empty;
                            string initial = string.Empty;
                            using (var layoutStreamReader = new System.IO.StreamReader(copiedLayoutStream))
                            {
                                layout = layoutStreamReader.ReadToEnd();
                            }

                            // The grid's group-panel setting is stored as the grouping flag, both
                            // for the layout and for the initial layout.
                            gridSettings[skey] = new SessionXmlModel
                            {
                                XmlData = layout,
                                IsGroupingEnabled = value.Settings.ShowGroupPanel
                            };

                            initial = new System.IO.StreamReader(copiedInitialLayoutStream).ReadToEnd();

                            initialGridSettings[skey] = new SessionXmlModel
                            {
                                XmlData = initial,
                                IsGroupingEnabled = value.Settings.ShowGroupPanel
                            };
                            // Skips the re-serialization below, which would otherwise run because
                            // both streams are non-null.
                            continue;
                        }
                    }

                    // For the grids the user did not navigate to we need to save the grid preferences our selves
                    // This is resolving an issue when we Add a new step and then go back to a previously unvisited results grid
                    //  we need to save the grid layout so when we start scrooling around grids the layout is propagated we don't lost data.
                    if (value.InitialLayoutStream != null && value.LayoutStream != null)
                    {
                        // Reached only for visited grids that have both streams. The save command
                        // refreshes LayoutStream with the current layout before it is read. Grids
                        // missing either stream get no entry at all.
                        value.SaveLayoutCommand.Execute(null);

                        string layout = string.Empty;
                        string initial = string.Empty;
                        if (value.LayoutStream.CanRead)
                        {
                            // Rewinds so the whole layout is read. Disposing the reader also
                            // closes LayoutStream, which is why CanRead guards this read; a closed
                            // stream yields an empty layout string.
                            value.LayoutStream.Position = 0;
                            using (var layoutStreamReader = new System.IO.StreamReader(value.LayoutStream))
                            {
                                layout = layoutStreamReader.ReadToEnd();
                            }
                        }

                        gridSettings[skey] = new SessionXmlModel
                        { XmlData = layout, IsGroupingEnabled = value.Settings.ShowGroupPanel };

                        if (value.InitialLayoutStream.CanRead)
                        {
                            value.InitialLayoutStream.Position = 0;
                            initial = new System.IO.StreamReader(value.InitialLayoutStream).ReadToEnd();
                        }

                        initialGridSettings[skey] = new SessionXmlModel
                        { XmlData = initial, IsGroupingEnabled = value.Settings.ShowGroupPanel };
                    }
                }

                // Dictionary.Add throws on a repeated key, so each step id may appear only once in
                // the flattened tree.
                sessionXmlData.StepGridSettings.Add(result.Id, gridSettings);
                sessionXmlData.StepInitialGridSettings.Add(result.Id, initialGridSettings);
            }

            // Auto-export settings are read from the summary root node whether or not a step id
            // was given.
            var autoExportSettings = new SessionXmlModel
            {
                IsPrintChecked = SummaryTreeManager.RootNode.IsPrintChecked,
                IsSendEmailChecked = SummaryTreeManager.RootNode.IsEmailChecked,
                IsSaveFileChecked = SummaryTreeManager.RootNode.IsSaveToChecked,
                SendToEmailAddress = SummaryTreeManager.RootNode.EmailAddress,
                ExportFile = SummaryTreeManager.RootNode.ExportFileName,
                TemplateFile = SummaryTreeManager.RootNode.ExportTemplateFileName,
                FileWriteOption = SummaryTreeManager.RootNode.WriteOption,
                ReportResultSections = SummaryTreeManager.GetReportSectionSelectionList()
            };
            // Only the directory is kept. For example, "D:\exports\check.xml" stores "D:\exports".
            if (!string.IsNullOrEmpty(SummaryTreeManager.RootNode.VerificationFileName))
            {
                var info = new System.IO.FileInfo(SummaryTreeManager.RootNode.VerificationFileName);
                autoExportSettings.VerificationFilePath = info.Directory.ToString();
            }

            // The flag becomes true as soon as the dictionary has any entry.
            var hasGridSettings = false;
            foreach (var kvp in sessionXmlData.StepGridSettings)
            {
                hasGridSettings = true;
                break;
            }

            // The overall grouping flag comes from the first step's first grid, in dictionary
            // enumeration order. If that step has no grids, the flag keeps its default.
            if (hasGridSettings)
            {
                if (sessionXmlData.StepGridSettings.First().Value.Values.Any())
                {
                    autoExportSettings.IsGroupingEnabled = sessionXmlData.StepGridSettings.First().Value.Values
                        .First().IsGroupingEnabled;
                }
            }

            sessionXmlData.AutoExportSettings = autoExportSettings;
            return sessionXmlData;
        }

        /// <summary>
        /// Flags and the email address are copied unconditionally. A null path or file name in the
        /// stored settings leaves the node's current value in place.
        /// </summary>
        public void InitializeAutoExportSettings(Session session)
        {
            var sessionSetting = session.GetXmlData();

            SummaryTreeManager.RootNode.IsPrintChecked = sessionSetting.AutoExportSettings.IsPrintChecked;
            SummaryTreeManager.RootNode.IsEmailChecked = sessionSetting.AutoExportSettings.IsSendEmailChecked;
            SummaryTreeManager.RootNode.IsSaveToChecked = sessionSetting.AutoExportSettings.IsSaveFileChecked;
            SummaryTreeManager.RootNode.EmailAddress = sessionSetting.AutoExportSettings.SendToEmailAddress;

            if (sessionSetting.AutoExportSettings.VerificationFilePath != null)
            {
                SummaryTreeManager.RootNode.VerificationFilePath = sessionSetting.AutoExportSettings.VerificationFilePath;
            }

            if (sessionSetting.AutoExportSettings.ExportFile != null)
            {
                SummaryTreeManager.RootNode.ExportFileName = sessionSetting.AutoExportSettings.ExportFile;
            }

            if (sessionSetting.AutoExportSettings.TemplateFile != null)
            {
                SummaryTreeManager.RootNode.ExportTemplateFileName = sessionSetting.AutoExportSettings.TemplateFile;
            }

            // FileName is chosen from the node's current WriteOption, before the stored option is
            // assigned below. So if the node is currently set to SaveWithTemplate, the template
            // name wins, even when the stored option differs.
            if (SummaryTreeManager.RootNode.WriteOption == SaveOptions.SaveWithTemplate)
            {
                if (!string.IsNullOrWhiteSpace(SummaryTreeManager.RootNode.ExportTemplateFileName))
                {
                    SummaryTreeManager.RootNode.FileName = SummaryTreeManager.RootNode.ExportTemplateFileName;
                }
            }
            else if (!string.IsNullOrWhiteSpace(SummaryTreeManager.RootNode.ExportFileName))
            {
                SummaryTreeManager.RootNode.FileName = SummaryTreeManager.RootNode.ExportFileName;
            }

            SummaryTreeManager.RootNode.WriteOption = sessionSetting.AutoExportSettings.FileWriteOption;

            // need to stash the list and prune out any sections that we don't need to be showing.
            SummaryTreeManager.RootNode.ReOrderReportSectionSelectionList(sessionSetting.AutoExportSettings.ReportResultSections);

            // Selections are applied after the reorder, so they land on the already ordered and
            // pruned section list.
            SummaryTreeManager.RootNode.InitializeReportSectionSelectionListResultSelections(sessionSetting.AutoExportSettings.ReportResultSections);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Cleanup.
        /// </summary>
        /// <param name="disposing">True to dispose managed resources.</param>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "disposing", Justification = "Managed resources disposed.")]
        protected override void Dispose(bool disposing)
        {
            // The _disposed check keeps the output view model from being disposed twice. The base
            // Dispose still runs on every call.
            if (!_disposed)
            {
                if (disposing)
                {
                    InstrumentOutputVM.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
