/*
 * Backs a results grid for one calculation step. The constructor builds the column layout from the
 * step type and measurement technology, and keeps the result rows and the rows the user has
 * selected. Disable and Enable commands mark whole groups of rows (by well, kinetic iteration,
 * wavelength, sample or replicate) on a background task, then hand the affected ids to a callback
 * supplied by the caller. UpdateResults rebinds the same collection, syncs the enabled and menu
 * flags, refreshes the concentration header and raises ResultsUpdated. ApplicationSettingsChanged
 * reuses that path after announcing the new number formats. The two layout streams are owned here
 * and closed on replacement or dispose.
 */
using DevExpress.Xpf.Grid;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.Utilities;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Model = Brimerel.MIP.UI.SessionModule.Result.Models.Result;


namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels
{
    /// <summary>
    /// Grid state lives in three places: plain fields for values set once in the constructor,
    /// Get/Set-backed properties for bindable flags, and Settings for the column layout. Settings
    /// stays null when no step is given.
    /// </summary>
    public class ResultsGridViewModel : ViewModelBase
    {
        /// <summary>
        /// May be null. NumberFormat and NumberFormatType fall back to fixed defaults in that case.
        /// </summary>
        private readonly IResultEntityViewModel _resultEntity;
        private bool _loaded;
        /// <summary>
        /// Holds the collection handed to the constructor. UpdateResults reads it back after
        /// clearing the Results property, so it keeps the rows even while Results is briefly null.
        /// </summary>
        private ObservableRangeCollection<Model> _results;

        /// <summary>
        /// Action that is executed when the disabled state of the result should be modified
        /// </summary>
        private Action<List<Guid>, bool> _disAction;
        
        /// <summary>
        /// Action that is executed when the xml data of the session should be updated
        /// </summary>
        private Action<bool> _updateSessionXmlDataAction;
        
        /// <summary>
        /// Parent step technology
        /// </summary>
        private MeasurementSuperTechnologyType _technology;
        
        /// <summary>
        /// Wether the step has lumonescence filters
        /// </summary>
        private bool _hasLuminoFilters;
        
        /// <summary>
        /// Corresponding step
        /// </summary>
        private Step _step;

        /// <summary>
        /// Event called after user saved the result grid (saves layout, state of grid etc.)
        /// </summary>
        public event EventHandler SaveGrid;

        /// <summary>
        /// Event that is raised when the grid should update its results
        /// </summary>
        public event EventHandler ResultsUpdated;

        /// <summary>
        /// Chains to the full constructor with an empty postfix, so a PpcCalculation concentration
        /// header gets nothing appended.
        /// </summary>
        public ResultsGridViewModel(IResultEntityViewModel resultEntity,
                                    Guid viewId,
                                    Step step,
                                    ObservableRangeCollection<Model> results,
                                    Action<List<Guid>, bool> disableAction,
                                    Action<bool> updateSessionXmlDataAction,
                                    IAuthorization authorization)
            : this(resultEntity, viewId, step, results, disableAction, updateSessionXmlDataAction, string.Empty, authorization)
        {
        }

        public ResultsGridViewModel(IResultEntityViewModel resultEntity,
                                    Guid viewId,
                                    Step step,
                                    ObservableRangeCollection<Model> results,
                                    Action<List<Guid>, bool> disableAction,
                                    Action<bool> updateSessionXmlDataAction,
                                    string concentrationColumnPostfix,
                                    IAuthorization authorization)
            : base(viewId)
        {
            // The disable callback and the XML-update callback may be null. Both are checked
            // before every call.
            _resultEntity = resultEntity;
            _disAction = disableAction;
            _updateSessionXmlDataAction = updateSessionXmlDataAction;

            _step = step;
            // The command parameter must be a boxed ResultDisableType, because the cast throws for
            // any other type. The call is not awaited, so the command returns before the rows are
            // updated.
            DisableCommand = new RelayCommand(x =>
            {
                UpdateResultDisableAsync((ResultDisableType)x, true);
            });
            EnableCommand = new RelayCommand(x =>
            {
                UpdateResultDisableAsync((ResultDisableType)x, false);
            });
            _results = results;

            // Creates a local aggregator only when none has been set, so one assigned earlier is
            // kept.
            if (EventAggregator == null)
            {
                EventAggregator = new EventAggregator();
            }

            // Only raises SaveGrid with null event args. Any saving of layout or state is left to
            // whoever handles the event.
            SaveLayoutCommand = new RelayCommand(x =>
            {
                if (SaveGrid != null)
                {
                    SaveGrid(this, null);
                }
            });

            // With a null step, _technology and _hasLuminoFilters keep their default values and
            // InitializeSettings returns early.
            if (step != null)
            {
                ResultUtilities.GetTechnologyAndLuminoFilters(step, out _technology, out _hasLuminoFilters);
            }

            // Must be assigned before InitializeSettings, because the PpcCalculation layout
            // appends this postfix to its concentration header.
            ConcentrationColumnPostfix = concentrationColumnPostfix;
            GridSelectionMode = MultiSelectMode.Row;
            // Starts empty. UpdateResultDisable reads this collection to decide which rows to
            // change, so the view must keep it in sync with the grid selection.
            SelectedResults = new ObservableCollection<Model>();
            TotalSummaries = new ObservableCollection<ITotalSummary>();
            InitializeSettings(step);

            // Without an authorization object IsExportEnabled is never assigned, because its
            // setter is private and used only here.
            if (authorization != null)
            {
                IsExportEnabled = authorization.HasRightsForAny(Activity.Export);
            }
        }

        #region Properties

        public ObservableCollection<Model> SelectedResults { get; set; }

        /// <summary>
        /// Current layout
        /// </summary>
        public MemoryStream LayoutStream
        {
            get { return _layoutStream; }
            // Assigning a new stream closes and disposes the previous one. Callers must not keep
            // using a stream after replacing it.
            set
            {
                if (_layoutStream != null)
                {
                    _layoutStream.Close();
                    _layoutStream.Dispose();
                }
                _layoutStream = value;
            }
        }
        private MemoryStream _layoutStream;

        /// <summary>
        /// Layout when the grid was drawn
        /// </summary>
        public MemoryStream InitialLayoutStream
        {
            get { return _initialLayoutStream; }
            // Same ownership rule as LayoutStream: the old initial layout stream is closed and
            // disposed when a new one is set.
            set
            {
                if (_initialLayoutStream != null)
                {
                    _initialLayoutStream.Close();
                    _initialLayoutStream.Dispose();
                }
                _initialLayoutStream = value;
            }
        }
        private MemoryStream _initialLayoutStream;

        /// <summary>
        /// Event aggregator to use when grid is used to show combined results
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        ///  Flag if the view has already been visited at least once
        /// </summary>
        public bool HasBeenVisited { get; set; }

        /// <summary>
        /// ResultEntity that the ViewModel belongs to
        /// </summary>
        public IResultEntityViewModel ResultEntity
        {
            get
            {
                return _resultEntity;
            }
        }

        /// <summary>
        /// Number formatting attribute
        /// </summary>
        public int NumberFormat
        {
            // Picks the decimal setting per data type. With no result entity the result is a fixed
            // 3. Any data type not listed uses CalculatedDataNumberFormat, so calculated results
            // follow the calculated-data setting.
            get
            {
                if (_resultEntity == null)
                {
                    return 3;
                }
                switch (_resultEntity.DataType)
                {
                    case MeasurementResultDataType.Absorbance:
                        return ApplicationSettings.PhotometricDataNumberFormat;
                    case MeasurementResultDataType.AlphaScreen:
                        return ApplicationSettings.AlphaScreenDataNumberFormat;
                    case MeasurementResultDataType.Fluorescence:
                        return ApplicationSettings.FluorometricDataNumberFormat;
                    case MeasurementResultDataType.Luminescence:
                        return ApplicationSettings.LuminescenceDataNumberFormat;
                    case MeasurementResultDataType.TRF:
                        return ApplicationSettings.TrfDataNumberFormat;
                    default:
                        return ApplicationSettings.CalculatedDataNumberFormat;
                }
            }
        }

        /// <summary>
        /// Number formatting attribute
        /// </summary>
        public CalculatedDataNumberFormatType NumberFormatType
        {
            // Absorbance is fixed to one point, and the four fluorescence-like types to two
            // points. Other data types parse the stored setting by enum name, and Enum.Parse
            // throws if that string is not a valid CalculatedDataNumberFormatType name.
            get
            {
                if (_resultEntity == null)
                {
                    return CalculatedDataNumberFormatType.OnePoint;
                }
                switch (_resultEntity.DataType)
                {
                    case MeasurementResultDataType.Absorbance:
                        return CalculatedDataNumberFormatType.OnePoint;
                    case MeasurementResultDataType.AlphaScreen:
                    case MeasurementResultDataType.Fluorescence:
                    case MeasurementResultDataType.Luminescence:
                    case MeasurementResultDataType.TRF:
                        return CalculatedDataNumberFormatType.TwoPoint;
                    default:
                        return (CalculatedDataNumberFormatType)Enum.Parse(typeof(CalculatedDataNumberFormatType), ApplicationSettings.CalculatedDataNumberFormatType);
                }
            }
        }

        public ApplicationSettings ApplicationSettings
        {
            get
            {
                // Read from the singleton on every access instead of cached. After a settings
                // change, the ApplicationSettingsChanged notification is enough to make bindings
                // pick up the new values.
                return ApplicationSettingsSingleton.Instance.ApplicationSettings;
            }
        }

        public object ParentVm
        {
            get
            {
                return Get<object>();
            }
            set
            {
                Set(value);
            }
        }

        public string ConcentrationColumnPostfix { get; set; }

        public bool ColumnsUpdated
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Grid settings
        /// </summary>
        public GridSettings Settings
        {
            get
            {
                return Get<GridSettings>();
            }
            set
            {
                Set(value);
            }
        }

        public ObservableRangeCollection<Model> Results
        {
            get
            {
                return _results;
            }
            set
            {
                // Raises a change only when the reference differs. This is why UpdateResults sets
                // null and then the same collection, to force the grid to rebind.
                if (value != _results)
                {
                    _results = value;
                    OnPropertyChanged(() => Results);
                }
            }
        }

        /// <summary>
        /// Total summaries
        /// </summary>
        public ObservableCollection<ITotalSummary> TotalSummaries
        {
            get
            {
                return Get<ObservableCollection<ITotalSummary>>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Grid selection mode
        /// </summary>
        public MultiSelectMode GridSelectionMode
        {
            get
            {
                return Get<MultiSelectMode>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Is view visible
        /// </summary>
        public bool IsViewVisible
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Is export enabled
        /// </summary>
        public bool IsExportEnabled
        {
            get
            {
                return Get<bool>();
            }
            // Private so that export rights come only from the authorization check in the
            // constructor.
            private set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Show total summaries
        /// </summary>
        public bool ShowTotalSummaries
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Show fixed total summaries
        /// </summary>
        public bool ShowFixedTotalSummaries
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Show/Hide Grid Context Menu
        /// </summary>
        public bool IsGridMenuVisible
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        public bool IsDynamicColumnGrid
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        #region Advanced Options

        public bool IsSessionReady
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }
        public bool IsAggregated
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }
        public bool IsKinetic
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }
        public bool IsReplica
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }
        public bool IsMultiWlOrSpectral
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }
        public bool IsMultiWavelength
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }
        public bool IsSpectral
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }
        #endregion

        /// <summary>
        /// Is grid enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return Get<bool>();
            }
            set
            {
                Set(value);
            }
        }

        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                _loaded = value;
                // Runs only when the flag turns true while Results holds no collection. Setting
                // the flag false leaves Results untouched.
                if (_loaded && Results == null)
                {
                    Results = _results;
                }
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Command for disabling selected results
        /// </summary>
        public RelayCommand DisableCommand { get; private set; }

        /// <summary>
        /// Command for enabling selected results
        /// </summary>
        public RelayCommand EnableCommand { get; private set; }

        /// <summary>
        /// Command for hiding window
        /// </summary>
        public RelayCommand HideMeCommand { get; private set; }

        /// <summary>
        /// Command to save modified layout
        /// </summary>
        public RelayCommand SaveLayoutCommand { get; private set; }
        #endregion

        #region Public functions

        /// <summary>
        /// Update the results
        /// </summary>
        public void UpdateResults(bool isEnabled)
        {
            // Settings must be non-null here, which holds only when the constructor received a
            // step. Setting null and then the saved items makes the Results setter raise two
            // change notifications for the same collection.
            var items = _results;
            Results = null;
            Results = items;
            IsEnabled = isEnabled;
            // These two assignments overwrite any menu flags set in InitializeSettings. The
            // StandardAddition layout's disabled menus therefore become enabled again when
            // isEnabled is true.
            Settings.IsColumnMenuEnabled = isEnabled;
            Settings.IsRowCellMenuEnabled = isEnabled;
            // The header is refreshed after the rows are rebound, because it reads the unit from
            // the first result row.
            UpdateCustomColHeaders();
            if (ResultsUpdated != null)
            {
                ResultsUpdated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates Wavelength & Wavelength EM column visibility through user configuration
        /// </summary>
        public void UpdateUserChangeColumnVisibility(string fieldName, bool visible)
        {
            // Either wavelength field name hides or shows both wavelength columns together. Any
            // other field name is ignored. UserHidden is what later stops UpdateColumns from
            // overriding the user's choice.
            switch (fieldName)
            {
                case nameof(CalculationDataType.Wavelength):
                case nameof(CalculationDataType.WavelengthEm):
                    ColumnSettings colWavelength = Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.Wavelength);
                    ColumnSettings colWavelengthEm = Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.WavelengthEm);
                    if (colWavelength != null)
                    {
                        colWavelength.UserHidden = !visible;
                    }
                    if (colWavelengthEm != null)
                    {
                        colWavelengthEm.UserHidden = !visible;
                    }
                    break;
            }
        }

        public void UpdateColumns(ResultItem item)
        {
            // A null item or an item without wavelength info leaves column visibility unchanged.
            WavelengthInfo wavelengthInfo = item?.WavelengthInfo;
            if (wavelengthInfo == null)
            {
                return;
            }
            ColumnSettings colWavelength = Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.Wavelength);
            ColumnSettings colWavelengthEm = Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.WavelengthEm);

            // Visibility follows the data only for columns the user has not hidden. For example,
            // with excitation present, emission absent and neither column user-hidden, Wavelength
            // is shown and WavelengthEm is hidden.
            if (colWavelength != null && !colWavelength.UserHidden)
            {
                colWavelength.IsVisible = wavelengthInfo.HasExcitationWavelengths;
            }
            if (colWavelengthEm != null && !colWavelengthEm.UserHidden)
            {
                colWavelengthEm.IsVisible = wavelengthInfo.HasEmissionWavelengths;
            }
        }

        public void ShowPlateColumn(bool show)
        {
            // The Ed50 and StandardAddition layouts have no Plate column, so this call has no
            // effect for them.
            ColumnSettings plateCol = Settings.Columns.FirstOrDefault(c => c.DataType == CalculationDataType.Plate);
            if (plateCol != null)
            {
                plateCol.IsVisible = show;
            }
        }

        public void UpdateSessionXmlData()
        {
            if (_updateSessionXmlDataAction != null)
            {
                // Always passes true to the supplied callback. When no callback was given, nothing
                // happens.
                _updateSessionXmlDataAction(true);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Initialize default grid settings
        /// </summary>
        /// <param name="step">Step</param>
        private void InitializeSettings(Step step)
        {
            // Leaves Settings unassigned, so every later member that reads Settings.Columns needs
            // a step to have been given.
            if (step == null)
            {
                return;
            }

            GridSettings settings = new GridSettings { ShowGroupPanel = false };
            // index is the column order value. Each fixed layout gives its last column the current
            // index without incrementing it, because nothing is added after it.
            var index = 0;
            switch (step.Type)
            {
                case StepType.Ed50:
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Sample, index++));
                    // Ed50 uses three columns at order 0, 1 and 2. The measurement column is bound
                    // under the generic measured-value field name but shown with the percentage
                    // header.
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { FieldName = SessionModule.Resources.SessionModule.ColMeasValueHeader, Header = SessionModule.Resources.SessionModule.ColEd50PercentHeader });
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Concentration, index) { Header = SessionModule.Resources.SessionModule.ColConsentrationHeader });
                    Settings = settings;
                    break;

                case StepType.PpcCalculation:
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Plate, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Well, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.DilutionFactor, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Average, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { Header = SessionModule.Resources.SessionModule.ColSignalHeader });
                    // The postfix comes from the constructor argument. With the shorter
                    // constructor it is empty, so the header is the plain concentration text.
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Concentration, index) { Header = SessionModule.Resources.SessionModule.Concentration + ConcentrationColumnPostfix });
                    Settings = settings;
                    break;

                case StepType.StandardAddition:
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Average, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { Header = SessionModule.Resources.SessionModule.ColMeasValueHeader });
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.SampleVolume, index++));
                    // GroupIndex 0 groups rows by standard concentration. Sample is added but
                    // hidden, and column moving and both context menus are switched off for this
                    // layout.
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.StandardConcentration, index++) { GroupIndex = 0 });
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Sample, index) { IsVisible = false });
                    settings.AllowColumnMoving = false;
                    settings.ShowGroupPanel = false;
                    settings.IsRowCellMenuEnabled = false;
                    settings.IsColumnMenuEnabled = false;
                    Settings = settings;
                    break;

                default:
                    // The shared leading columns take orders 0 to 8: Plate, Well, hidden Replicas,
                    // Sample, DilutionFactor, Average, Wavelength, WavelengthEm and hidden
                    // ResultIndex. After them index is 9.
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Plate, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Well, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Replicas, index++) { IsVisible = false });
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Sample, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.DilutionFactor, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Average, index++));

                    var wlColumnSettings = new ColumnSettings(CalculationDataType.Wavelength, index++);
                    // This header test uses the step's own technology call, while the
                    // measured-value header below uses _technology from the constructor.
                    if (step.GetTechnologyType() == MeasurementSuperTechnologyType.Photometric)
                    {
                        wlColumnSettings.Header = SessionModule.Resources.SessionModule.ColPhotometricWavelengthHeader;
                    }
                    settings.Columns.Add(wlColumnSettings);
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.WavelengthEm, index++));
                    settings.Columns.Add(new ColumnSettings(CalculationDataType.ResultIndex, index++) { IsVisible = false });

                    var measValHeader = SessionModule.Resources.SessionModule.ColMeasValueHeader;
                    // Chooses the measured-value header by technology. AlphaScreen gets the Alpha
                    // header, Timeresolved and Luminoscan get RFU, and Luminoskan gets RLU.
                    // Photometric gets the absorbance header and, for photometric step types, also
                    // a hidden CycleDateTime column at order 9. Any other technology keeps the
                    // generic header.
                    switch (_technology)
                    {
                        case MeasurementSuperTechnologyType.Photometric:
                            if (step.Type.IsPhotometricStepType())
                            {
                                settings.Columns.Add(new ColumnSettings(CalculationDataType.CycleDateTime, index++) { IsVisible = false });
                            }
                            measValHeader = SessionModule.Resources.SessionModule.ColAbsHeader;
                            break;
                        case MeasurementSuperTechnologyType.AlphaScreen:
                        case MeasurementSuperTechnologyType.Timeresolved:
                        case MeasurementSuperTechnologyType.Luminoscan:
                            measValHeader = _technology == MeasurementSuperTechnologyType.AlphaScreen ? SessionModule.Resources.SessionModule.ColAlphaHeader : SessionModule.Resources.SessionModule.ColRFUHeader;
                            break;
                        case MeasurementSuperTechnologyType.Luminoskan:
                            measValHeader = SessionModule.Resources.SessionModule.ColRLUHeader;
                            break;
                    }

                    // Adds the step-specific trailing columns. Only TransmissionRatio,
                    // DataReductionCopy and the fallback case use the technology-dependent header
                    // chosen above.
                    switch (step.Type)
                    {
                        case StepType.Blank:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { Header = SessionModule.Resources.SessionModule.ColBlankSubtractedHeader });
                            break;
                                case StepType.AbsorbanceRatio:
                                    settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++)
                                    {
                                        FieldName = SessionModule.Resources.SessionModule.ColMeasValueHeader,
                                        Header = SessionModule.Resources.SessionModule.ColCalculatedHeader
                                    });
                                    settings.Columns.Add(new ColumnSettings(CalculationDataType.Iteration, index++) { IsVisible = false });
                                    break;
                        case StepType.InhibitionCalc:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { FieldName = SessionModule.Resources.SessionModule.ColMeasValueHeader, Header = SessionModule.Resources.SessionModule.ColCalculatedPercentHeader });
                            break;
                        case StepType.QuantitativeCalibration:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Rsd, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.CV, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Concentration, index++) { Header = SessionModule.Resources.SessionModule.ColConsentrationHeader });
                            break;
                        case StepType.CalibrationFitCurve:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.R2, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.YIntercept, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Slope, index++));
                            break;
                        case StepType.LinearRegression:
                            ColumnSettings remove = null;
                            // Keeps the last matching column. Only one ResultIndex column was
                            // added above, so exactly that one is removed. Its order value is not
                            // reused, so with non-photometric technology the orders jump from 7 to
                            // 9 for Iteration.
                            foreach (ColumnSettings columnSettingse in settings.Columns.Where(columnSettingse => columnSettingse.DataType == CalculationDataType.ResultIndex))
                            {
                                remove = columnSettingse;
                            }
                            if (remove != null)
                            {
                                settings.Columns.Remove(remove);
                            }
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Iteration, index++));
                            break;
                        case StepType.Classification:
                        case StepType.ClassificationCalibrationCurve:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Category, index++) { Header = SessionModule.Resources.SessionModule.ColClassificationCategoryHeader });
                            break;
                        case StepType.TransmissionRatio:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.R2, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.YIntercept, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Slope, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { Header = measValHeader });
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementBackgroundValue, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Iteration, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Transmittance, index++));
                            break;
                        case StepType.DataReductionCopy:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { Header = measValHeader });
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Iteration, index++));
                            break;
                        case StepType.LinearMixedRegression:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.ValidationError, index++));
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { Header = SessionModule.Resources.SessionModule.ColConsentrationHeader });
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Iteration, index++));
                            break;
                        default:
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.MeasurementValue, index++) { FieldName = SessionModule.Resources.SessionModule.ColMeasValueHeader, Header = measValHeader });
                            settings.Columns.Add(new ColumnSettings(CalculationDataType.Iteration, index++));
                            break;
                    }

                    // Guarantees an Iteration column, hidden here, for the step types that did not
                    // add one: Blank, InhibitionCalc, QuantitativeCalibration, CalibrationFitCurve
                    // and both Classification types. ++index increments before use. For a Blank
                    // step with non-photometric technology, MeasurementValue takes 9, index
                    // becomes 10 and this column gets 11.
                    if (settings.Columns.All(x => x.DataType != CalculationDataType.Iteration))
                    {
                        settings.Columns.Add(new ColumnSettings(CalculationDataType.Iteration, ++index) { IsVisible = false });
                    }

                    Settings = settings;
                    break;
            }
        }

        private async void UpdateResultDisableAsync(ResultDisableType type, bool disable)
        {
            // The busy flag stays set until the background work finishes. An exception from that
            // work surfaces in this async void method and not at the command's caller.
            IsBusy = true;
            System.Threading.Thread.Sleep(10);
            // UpdateResultDisable runs on a thread-pool thread. It changes IsDisabled on bound
            // rows and calls the disable callback there, so that callback must cope with not
            // running on the UI thread.
            await Task.Run(() => UpdateResultDisable(type, disable));
            IsBusy = false;
        }

        private void UpdateResultDisable(ResultDisableType type, bool disable)
        {
            // Collects the ids of every row whose state changed, for the callback at the end. A
            // type not matched by any branch still calls the callback, with an empty list.
            var ids = new List<Guid>();
            if (type == ResultDisableType.Well)
            {
                foreach (Model result in SelectedResults)
                {
                    result.IsDisabled = disable;
                    ids.Add(result.Id);
                }
            }

            // Kinetic marks every row with the same iteration as any selected row. Ids are added
            // per selected row, so two selected rows from iteration 3 add each iteration-3 id
            // twice.
            if (type == ResultDisableType.Kinetic)
            {
                foreach (var result in SelectedResults)
                {
                    foreach (var resultInGrid in Results)
                    {
                        if (resultInGrid.Iteration == result.Iteration)
                        {
                            resultInGrid.IsDisabled = disable;
                            ids.Add(resultInGrid.Id);
                        }
                    }
                }
            }

            if (type == ResultDisableType.WaveLength)
            {
                // Uses the wavelength info of the entity's current result item. When that is null,
                // GetResultsBasedOnWavelengts returns no rows and nothing changes for this type.
                var wlInfo = _resultEntity.ResultItem?.WavelengthInfo; 
                foreach (var selectedResult in SelectedResults)
                {
                    List<Model> matchingResults = GetResultsBasedOnWavelengts(wlInfo, selectedResult);

                    matchingResults.ForEach(x => x.IsDisabled = disable);
                    // Union drops duplicate ids, unlike the Kinetic, Sample and Replicate
                    // branches, which add ids once per matching selected row.
                    ids = ids.Union(matchingResults.Select(x => x.Id)).ToList();
                }
            }

            if (type == ResultDisableType.Sample)
            {
                foreach (var result in SelectedResults)
                {
                    foreach (var resultInGrid in Results)
                    {
                        // Sample and Replicate work like Kinetic, matching on SampleId or
                        // ReplicaId through Equals. Duplicate ids appear when several selected
                        // rows share the same key.
                        if (resultInGrid.SampleId.Equals(result.SampleId))
                        {
                            resultInGrid.IsDisabled = disable;
                            ids.Add(resultInGrid.Id);
                        }
                    }
                }
            }

            if (type == ResultDisableType.Replicate)
            {
                foreach (var result in SelectedResults)
                {
                    foreach (var resultInGrid in Results)
                    {
                        if (resultInGrid.ReplicaId.Equals(result.ReplicaId))
                        {
                            resultInGrid.IsDisabled = disable;
                            ids.Add(resultInGrid.Id);
                        }
                    }
                }                
            }

            if (_disAction != null)
            {
                _disAction(ids, disable);
            }
        }

        private List<Model> GetResultsBasedOnWavelengts(WavelengthInfo wlInfo, Model selectedResult)
        {
            // Without wavelength info no match is attempted, so the empty list makes the caller
            // change nothing.
            if (wlInfo == null)
            {
                return new List<Model>();
            }
            var excitationWl = selectedResult.Wavelength?.Data;
            var emissionWl = selectedResult.WavelengthEm?.Data;
            object excitationWlColToCheck = null;
            object emissionWlColToCheck = null;
            // Decides which wavelengths must match. Pairs compare both excitation and emission,
            // otherwise only the kind that exists. If neither flag is set, both checks stay null
            // and every row in Results matches.
            if (wlInfo.HasWavelengthPairs)
            {
                excitationWlColToCheck = excitationWl;
                emissionWlColToCheck = emissionWl;
            }
            else if (wlInfo.HasExcitationWavelengths)
            {
                excitationWlColToCheck = excitationWl;
            }
            else if (wlInfo.HasEmissionWavelengths)
            {
                emissionWlColToCheck = emissionWl;
            }
            // A null check value drops that criterion. A selected row without excitation data
            // therefore matches on emission alone, or matches all rows when emission is also
            // unchecked. Rows whose own wavelength is null fail any active criterion, because the
            // null-conditional comparison is not true.
            List<Model> matchingResults = Results.Where(x => ((excitationWlColToCheck == null) ||
                                                             x.Wavelength?.Data.Equals(excitationWlColToCheck) == true) &&
                                                             ((emissionWlColToCheck == null) ||
                                                              x.WavelengthEm?.Data.Equals(emissionWlColToCheck) == true)).ToList();

            return matchingResults;
        }

        private void UpdateCustomColHeaders()
        {
            // Applies only to QuantitativeCalibration with at least one row, and Results must not
            // be null here. The unit comes from the first row alone.
            if (_step != null && _step.Type == StepType.QuantitativeCalibration && Results.Any())
            {
                var customCol = Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.Concentration);
                string formattedHeaderUnit = Results.First().CustomCol.HeaderUnit;
                if (customCol != null)
                {
                    if (!string.IsNullOrEmpty(formattedHeaderUnit))
                    {
                        // For example, a header unit of mg/L gives the concentration header text
                        // followed by " [mg/L]". An empty or null unit restores the plain header.
                        customCol.Header = SessionModule.Resources.SessionModule.ColConsentrationHeader + " [" + formattedHeaderUnit + "]";
                    }
                    else
                    {
                        customCol.Header = SessionModule.Resources.SessionModule.ColConsentrationHeader;
                    }
                }
            }
        }

        internal void ApplicationSettingsChanged(ApplicationSettings appSettings)
        {
            // Notifies the settings object and both format properties so that bindings re-read the
            // singleton. UpdateResults then rebinds with the current IsEnabled value. The
            // appSettings argument is not read.
            OnPropertyChanged(() => ApplicationSettings);
            OnPropertyChanged(() => NumberFormat);
            OnPropertyChanged(() => NumberFormatType);
            UpdateResults(IsEnabled);
        }
        #endregion

        #region overrides

        /// <summary>
        /// Releases the layout streams
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Both layout streams are released only on an explicit dispose. The base Dispose runs
            // in every case, including a repeated call.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_layoutStream != null)
                    {
                        _layoutStream.Close();
                        _layoutStream.Dispose();
                    }
                    if (_initialLayoutStream != null)
                    {
                        _initialLayoutStream.Close();
                        _initialLayoutStream.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
