/*
 * Collects what the user wants to pipette (sample type, a name prefix or a list of names,
 * concentration settings, replicate layout and sample groups) and writes it into the selected
 * plate wells or cuvettes through the layout manager. Each AddPipetContent overload validates the
 * settings and walks the selection rectangles in order. For each rectangle it derives one name and
 * one concentration and adds one sample, then records the layout state from before and after as a
 * single undo package together with a UI refresh action. Per-type counters produce generated names
 * of prefix plus a four-digit number. They are reset when the prefix changes and when pipetting
 * starts. Validation errors are computed on demand by GetErrorsList and announced through
 * ErrorsChanged, which is raised for every PropertyChanged of this object.
 */
namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;

    using Microsoft.Practices.Prism.Events;

    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
    using Brimerel.MIP.UI.SessionModule.Layout.Utilities;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using WellSelectionMode = Brimerel.MIP.UI.SessionModule.Layout.ViewModels.SelectionMode;

    /// <summary>
    /// Exposes validation through INotifyDataErrorInfo. GetErrors and HasErrors both rebuild the
    /// error list from current state on each call, so no error state is cached.
    /// </summary>
    public class PipetContentViewModel : PlateLayoutViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// A generated name is the prefix plus at least four digits, so the prefix limit leaves
        /// room for them within SampleNameMaxLength.
        /// </summary>
        internal const int SampleNamePrefixMaxLength = 96;
        /// <summary>
        /// Upper bound for any final sample name: 96 + 4 = 100. A 96-character prefix with counter
        /// 1 yields exactly 100 characters. A counter above 9999 formats with five digits, the name
        /// exceeds the limit, and GetSampleName returns null.
        /// </summary>
        internal const int SampleNameMaxLength = SampleNamePrefixMaxLength + 4;

        /// <summary>
        /// Next number to try for generated Control, Unknown (Sample) and Standard names.
        /// GetNextSampleName reads it and leaves it one past the number it used.
        /// </summary>
        protected int _ctrNumber;
        protected int _unkNumber;
        protected int _stdNumber;
        /// <summary>
        /// Owned replicate settings. The constructor subscribes to its PropertyChanged and Dispose
        /// unsubscribes and disposes it.
        /// </summary>
        protected ReplicatesViewModel _replicates;
        private readonly ICommand _setSampleTypeCommand;
        private readonly ILayoutManager _layoutManager;
        /// <summary>
        /// Receives one undo package per pipetting operation.
        /// </summary>
        private readonly UiUndoManager _undoManager;
        private SampleType _sampleType;
        /// <summary>
        /// Prefix for generated names. SetSampleType writes this field directly, so a type change
        /// does not reset counters through the SampleName setter.
        /// </summary>
        private string _sampleName;
        /// <summary>
        /// Raw multi-line text the user typed. Individual names are parsed out by
        /// GetUserDefinedSampleNames.
        /// </summary>
        private string _sampleNames;
        private bool _autoGenerateSampleName;
        private ContentCalculationViewModel _contentCalculation;
        private SampleGroupsViewModel _sampleGroups;
        private PlateLayoutViewModel _plateLayout;

        /// <summary>
        /// Leaves all collaborators null and the counters at zero, and attaches no event handlers.
        /// Only the state-copy and property members are usable on such an instance.
        /// </summary>
        public PipetContentViewModel()
            : base(Guid.Empty)
        {
        }

        /// <summary>
        /// Argument checks run before any field is assigned, so a null argument leaves nothing
        /// half-subscribed.
        /// </summary>
        public PipetContentViewModel(IEventAggregator eventAggregator, ILayoutManager layoutManager, UiUndoManager undoManager, Guid viewId, PlateLayoutViewModel plateLayout)
            : base(viewId)
        {
            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }

            if (undoManager == null)
            {
                throw new ArgumentNullException("undoManager");
            }

            if (plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            this._unkNumber = 1;
            this._ctrNumber = 1;
            this._stdNumber = 1;
            this._plateLayout = plateLayout;
            this._layoutManager = layoutManager;
            this._undoManager = undoManager;

            this._setSampleTypeCommand = new RelayCommand(this.SetSampleType);

            // The template's X count is columns and its Y count is rows. ReplicatesViewModel takes
            // them in column, row order.
            int plateRowCount = layoutManager.CurrentTemplate.WellCountY;
            int plateColumnCount = layoutManager.CurrentTemplate.WellCountX;

            this._replicates = new ReplicatesViewModel(plateColumnCount, plateRowCount, viewId, this, plateLayout);
            // Replicates must be created before SetSampleType runs below, because the Blank branch
            // sets its well counts and flags only when it is non-null.
            this._replicates.UpdatePlateTemplate(layoutManager.CurrentTemplate, true);

            this._contentCalculation = new ContentCalculationViewModel(viewId);
            this._sampleGroups = new SampleGroupsViewModel(eventAggregator, layoutManager, undoManager, viewId);

            // SampleTypes is created before the type is set so that NotifySampleColors can reach
            // it. If _sampleType already equals Blank, SetSampleType returns at once and applies
            // no Blank defaults.
            this.SampleTypes = new UserControls.SampleTypes();
            this.SetSampleType(SampleType.Blank);

            // Set on the field rather than through the setter, so no change notification is raised
            // for it here.
            this._autoGenerateSampleName = true;

            // Attached after the initial setup, so the setup steps above raise no ErrorsChanged.
            // From here on every property change re-announces errors under the same property name.
            this.PropertyChanged += this.OnPropertyChanged;

            // These two handlers keep GridReplicatesVisible and ListReplicatesVisible current when
            // UseReplicates or ShowGrid change elsewhere.
            this._replicates.PropertyChanged += Replicates_PropertyChanged;
            this._plateLayout.PropertyChanged += PlateLayout_PropertyChanged;
        }

        /// <summary>
        /// Gets a value indicating whether any error or warning has current.
        /// </summary>
        public bool HasErrors
        {
            // Runs the full validation for both SampleName and SampleNames each time it is read.
            get { return this.GetErrorsList(null).Any(); }
        }

        public SampleType SampleType
        {
            get { return this._sampleType; }
            // Routes through SetSampleType so that every type change applies the per-type defaults
            // and notifications.
            set { this.SetSampleType(value); }
        }

        public UserControls.SampleTypes SampleTypes
        {
            get { return Get<UserControls.SampleTypes>(); }
            private set { Set(value); }
        }

        public Color SampleColor
        {
            // Derived from SampleType. SetSampleType and NotifySampleColors raise its change
            // notification.
            get { return WellViewModel.GetSampleColor(this.SampleType); }
        }

        public Color LightSampleColor
        {
            get { return this.SampleType.GetLightSampleColor(ThemeObject.DefaultInstance.Theme); }
        }

        public bool AutoGenerateSampleName
        {
            get { return this._autoGenerateSampleName; }
            set
            {
                if (object.Equals(this._autoGenerateSampleName, value))
                {
                    return;
                }

                this._autoGenerateSampleName = value;

                this.OnPropertyChanged();
                this.OnPropertyChanged(() => this.UserDefinesSampleNames);

                // GetErrorsList validates SampleName only in auto mode and SampleNames only in
                // user mode, so switching modes changes the errors of both.
                this.NotifyErrorChanged(PropertyHelper.GetPropertyName(() => this.SampleName));
                this.NotifyErrorChanged(PropertyHelper.GetPropertyName(() => this.SampleNames));
                OnPropertyChanged(() => HasErrors);
            }
        }

        public bool UserDefinesSampleNames
        {
            get { return !this.AutoGenerateSampleName; }
        }

        public ReplicatesViewModel Replicates
        {
            get { return this._replicates; }
            // Replaces the reference without an equality check and raises PropertyChanged every
            // time.
            set
            {
                this._replicates = value;
                this.OnPropertyChanged();
            }
        }

        public ContentCalculationViewModel ContentCalculation
        {
            get { return this._contentCalculation; }

            set
            {
                this._contentCalculation = value;
                this.OnPropertyChanged();
            }
        }

        public SampleGroupsViewModel SampleGroups
        {
            get { return this._sampleGroups; }
            set
            {
                this._sampleGroups = value;
                this.OnPropertyChanged();
            }
        }

        public bool SampleNamesVisible
        {
            // Blanks are always auto-named from their sample groups, so the name inputs are hidden
            // for them.
            get { return this.SampleType != SampleType.Blank; }
        }

        public bool ReplicatesVisible
        {
            get { return this.SampleType != SampleType.Blank; }
        }

        public bool GridReplicatesVisible
        {
            // Depends on the sample type, the replicate flag and the plate layout's grid mode.
            // Each of those sources re-notifies this property.
            get { return this.ReplicatesVisible && this.Replicates.UseReplicates && this._plateLayout.ShowGrid; }
        }

        public bool ListReplicatesVisible
        {
            get { return this.ReplicatesVisible && this.Replicates.UseReplicates && !this._plateLayout.ShowGrid; }
        }

        public bool SpecificBlankVisible
        {
            get { return this.SampleType != SampleType.Blank; }
        }

        /// <summary>
        /// Only Sample (unknown) types carry a dilution, which matches AddPipetContent passing 0
        /// for any other type.
        /// </summary>
        public bool DilutionVisible
        {
            get { return this.SampleType == SampleType.Sample; }
        }

        /// <summary>
        /// Only standards show a concentration input. ValidatePipetteContent checks concentration
        /// errors only for Standard.
        /// </summary>
        public bool ConcentrationVisible
        {
            get { return this.SampleType == SampleType.Standard; }
        }

        #region Commands

        public ICommand SetSampleTypeCommand
        {
            get { return this._setSampleTypeCommand; }
        }

        #endregion

        public string SampleName
        {
            get { return this._sampleName; }
            // A new prefix starts a new numbering. Resetting the current type's counter makes the
            // next generated name end in 0001, unless that name is already in use.
            set
            {
                if (object.Equals(this._sampleName, value))
                {
                    return;
                }

                this._sampleName = value;

                switch (this.SampleType)
                {
                    case SampleType.Control:
                        this._ctrNumber = 1;
                        break;
                    case SampleType.Standard:
                        this._stdNumber = 1;
                        break;
                    case SampleType.Sample:
                        this._unkNumber = 1;
                        break;
                    default:
                        // Blanks have no number.
                        break;
                }

                this.OnPropertyChanged();
                OnPropertyChanged(() => HasErrors);
            }
        }

        public string SampleNames
        {
            get { return this._sampleNames; }
            // SampleNameCount is parsed from this text, so it is re-notified with every change.
            set
            {
                if (object.Equals(this._sampleNames, value))
                {
                    return;
                }

                this._sampleNames = value;
                this.OnPropertyChanged();
                OnPropertyChanged(() => HasErrors);

                this.OnPropertyChanged(() => this.SampleNameCount);
            }
        }

        public int SampleNameCount
        {
            // Counts the parsed non-blank lines, not the raw lines. For "A", "", "B" this gives 2.
            get { return this.GetUserDefinedSampleNames().Count; }
        }

        #region INotifyDataErrorInfo implementation

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire object.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve errors for, or null.</param>
        /// <returns>
        /// Enumerable collection containing the validation errors.
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            return this.GetErrorsList(propertyName);
        }

        #endregion

        /// <summary>
        /// Pipettes into plate wells. Each selection rectangle becomes one sample spanning the
        /// rectangle's wells, or all but one well when a specific blank is used. The loop stops at
        /// the first rectangle that cannot get a name or a concentration, and the samples already
        /// added are kept.
        /// </summary>
        public void AddPipetContent(PlateViewModel plate)
        {
            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            // Nothing happens unless the plate's SelectionMode is None and at least one well is
            // selected.
            if (plate.SelectionMode == WellSelectionMode.None && plate.SelectedWells != null && (plate.SelectedWells.Count > 0))
            {
                // ValidatePipetteContent has already shown its own message. The selection is still
                // cleared so the failed attempt leaves no pending selection.
                if (!this.ValidatePipetteContent())
                {
                    plate.ClearSelectionWithoutNotifying();
                    return;
                }

                // Collects concentration problems found during the loop. They are shown together
                // after the undo step is recorded.
                List<string> errors = new List<string>();

                var selectionRectangles = plate.GetSelectionRectangles();

                // Values and names are read once so that every rectangle indexes the same
                // snapshot. sampleNames stays null in auto mode, where GetSampleName ignores it.
                var values = this.ContentCalculation.GetUserDefinedValues();
                string unit = this.ContentCalculation.UseConcentrations ? this.ContentCalculation.Unit : string.Empty;
                var sampleNames = this.UserDefinesSampleNames ? this.GetUserDefinedSampleNames() : null;

                int count = 0;
                // Only the Sample type carries a dilution. Every other type is stored with 0.
                decimal diution = this.SampleType == SampleType.Sample ? this.ContentCalculation.Dilution : 0;
                Guid plateId = plate.Plate.Id;

                // Carries the previous rectangle's concentration forward so that a series can
                // compute each value from the one before it.
                decimal? previous = null;

                // Snapshot taken before any sample is added. It becomes the undo side of the state
                // change action.
                LayoutManagerState state = this._layoutManager.GetState();
                List<WellViewModel> changedWellVms = new List<WellViewModel>();

                // Numbering restarts at 1 for each pipetting, and GetNextSampleName skips taken
                // names. With prefix S and samples S0001 and S0002 already present, the first
                // rectangle gets S0003 and the counter moves to 4.
                this.ResetSampleTypeNumber();

                foreach (Rectangle selectionRectangle in selectionRectangles)
                {
                    var selectedWellsVm = plate.GetItems(selectionRectangle);
                    // Wells are recorded for refresh before the name check, so the rectangle that
                    // stops the loop is still redrawn.
                    changedWellVms.AddRange(selectedWellsVm.Cast<WellViewModel>());

                    // Names are 1-based here. Rectangle index count 0 takes the first user-defined
                    // name.
                    string sampleName = this.GetSampleName(count + 1, sampleNames);
                    // GetSampleName returns null when the list is exhausted, a name is too long or
                    // empty, or a user name already exists. The remaining rectangles are then not
                    // pipetted.
                    if (sampleName == null)
                    {
                        // No name defined; cannot add the sample
                        break;
                    }

                    // Get the concentration for current sample
                    previous = this.GetConcentrationValue(count, values, errors, previous);

                    // GetConcentrationValue returns null without an error when concentrations are
                    // off, so the stop applies only when they are on.
                    if (this.ContentCalculation.UseConcentrations && !previous.HasValue)
                    {
                        // Could not calculate the concentration value; cannot add the sample
                        break;
                    }

                    var groups = this.SampleGroups.GetSelectedSampleGroups();

                    // When a specific blank is used, both corners are shifted so that the sample's
                    // range excludes the well returned by GetSpesificBlankLocation.
                    var topLeft = GetTopLeftCorner(selectionRectangle, plate.SelectionDirection, this.Replicates.UseSpesificBlank);
                    var bottomRight = GetBottomRightCorner(selectionRectangle, plate.SelectionDirection, this.Replicates.UseSpesificBlank);

                    var groupsDomain = ModelMapper.Map<Model.SampleGroup, SampleGroup>(groups).ToList();
                    // Falls back to 0 when concentrations are not used.
                    decimal sampleConc = previous ?? 0m;
                    var sampleType = this.SampleType;

                    // Both branches add the same sample. Only the specific-blank flag and its
                    // location differ.
                    if (this.Replicates.UseSpesificBlank)
                    {
                        var specificBlankLocation = GetSpesificBlankLocation(selectionRectangle, plate.SelectionDirection, this.Replicates.UseSpesificBlank);
                        this._layoutManager.AddSample(
                            plateId,
                            topLeft,
                            bottomRight,
                            groupsDomain,
                            sampleType,
                            sampleName,
                            sampleConc,
                            diution,
                            unit,
                            true,
                            specificBlankLocation);
                    }
                    else
                    {
                        this._layoutManager.AddSample(
                            plateId,
                            topLeft,
                            bottomRight,
                            groupsDomain,
                            sampleType,
                            sampleName,
                            sampleConc,
                            diution,
                            unit,
                            false,
                            null);
                    }

                    // After the loop, count is the number of samples actually added. It drives the
                    // series continuation and the consumption of names and values.
                    count++;
                }

                // If concentrations are used, set the concentration calculation initial value to 
                // correspond the following value of samples concentration.
                if (this.ContentCalculation.UseConcentrations && this.ContentCalculation.UseSeries)
                {
                    var errs = new List<string>();
                    // An empty values list is passed, so GetConcentrationValue does not re-read
                    // the user's values.
                    var concentration = this.GetConcentrationValue(count, new string[0], errs, previous);
                    if (errs.Count == 0 && concentration.HasValue)
                    {
                        // Valid
                        this.ContentCalculation.Initial = concentration.Value;
                    }
                    else if (errs.Count == 0)
                    {
                        // Invalid value, reset to one.
                        this.ContentCalculation.Initial = 1;
                    }
                }

                // Paired with the earlier snapshot, so a single undo restores the layout as it was
                // before this call.
                var newState = this._layoutManager.GetState();
                
                UndoRedoAction action = this._undoManager.CreateStateChangeAction(newState, state, this._layoutManager);
                
                var package = new UndoRedoActionPackage();
                package.AddAction(action);

                // Refresh, undo registration and consumption of names and values happen only when
                // the package holds an action.
                if (package.HasActions)
                {
                    // Refresh pipetted wells UI.
                    List<Guid> changedWellIdList = changedWellVms.Where(w => w.Well != null).Select(w => w.Well.Id).ToList();
                    // The state action changes the data, and this one redraws the affected wells.
                    // Both directions only refresh, because the UI has to follow whichever state
                    // the undo manager restores.
                    UndoRedoAction refreshAction = new UndoRedoAction()
                    {
                        Execute = () =>
                        {
                            this._plateLayout.UpdateWells(plateId, changedWellIdList);
                        },

                        UnExecute = () =>
                        {
                            this._plateLayout.UpdateWells(plateId, changedWellIdList);
                        }
                    };
                    package.AddAction(refreshAction);

                    // The layout has already changed, so the refresh runs now instead of waiting
                    // for a redo.
                    refreshAction.Execute();

                    this._undoManager.AddUndo(package);

                    // Used names are removed from the text box so that the next pipetting starts
                    // with the next name. With names A, B, C and two rectangles added, only C
                    // remains.
                    if (this.UserDefinesSampleNames)
                    {
                        this.RemoveUserDefinedSampleNames(count);
                    }

                    // Used concentration values are consumed in the same way, by the count of
                    // added samples.
                    if (this.ContentCalculation.UseValues)
                    {
                        this.ContentCalculation.RemoveConcentrationValues(count);
                    }
                }

                plate.ClearSelectionWithoutNotifying();

                // Shown after the selection is cleared, as one warning with one problem per line.
                var errorString = string.Join(Environment.NewLine, errors);
                if (!string.IsNullOrEmpty(errorString))
                {
                    ValidationHelper.ShowMessageBox(errorString, Resources.SessionModule.PipetContent, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Pipettes into cuvettes. Each cuvette is a plate with one well. Per rectangle, the first
        /// covered cuvette gets the sample and the rest get replicates of it. Naming,
        /// concentration, undo and consumption of names and values follow the plate overload.
        /// </summary>
        public void AddPipetContent(CuvettesViewModel cuvettes)
        {
            if (cuvettes == null)
            {
                throw new ArgumentNullException("cuvettes");
            }

            if (cuvettes.SelectionMode == WellSelectionMode.None && cuvettes.SelectedWells != null && (cuvettes.SelectedWells.Count > 0))
            {
                if (!this.ValidatePipetteContent())
                {
                    cuvettes.ClearSelectionWithoutNotifying();
                    return;
                }

                var errors = new List<string>();

                var selectionRectangles = cuvettes.GetSelectionRectangles();

                var values = this.ContentCalculation.GetUserDefinedValues();
                string unit = this.ContentCalculation.UseConcentrations ? this.ContentCalculation.Unit : string.Empty;
                var sampleNames = this.UserDefinesSampleNames ? this.GetUserDefinedSampleNames() : null;

                int count = 0;
                decimal diution = this.SampleType == SampleType.Sample ? this.ContentCalculation.Dilution : 0;
                decimal? previous = null;

                this.ResetSampleTypeNumber();

                var state = this._layoutManager.GetState();
                List<Guid> changedIds = new List<Guid>();

                foreach (Rectangle selectionRectangle in selectionRectangles)
                {
                    // Cuvettes come back column by column. The first one in that order receives
                    // the main sample.
                    var plates = this.GetPlates(selectionRectangle, cuvettes);

                    // Each cuvette is refreshed by its first well's id. Cuvettes with no wells are
                    // left out.
                    Guid[] changedPlateIdArray = plates.Where(p => p.Wells.Count > 0).Select(p => p.Wells[0].Id).ToArray();

                    changedIds.AddRange(changedPlateIdArray);

                    string sampleName = this.GetSampleName(count + 1, sampleNames);
                    if (sampleName == null)
                    {
                        // No name defined; cannot add the sample
                        break;
                    }

                    // Get the concentration for current sample
                    previous = this.GetConcentrationValue(count, values, errors, previous);

                    if (this.ContentCalculation.UseConcentrations && !previous.HasValue)
                    {
                        // Could not calculate the concentration value; cannot add the sample
                        break;
                    }

                    var groups = this.SampleGroups.GetSelectedSampleGroups();
                    var groupsDomain = ModelMapper.Map<Model.SampleGroup, SampleGroup>(groups).ToList();
                    decimal sampleConc = previous ?? 0m;
                    var sampleType = this.SampleType;

                    // The rectangle is counted after this call even if some replicates were
                    // rejected. Those rejections are reported in AddReplicates' own message.
                    this.AddReplicates(plates, groupsDomain, sampleType, sampleName, sampleConc, diution, unit);

                    count++;
                }

                LayoutManagerState newState = this._layoutManager.GetState();

                UndoRedoAction action = this._undoManager.CreateStateChangeAction(newState, state, this._layoutManager);
                UndoRedoActionPackage package = new UndoRedoActionPackage();
                package.AddAction(action);

                if (package.HasActions)
                {
                    // Refresh pipetted cuvettes UI.
                    UndoRedoAction refreshAction = new UndoRedoAction()
                    {
                        Execute = () =>
                        {
                            // Both directions redraw the same cuvettes, whichever layout state the
                            // undo manager has restored.
                            this._plateLayout.Cuvettes.UpdateWells(changedIds);
                        },

                        UnExecute = () =>
                        {
                            this._plateLayout.Cuvettes.UpdateWells(changedIds);
                        }
                    };
                    package.AddAction(refreshAction);

                    refreshAction.Execute();

                    this._undoManager.AddUndo(package);

                    if (this.UserDefinesSampleNames)
                    {
                        this.RemoveUserDefinedSampleNames(count);
                    }

                    if (this.ContentCalculation.UseValues)
                    {
                        this.ContentCalculation.RemoveConcentrationValues(count);
                    }
                }

                cuvettes.ClearSelectionWithoutNotifying();

                var errorString = string.Join(Environment.NewLine, errors);
                if (!string.IsNullOrEmpty(errorString))
                {
                    ValidationHelper.ShowMessageBox(errorString, Resources.SessionModule.PipetContent, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Splits on each character of Environment.NewLine separately, so "\r\n" does not produce
        /// empty entries between the two characters. Whitespace-only lines are then dropped, but
        /// names are not trimmed. For "A\r\n\r\n  \r\n B" the result is "A" and " B".
        /// </summary>
        public IList<string> GetUserDefinedSampleNames()
        {
            var n = new string[0];

            if (!string.IsNullOrEmpty(this.SampleNames))
            {
                n = this.SampleNames.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }

            n = n.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

            return n;
        }

        /// <summary>
        /// First well of a sample's range. With a specific blank, one column or row is skipped at
        /// the start when the blank sits there. For X=2, Y=3, W=4, H=2 with LeftTopVertical set,
        /// the result is (3,3).
        /// </summary>
        internal static WellCoordinate GetTopLeftCorner(Rectangle rectangle, SelectionDirection selectionDirection, 
            bool useSpesificBlank)
        {
            // An empty rectangle means no selection block, which is rejected.
            if (rectangle.IsEmpty)
            {
                throw new ArgumentException("Selection block is empty.", "rectangle");
            }

            if (useSpesificBlank)
            {
                // A single well cannot hold both a sample and its specific blank.
                if (rectangle.IsPoint())
                {
                    throw new ArgumentException("Selection block is point and cannot contain spesific blank.", "rectangle");
                }

                // For horizontal or area selections the direction flag picks the side. With
                // LeftTopVertical the blank takes the top-left and the range starts one column
                // right. Without the flag the blank is on the right and the start is unchanged.
                if (rectangle.IsHorizontalVector() || rectangle.IsRectangle())
                {
                    if (selectionDirection.HasFlag(SelectionDirection.LeftTopVertical))
                    {
                        return new WellCoordinate { X = rectangle.X + 1, Y = rectangle.Y };
                    }
                }

                // For a vertical line, RightBottomHorizontal puts the blank at the top, so the
                // range starts one row down.
                if (rectangle.IsVerticalVector() && selectionDirection.HasFlag(SelectionDirection.RightBottomHorizontal))
                {
                    return new WellCoordinate { X = rectangle.X, Y = rectangle.Y + 1 };
                }
            }

            return new WellCoordinate { X = rectangle.X, Y = rectangle.Y };
        }

        /// <summary>
        /// Last well of a sample's range, computed as X + width - 1 and Y + height - 1. With a
        /// specific blank on the right or bottom, the width or height is reduced by one first. For
        /// X=2, Y=3, W=4, H=2 without LeftTopVertical, width becomes 3 and the result is (4,4).
        /// </summary>
        internal static WellCoordinate GetBottomRightCorner(Rectangle rectangle, SelectionDirection selectionDirection, 
            bool useSpesificBlank)
        {
            if (rectangle.IsEmpty)
            {
                throw new ArgumentException("Selection block is empty.", "rectangle");
            }

            int width = rectangle.Width;
            int height = rectangle.Height;

            if (useSpesificBlank)
            {
                if (rectangle.IsPoint())
                {
                    throw new ArgumentException("Selection block is point and cannot contain spesific blank.", "rectangle");
                }

                // Mirrors GetTopLeftCorner. When the start is not shifted, the end is pulled in,
                // so exactly one column or row is reserved for the blank.
                if (rectangle.IsHorizontalVector() || rectangle.IsRectangle())
                {
                    if (!selectionDirection.HasFlag(SelectionDirection.LeftTopVertical))
                    {
                        width = rectangle.Width - 1;
                    }
                }

                // A vertical line without RightBottomHorizontal keeps its blank at the bottom, so
                // the range ends one row earlier.
                if (rectangle.IsVerticalVector() && !selectionDirection.HasFlag(SelectionDirection.RightBottomHorizontal))
                {
                    height = rectangle.Height - 1;
                }
            }

            return new WellCoordinate { X = rectangle.X + width - 1, Y = rectangle.Y + height - 1 };
        }

        /// <summary>
        /// Well reserved for the specific blank. It is chosen with the same rules as the two corner
        /// methods, so it always lies in the column or row they exclude.
        /// </summary>
        internal static WellCoordinate GetSpesificBlankLocation(Rectangle rectangle, SelectionDirection selectionDirection, 
            bool useSpesificBlank)
        {
            if (rectangle == Rectangle.Empty)
            {
                throw new ArgumentException("Rectangle is empty.", "rectangle");
            }

            if (!useSpesificBlank)
            {
                throw new InvalidOperationException("Cannot get spesific blank location when spesific blank is not selected.");
            }

            // Checked first because a vertical line with RightBottomHorizontal has its blank at
            // the top, matching GetTopLeftCorner's one-row shift.
            if (rectangle.IsVerticalVector() && selectionDirection.HasFlag(SelectionDirection.RightBottomHorizontal))
            {
                return rectangle.GetTopLeftCorner();
            }

            if (rectangle.IsHorizontalVector() || rectangle.IsRectangle())
            {
                if (selectionDirection.HasFlag(SelectionDirection.LeftTopVertical))
                {
                    return rectangle.GetTopLeftCorner();
                }
            }

            // Horizontal or area selections without LeftTopVertical put the blank at the
            // top-right. For X=2, Y=3, W=4, H=2 it is the top-right corner.
            if (!rectangle.IsVerticalVector())
            {
                return rectangle.GetTopRightCorner();
            }

            // What remains is a vertical line without RightBottomHorizontal, whose blank is the
            // bottom well.
            return rectangle.GetBottomLeftCorner();
        }

        /// <summary>
        /// The SampleNames duplicate check compares against the layout manager's existing samples.
        /// This lets bound views re-query those errors when the samples change without any property
        /// of this object changing.
        /// </summary>
        internal void NotifySamplesChanged()
        {
            this.NotifyErrorChanged(PropertyHelper.GetPropertyName(() => this.SampleNames));
        }

        /// <summary>
        /// Resets only the current type's counter, so the counters of the other types keep their
        /// positions.
        /// </summary>
        internal void ResetSampleTypeNumber()
        {
            switch (this.SampleType)
            {
                case SampleType.Control:
                    this._ctrNumber = 1;
                    break;
                case SampleType.Standard:
                    this._stdNumber = 1;
                    break;
                case SampleType.Sample:
                    this._unkNumber = 1;
                    break;
                case SampleType.Blank:
                    // No number
                    break;
            }
        }

        internal void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged)
        {
            this.Replicates.UpdatePlateTemplate(plateTemplate, platesChanged);
        }

        /// <summary>
        /// Auto mode ignores sampleNumber and advances the per-type counters instead. User mode
        /// takes the name at the 1-based sampleNumber. A null return means no usable name, and the
        /// callers stop pipetting on it.
        /// </summary>
        internal string GetSampleName(int sampleNumber, IList<string> sampleNames = null)
        {
            if (this.AutoGenerateSampleName)
            {
                if (this.SampleType == SampleType.Blank)
                {
                    string name;

                    // Blank names come from the selected group set. ValidatePipetteContent rejects
                    // an empty group selection before pipetting reaches this point.
                    if (this.SampleGroups.SelectedSampleGroupObjectList.Count >= 1)
                    {
                        name = this.GetBlankGroupName(this.SampleGroups.SelectedSampleGroupObjectList.Cast<Model.SampleGroup>());
                    }
                    else
                    {
                        throw new InvalidOperationException("There aren't any sample groups defined.");
                    }

                    if (string.IsNullOrEmpty(name) || (name.Length > SampleNameMaxLength))
                    {
                        return null;
                    }

                    return name;
                }
                else
                {
                    var name = this.GetNextSampleName(this.SampleType);

                    if (string.IsNullOrEmpty(name))
                    {
                        return null;
                    }

                    if (name.Length > SampleNameMaxLength)
                    {
                        return null;
                    }

                    return name;
                }
            }
            else if (this.UserDefinesSampleNames)
            {
                if (this.SampleType == SampleType.Blank)
                {
                    // User defined names is not for blank.
                    throw new InvalidOperationException("User cannot define names for blanks.");
                }

                // When the caller passes no list, the text is re-parsed on each call.
                if (sampleNames == null)
                {
                    sampleNames = this.GetUserDefinedSampleNames();
                }

                // Running out of names returns null. With 2 names, sampleNumber 3 stops the loop
                // after two samples.
                if (sampleNames.Count < sampleNumber)
                {
                    // No more sample names defined.
                    return null;
                }

                var name = sampleNames[sampleNumber - 1];
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }

                // A user name already used by any sample in the layout is not reused. The
                // pipetting loop stops there.
                if (this._layoutManager.Samples.Any(s => s.Name == name))
                {
                    return null;
                }

                if (name.Length > SampleNameMaxLength)
                {
                    return null;
                }

                return name;
            }

            return null;
        }

        /// <summary>
        /// Builds prefix plus the counter formatted as four digits, and increments until the name
        /// is unused in the layout. It then stores the next number. With prefix U, counter 1 and
        /// U0001 taken, it returns U0002 and sets the counter to 3.
        /// </summary>
        internal string GetNextSampleName(SampleType sampleType)
        {
            // Any type other than the three numbered ones starts from 0.
            int number = 0;
            switch (sampleType)
            {
                case SampleType.Control:
                    number = this._ctrNumber;
                    break;
                case SampleType.Standard:
                    number = this._stdNumber;
                    break;
                case SampleType.Sample:
                    number = this._unkNumber;
                    break;
                case SampleType.Blank:
                    throw new ArgumentException("Invalid sample type.", "sampleType");
            }
                
            // Uses the current culture's number format. Because "0000" contains only digit
            // placeholders, the result stays as plain digits.
            NumberFormatInfo numberFormat = Thread.CurrentThread.CurrentCulture.NumberFormat;
            var name = this.SampleName + number.ToString("0000", numberFormat);

            while (this._layoutManager.Samples.Any(s => s.Name == name))
            {
                number += 1;
                name = this.SampleName + number.ToString("0000", numberFormat);
            }

            // Stored as number + 1 so the next call starts after the name just returned, even if
            // that name is never added.
            switch (sampleType)
            {
                case SampleType.Control:
                    this._ctrNumber = number + 1;
                    break;
                case SampleType.Standard:
                    this._stdNumber = number + 1;
                    break;
                case SampleType.Sample:
                    this._unkNumber = number + 1;
                    break;
                case SampleType.Blank:
                    throw new ArgumentException("Invalid sample type.", "sampleType");
            }

            return name;
        }

        /// <summary>
        /// Removes the first count parsed names from the raw text, each at its first ordinal
        /// occurrence. The line break after a name is removed with it when one follows. For
        /// "A\r\nB\r\nC" with count 2 the result is "C". For "A\r\nB" it is "", because the last
        /// name has no trailing break.
        /// </summary>
        internal void RemoveUserDefinedSampleNames(int count, IList<string> sampleNames = null)
        {
            if (count < 1)
            {
                return;
            }

            // With no text there is nothing to remove, even if count is positive.
            if (string.IsNullOrEmpty(this.SampleNames))
            {
                return;
            }

            if (sampleNames == null)
            {
                sampleNames = this.GetUserDefinedSampleNames();
            }

            string s = this.SampleNames;

            foreach (var i in Enumerable.Range(0, count))
            {
                if (sampleNames.Count <= i)
                {
                    break;
                }

                string n = sampleNames[i];
                string lineEnd = n + Environment.NewLine;

                var nameStartIndex = s.IndexOf(n, StringComparison.Ordinal);
                var lineWithEndStartIndex = s.IndexOf(lineEnd, StringComparison.Ordinal);
                // Both searches find first occurrences, so the name and its line break are removed
                // together only when that first occurrence is followed by a line break. Otherwise
                // only the name's characters are cut.
                if (nameStartIndex == lineWithEndStartIndex && nameStartIndex >= 0)
                {
                    s = s.Remove(nameStartIndex, lineEnd.Length);
                }
                else if (nameStartIndex >= 0)
                {
                    s = s.Remove(nameStartIndex, n.Length);
                }
            }

            // Goes through the setter, so PropertyChanged, HasErrors and SampleNameCount are
            // raised once for the whole removal.
            this.SampleNames = s;
        }

        /// <summary>
        /// Copies settings from another instance. SampleType is copied first because SetSampleType
        /// overwrites the prefix, naming mode, names, replicates and calculation defaults, and the
        /// later assignments must win over those defaults.
        /// </summary>
        internal void UpdateValues(PipetContentViewModel pipetContentCopy)
        {
            this.SampleType = pipetContentCopy.SampleType;
            this.AutoGenerateSampleName = pipetContentCopy.AutoGenerateSampleName;
            // Setting the prefix through the setter also resets the current type's counter when
            // the value differs.
            this.SampleName = pipetContentCopy.SampleName;
            this.SampleNames = pipetContentCopy.SampleNames;

            this.Replicates.UpdateValues(pipetContentCopy.Replicates);

            this.SampleGroups.UpdateValues(pipetContentCopy.SampleGroups);

            this.ContentCalculation.UpdateValues(pipetContentCopy.ContentCalculation);
        }

        /// <summary>
        /// Colors depend on both the sample type and the theme, so the theme hook re-raises them as
        /// well as the per-type colors in SampleTypes.
        /// </summary>
        internal void NotifySampleColors()
        {
            OnPropertyChanged(() => this.SampleColor);
            OnPropertyChanged(() => this.LightSampleColor);

            if (this.SampleTypes != null)
            {
                this.SampleTypes.NotifyValues();
            }
        }

        protected override void OnThemeChanged(string theme)
        {
            base.OnThemeChanged(theme);
            this.NotifySampleColors();
        }

        /// <summary>
        /// Returns the concentration for the zero-based rectangle index count, which
        /// ContentCalculation receives as the 1-based count + 1. Returns null without an error when
        /// concentrations are off. A null result with concentrations on is explained by an added
        /// message where one is possible.
        /// </summary>
        protected decimal? GetConcentrationValue(int count, IList<string> values, List<string> errors, decimal? previous)
        {
            decimal? concentration = null;

            if (!this.ContentCalculation.UseConcentrations)
            {
                // Not used.
                return null;
            }

            // Callers may pass null to make this method read the current values itself.
            if (values == null)
            {
                values = this.ContentCalculation.GetUserDefinedValues();
            }

            concentration = this.ContentCalculation.GetConcentrationValue(count + 1, previous, values);

            if (!concentration.HasValue)
            {
                // A series has no per-item text to show, so a generic series message is used.
                if (this.ContentCalculation.ValueType == ValueType.Series)
                {
                    errors.Add(Resources.SessionModule.InvalidConcentrationSeriesValue);
                }
                else if (this.ContentCalculation.ValueType == ValueType.Values && values.Count > count)
                {
                    var value = values[count];
                    errors.Add(string.Format(Resources.SessionModule.InvalidConcentrationUserDefinedValue, value));
                }
            }

            return concentration;
        }

        /// <summary>
        /// Unsubscribes every handler attached in the constructor before disposing the owned child
        /// view models. _disposed from the base class prevents repeating this work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.PropertyChanged -= this.OnPropertyChanged;
                    if (this._plateLayout != null)
                    {
                        this._plateLayout.PropertyChanged -= PlateLayout_PropertyChanged;
                    }

                    if (this._replicates != null)
                    {
                        this._replicates.PropertyChanged -= Replicates_PropertyChanged;
                        this._replicates.Dispose();
                    }

                    this._sampleGroups.Dispose();
                    this._contentCalculation.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies per-type defaults. The prefix is written to the field directly, so the counters
        /// are not reset. Its notification is raised at the end together with all type-dependent
        /// properties.
        /// </summary>
        protected void SetSampleType(SampleType sampleType)
        {
            if (object.Equals(this._sampleType, sampleType))
            {
                return;
            }

            this._sampleType = sampleType;

            switch (sampleType)
            {
                // Blanks are always auto-named from groups and never replicated. User names are
                // cleared and replicates are reduced to a single well with no specific blank.
                case SampleType.Blank:
                    this._sampleName = Resources.SessionModule.SampleTypePrefixBlank;
                    // Goes through the setter, so switching from user-defined names also
                    // re-announces errors for both name properties.
                    this.AutoGenerateSampleName = true;
                    this.SampleNames = string.Empty;

                    if (this.Replicates != null)
                    {
                        this.Replicates.XWells = 1;
                    }

                    if (this.Replicates != null)
                    {
                        this.Replicates.YWells = 1;
                    }

                    if (this.Replicates != null)
                    {
                        this.Replicates.UseReplicates = false;
                    }

                    if (this.Replicates != null)
                    {
                        this.Replicates.UseSpesificBlank = false;
                    }

                    if (this.ContentCalculation != null)
                    {
                        this.ContentCalculation.SetDefaults(true, true);
                    }

                    break;
                case SampleType.Sample:
                    this._sampleName = Resources.SessionModule.SampleTypePrefixUnknown;

                    if (this.ContentCalculation != null)
                    {
                        this.ContentCalculation.SetDefaults(false, true);
                    }

                    break;
                case SampleType.Standard:
                    this._sampleName = Resources.SessionModule.SampleTypePrefixStandard;

                    if (this.ContentCalculation != null)
                    {
                        this.ContentCalculation.SetDefaults(true, false);
                    }

                    break;
                case SampleType.Control:
                    this._sampleName = Resources.SessionModule.SampleTypePrefixControl;

                    if (this.ContentCalculation != null)
                    {
                        this.ContentCalculation.SetDefaults(true, true);
                    }

                    break;
                // Any type outside the four handled ones gets an empty prefix, auto naming, no
                // replicates and concentrations off.
                default:
                    this._sampleName = string.Empty;
                    this.AutoGenerateSampleName = true;

                    if (this.Replicates != null)
                    {
                        this.Replicates.XWells = 1;
                    }

                    if (this.Replicates != null)
                    {
                        this.Replicates.YWells = 1;
                    }

                    if (this.Replicates != null)
                    {
                        this.Replicates.UseReplicates = false;
                    }

                    if (this.Replicates != null)
                    {
                        this.Replicates.UseSpesificBlank = false;
                    }

                    if (this.ContentCalculation != null)
                    {
                        this.ContentCalculation.UseConcentrations = false;
                    }

                    break;
            }

            // Raised after all defaults are applied, so listeners see a consistent type, prefix
            // and visibility.
            this.OnPropertyChanged(() => this.SampleName);
            this.OnPropertyChanged(() => this.SampleType);
            this.OnPropertyChanged(() => this.SampleColor);
            this.OnPropertyChanged(() => this.LightSampleColor);
            this.OnPropertyChanged(() => this.ReplicatesVisible);
            this.OnPropertyChanged(() => this.SpecificBlankVisible);
            this.OnPropertyChanged(() => this.GridReplicatesVisible);
            this.OnPropertyChanged(() => this.ListReplicatesVisible);
            this.OnPropertyChanged(() => this.DilutionVisible);
            this.OnPropertyChanged(() => this.ConcentrationVisible);
            this.OnPropertyChanged(() => this.SampleNamesVisible);
        }

        /// <summary>
        /// Collects the errors for one property, or for both name properties when propertyName is
        /// null or empty. Within each prefix check only the first problem is reported, and the
        /// invalid-character message shows the first bad character found.
        /// </summary>
        protected IList<string> GetErrorsList(string propertyName)
        {
            var errors = new List<string>();

            var sampleNameValidator = new SampleNameValidator();

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.SampleName) == propertyName)
            {
                // The prefix matters only in auto mode. User-defined mode ignores it.
                if (this.AutoGenerateSampleName)
                {
                    char character = '\0';

                    if (string.IsNullOrEmpty(this.SampleName))
                    {
                        errors.Add(Resources.SessionModule.SampleNamePrefixEmpty);
                    }
                    else if (this.SampleName.Length > PipetContentViewModel.SampleNamePrefixMaxLength)
                    {
                        errors.Add(Resources.SessionModule.SampleNamePrefixTooLong);
                    }
                    else if (!sampleNameValidator.ValidateSampleNameCharacters(this.SampleName, out character))
                    {
                        errors.Add(string.Format(Resources.SessionModule.SampleNamePrefixInvalidCharacters, character));
                    }
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.SampleNames) == propertyName)
            {
                // Empty user text is not reported here. ValidatePipetteContent reports a missing
                // name when pipetting.
                if (this.UserDefinesSampleNames && !string.IsNullOrEmpty(this.SampleNames))
                {
                    char bc = '\0';

                    if (string.IsNullOrWhiteSpace(this.SampleNames))
                    {
                        errors.Add(Resources.SessionModule.SampleNamesEmpty);
                    }
                    else
                    {
                        var sNames = this.GetUserDefinedSampleNames();

                        if (sNames.Count == 0)
                        {
                            errors.Add(Resources.SessionModule.SampleNamesEmpty);
                        }

                        // Flags names repeated inside the list, for example A, B, A.
                        if (sNames.Count != sNames.Distinct().Count())
                        {
                            errors.Add(Resources.SessionModule.SampleNamesNameMultipleTimesValidationMessage);
                        }

                        // Existing specific blanks are left out of the duplicate check.
                        // ToDictionary keys on the name, so it expects the remaining samples'
                        // names to be unique.
                        var currentNames = this._layoutManager.Samples.Where(s => !s.IsSpecificBlank).ToDictionary(s => s.Name);

                        foreach (var n in sNames)
                        {
                            if (string.IsNullOrEmpty(n))
                            {
                                continue;
                            }

                            if (n.Length > SampleNameMaxLength)
                            {
                                errors.Add(string.Format(Resources.SessionModule.SampleNamesTooLongValue, n));
                            }

                            if (currentNames.ContainsKey(n))
                            {
                                errors.Add(string.Format(Resources.SessionModule.SampleNamesDuplicateValue, n));
                            }

                            if (!sampleNameValidator.ValidateSampleNameCharacters(n, out bc))
                            {
                                errors.Add(string.Format(Resources.SessionModule.SampleNameInvalidCharacters, bc));
                            }
                        }
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Runs all pre-pipetting checks and shows every problem in one warning dialog. Returns
        /// false if any were found. Both AddPipetContent overloads call it before touching the
        /// layout.
        /// </summary>
        protected bool ValidatePipetteContent()
        {
            var errors = new List<string>();

            var userDefinedSampleNames = this.UserDefinesSampleNames ? this.GetUserDefinedSampleNames() : null;

            NumberFormatInfo numberFormat = Thread.CurrentThread.CurrentCulture.NumberFormat;

            if (this.SampleType != SampleType.Blank)
            {
                // A non-blank type needs at least one parsed user name in user mode, or a
                // non-empty prefix in auto mode.
                if ((this.UserDefinesSampleNames && (userDefinedSampleNames == null || userDefinedSampleNames.Count == 0)) || 
                    (!this.UserDefinesSampleNames && string.IsNullOrEmpty(this.SampleName)))
                {
                    errors.Add(Resources.SessionModule.NoSampleNameDefined);
                }
            }

            // For standards with concentrations on, each invalid field of the active value mode
            // and the unit get their own message. The checks run only when ContentCalculation
            // reports errors at all.
            if (this.SampleType == SampleType.Standard && this.ContentCalculation.UseConcentrations && this.ContentCalculation.HasErrors)
            {
                if (this.ContentCalculation.ValueType == ValueType.Series)
                {
                    if (this.ContentCalculation.GetErrorsList(PropertyHelper.GetPropertyName(() => this.ContentCalculation.Initial)).Count > 0)
                    {
                        errors.Add(Resources.SessionModule.InitialValueInvalid);
                    }

                    if (this.ContentCalculation.GetErrorsList(PropertyHelper.GetPropertyName(() => this.ContentCalculation.Step)).Count > 0)
                    {
                        errors.Add(Resources.SessionModule.StepValueInvalid);
                    }
                }
                else if (this.ContentCalculation.ValueType == ValueType.Values && 
                    this.ContentCalculation.GetErrorsList(PropertyHelper.GetPropertyName(() => this.ContentCalculation.Values)).Count > 0)
                {
                    errors.Add(Resources.SessionModule.UserDefinedValueInvalid);
                }

                if (this.ContentCalculation.GetErrorsList(PropertyHelper.GetPropertyName(() => this.ContentCalculation.Unit)).Count > 0)
                {
                    errors.Add(Resources.SessionModule.UnitValueInvalid);
                }
            }
            
            if (this.SampleType == SampleType.Sample && this.ContentCalculation.HasErrors &&
                this.ContentCalculation.GetErrorsList(PropertyHelper.GetPropertyName(() => this.ContentCalculation.Dilution)).Count > 0)
            {
                // The limits in the message are 1 with 28 decimal places, the smallest positive
                // decimal, formatted in exponent form (for example 1.000000E-028) with 28 decimal
                // places, both formatted in the current culture.
                errors.Add(
                    string.Format(
                        Resources.SessionModule.InvalidDilutionValue,
                        new decimal(1, 0, 0, false, 28).ToString("E", numberFormat),
                        28.ToString(numberFormat)));
            }

            // Replicate settings matter only for non-blank types, since Blank forces single-well
            // replicates off.
            if (this.SampleType != SampleType.Blank && 
                this.Replicates.GetErrorsList(null).Any())
            {
                errors.Add(Resources.SessionModule.InvalidReplicateInformation);
            }

            // Every type needs at least one group. Blank naming throws without one.
            if (this.SampleGroups.SelectedSampleGroupObjectList.Count == 0)
            {
                errors.Add(Resources.SessionModule.NoSampleGroupsSelected);
            }

            var errorString = string.Join(Environment.NewLine, errors);
            if (!string.IsNullOrEmpty(errorString))
            {
                ValidationHelper.ShowMessageBox(errorString, Resources.SessionModule.PipetContent, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps each existing non-specific blank's group set to its name. The key joins the group
        /// names sorted and separated by "-", so groups B and A give "A-B". ToDictionary expects
        /// one such blank per group set.
        /// </summary>
        protected Dictionary<string, string> GetGroupNames()
        {
            return this._layoutManager.Samples.Where(s => s.SampleType == SampleType.Blank && !s.IsSpecificBlank).ToDictionary(
                s => string.Join("-", s.Groups.OrderBy(g => g.Name).Select(g => g.Name).ToArray()),
                s => s.Name);
        }

        /// <summary>
        /// Blanks sharing a group set share a name. An existing blank for the same sorted group key
        /// is reused. Otherwise the first unused name formed from the blank prefix and a counter
        /// from 1 is taken, without zero padding.
        /// </summary>
        protected string GetBlankGroupName(IEnumerable<Model.SampleGroup> sampleGroups)
        {
            string newName;

            if (sampleGroups == null)
            {
                throw new ArgumentNullException("sampleGroups");
            }

            // Reuses the sequence when it is already a list, so it is not enumerated twice.
            var groups = (sampleGroups as IList<Model.SampleGroup>) ?? sampleGroups.ToList();

            if (groups.Count < 1)
            {
                throw new ArgumentException("There should be at least one sample group selected.", "sampleGroups");
            }

            var groupNames = this.GetGroupNames();

            var sgn = string.Join("-", groups.OrderBy(g => g.Name).Select(g => g.Name).ToArray());

            if (!groupNames.TryGetValue(sgn, out newName))
            {
                // No group defined, create new.
                var index = 1;
                // Tries prefix1, prefix2 and so on against every sample name in the layout until
                // one is free.
                do
                {
                    newName = string.Format("{0}{1}", Resources.SessionModule.SampleTypePrefixBlank, index++);
                }
                while (this._layoutManager.SampleNames.Any(n => n == newName));
            }

            return newName;
        }

        /// <summary>
        /// Adds the sample to the first cuvette plate's only well, at coordinate (0,0), then links
        /// the remaining plates as replicates of it. A rejected plate is reported by name in a
        /// message shown for this rectangle alone.
        /// </summary>
        private void AddReplicates(
            IList<Model.Plate> plates,
            List<SampleGroup> sGroups,
            SampleType sType,
            string sName,
            decimal concentration,
            decimal dilution,
            string unit)
        {
            if (plates == null)
            {
                throw new ArgumentNullException("plates");
            }

            // With no plates nothing is added and no message is shown.
            if (plates.Count == 0)
            {
                return;
            }

            if (sGroups == null)
            {
                throw new ArgumentNullException("sGroups");
            }

            if (sGroups.Count < 1)
            {
                throw new ArgumentException("No sample groups defined.", "sGroups");
            }

            var errors = new List<string>();

            // Add the first sample (firstPlate CuvetteContent)
            var plate = plates[0];
            var plateId = plate.Id;
            var wellCoordinate = new WellCoordinate { X = 0, Y = 0 };
            var mainSample = this._layoutManager.AddSample(plateId, wellCoordinate, wellCoordinate, sGroups, sType, sName, concentration, dilution, unit, false, null);

            // Replicates reference the main sample by its id, so it has to exist before the loop.
            var mainSampleId = mainSample.Id;

            // Add replicates of the sample (other plates CuvetteContent - CuvetteContent)
            for (int index = 1; index < plates.Count; index++)
            {
                plate = plates[index];
                plateId = plate.Id;

                bool added = this._layoutManager.AddReplicate(mainSampleId, plateId, wellCoordinate);
                if (!added)
                {
                    errors.Add(string.Format(Resources.SessionModule.InvalidPipetteTargetPlate, plate.Name));
                }
            }

            var errorString = string.Join(Environment.NewLine, errors);
            if (!string.IsNullOrEmpty(errorString))
            {
                ValidationHelper.ShowMessageBox(errorString, Resources.SessionModule.Pipetting, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Lists the cuvette plates covered by a rectangle, x outer and y inner. For X=0, Y=0, W=2,
        /// H=2 the order is (0,0), (0,1), (1,0), (1,1), and the first becomes the main sample.
        /// </summary>
        private IList<Model.Plate> GetPlates(Rectangle selectionRectangle, CuvettesViewModel cuvettes)
        {
            var cuvettesTop = selectionRectangle.Top;
            var cuvettesLeft = selectionRectangle.Left;
            var selectionGridWidth = selectionRectangle.Width;
            var selectionGridHeight = selectionRectangle.Height;

            List<Model.Plate> plates = new List<Model.Plate>();
        
            foreach (var x in Enumerable.Range(cuvettesLeft, selectionGridWidth))
            {
                foreach (var y in Enumerable.Range(cuvettesTop, selectionGridHeight))
                {
                    // ItemArray is indexed column first, so x comes before y.
                    var plate = ((CuvetteViewModel)cuvettes.ItemArray[x, y]).Plate;

                    plates.Add(plate);
                }
            }

            return plates;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Every changed property re-announces its errors under the same name. This includes
            // properties that GetErrorsList does not check.
            this.NotifyErrorChanged(args.PropertyName);
        }

        /// <summary>
        /// Command entry point. The parameter must be a boxed SampleType, otherwise the cast
        /// throws.
        /// </summary>
        private void SetSampleType(object param)
        {
            SampleType sampleType = (SampleType)param;
            SetSampleType(sampleType);
        }

        private void NotifyErrorChanged(string viewModelPropertyName)
        {
            // The handler is copied to a local so that an unsubscription between the check and the
            // call cannot make it null.
            var handler = this.ErrorsChanged;
            if (handler != null)
            {
                handler(this, new DataErrorsChangedEventArgs(viewModelPropertyName));
            }
        }

        private void PlateLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a grid/list mode change affects the two replicate visibilities.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => this._plateLayout.ShowGrid))
            {
                this.OnPropertyChanged(() => this.GridReplicatesVisible);
                this.OnPropertyChanged(() => this.ListReplicatesVisible);
            }
        }

        private void Replicates_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only UseReplicates among the replicate properties feeds the visibility flags.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => this._replicates.UseReplicates))
            {
                this.OnPropertyChanged(() => this.GridReplicatesVisible);
                this.OnPropertyChanged(() => this.ListReplicatesVisible);
            }
        }
    }
}
