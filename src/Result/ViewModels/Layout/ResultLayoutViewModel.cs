/*
 * Keeps a result view's plates or cuvettes in step with a session's plate layout and feeds them
 * measurement results. UpdateLayout builds or reuses one view model per plate, or a single cuvette
 * view model for a cuvette template. AddResults appends incoming results to a flat list and, when
 * a wavelength or iteration selector is shown, to per-wavelength and per-iteration dictionaries,
 * then rebuilds the selectable wavelength and iteration lists. Choosing a wavelength or iteration
 * pushes only that subset to the plates or cuvettes, and the Enable and Disable commands flip
 * IsDisabled on results of the selected wells in a background task, reporting the changed ids
 * through the constructor's callback. Selection-derived flags are re-raised after every change of
 * selection, results or filter.
 */
using DevExpress.Mvvm.Native;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Wavelength = Brimerel.MIP.UI.SessionModule.Result.Models.Wavelength;
using WavelengthType = Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType;
using PlateLayout = Brimerel.MIP.Platform.Domain.PlateLayout;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    using Result = Brimerel.MIP.UI.SessionModule.Result.Models.Result;

    /// <summary>
    /// After UpdateLayout the view holds either plates or cuvettes, not both. The cuvette branch
    /// clears _plates and the grid branch sets Cuvettes to null, so code reading one of them must
    /// first check ShowGrid or PlateTemplate.Type.
    /// </summary>
    public class ResultLayoutViewModel : PlateLayoutViewModelBase
    {
       
        #region Fields

        /// <summary>
        /// Plate view models shown in grid mode. Each one has OnSelectionChanged attached, and it
        /// is detached and disposed when SetOrReplace, the cuvette branch of UpdateLayout or
        /// Dispose removes it.
        /// </summary>
        protected RangeHandlingObservableCollection<ResultPlateViewModel> _plates;
        /// <summary>
        /// Every result added since the last ClearResults, in arrival order. It is the source for
        /// UpdateResults, UpdateAllResults, ApplicationSettingsChanged and the disable logic.
        /// </summary>
        protected List<Result> _results;
        /// <summary>
        /// Receives the ids of results whose IsDisabled changed, together with the new flag. It may
        /// be null, and then no change is reported.
        /// </summary>
        private readonly Action<List<Guid>, bool> _disAction;
        /// <summary>
        /// Results grouped by Wavelength key. It is filled only for batches added while
        /// ShowWavelengthSelection is true.
        /// </summary>
        private readonly IDictionary<Wavelength, List<Result>> _wavelengthResults;
        /// <summary>
        /// Results grouped by iteration number. It is filled only for batches added while
        /// ShowIterationSelection is true.
        /// </summary>
        private readonly IDictionary<int, List<Result>> _iterationResults;
        
        /// <summary>
        /// Backing value of ZoomValue. ZoomValue2 follows it at once for small plates, and for
        /// large plates only after a quiet period.
        /// </summary>
        private double _zoomValue;
        /// <summary>
        /// Monitor used to coalesce ZoomValue2 updates for plates of 384 wells or more.
        /// </summary>
        private readonly object _zoomValueLock = new object();
        
        /// <summary>
        /// Well currently flagged IsExecuting, located from the last result of a running batch. Its
        /// flag is cleared at the start of the next grid AddResults.
        /// </summary>
        private ResultWellViewModel _executingWell;

        #endregion

        #region Constructor
        
        /// <summary>
        /// resultEntity is required, while authorization and disableAction may be null; without
        /// authorization IsExportEnabled keeps its default. Both commands take a ResultDisableType
        /// as their parameter and may run only while the entity exists and is not executing.
        /// Subscribing to the entity's PropertyChanged lets them requery when IsExecuting changes,
        /// and Dispose removes that subscription.
        /// </summary>
        public ResultLayoutViewModel(IResultEntityViewModel resultEntity, PlateTemplate plateTemplate, Action<List<Guid>, bool> disableAction, Guid viewId, IAuthorization authorization, IEventAggregator eventAggregator) : base(viewId)
        {
            if (resultEntity == null)
            {
                throw new ArgumentNullException(nameof(resultEntity));
            }
            
            ResultEntity = resultEntity;   
                
            EventAggregator = eventAggregator;
            DisableCommand = new RelayCommand(x => UpdateResultDisableAsync((ResultDisableType)x, true),  p => CanDisableEnable());
            EnableCommand = new RelayCommand(x => UpdateResultDisableAsync((ResultDisableType)x, false), p => CanDisableEnable());
            // Resetting goes through the ZoomValue setter, so it has no effect while no plate is
            // shown.
            ResetZoomCommand = new RelayCommand(x => ZoomValue = 0);

            _disAction = disableAction;
            PlateTemplate = plateTemplate;

            ResultEntity.PropertyChanged += ResultEntityOnPropertyChanged;
            _results = new List<Result>();
            _wavelengthResults = new Dictionary<Wavelength, List<Result>>();
            _iterationResults = new Dictionary<int, List<Result>>();
            _plates = new RangeHandlingObservableCollection<ResultPlateViewModel>();

            if (authorization != null)
            {
                this.IsExportEnabled = authorization.HasRightsForAny(Activity.ExportResults);
            }
        }

        #endregion

        #region Properties
        
        public RelayCommand DisableCommand { get; private set; }

        public RelayCommand EnableCommand { get; private set; }
        
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// With no plate the new value is dropped and the getter keeps the old one. Below 384 wells
        /// ZoomValue2 is set immediately. Otherwise each set pulses the monitor and starts a task
        /// that waits up to 250 ms on it. A task woken by a later set does nothing, so only the
        /// last of a burst is copied. Example: sets at 0 ms and 100 ms; the first task is pulsed at
        /// 100 ms and skips, and the second times out near 350 ms, then applies the value and
        /// restores the arrow cursor.
        /// </summary>
        public override double ZoomValue
        {
            get => _zoomValue;
            set
            {
                var p = Plates.FirstOrDefault();
                if (p == null)
                {
                    return;
                }

                if (p.Wells.Count < 384)
                {
                    ZoomValue2 = _zoomValue = value;
                    this.OnPropertyChanged(nameof(ZoomValue));
                }
                else
                {
                    _zoomValue = value;
                    this.OnPropertyChanged(nameof(ZoomValue));

                    DispatcherHelper.Execute(() =>
                    {
                        // The wait cursor stays until some task's wait times out and resets it.
                        Mouse.OverrideCursor = Cursors.Wait;
                    });

                    // Wakes any task still waiting from an earlier set so that it skips its
                    // update.
                    lock (_zoomValueLock)
                    {
                        Monitor.PulseAll(_zoomValueLock);
                    }

                    Task.Run(() =>
                    {
                        lock (_zoomValueLock)
                        {
                            // Wait returns false only when 250 ms pass with no pulse, meaning no
                            // newer value arrived in that time.
                            if (!Monitor.Wait(_zoomValueLock, 250))
                            {
                                DispatcherHelper.Execute(() =>
                                {
                                    // Reads _zoomValue at the moment it runs, so the latest value
                                    // is applied even if it changed after this task started.
                                    ZoomValue2 = _zoomValue;

                                    Mouse.OverrideCursor = Cursors.Arrow;
                                });
                            }
                        }});
                }
            }
        }

        public bool IsAggregated
        {
            get => this.Get<bool>(); 
            set => this.Set(value);
        }
        
        public bool IsKinetic
        {
            get => this.Get<bool>();
            set => this.Set(value);
        }
        
        public bool IsMultiWlOrSpectral
        {
            get => this.Get<bool>();
            set => this.Set(value);
        }
        
        public bool IsMultiWavelength
        {
            get => this.Get<bool>();
            set => this.Set(value);
        }
        
        public bool IsSpectral
        {
            get => this.Get<bool>();
            set => this.Set(value);
        }

        /// <summary>
        /// Counts selected items across all plates in grid mode, or selected cuvettes otherwise. It
        /// is true from two selections upward.
        /// </summary>
        public bool IsMultiSelection => ShowGrid ? Plates.SelectMany(p => p.SelectedItems).Count() > 1 : Cuvettes.SelectedCuvettes.Count > 1;
        
        /// <summary>
        /// This flag and the next three are computed on every read, so the code raises their change
        /// notifications itself after selection, result or filter changes. Grid mode casts the
        /// selected wells to ResultWellViewModel, and cuvette mode casts the selected cuvettes to
        /// ResultCuvetteViewModel.
        /// </summary>
        public bool SelectionHasEnabledResults => ShowGrid
            ? Plates.SelectMany(p => p.SelectedWells).Cast<ResultWellViewModel>().Any(w => w.HasEnabledResults)
            : Cuvettes.SelectedCuvettes.Cast<ResultCuvetteViewModel>().Any(c => c.HasEnabledResults);

        public bool SelectionHasDisabledResults => ShowGrid
            ? Plates.SelectMany(p => p.SelectedWells).Cast<ResultWellViewModel>().Any(w => w.HasDisabledResults)
            : Cuvettes.SelectedCuvettes.Cast<ResultCuvetteViewModel>().Any(c => c.HasDisabledResults);
        
        public bool SelectionHasDisabledItems => ShowGrid
            ? Plates.SelectMany(p => p.SelectedWells).Cast<ResultWellViewModel>().Any(w => w.IsDisabled)
            : Cuvettes.SelectedCuvettes.Cast<ResultCuvetteViewModel>().Any(c => c.IsDisabled);

        public bool SelectionHasEnabledItems => ShowGrid
            ? Plates.SelectMany(p => p.SelectedWells).Cast<ResultWellViewModel>().Any(w => !w.IsDisabled)
            : Cuvettes.SelectedCuvettes.Cast<ResultCuvetteViewModel>().Any(c => !c.IsDisabled);

        /// <summary>
        /// Also re-raises the two combined visibility flags, because both depend on this value.
        /// </summary>
        public bool IsViewVisible
        {
            get => this.Get<bool>();
            set
            {
                this.Set(value);
                this.OnPropertyChanged(() => IsWavelengthSelectionAndViewVisible);
                this.OnPropertyChanged(() => IsIterationSelectionAndViewVisible);
            }
        }

        public bool IsExportEnabled
        {
            get => this.Get<bool>(); 
            set => this.Set(value);
        }

        /// <summary>
        /// Read-only view of _plates. Plates are added and removed only through SetOrReplace and
        /// the cuvette branch of UpdateLayout.
        /// </summary>
        public IEnumerable<ResultPlateViewModel> Plates => _plates;

        public IResultEntityViewModel ResultEntity
        {
            get => this.Get<IResultEntityViewModel>();
            private set => this.Set(value);
        }
        
        public PlateLayout PlateLayout {
            get => this.Get<PlateLayout>();
            private set => this.Set(value);
        }
        
        public IEnumerable<Result> Results => _results;
        
        /// <summary>
        /// Maps the template to a size bucket. Cuvettes give Small and unknown plates give Large.
        /// Otherwise by WellCount: below 24 gives XSmall, 24 to 95 Medium, exactly 96 Large, 97 to
        /// 1535 XLarge, and 1536 or more XXLarge. For example a 384-well template gives XLarge. The
        /// count tests cover every integer, so the final Small is reached only when PlateTemplate
        /// is null.
        /// </summary>
        public PlateSize PlateSize {
            get
            {
                if (PlateTemplate != null)
                {
                    if (PlateTemplate.Type == PlateTemplateType.Cuvette)
                    {
                        return PlateSize.Small;
                    }            
                    if (PlateTemplate.Type == PlateTemplateType.UnknownPlate)
                    {
                        return PlateSize.Large;
                    }

                    if (PlateTemplate.WellCount < 24)
                    {
                        return PlateSize.XSmall;
                    }
                    
                    if (PlateTemplate.WellCount >= 24 && PlateTemplate.WellCount < 96)
                    {
                        return PlateSize.Medium;
                    }
                    
                    if (PlateTemplate.WellCount == 96)
                    {
                        return PlateSize.Large;
                    }
                    
                    if (PlateTemplate.WellCount < 1536 && PlateTemplate.WellCount > 96)
                    {
                        return PlateSize.XLarge;
                    }
                    
                    if (PlateTemplate.WellCount >= 1536)
                    {
                        return PlateSize.XXLarge;
                    }
                }
                
                return PlateSize.Small;
            }
        }

        /// <summary>
        /// Set only for a cuvette template during UpdateLayout; the grid branch sets it to null.
        /// </summary>
        public ResultCuvettesViewModel Cuvettes {
            get => this.Get<ResultCuvettesViewModel>();
            protected set => this.Set(value);
        }

        public RelayCommand HideMeCommand { get; private set; }

        /// <summary>
        /// Also raises ShowGrid and PlateSize, since both are derived from the template.
        /// </summary>
        public PlateTemplate PlateTemplate
        {
            get => this.Get<PlateTemplate>();
            set
            {
                this.Set(value);
                this.OnPropertyChanged();
                this.OnPropertyChanged(() => ShowGrid);
                this.OnPropertyChanged(() => PlateSize);
            }
        }

        public ResultType ResultType
        {
            get => this.Get<ResultType>();
            set => this.Set(value);
        }

        public WavelengthType WavelengthType
        {
            get => this.Get<WavelengthType>();
            set => this.Set(value);
        }

        /// <summary>
        /// Rebuilds the wavelength list at once in running mode. Turning the selector on selects
        /// the first wavelength, and turning it off clears the selection and the list. Results
        /// added while it was off were never grouped, so they are missing from the rebuilt list.
        /// </summary>
        public bool ShowWavelengthSelection
        {
            get => this.Get<bool>();
            set
            {
                this.Set(value);
                SetWavelengths(true);
                this.OnPropertyChanged(() => IsWavelengthSelectionAndViewVisible);
            }
        }

        /// <summary>
        /// False while no wavelength exists, so the selector stays hidden for an empty list.
        /// </summary>
        public bool IsWavelengthSelectionAndViewVisible => ShowWavelengthSelection && IsViewVisible && Wavelengths.Any();

        public IEnumerable<WavelengthResultsViewModel> Wavelengths
        {
            get => this.Get<IEnumerable<WavelengthResultsViewModel>>();
            private set
            {
                this.Set(value);
                this.OnPropertyChanged(() => IsWavelengthSelectionAndViewVisible);
            }
        }
        
        /// <summary>
        /// Every set refreshes the displayed results, null included. When the selector is shown the
        /// chosen wavelength's results are pushed; otherwise every stored result is redisplayed.
        /// </summary>
        public WavelengthResultsViewModel SelectedWavelength
        {
            get => this.Get<WavelengthResultsViewModel>();
            set
            {
                BrutalForceSet(value);
                UpdateSelectedWavelengthResults();
            }
        }

        /// <summary>
        /// Same as ShowWavelengthSelection, but for the iteration list.
        /// </summary>
        public bool ShowIterationSelection
        {
            get => this.Get<bool>();
            set
            {
                this.Set(value);
                SetIterations(true);
                this.OnPropertyChanged(() => IsIterationSelectionAndViewVisible);
            }
        }

        /// <summary>
        /// Unlike the wavelength flag, this one does not require any iteration to exist.
        /// </summary>
        public bool IsIterationSelectionAndViewVisible => ShowIterationSelection && IsViewVisible;

        public IEnumerable<IterationResultsViewModel> Iterations
        {
            get => this.Get<IEnumerable<IterationResultsViewModel>>();
            private set => this.Set(value);
        }
        
        /// <summary>
        /// Every set refreshes the displayed results. When the selector is shown the chosen
        /// iteration's results are pushed; otherwise every stored result is redisplayed.
        /// </summary>
        public IterationResultsViewModel SelectedIteration
        {
            get => this.Get<IterationResultsViewModel>();
            set
            {
                BrutalForceSet(value);
                UpdateSelectedIterationResults();
            }
        }

        /// <summary>
        /// Any template type other than Cuvette counts as grid mode. PlateTemplate must be set
        /// before this is read.
        /// </summary>
        public bool ShowGrid => PlateTemplate.Type != PlateTemplateType.Cuvette;

        /// <summary>
        /// True only when the entity's model is a protocol step. A null entity or a model that is
        /// not a step gives false.
        /// </summary>
        public bool HasRawData
        {
            get
            {
                var s = ResultEntity?.GetModel<Step>();
                return s != null && s.IsProtocolStep();
            }
        }
        
        #endregion
        
        #region Public methods
        
        /// <summary>
        /// Rebuilds the plates or cuvettes from the session's layout, whose DefaultPlateTemplate
        /// must be set. Existing view models are reused only while the stored ResultType,
        /// WavelengthType and PlateTemplate still equal the entity's types and the layout's default
        /// template. Otherwise the factories create new ones for the entity's result and wavelength
        /// types. The three keys are written after the rebuild, so the next call compares against
        /// this layout.
        /// </summary>
        public void UpdateLayout(Session session, bool forceNow = false)
        {
            var newPlates = new List<ResultPlateViewModel>();
            // Starts from the template's point count; multipoint result types replace it below
            // with the count for their step.
            var wellDiameterPointCount = session.PlateLayout.DefaultPlateTemplate.WellDiameterPointCount;
            
            // Cuvette case.
            if (session.PlateLayout.DefaultPlateTemplate.Type == PlateTemplateType.Cuvette)
            {
                // Plates from an earlier grid layout are detached and disposed, because a cuvette
                // layout shows no plates.
                _plates.ForEach(p =>
                {
                    p.SelectionChanged -= OnSelectionChanged;
                    p.Dispose();
                });
                
                _plates.Clear();

                // Reuse path: the existing cuvette view model is refilled from the layout's plates
                // instead of being recreated.
                if (Cuvettes != null && 
                    Equals(this.ResultType, ResultEntity.ResultType) &&
                    Equals(WavelengthType, ResultEntity.WavelengthType) &&
                    Equals(PlateTemplate, session.PlateLayout.DefaultPlateTemplate))
                {
                    Cuvettes.CreateCuvettes(session.PlateLayout.Plates);
                }
                else
                {
                    if (Cuvettes != null)
                    {
                        Cuvettes.SelectionChanged -= OnSelectionChanged;
                        Cuvettes.Dispose();
                    }

                    // New cuvette view model for the entity's types, subscribed so that its
                    // selection changes re-raise the selection flags.
                    Cuvettes = ResultCuvettesViewModelFactory.CreateCuvettesViewModel(this, ResultEntity.ResultType, ResultEntity.WavelengthType, ViewId);
                    Cuvettes.CreateCuvettes(session.PlateLayout.Plates);
                    Cuvettes.SelectionChanged += OnSelectionChanged;
                }

                WavelengthType = ResultEntity.WavelengthType;
                this.ResultType = ResultEntity.ResultType;
                PlateTemplate = session.PlateLayout.DefaultPlateTemplate;

                this.OnPropertyChanged(() => ShowGrid);
                return;
            }
            else
            {
                if (session?.Protocol?.ProtocolSteps != null && ResultEntity != null)
                {
                    // Display point count must be updated according to multi-point MW/ST step results after run.
                    // Using the artifical well selection point count for multi-point might result exception when
                    // handling aggregation because this count is set for kinetic and if point count calculated
                    // from the results is smaller than the calculated kinetic aggregations will fail due
                    // to array index is out of bound exceptions
                    if (ResultEntity.ResultType == ResultType.MultipointSingleWavelength ||
                        ResultEntity.ResultType == ResultType.MultipointMultiWavelength)
                    {
                        // The step's point count is looked up in the session by step id.
                        var step = ResultEntity.GetModel<Step>();
                        wellDiameterPointCount = session.GetWellDiameterPointCount(step.Id);
                    }
                }

                // Any cuvette view model is detached and dropped, because grid layouts show
                // plates.
                if (Cuvettes != null)
                {
                    Cuvettes.SelectionChanged -= OnSelectionChanged;
                    Cuvettes.Dispose();
                }
                
                Cuvettes = null;
                
                foreach (var plate in session.PlateLayout.Plates)
                {
                    // Matches an existing plate view model by plate id; SingleOrDefault throws if
                    // two shown plates share that id.
                    var ip = Plates.SingleOrDefault(p => Equals(plate.Id, p.PlateId));
                    // A plate is reused only if it already exists and none of the three keys
                    // changed; it is then updated in place.
                    if (ip != null &&
                        Equals(this.ResultType, ResultEntity.ResultType) &&
                        Equals(WavelengthType, ResultEntity.WavelengthType) &&
                        Equals(PlateTemplate, session.PlateLayout.DefaultPlateTemplate))
                    {
                        UpdatePlate(plate, ip);
                        newPlates.Add(ip);
                    }
                    else
                    {
                        // A new plate maps the domain plate to the layout model and lays its wells
                        // into a WellCountX by WellCountY array. The view model is then built with
                        // the possibly adjusted point count.
                        var modelPlate = ModelMapper.Map<Brimerel.MIP.Platform.Domain.Plate, Brimerel.MIP.UI.SessionModule.Layout.Model.Plate>(plate);
                        var wells = plate.Wells.ToArray(plate.PlateTemplate.WellCountX, plate.PlateTemplate.WellCountY);
                        var p = ResultPlateViewModelFactory.CreatePlateViewModel(this, ResultEntity.ResultType, ResultEntity.WavelengthType, modelPlate, wells, ViewId, plate.PlateTemplate, true, wellDiameterPointCount);
                        // Unsubscribed when SetOrReplace removes the plate or on Dispose.
                        p.SelectionChanged += OnSelectionChanged;
                        newPlates.Add(p);
                    }
                }
            }

            // Stored after the branch so that the reuse checks of the next call compare against
            // this layout.
            WavelengthType = ResultEntity.WavelengthType;
            this.ResultType = ResultEntity.ResultType;
            PlateTemplate = session.PlateLayout.DefaultPlateTemplate;
            
            this.OnPropertyChanged(() => ShowGrid);

            // Plates not in newPlates are disposed and the new ones are appended, while reused
            // plates keep their place.
            SetOrReplace(session.PlateLayout, newPlates);
        }

        /// <summary>
        /// Every shown plate must exist in plateLayout by id, otherwise the dictionary lookup
        /// throws KeyNotFoundException. Duplicate ids in the layout make ToDictionary throw. Layout
        /// plates with no view model are ignored.
        /// </summary>
        public void UpdatePlates(PlateLayout plateLayout)
        {
            if (plateLayout == null)
            {
                throw new ArgumentNullException(nameof(plateLayout));
            }

            var plateDictionary = plateLayout.Plates.ToDictionary(p => p.Id);
            foreach (var resultPlate in Plates)
            {
                var plate = plateDictionary[resultPlate.Plate.Id];
                UpdatePlate(plate, resultPlate);
            }
        }
        
        /// <summary>
        /// Refreshes an existing plate view model in place, and the ids must match. Plate data is
        /// updated before the changed wells.
        /// </summary>
        public void UpdatePlate(Brimerel.MIP.Platform.Domain.Plate plate, ResultPlateViewModel resultPlate)
        {
            if (plate == null)
            {
                throw new ArgumentNullException(nameof(plate));
            }
            
            if (resultPlate == null)
            {
                throw new ArgumentNullException(nameof(resultPlate));
            }
            
            if (resultPlate.PlateId != plate.Id)
            {
                throw new ArgumentException(@"Invalid plate id.", nameof(plate));
            }
            
            resultPlate.UpdatePlate(plate);
            resultPlate.UpdateChangedWells(plate);
        }

        /// <summary>
        /// Empties the flat list and both groupings, swaps the selector lists for empty
        /// collections, then clears what the plates or cuvettes show. notFromDialogs is passed
        /// through to them unchanged. PlateTemplate must be set.
        /// </summary>
        public void ClearResults(bool notFromDialogs = false)
        {
            _results.Clear();
            _wavelengthResults.Clear();
            _iterationResults.Clear();

            Iterations = new System.Collections.ObjectModel.ObservableCollection<IterationResultsViewModel>();
            Wavelengths = new System.Collections.ObjectModel.ObservableCollection<WavelengthResultsViewModel>();
            this.OnPropertyChanged(() => IsWavelengthSelectionAndViewVisible);

            if (PlateTemplate.Type == PlateTemplateType.Cuvette)
            {
                Cuvettes?.ClearResults(notFromDialogs);   
            }
            else
            {
                foreach (var resultPlate in Plates)
                {
                    resultPlate.ClearResults(notFromDialogs);
                }
            }
            
            // Selection flags are re-raised because the selected items may no longer have results.
            this.OnPropertyChanged(() => SelectionHasEnabledResults);
            this.OnPropertyChanged(() => SelectionHasDisabledResults);
            this.OnPropertyChanged(() => SelectionHasEnabledItems);
            this.OnPropertyChanged(() => SelectionHasDisabledItems);
        }

        /// <summary>
        /// Null or empty input returns without any notification. The input is used as a list, or
        /// copied into one, so that later passes see the same items. Grouping into the wavelength
        /// and iteration dictionaries happens only for the selector that is shown. simple is true
        /// only when neither selector is shown, and it is passed to the plates or cuvettes.
        /// </summary>
        public void AddResults(IEnumerable<Result> results, bool isRunning = true)
        {
            if (results == null)
            {
                return;
            }

            var re = results.Count();
            if (re == 0)
            {
                return;
            }
            
            var enumerable = results as IList<Result> ?? results.ToList();
            var simple = !ShowIterationSelection && !ShowWavelengthSelection;

            if (ShowWavelengthSelection)
            {
                // The key combines the current WavelengthType with each result's GetExWavelength
                // and GetEmWavelength values; results with a known key are appended to that key's
                // list.
                foreach (var wavelengthResults in enumerable.GroupBy(r => new Wavelength(WavelengthType, r.GetExWavelength(), r.GetEmWavelength())))
                {
                    if (_wavelengthResults.ContainsKey(wavelengthResults.Key))
                    {
                        _wavelengthResults[wavelengthResults.Key].AddRange(wavelengthResults);
                    }
                    else
                    {
                        _wavelengthResults.Add(wavelengthResults.Key, wavelengthResults.ToList());
                    }
                }
            }
            
            if (ShowIterationSelection)
            {
                foreach (var iterationResults in enumerable.GroupBy(r => r.Iteration))
                {
                    if (_iterationResults.ContainsKey(iterationResults.Key))
                    {
                        _iterationResults[iterationResults.Key].AddRange(iterationResults);
                    }
                    else
                    {
                        _iterationResults.Add(iterationResults.Key, iterationResults.ToList());
                    }
                }
            }

            if (PlateTemplate.Type == PlateTemplateType.Cuvette)
            {
                Cuvettes.AddResults(enumerable, simple);
            }
            else
            {
                // The previous executing well is cleared first. When isRunning is false no new one
                // is set, so no well stays flagged.
                if (_executingWell != null)
                {
                    _executingWell.IsExecuting = false;
                }
                
                if (isRunning)
                {
                    // The executing well comes from the last result of the batch: its plate id and
                    // coordinate locate the well. The coordinate must be present on that plate, or
                    // the dictionary lookup throws KeyNotFoundException.
                    var lastResult = enumerable.Last();
                    if (lastResult.PlateId != default(Guid) && lastResult.WellCoordinate != null)
                    {
                        var p = Plates.SingleOrDefault(x => x.PlateId == lastResult.PlateId);
                        if (p != null)
                        {
                            var coordinateWellDix = p.Wells.ToDictionary(w => w.GetCoordinates());
                            _executingWell = coordinateWellDix[lastResult.WellCoordinate] as ResultWellViewModel;
                            _executingWell.IsExecuting = true;
                        }
                    }
                }
                
                // Results go to each plate by plate id. Results for plates that are not shown are
                // still kept in _results but are not displayed.
                foreach (var plateResults in enumerable.GroupBy(x => x.PlateId))
                {
                    var plate = Plates.FirstOrDefault(x => x.Plate.Id == plateResults.Key);
                    if (plate != null)
                    {
                        plate.AddResults(plateResults, simple);
                    }  
                }
            }
           
            // Stored after dispatching, so that later rebuilds and disable actions include this
            // batch.
            _results.AddRange(enumerable);

            // While running, the highest iteration in this batch is selected. For example a batch
            // with iterations 3 and 4 selects 4. enumerable is non-empty here because empty input
            // returned earlier.
            var iterationToBeSelected = isRunning && enumerable.Count > 0 ? enumerable.Max(x => x.Iteration) : (int?)null;

            // Iterations are rebuilt before wavelengths. Each rebuild sets its selection, and that
            // setter pushes the matching results to the plates or cuvettes.
            SetIterations(isRunning, iterationToBeSelected); 
            SetWavelengths(isRunning);
            
            this.OnPropertyChanged(() => SelectionHasEnabledResults);
            this.OnPropertyChanged(() => SelectionHasDisabledResults);
            this.OnPropertyChanged(() => SelectionHasEnabledItems);
            this.OnPropertyChanged(() => SelectionHasDisabledItems);
        }

        /// <summary>
        /// Asks each well or cuvette to re-raise its sample colour. In cuvette mode nothing happens
        /// until a cuvette view model exists.
        /// </summary>
        internal void ThemeChanged()
        {
            if (ShowGrid)
            {
                Plates.SelectMany(p => p.Wells).ForEach(w => w.NotifySampleColor());
            }
            else
            {
                if (Cuvettes != null)
                {
                    Cuvettes.Cuvettes.ForEach(c => c.NotifySampleColor());
                }
            }
        }

        /// <summary>
        /// Passes the new settings to the plates or cuvettes, then clears and re-adds the results
        /// so they are redisplayed. A visible view replays its own _results, and a hidden one takes
        /// the entity's results. In cuvette mode with no cuvette view model it returns before
        /// touching results.
        /// </summary>
        internal void ApplicationSettingsChanged(ApplicationSettings appSettings, bool isRunning = true)
        {
            if (ShowGrid)
            {
                Plates.ForEach(p => p.ApplicationSettingsChanged(appSettings));
            }
            else
            {
                if (Cuvettes == null)
                {
                    return;
                }
                
                Cuvettes.ApplicationSettingsChanged(appSettings);
            }
            
            // ToArray copies first because ClearResults empties _results; without the copy the
            // replay would add nothing.
            var results = IsViewVisible ? _results.ToArray() : ResultEntity.Results.ToArray();

            ClearResults();
            AddResults(results, isRunning);
        }
        
        #endregion

        #region Protected methods

        /// <summary>
        /// When disposing for the first time, detaches from every plate, the cuvettes and the
        /// entity, and disposes the plate, selector and cuvette view models.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var p in Plates)
                    {
                        p.SelectionChanged -= OnSelectionChanged;
                        p.Dispose();
                    }

                    if (Wavelengths != null)
                    {
                        Wavelengths.ForEach(w => w.Dispose());
                    }

                    if (Iterations != null)
                    {
                        Iterations.ForEach(i => i.Dispose());
                    }

                    if (Cuvettes != null)
                    {
                        Cuvettes.SelectionChanged -= OnSelectionChanged;
                        Cuvettes.Dispose();
                    }

                    if (ResultEntity != null)
                    {
                        ResultEntity.PropertyChanged -= ResultEntityOnPropertyChanged;
                    }
                }
            }
        }
        
        /// <summary>
        /// Plates shown but missing from the new list are detached, disposed and removed. New
        /// plates not yet shown are appended in PlateNumber order, and plates in both keep their
        /// position. For example, shown {A, B} and new {B, C}: A is disposed, C is appended, B
        /// stays. The ToList before removal is needed because removing from _plates while Except
        /// still enumerates it would throw.
        /// </summary>
        protected void SetOrReplace(PlateLayout layout, IEnumerable<ResultPlateViewModel> plates)
        {
            PlateLayout = layout;
            
            var enumerable = plates as IList<ResultPlateViewModel> ?? plates.ToList();
            _plates.Except(enumerable).ToList().ForEach(p =>
            {
                p.SelectionChanged -= OnSelectionChanged;
                p.Dispose();
                _plates.Remove(p);
            });
            enumerable.Except(_plates).OrderBy(p => p.PlateNumber).ToList().ForEach(_plates.Add);
        }

        /// <summary>
        /// Turns the selected wells with content, or the selected cuvettes with content, into plate
        /// id and coordinate pairs, then finds the stored results at those positions. ResultData
        /// changes only those results. Sample and Replicate widen the change to every stored result
        /// sharing a SampleId or ReplicaId with them, on any plate. Kinetic and WaveLength throw
        /// ArgumentException. For example, disabling Sample for one selected well whose result has
        /// sample S disables every result of S, including results in wells that are not selected.
        /// </summary>
        protected void UpdateResultDisable(ResultDisableType type, bool disable)
        {
            var selectedPlateIdAndWellsTuples = ShowGrid
                    ? Plates.Select(p => new Tuple<Guid, IList<Brimerel.MIP.UI.SessionModule.ViewModels.WellViewModel>>(p.PlateId, p.SelectedWells.Where(w => w.HasContent).ToList()))
                    : Cuvettes.SelectedCuvettes.Where(c => c.HasContent).Select(c => new Tuple<Guid, IList<Brimerel.MIP.UI.SessionModule.ViewModels.WellViewModel>>(c.PlateId, new List<Brimerel.MIP.UI.SessionModule.ViewModels.WellViewModel> {c}));
                var selectedPlateIdAndWellCoordinates = selectedPlateIdAndWellsTuples.SelectMany(t => t.Item2.Select(l => new Tuple<Guid, WellCoordinate>(t.Item1, new WellCoordinate(l.Well.WellLocationX, l.Well.WellLocationY))));
                // A result matches only when both its plate id and its coordinate equal a selected
                // pair.
                var results = Results.Where(x => selectedPlateIdAndWellCoordinates.Any(y => y.Item1.Equals(x.PlateId) && y.Item2.Equals(x.WellCoordinate)));
                // The key joins the coordinate and the plate id text with a hyphen. Every group is
                // walked in full, so every matched result is changed.
                var resultsGroupedByWellCoordinates = results.GroupBy(r => string.Join("-", r.WellCoordinate, r.PlateId)).ToList();
                var changedResults = new List<Guid>();
            
                if (type == ResultDisableType.ResultData)
                {
                    foreach (var group in resultsGroupedByWellCoordinates)
                    {
                        foreach (var r in group)
                        {
                            r.IsDisabled = disable;
                            changedResults.Add(r.Id);
                        }
                    }
                }

                if (type == ResultDisableType.Kinetic)
                {
                    throw new ArgumentException("Kinetic result disabling cannot be done in result layout.", nameof(type));
                }          
                
                if (type == ResultDisableType.WaveLength)
                {
                    throw new ArgumentException("Wavelength cannot be disabled or enabled in result layout.", nameof(type));
                }          

                if (type == ResultDisableType.Sample)
                {
                    // Groups all stored results by SampleId, not just the selected ones; this is
                    // what spreads the change to the rest of each sample.
                    var dix = Results.GroupBy(r => r.SampleId).ToDictionary(g => g.Key, g => g.ToList());
                    foreach (var sampleId in results.Select(r => r.SampleId).Distinct().ToList())
                    {
                        if (dix.ContainsKey(sampleId))
                        {
                            foreach (var r in dix[sampleId])
                            {
                                r.IsDisabled = disable;
                                changedResults.Add(r.Id);
                            } 
                        }
                    }
                }

                if (type == ResultDisableType.Replicate)
                {
                    // Same widening as for samples, keyed by ReplicaId.
                    var dix = Results.GroupBy(r => r.ReplicaId).ToDictionary(g => g.Key, g => g.ToList());
                    foreach (var replicaId in results.Select(r => r.ReplicaId).Distinct().ToList())
                    {
                        if (dix.ContainsKey(replicaId))
                        {
                            foreach (var r in dix[replicaId])
                            {
                                r.IsDisabled = disable;
                                changedResults.Add(r.Id);
                            }
                        }
                    }
                }

                // Called once with all changed ids, which may be an empty list when no selected
                // well had results. Through the commands, this runs on the thread-pool thread used
                // by UpdateResultDisableAsync.
                if (_disAction != null)
                {
                    _disAction.Invoke(changedResults, disable);
                }
        }
        
        #endregion
        
        #region Private methods
        
        /// <summary>
        /// Both commands are blocked while the entity is absent or executing.
        /// </summary>
        private bool CanDisableEnable()
        {
            return ResultEntity != null && !ResultEntity.IsExecuting;
        }
        
        /// <summary>
        /// Redraws every plate or the cuvettes from _results, then rebuilds both selectors. A plate
        /// that has no results in _results is not cleared and keeps what it showed.
        /// </summary>
        private void UpdateResults(bool isRunning = true)
        {
            var simple = !ShowIterationSelection && !ShowWavelengthSelection;

            if (PlateTemplate.Type == PlateTemplateType.Cuvette)
            {
                if (Cuvettes != null)
                {
                    Cuvettes.ClearResults();
                    Cuvettes.AddResults(_results, simple);
                }
            }
            else
            {
                foreach (var plateResults in _results.GroupBy(x => x.PlateId))
                {
                    var plate = Plates.FirstOrDefault(x => x.Plate.Id == plateResults.Key);
                    if (plate != null)
                    {
                        plate.ClearResults();
                        plate.AddResults(plateResults, simple);
                    }  
                }
            }
            
            SetIterations(isRunning); 
            SetWavelengths(isRunning);
             
            this.OnPropertyChanged(() => SelectionHasEnabledResults);
            this.OnPropertyChanged(() => SelectionHasDisabledResults);
            this.OnPropertyChanged(() => SelectionHasEnabledItems);
            this.OnPropertyChanged(() => SelectionHasDisabledItems);
            this.OnPropertyChanged(() => HasRawData);
        }

        /// <summary>
        /// Selection events from plates or cuvettes re-raise the multi-selection flag and the four
        /// flags derived from the selection.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {  
            this.OnPropertyChanged(() => IsMultiSelection);
            this.OnPropertyChanged(() => SelectionHasEnabledResults);
            this.OnPropertyChanged(() => SelectionHasDisabledResults);
            this.OnPropertyChanged(() => SelectionHasEnabledItems);
            this.OnPropertyChanged(() => SelectionHasDisabledItems);
        }
        
        /// <summary>
        /// Marks the entity busy, sleeps 10 ms on the calling thread, then runs the disable work on
        /// the thread pool and clears busy once it completes. Being async void, it returns control
        /// to the command at the first await.
        /// </summary>
        private async void UpdateResultDisableAsync(ResultDisableType type, bool disable)
        {
            ResultEntity.IsBusy = true;
            Thread.Sleep(10);
            await Task.Run(() => UpdateResultDisable(type, disable));
            ResultEntity.IsBusy = false;
        }

        /// <summary>
        /// With the selector hidden, it clears any selection and swaps in an empty list only when
        /// the list is null or not empty. Otherwise it builds one view model per stored wavelength,
        /// ordered by Wavelength.Value. In running mode the first is selected. Otherwise the
        /// previous selection is found again by Equals, and a previous selection with no equal
        /// leaves null. With no previous selection the first is taken.
        /// </summary>
        private void SetWavelengths(bool isRunning)
        {
            if (!ShowWavelengthSelection)
            {
                if (SelectedWavelength != null)
                {
                    SelectedWavelength = null;
                }
                if (Wavelengths == null || Wavelengths.Any())
                {
                    Wavelengths = new System.Collections.ObjectModel.ObservableCollection<WavelengthResultsViewModel>();
                }                
                this.OnPropertyChanged(() => IsWavelengthSelectionAndViewVisible);
                return;
            }
            Wavelengths = _wavelengthResults.Select(g => new WavelengthResultsViewModel(g.Key, g.Value, ViewId)).OrderBy(i => i.Wavelength.Value).ToObservable();

            if (isRunning)
            {
                SelectedWavelength = Wavelengths.FirstOrDefault();
            }
            else
            {
                SelectedWavelength = SelectedWavelength != null ? Wavelengths.SingleOrDefault(i => Equals(SelectedWavelength, i)) : Wavelengths.FirstOrDefault();
            }
            
            this.OnPropertyChanged(() => IsWavelengthSelectionAndViewVisible);
        }
        
        /// <summary>
        /// Follows the same pattern, ordered by iteration number. In running mode it selects
        /// iterationToBeSelected, or null if that iteration is absent, and the last iteration when
        /// none is given. Otherwise it tries the requested number, then the previously selected
        /// number, then -1, and falls back to the first iteration. Example: iterations 1 to 5, not
        /// running, previous 3 and no request: 3 is reselected, or 1 if 3 is gone.
        /// </summary>
        private void SetIterations(bool isRunning, int? iterationToBeSelected = null)
        {
            if (!ShowIterationSelection)
            {
                if (SelectedIteration != null)
                {
                    SelectedIteration = null;
                }
                if (Iterations == null || Iterations.Any())
                {
                    Iterations = new System.Collections.ObjectModel.ObservableCollection<IterationResultsViewModel>();
                }
                return;
            }
            Iterations = _iterationResults.Select(g => new IterationResultsViewModel(g.Key, g.Value, ViewId)).OrderBy(i => i.Iteration).ToObservable();

            if (isRunning)
            {
                IterationResultsViewModel selectedIterationNumber = null;
                selectedIterationNumber = iterationToBeSelected.HasValue ? Iterations.FirstOrDefault(x => x.Iteration == iterationToBeSelected.GetValueOrDefault()) : Iterations.LastOrDefault();
                SelectedIteration = selectedIterationNumber;
                return;
            }
            var iterationNumber = iterationToBeSelected.HasValue ? iterationToBeSelected.Value : SelectedIteration != null ? SelectedIteration.Iteration : -1;            
            var ifi = Iterations.FirstOrDefault(i => Equals(iterationNumber, i.Iteration));
            SelectedIteration = ifi ?? Iterations.FirstOrDefault();
        }
        
        /// <summary>
        /// Pushes the chosen wavelength to the plates that implement
        /// IMultiWavelengthResultViewModel, or to the cuvettes if they do. With the selector
        /// hidden, every stored result is redisplayed instead.
        /// </summary>
        private void UpdateSelectedWavelengthResults()
        {
            if (!ShowWavelengthSelection)
            {
                UpdateAllResults();
            }
            else
            {
                if (ShowGrid)
                {
                    Plates.OfType<IMultiWavelengthResultViewModel>().ForEach(p => p.UpdateSelectedWavelengthResults(SelectedWavelength));
                }
                else
                {
                    if (Cuvettes is IMultiWavelengthResultViewModel m)
                    {
                        m.UpdateSelectedWavelengthResults(SelectedWavelength);   
                    }
                }
                this.OnPropertyChanged(() => SelectionHasEnabledResults);
                this.OnPropertyChanged(() => SelectionHasDisabledResults);
                this.OnPropertyChanged(() => SelectionHasEnabledItems);
                this.OnPropertyChanged(() => SelectionHasDisabledItems);
            }
        }
        
        /// <summary>
        /// Pushes the chosen iteration to the plates that implement IKineticResultViewModel, or to
        /// the cuvettes if they do. With the selector hidden, every stored result is redisplayed
        /// instead.
        /// </summary>
        private void UpdateSelectedIterationResults()
        {
            if (!ShowIterationSelection)
            {
                UpdateAllResults();
            }
            else
            {
                if (ShowGrid)
                {
                    Plates.OfType<IKineticResultViewModel>().ForEach(p => p.UpdateSelectedIteration(SelectedIteration));
                }
                else
                {
                    if (Cuvettes is IKineticResultViewModel m)
                    {
                        m.UpdateSelectedIteration(SelectedIteration);   
                    }
                }
                this.OnPropertyChanged(() => SelectionHasEnabledResults);
                this.OnPropertyChanged(() => SelectionHasDisabledResults);
                this.OnPropertyChanged(() => SelectionHasEnabledItems);
                this.OnPropertyChanged(() => SelectionHasDisabledItems);
            }
        }
        
        /// <summary>
        /// Clears every plate and refills it from the results grouped by plate id, so a plate with
        /// no results ends empty. The flag passed to ClearResults is true while the view is hidden.
        /// The cuvettes receive the whole list.
        /// </summary>
        private void UpdateAllResults()
        {
            var resultDix = Results.GroupBy(r => r.PlateId).ToDictionary(g => g.Key);

            if (ShowGrid)
            {
                Plates.ForEach(p =>
                {
                    p.ClearResults(!IsViewVisible);
                    if (resultDix.ContainsKey(p.PlateId))
                    {
                        p.AddResults(resultDix[p.PlateId]);
                    }
                });
            }
            else
            {
                if (Cuvettes != null)
                {
                    Cuvettes.ClearResults(!IsViewVisible);
                    Cuvettes.AddResults(_results);   
                }
            }
                
            this.OnPropertyChanged(() => SelectionHasEnabledResults);
            this.OnPropertyChanged(() => SelectionHasDisabledResults);
            this.OnPropertyChanged(() => SelectionHasEnabledItems);
            this.OnPropertyChanged(() => SelectionHasDisabledItems);
        }
        
        /// <summary>
        /// Only IsExecuting changes matter here, since CanDisableEnable is the only code that reads
        /// that property.
        /// </summary>
        private void ResultEntityOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IResultEntityViewModel.IsExecuting))
            {
                DisableCommand.RaiseCanExecuteChanged();
                EnableCommand.RaiseCanExecuteChanged();
            }
        }
        
        #endregion
    }
}
