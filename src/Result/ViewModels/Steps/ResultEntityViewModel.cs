/*
 * Presents the results of one measurement or calculation step as a grid and as a plate layout,
 * both backed by one shared result collection and one event aggregator. Data arrives through
 * AddResultData, which clears the collection, applies the result item's flags to both child views
 * through AddResultItem, refreshes the layout when it is showing, and appends the results.
 * Appended results reach the layout straight away only while the step is active, the layout is
 * visible and a full refill has already run. Switching view mode or activating the step refills
 * the layout from the whole collection, and leaving the step clears it. SetSession must be called
 * before anything that reads the session, including live updates, export, print and settings
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

using C1.WPF.Excel;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;

using Microsoft.Practices.Prism.Events;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.Utilities;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    ///<summary>
    ///</summary>
    ///<typeparam name="T"></typeparam>
    public class ResultEntityViewModel<T> : EntityViewModel<T>, IResultEntityViewModel
        where T : Step
    {
        /// <summary>
        /// One collection shared by reference with ResultGrid, which receives it in the
        /// constructor. The layout is filled from it in batches. Changes to it are made inside
        /// DispatcherHelper callbacks.
        /// </summary>
        private readonly ObservableRangeCollection<Models.Result> _results;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread. It is used only to delay
        /// recalculation requests, and its handler is attached for each delayed request.
        /// </summary>
        private readonly Timer _recalculationTimer = new Timer();

        /// <summary>
        /// Stays Unknown until SetMeasurementType runs, which UpdateResultLayout does every time
        /// the layout is refreshed.
        /// </summary>
        private MeasurementType _measurementType = MeasurementType.Unknown;
        /// <summary>
        /// The view mode from the previous non-initial SetUpViewMode call. SetUpViewMode uses it to
        /// detect moves into and out of the layout view. Until that first call it holds the enum's
        /// default value.
        /// </summary>
        private ResultViewMode _lastViewMode;
        private Session _session;
        /// <summary>
        /// A private aggregator given to both ResultGrid and ResultLayout so they can exchange
        /// messages. It is also exposed through GetEventAggregator.
        /// </summary>
        private EventAggregator _eventAggregator = new EventAggregator();
        /// <summary>
        /// Controls whether AddResults forwards new batches to the layout. It becomes true only
        /// inside UpdateResultLayoutLiveUpdate, right before the full collection is pushed, and
        /// LeaveViewModel sets it back to false. This keeps partial batches away from a layout that
        /// has not yet received the whole collection.
        /// </summary>
        private bool _readyToDataLiveUpdate;

        /// <summary>
        /// Read from the singleton at construction. NumberFormat and NumberFormatType read their
        /// values from this field.
        /// </summary>
        private ApplicationSettings _applicationSetting = ApplicationSettingsSingleton.Instance.ApplicationSettings;
        /// <summary>
        /// </summary>
        /// <param name="step"></param>
        /// <param name="plateTemplate"></param>
        /// <param name="viewId"></param>
        /// <param name="resultDisable"></param>
        /// <param name="updateSessionXmlDataAction"></param>
        /// <param name="authorization"></param>
        /// <param name="setSessionDirty"></param>
        public ResultEntityViewModel(Step step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisable,
            Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, viewId)
        {
            IsRemovable = false;
            _results = new ObservableRangeCollection<Models.Result>();

            // The command ignores parameters that are not a ResultViewMode, and ignores the mode
            // already shown. Assigning ViewMode runs SetUpViewMode. The follow-up call refills the
            // layout only when the new mode is LayoutView.
            SwitchViewCommand = new RelayCommand(o =>
                {
                    if (o is ResultViewMode && (ResultViewMode) o != ViewMode)
                    {
                        ViewMode = o is ResultViewMode ? (ResultViewMode) o : ResultViewMode.LayoutView;
                        UpdateResultLayoutLiveUpdate(_session, true);
                    }
                });
            
            ShowHideGroupingAreaCommand = new RelayCommand(o =>
            {
                // Any parameter that is not a boolean true counts as hide. Hiding first runs
                // ResetCommand, so the grid reset and the recalculation happen before the group
                // panel disappears.
                var show = o is bool && (bool)o;
                if (!show)
                {
                    ResetCommand.Execute(null);
                }
                ResultGrid.Settings.ShowGroupPanel = show;
            });
            ExportViewToExcelCommand = new RelayCommand(_ => ExportViewToExcel(ViewMode));
            PrintViewCommand = new RelayCommand(_ => PrintView(ViewMode));

            // Order of work: listeners reset the grid, then an immediate partial recalculation is
            // raised, then the session XML update is called with true.
            ResetCommand = new RelayCommand(x =>
                                            {
                                                if (ResetGrid != null)
                                                {
                                                    ResetGrid(this, null);
                                                }

                                                RequestRecalculation();
                                                updateSessionXmlDataAction.Invoke(true);
                                            });
            DisableResultAction = resultDisable;
            UpdateSessionXmlDataAction = updateSessionXmlDataAction;

            // Both child view models must exist before ViewMode is assigned below, because the
            // ViewMode setter's call to SetUpViewMode reads both of them.
            ResultGrid = new ResultsGridViewModel(this, viewId, step, _results, resultDisable, updateSessionXmlDataAction, authorization)
                             {
                                 IsGridMenuVisible = true,
                                 EventAggregator = _eventAggregator
                             };
            ResultLayout = new ResultLayoutViewModel(this, plateTemplate, resultDisable, ViewId, authorization, _eventAggregator);
            IsViewModeSelectable = true;
            ViewMode = ResultViewMode.LayoutView;
            // Assigning ViewMode just above already ran the non-initial form of SetUpViewMode.
            // This call with initial set to true only reapplies IsBusy and the two visibility
            // flags, and leaves _lastViewMode unchanged.
            SetUpViewMode(true);
        }

        #region Events

        /// <summary>
        /// </summary>
        public event EventHandler<RecalculationType> RecalculationRequested;

        /// <summary>
        /// </summary>
        public event EventHandler<EventArgs> ResultRulesSet;

        /// <summary>
        /// </summary>
        public event EventHandler ResetGrid;

        /// <summary>
        /// </summary>
        public event EventHandler ResultItemUpdated;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the result rules.
        /// </summary>
        /// <value>The result rules.</value>
        public IResultRules ResultRules
        {
            get
            {
                return Get<IResultRules>("ResultRules");
            }
            set
            {
                // After storing the rules, an active step is reactivated, InitializeResultStep
                // runs, PropertyChanged is raised, and ResultRulesSet fires last, so its handlers
                // see the fully applied rules.
                Set(value, "ResultRules");

                if (IsActive)
                {
                    ActivateViewModel();
                }

                InitializeResultStep();

                OnPropertyChanged("ResultRules");

                if (ResultRulesSet != null)
                {
                    ResultRulesSet(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// </summary>
        public MeasurementResultDataType DataType
        {
            get
            {
                // The order of checks matters. With no item the type is Unknown. The Calculated
                // flag takes priority over technology, so a calculated result derived from
                // fluorescence reads as Calculated. Technologies not listed fall to Unknown, and
                // NumberFormat treats Unknown like calculated data.
                if (ResultItem == null)
                {
                    return MeasurementResultDataType.Unknown;
                }

                if (ResultItem.ResultDataType.HasFlag(ResultDataType.Calculated))
                {
                    return MeasurementResultDataType.Calculated;
                }

                switch (ResultItem.TechnologyType)
                {
                    case MIP.Platform.Domain.MeasurementSuperTechnologyType.TimeResolvedFluorescence:
                        return MeasurementResultDataType.TRF;

                    case MIP.Platform.Domain.MeasurementSuperTechnologyType.Fluorescence:
                        return MeasurementResultDataType.Fluorescence;

                    case MIP.Platform.Domain.MeasurementSuperTechnologyType.Absorbance:
                        return MeasurementResultDataType.Absorbance;

                    case MIP.Platform.Domain.MeasurementSuperTechnologyType.Luminescence:
                        return MeasurementResultDataType.Luminescence;

                    case MIP.Platform.Domain.MeasurementSuperTechnologyType.Alpha:
                        return MeasurementResultDataType.AlphaScreen;

                    default:
                        return MeasurementResultDataType.Unknown;
                }
            }
        }

        /// <summary>
        ///     Configures the Session Name with file extension in the header of the tab viewing the results.
        /// </summary>
        public string SessionName
        {
            get
            {
                // Without a session, these getters return empty values (an empty string or
                // Guid.Empty) instead of null, so bindings still get a value.
                return _session == null ? string.Empty : _session.Name;
            }
        }

        /// <summary>
        ///     Configures the Session Name without file extension in the options to export the results.
        /// </summary>
        public string SessionNameWithoutExtension
        {
            get
            {
                return _session == null ? string.Empty : _session.NameWithoutExtension;
            }
        }

        /// <summary>
        ///     Configures the Session Id in the options to export the results.
        /// </summary>
        public Guid SessionId
        {
            get
            {
                return _session == null ? Guid.Empty : _session.Id;
            }
        }

        /// <summary>
        ///     Gets type of the instrument.
        /// </summary>
        /// <value>The type of the instrument.</value>
        public InstrumentType InstrumentType
        {
            get
            {
                // Returns null when no session is set. Otherwise the value is read through the
                // session's Instrument.
                return _session != null ? _session.Instrument.InstrumentType : null;
            }
        }


        /// <summary>
        /// </summary>
        public RelayCommand SwitchViewCommand { get; private set; }

        /// <summary>
        /// </summary>
        public RelayCommand ShowHideGroupingAreaCommand { get; private set; }

        /// <summary>
        /// </summary>
        public RelayCommand ExportViewToExcelCommand { get; private set; }

        /// <summary>
        /// </summary>
        public RelayCommand PrintViewCommand { get; private set; }

        /// <summary>
        /// </summary>
        public RelayCommand ResetCommand { get; private set; }

        /// <summary>
        /// </summary>
        public ResultsGridViewModel ResultGrid { get; private set; }

        /// <summary>
        /// </summary>
        public ResultLayoutViewModel ResultLayout { get; private set; }

        /// <summary>
        /// </summary>
        public ResultViewMode ViewMode
        {
            get
            {
                return Get<ResultViewMode>("ViewMode");
            }
            set
            {
                // The setter calls SetUpViewMode every time, whether or not the value changed.
                Set(value, "ViewMode");
                SetUpViewMode();
            }
        }

        /// <summary>
        /// </summary>
        public bool IsViewModeSelectable
        {
            get
            {
                return Get<bool>("IsViewModeSelectable");
            }
            set
            {
                Set(value, "IsViewModeSelectable");
            }
        }

        /// <summary>
        /// </summary>
        public MeasurementType MeasurementType
        {
            get
            {
                return _measurementType;
            }
        }

        /// <summary>
        /// </summary>
        public ResultType ResultType
        {
            get
            {
                // The first matching rule wins. Standard curve steps are always Calculated,
                // whatever their flags. Multipoint is checked before kinetic. A kinetic item with
                // no wavelength is also reported as KineticSingleWavelength. Combinations that
                // match nothing give Unknown, for example a multipoint item flagged as neither
                // single- nor multi-wavelength and not kinetic or spectral.
                if (ResultItem != null)
                {
                    //Check for standard curve creation without a regression method selected
                    if (Model is StandardCurveStep)
                    {
                        return ResultType.Calculated;
                    }
                    if (ResultItem.IsMultipoint && ResultItem.IsSingleWavelength)
                    {
                        return ResultType.MultipointSingleWavelength;
                    }
                    if (ResultItem.IsMultipoint && ResultItem.IsMultiWavelength)
                    {
                        return ResultType.MultipointMultiWavelength;
                    }

                    // Spectral kinetic items are excluded here and in the multi-wavelength test
                    // below so that they reach KineticSpectrum.
                    if (ResultItem.IsKinetic && ResultItem.IsSingleWavelength && !ResultItem.IsSpectral)
                    {
                        return ResultType.KineticSingleWavelength;
                    }
                    if (ResultItem.IsKinetic && ResultItem.IsNoWavelength )
                    {
                        return ResultType.KineticSingleWavelength;
                    }
                    if (ResultItem.IsKinetic && ResultItem.IsMultiWavelength && !ResultItem.IsSpectral)
                    {
                        return ResultType.KineticMultiWavelength;
                    }
                    if (ResultItem.IsKinetic && ResultItem.IsSpectral)
                    {
                        return ResultType.KineticSpectrum;
                    }
                    if (!ResultItem.IsKinetic && ResultItem.IsSpectral)
                    {
                        return ResultType.Spectrum;
                    }

                    if (!ResultItem.IsMultipoint && !ResultItem.IsKinetic && !ResultItem.IsSpectral && !ResultItem.IsMultiWavelength)
                    {
                        return ResultType.SingleWavelength;
                    }
                    if (!ResultItem.IsMultipoint && !ResultItem.IsKinetic && !ResultItem.IsSpectral && ResultItem.IsMultiWavelength)
                    {
                        return ResultType.MultiWavelength;
                    }
                }
                return ResultType.Unknown;
            }
        }

        /// <summary>
        /// </summary>
        public Models.WavelengthType WavelengthType
        {
            get
            {
                if (ResultItem != null && ResultItem.WavelengthInfo != null)
                {
                    // For paired wavelengths in a spectrum, the fixed wavelength type decides the
                    // result, and a null fixed type gives None. For a single spectrum, the
                    // emission or excitation flag decides. Otherwise the single or multi
                    // wavelength type is converted. If none of these gives an answer, the older
                    // fields below are tried.
                    var wlInfo = ResultItem.WavelengthInfo;

                    if (wlInfo.HasNoWavelengths)
                    {
                        return Models.WavelengthType.None;
                    }

                    if (wlInfo.HasWavelengthPairs && wlInfo.IsSpectrum)
                    {
                        if (wlInfo.FixedWavelengthType == null)
                        {
                            return Models.WavelengthType.None;
                        }

                        // A fixed type other than Excitation or Emission falls through to the
                        // older-session checks after the if/else.
                        if (wlInfo.FixedWavelengthType.Value == MIP.Reader.Domain.WavelengthType.Excitation)
                        {
                            return Models.WavelengthType.Excitation;
                        }

                        if (wlInfo.FixedWavelengthType.Value == MIP.Reader.Domain.WavelengthType.Emission)
                        {
                            return Models.WavelengthType.Emission;
                        }
                    }
                    else
                    {
                        if (wlInfo.HasWavelengthPairs && !wlInfo.IsSpectrum)
                        {
                            return Models.WavelengthType.Pair;
                        }

                        // Nullable -> null is not convertable to int!!!
                        if (wlInfo.IsSpectrum)
                        {
                            if (wlInfo.IsEmissionSpectrum)
                            {
                                return Models.WavelengthType.Emission;
                            }
                            if (wlInfo.IsExcitationSpectrum)
                            {
                                return Models.WavelengthType.Excitation;
                            }
                        }
                        else
                        {
                            // The converter maps the reader-domain value to the model enum. The
                            // single wavelength type takes precedence over the multi wavelength
                            // type.
                            WavelengthTypeConverter wltConverter = new WavelengthTypeConverter();
                            if (wlInfo.SingleWavelengthType != null)
                            {
                                return (Models.WavelengthType)wltConverter.ConvertFrom(wlInfo.SingleWavelengthType);
                            }
                            if (wlInfo.MultiWavelengthType != null)
                            {
                                return (Models.WavelengthType)wltConverter.ConvertFrom(wlInfo.MultiWavelengthType);
                            }
                        }
                    }

                    // old sessions
                    if (wlInfo.HasEmissionWavelengths)
                    {
                        return Models.WavelengthType.Emission;
                    }
                    if (wlInfo.HasExcitationWavelengths)
                    {
                        return Models.WavelengthType.Excitation;
                    }
                }

                return Models.WavelengthType.None;
            }
        }

        /// <summary>
        /// </summary>
        public ResultItem ResultItem { get { return Get<ResultItem> ("ResultItem"); }
            // The private setter stores the item first and then raises ResultItemUpdated, so
            // handlers read the new value. Within this class only AddResultItem assigns it.
            private set
            {
                Set(value, "ResultItem");

                if (ResultItemUpdated != null)
                {
                    ResultItemUpdated(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// </summary>
        public ResultData ResultData
        {
            get;
            private set;
        }

        /// <summary>
        /// </summary>
        public IEnumerable<Models.Result> Results
        {
            get
            {
                return _results;
            }
        }

        /// <summary>
        /// </summary>
        public Action<List<Guid>, bool> DisableResultAction { get; protected set; }

        /// <summary>
        /// </summary>
        public Action<bool> UpdateSessionXmlDataAction { get; protected set; }

        /// <summary>
        /// </summary>
        public int NumberFormat
        {
            get
            {
                // Each measured technology has its own format setting. Calculated and Unknown data
                // share CalculatedDataNumberFormat.
                switch (this.DataType)
                {
                    case MeasurementResultDataType.Absorbance:
                        return this._applicationSetting.PhotometricDataNumberFormat;

                    case MeasurementResultDataType.AlphaScreen:
                        return this._applicationSetting.AlphaScreenDataNumberFormat;

                    case MeasurementResultDataType.Fluorescence:
                        return this._applicationSetting.FluorometricDataNumberFormat;

                    case MeasurementResultDataType.Luminescence:
                        return this._applicationSetting.LuminescenceDataNumberFormat;

                    case MeasurementResultDataType.TRF:
                        return this._applicationSetting.TrfDataNumberFormat;

                    default:
                        return this._applicationSetting.CalculatedDataNumberFormat;
                }
            }
        }

        /// <summary>
        /// </summary>
        public CalculatedDataNumberFormatType NumberFormatType
        {
            get
            {
                // Absorbance uses Normal and the other measured technologies use Fixed. Calculated
                // and Unknown data parse the stored setting string with Enum.Parse, which throws
                // an ArgumentException if the string names no member.
                switch (this.DataType)
                {
                    case MeasurementResultDataType.Absorbance:
                        return CalculatedDataNumberFormatType.Normal;

                    case MeasurementResultDataType.AlphaScreen:
                        return CalculatedDataNumberFormatType.Fixed;

                    case MeasurementResultDataType.Fluorescence:
                        return CalculatedDataNumberFormatType.Fixed;

                    case MeasurementResultDataType.Luminescence:
                        return CalculatedDataNumberFormatType.Fixed;

                    case MeasurementResultDataType.TRF:
                        return CalculatedDataNumberFormatType.Fixed;

                    default:
                        return (CalculatedDataNumberFormatType)Enum.Parse(typeof(CalculatedDataNumberFormatType), this._applicationSetting.CalculatedDataNumberFormatType);
                }
            }
        }

        /// <summary>
        /// </summary>
        public Session Session
        {
            get
            {
                return _session;
            }
        }

        /// <summary>
        /// </summary>
        protected ResultsRootViewModel ResultRootViewModel
        {
            get
            {
                // Walks up the Parent chain and stops at the first ResultsRootViewModel it finds.
                // The result is null when no ancestor has that type. ExportViewToExcel and
                // PrintView call members on the result.
                IBaseTreeViewModel iter = Parent;
                IBaseTreeViewModel lastResultsRootVM = null;
                while (iter != null && lastResultsRootVM == null)
                {
                    if (iter is ResultsRootViewModel)
                    {
                        lastResultsRootVM = iter;
                    }

                    iter = iter.Parent;
                }

                return lastResultsRootVM as ResultsRootViewModel;
            }
        }

        /// <summary>
        /// </summary>
        protected ISessionFacade SessionFacade { get; private set; }

        #endregion

        /// <summary>
        /// </summary>
        /// <param name="sessionFacade"></param>
        public virtual void SetSessionFacade(ISessionFacade sessionFacade)
        {
            SessionFacade = sessionFacade;
        }

        /// <summary>
        /// </summary>
        /// <param name="session"></param>
        public void SessionNameUpdate(Session session)
        {
            // A null session is ignored. Only the name is copied into the stored session, so
            // SetSession must have run first. PropertyChanged for SessionName is raised through
            // DispatcherHelper.ExecuteNow.
            if (session == null)
            {
                return;
            }

            this._session.Name = session.Name;
            DispatcherHelper.ExecuteNow(() => this.OnPropertyChanged(() => this.SessionName));
        }

        /// <summary>
        /// </summary>
        public void ClearResults()
        {
            // The collection and the layout are cleared in one dispatcher callback. The layout's
            // ClearResults is passed whether the layout is currently hidden.
            DispatcherHelper.ExecuteNow(
                () =>
                    {
                        _results.Clear();
                        ResultLayout.ClearResults(!ResultLayout.IsViewVisible);
                    });
        }

        ///<summary>
        ///</summary>
        ///<param name="resultItem"></param>
        public virtual void AddResultItem(ResultItem resultItem)
        {
            // The item is stored first, which raises ResultItemUpdated. Next, the kinetic,
            // plate-aggregated and wavelength flags are copied into both child views before
            // UpdateColumns runs, so the grid columns are built from the new flags. For example, a
            // spectral single-wavelength item sets IsMultiWlOrSpectral to true and
            // IsMultiWavelength to false.
            this.ResultItem = resultItem;
            ResultGrid.IsKinetic = ResultItem.IsKinetic;
            ResultLayout.IsKinetic = ResultItem.IsKinetic;
            var isAggregated = ResultItem.ResultDataType.HasFlag(ResultDataType.Plate);
            ResultGrid.IsAggregated = isAggregated;
            ResultLayout.IsAggregated = isAggregated;
            bool isMultiWavelength = resultItem.IsMultiWavelength || resultItem.IsSpectral;
            ResultGrid.IsMultiWlOrSpectral = isMultiWavelength;
            ResultGrid.IsMultiWavelength = resultItem.IsMultiWavelength;
            ResultGrid.IsSpectral = resultItem.IsSpectral;
            ResultLayout.IsMultiWlOrSpectral = isMultiWavelength;
            ResultLayout.IsMultiWavelength = resultItem.IsMultiWavelength;
            ResultLayout.IsSpectral = resultItem.IsSpectral;
            ResultGrid.UpdateColumns(ResultItem);
            OnPropertyChanged(() => ResultType);
            OnPropertyChanged(() => DataType);
            // Iteration selection appears only for kinetic spectra. Wavelength selection appears
            // for multipoint multi-wavelength results and, on an AverageSDCVStepViewModel, also
            // for plain multi-wavelength results.
            ResultLayout.ShowIterationSelection = ResultType == ResultType.KineticSpectrum;
            ResultLayout.ShowWavelengthSelection = ResultType == ResultType.MultipointMultiWavelength
                ||  (this is AverageSDCVStepViewModel && ResultType == ResultType.MultiWavelength);
        }

        /// <summary>
        /// </summary>
        /// <param name="resultData"></param>
        /// <param name="session"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public virtual void AddResultData(ResultData resultData, Session session)
        {
            // Order of work: clear, apply the item's flags, refresh a visible layout, append
            // results, refresh the grid, show the PlateCases or Kinetics columns, group the
            // errors, and clear the busy flags. The session argument is used only for the layout
            // refresh.
            if (resultData == null)
            {
                throw new ArgumentNullException("resultData");
            }

            ClearResults();
            AddResultItem(resultData.Item);

            if (IsActive && ResultLayout.IsViewVisible)
            {
                UpdateResultLayout(session);
            }

            this.AddResults(resultData.Results);
            ResultGrid.UpdateResults(IsEnabled);

            if (resultData.Item.IsMultipoint)
            {
                // This method only ever switches these columns on, and only if the grid already
                // has a column of that data type.
                var pc = ResultGrid.Settings.Columns.FirstOrDefault(c => c.DataType == CalculationDataType.PlateCases);
                if (pc != null)
                {
                    pc.IsVisible = true;
                }
            }

            if (resultData.Item.IsKinetic)
            {
                var pc = ResultGrid.Settings.Columns.FirstOrDefault(c => c.DataType == CalculationDataType.Kinetics);
                if (pc != null)
                {
                    pc.IsVisible = true;
                }

                pc = ResultGrid.Settings.Columns.FirstOrDefault(c => c.DataType == CalculationDataType.Average && !c.IsVisible);
            }
            // The errors from the result data are grouped by property into ValidationErrors.
            ValidationErrors = ValidationUtils.GroupByProperty(resultData.Errors);
            IsBusy = false;
            IsRecalculating = false;
        }

        /// <summary>
        /// </summary>
        public virtual void ClearRecalculating()
        {
            IsBusy = false;
            IsRecalculating = false;
        }

        /// <summary>
        /// </summary>
        /// <param name="results"></param>
        public void AddResults(IEnumerable<Models.Result> results)
        {
            DispatcherHelper.ExecuteNow(
                () =>
                    {
                        // The sequence is read once, so the shared collection and the layout
                        // receive the same items. The layout gets only this batch and only when
                        // live update is ready. In that case _session must be set, because its
                        // IsExecuting is read.
                        List<Models.Result> addedResults = results.ToList();
                        _results.AddRange(addedResults);

                        if (IsActive && ResultLayout.IsViewVisible && _readyToDataLiveUpdate)
                        {
                            ResultLayout.AddResults(addedResults, _session.IsExecuting);
                        }
                    });
        }

        /// <summary>
        /// </summary>
        /// <param name="measurementType"></param>
        public void SetMeasurementType(MeasurementType measurementType)
        {
            _measurementType = measurementType;
            OnPropertyChanged(() => MeasurementType);
        }

        /// <summary>
        /// </summary>
        /// <param name="session"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void SetSession(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The null check runs before anything is stored. IsExecuting is copied from the
            // session, and OnSessionSet runs last so that derived classes see _session already
            // assigned.
            _session = session;
            IsExecuting = _session.IsExecuting;
            OnPropertyChanged(() => SessionName);
            OnSessionSet(session);
        }

        /// <summary>
        /// </summary>
        /// <param name="session"></param>
        public override void ActivateViewModel(Session session)
        {
            // The layout is refilled when the step was inactive or is not in layout view. For
            // example, activating a step that is already active in layout view gives false and
            // skips the refill. IsActive is set before the layout visibility is worked out,
            // because that calculation depends on it.
            var updateLayout = !IsActive || ViewMode != ResultViewMode.LayoutView;
            IsActive = true;
            ResultLayout.IsViewVisible = IsActive && ViewMode == ResultViewMode.LayoutView;
            UpdateResultLayoutLiveUpdate(session, updateLayout);
            base.ActivateViewModel(session);
        }

        /// <summary>
        /// </summary>
        public override void LeaveViewModel()
        {
            base.LeaveViewModel();

            // The live-update flag is cleared so that AddResults stops forwarding. The layout is
            // then cleared through a queued DispatcherHelper.Execute call at Normal priority.
            IsActive = false;
            ResultLayout.IsViewVisible = IsActive && ViewMode == ResultViewMode.LayoutView;
            _readyToDataLiveUpdate = false;
            DispatcherHelper.Execute(() => ResultLayout.ClearResults(true), DispatcherPriority.Normal);
        }

        /// <summary>
        /// </summary>
        /// <param name="session"></param>
        public void UpdateResultLayout(Session session)
        {
            // Does nothing unless the step is active and the layout is showing. The measurement
            // type is refreshed from this view model before the layout is updated. The session
            // must be non-null, because its IsExecuting is read at the end.
            if (!IsActive || !ResultLayout.IsViewVisible)
            {
                return;
            }

            var mt = ResultUtilities.GetMeasurementType(this);
            SetMeasurementType(mt);

            ResultLayout.UpdateLayout(session, false);
            ResultLayout.ThemeChanged();
            IsExecuting = session.IsExecuting;
        }

        /// <summary>
        /// </summary>
        public void SetResultGridReady()
        {
            // ResultGrid.IsSessionReady is set here and only ever to true.
            ResultGrid.IsSessionReady = true;
        }

        #region Live update

        /// <summary>
        /// </summary>
        /// <returns></returns>
        public EventAggregator GetEventAggregator()
        {
            return _eventAggregator;
        }

        /// <summary>
        /// </summary>
        public void SessionStarted()
        {
            // SessionStarted sets IsExecuting on the calling thread, while SessionExecuted
            // marshals the reset through DispatcherHelper.ExecuteNow.
            IsExecuting = true;
        }

        /// <summary>
        /// </summary>
        public void SessionExecuted()
        {
            DispatcherHelper.ExecuteNow(() => { IsExecuting = false; });
        }

        /// <summary>
        /// </summary>
        /// <param name="appSettings"></param>
        public void ApplicationSettingsChanged(ApplicationSettings appSettings)
        {
            // The derived-class hook runs synchronously first. The child views are updated in a
            // queued dispatcher call that also reads _session.IsExecuting.
            OnApplicationSettingsChanged(appSettings);

            DispatcherHelper.Execute(() =>
                {
                    if (ResultLayout != null)
                    {
                        ResultLayout.ApplicationSettingsChanged(appSettings, _session.IsExecuting);
                    }

                    if (ResultGrid != null)
                    {
                        ResultGrid.ApplicationSettingsChanged(appSettings);
                    }
                });
        }

        #endregion

        #region Export/Print

        /// <summary>
        /// </summary>
        /// <param name="viewMode"></param>
        public void ExportViewToExcel(ResultViewMode viewMode)
        {
            // Export runs only for a session that has been executed or aborted. Otherwise an error
            // box is shown through the dispatcher. The last argument is true for any mode other
            // than LayoutView.
            if (_session.IsExecuted || _session.IsAborted)
            {
                ResultRootViewModel.SummaryTreeManager.ExportViewResults(ExportCommand.ExportSelectionToExcel, ((Step)Model).Id, viewMode != ResultViewMode.LayoutView);
            }
            else
            {
                DispatcherHelper.Execute(
                    () =>
                        {
                            DXMessageBox.Show(
                                Resources.SessionModule.ExportSessionNotExecuted,
                                Resources.SessionModule.ExportSessionNotExecutedTitle,
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                        });
            }
        }

        /// <summary>
        /// Implements the printing functionality for result view
        /// </summary>
        /// <param name="viewMode">Indicates what is displayed in UI(i.e. either grid, layout or both)</param>
        public void PrintView(ResultViewMode viewMode)
        {
            // Same rule as export, but with the PrintSelectedView command.
            if (_session.IsExecuted || _session.IsAborted)
            {
                ResultRootViewModel.SummaryTreeManager.ExportViewResults(ExportCommand.PrintSelectedView, ((Step)Model).Id, viewMode != ResultViewMode.LayoutView);
            }
            else
            {
                DispatcherHelper.Execute(
                    () =>
                    {
                        DXMessageBox.Show(
                            Resources.SessionModule.ExportSessionNotExecuted,
                            Resources.SessionModule.ExportSessionNotExecutedTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    });
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<Guid, ResultsGridViewModel> GetGrids()
        {
            // One entry, keyed by this view model's Id. The method is virtual so that derived
            // steps can return more grids.
            return new Dictionary<Guid, ResultsGridViewModel>
            {
                { Id, ResultGrid }
            };
        }

        /// <summary>
        /// </summary>
        /// <param name="gridSettings"></param>
        public virtual void SetGridSettings(Dictionary<Guid, Tuple<MemoryStream, MemoryStream>> gridSettings)
        {
            // An empty dictionary leaves the grid unchanged. Otherwise only the first entry's
            // value is used and its key is ignored. Item1 becomes the initial layout stream and
            // Item2 the current one.
            if (!gridSettings.Any())
            {
                return;
            }

            var settings = gridSettings.First().Value;
            ResultGrid.InitialLayoutStream = settings.Item1;
            ResultGrid.LayoutStream = settings.Item2;
        }

        #endregion

        internal void RequestRecalculation(int delayInMilliseconds = 0)
        {
            // A positive delay restarts the countdown, and removing the handler before adding it
            // keeps exactly one subscription. For example, requests with 500 ms at 0 ms and at 300
            // ms raise a single event at about 800 ms. A zero or negative delay raises Partial at
            // once on the caller's thread.
            if (delayInMilliseconds > 0)
            {
                _recalculationTimer.Stop();
                _recalculationTimer.Elapsed -= RecalculationTimerElapsed;
                _recalculationTimer.Elapsed += RecalculationTimerElapsed;
                _recalculationTimer.Interval = delayInMilliseconds;
                _recalculationTimer.Start();
            }
            else
            {
                if (RecalculationRequested != null)
                {
                    RecalculationRequested(this, RecalculationType.Partial);
                }
            }
        }

        #region Protected

        /// <summary>
        /// </summary>
        /// <param name="appSettings"></param>
        protected virtual void OnApplicationSettingsChanged(ApplicationSettings appSettings)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="session"></param>
        protected virtual void OnSessionSet(Session session)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="plateTemplate"></param>
        /// <param name="platesChanged"></param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            // Only the layout view reacts. The same template, compared with Equals, is skipped.
            // When the layout is active and showing, it is refreshed and then cleared and refilled
            // synchronously from the whole collection.
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);

            if (ViewMode == ResultViewMode.LayoutView)
            {
                if (Equals(ResultLayout.PlateTemplate, plateTemplate))
                {
                    return;
                }

                if (IsActive && ResultLayout.IsViewVisible)
                {
                    UpdateResultLayout(_session);

                    DispatcherHelper.ExecuteNow(() =>
                                             {
                                                 ResultLayout.ClearResults(false);
                                                 ResultLayout.AddResults(_results, _session.IsExecuting);
                                             });
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="plateLayout"></param>
        protected override void OnPlatesChanged(PlateLayout plateLayout)
        {
            base.OnPlatesChanged(plateLayout);

            // A changed plate layout refreshes the result layout only while the step is active and
            // the layout is showing. Sample group changes below follow the same rule.
            if (IsActive && ResultLayout.IsViewVisible)
            {
                UpdateResultLayout(_session);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="plateLayout"></param>
        protected override void OnSampleGroupsChanged(PlateLayout plateLayout)
        {
            base.OnSampleGroupsChanged(plateLayout);

            if (IsActive && ResultLayout.IsViewVisible)
            {
                UpdateResultLayout(_session);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The children are disposed and DisableResultAction is released only when disposing is
            // true and _disposed is still false.
            if (!_disposed)
            {
                if (disposing)
                {
                    DisableResultAction = null;

                    if (ResultLayout != null)
                    {
                        ResultLayout.Dispose();
                    }

                    if (ResultGrid != null)
                    {
                        ResultGrid.Dispose();
                    }
                }
            }
        }

        #endregion

        #region Private

        private void RecalculationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. The timer is stopped and the handler removed so each
            // delayed request fires once. The event is then raised through
            // DispatcherHelper.ExecuteNow, unlike the immediate path, which raises it on the
            // caller's thread.
            _recalculationTimer.Stop();
            _recalculationTimer.Elapsed -= RecalculationTimerElapsed;

            if (RecalculationRequested != null)
            {
                DispatcherHelper.ExecuteNow(() => RecalculationRequested(this, RecalculationType.Partial));
            }
        }

        private void InitializeResultStep()
        {
        }

        private void SetUpViewMode(bool initial = false)
        {
            // IsBusy is set to true here, and AddResultData and ClearRecalculating set it back to
            // false. At most one of the two views is visible at a time, chosen by the current
            // mode.
            IsBusy = true;
            
            ResultGrid.IsViewVisible = ViewMode == ResultViewMode.GridView;
            ResultLayout.IsViewVisible = ViewMode == ResultViewMode.LayoutView;

            if (initial)
            {
                return;
            }

            // Leaving the layout view clears the layout at Background priority. Entering it
            // refreshes the layout and then refills it from the whole collection, also at
            // Background priority.
            if (!(ResultLayout.IsViewVisible) && _lastViewMode == ResultViewMode.LayoutView)
            {
                DispatcherHelper.Execute(() => ResultLayout.ClearResults(true), DispatcherPriority.Background);
            }

            if (ResultLayout.IsViewVisible && _lastViewMode != ResultViewMode.LayoutView)
            {
                UpdateResultLayout(_session);
                DispatcherHelper.Execute(() =>
                                         {
                                             ResultLayout.ClearResults(false);
                                             ResultLayout.AddResults(_results, _session.IsExecuting);
                                             ResultLayout.ThemeChanged();
                                         },
                                         DispatcherPriority.Background);
            }

            // Recorded only on non-initial calls, because the initial call returns earlier.
            _lastViewMode = ViewMode;
        }

        private void UpdateResultLayoutLiveUpdate(Session session, bool updateLayoutResults)
        {
            // Acts only when asked to and when in layout view. The queued callback takes a
            // snapshot of the collection and sets the live-update flag before pushing that
            // snapshot. From then on, AddResults forwards new batches itself.
            if (updateLayoutResults && (ViewMode == ResultViewMode.LayoutView))
            {
                DispatcherHelper.Execute(() =>
                                         {
                                             UpdateResultLayout(session);
                                             var addedResults = _results.ToList();
                                             _readyToDataLiveUpdate = true;
                                             ResultLayout.AddResults(addedResults, _session.IsExecuting);
                                         },
                                         DispatcherPriority.Normal);
            }
        }

        #endregion
    }
}
