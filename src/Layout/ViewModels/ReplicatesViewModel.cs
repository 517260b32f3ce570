using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections;
using System.ComponentModel;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Layout;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Size = System.Drawing.Size;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// ViewModel for the Replicates Area.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class ReplicatesViewModel : PlateLayoutViewModelBase, IReplicatesViewModel
    {
        /// <summary>
        /// Columns : 1, Rows : 1.
        /// </summary>
        // ReSharper disable once RedundantDefaultMemberInitializer
        protected Rectangle _replicateRectangle;

        /// <summary>
        /// Holds the actual plate template.
        /// </summary>
        protected PlateTemplate _plateTemplate;

        /// <summary>
        /// Rows count.
        /// </summary>
        protected int _rows;

        /// <summary>
        /// Columns count.
        /// </summary>
        protected int _columns;

        /// <summary>
        /// Use Spesific Blank state.
        /// </summary>
        protected bool _useSpesificBlank;

        private readonly PipetContentViewModel _pipetContent;
        private readonly PlateLayoutViewModel _plateLayout;
        private readonly bool _copy;
        private bool _xWellsHasBindingError;
        private bool _yWellsHasBindingError;
        private bool _useReplicates;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplicatesViewModel"/> class.
        /// This is a dummy constructor for making the copy easier and more readable.
        /// </summary>
        public ReplicatesViewModel()
            : base(Guid.Empty)
        {
            // Copies skip the range checks in XWells, YWells and UseSpesificBlank, so values from
            // another instance can be set in any order without throwing. _pipetContent and
            // _plateLayout stay null here, so the members that use them must not run on a copy.
            _copy = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplicatesViewModel"/> class.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        /// <param name="viewId">The view id.</param>
        /// <param name="pipetContent">Content of the pipet.</param>
        /// <param name="plateLayout">The plate layout.</param>
        /// <exception cref="System.ArgumentNullException">
        /// pipetContent
        /// or
        /// plateLayout
        /// </exception>
        public ReplicatesViewModel(int columns, int rows, Guid viewId, PipetContentViewModel pipetContent, PlateLayoutViewModel plateLayout)
            : base(viewId)
        {
            if (pipetContent == null)
            {
                throw new ArgumentNullException("pipetContent");
            }

            if (plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }

            _pipetContent = pipetContent;
            _plateLayout = plateLayout;
            _rows = rows;
            _columns = columns;
            _copy = false;
            _plateTemplate = null;
            _replicateRectangle = new Rectangle(0, 0, 1, 1);
            _xWellsHasBindingError = false;
            _yWellsHasBindingError = false;
            _pipetContent.PropertyChanged += PipetContent_PropertyChanged;
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// The HasErrors changed.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the sample color.
        /// </summary>
        public Color SampleColor
        {
            get { return WellViewModel.GetSampleColor(_pipetContent.SampleType); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance use replicates.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance use replicates; otherwise, <c>false</c>.
        /// </value>
        public bool UseReplicates
        {
            get
            {
                return _useReplicates;
            }

            set
            {
                if (value == _useReplicates)
                {
                    return;
                }

                _useReplicates = value;

                if (_useReplicates)
                {
                    // YWells is set before XWells, so the width check already sees a height of 1.
                    YWells = 1;
                    // Two horizontal wells are used only when they fit. On a 2-column plate with a
                    // specific blank, 2 wells plus the blank would need 3 columns, so 1 is used.
                    XWells = Columns > 1 && (Columns != 2 || !UseSpesificBlank) ? 2 : 1;
                }
                else
                {
                    YWells = 1;
                    XWells = 1;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use spesific blank].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use spesific blank]; otherwise, <c>false</c>.
        /// </value>
        public bool UseSpesificBlank
        {
            get
            {
                return _useSpesificBlank;
            }

            set
            {
                // A copy has no plate layout and no template to check against, so it stores the
                // flag and notifies without any validation.
                if (_copy)
                {
                    _useSpesificBlank = value;
                    OnPropertyChanged();
                    OnPropertyChanged(() => ReplicateSizeX);
                    OnPropertyChanged(() => ReplicateSizeY);
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => UseSpesificBlank));
                    return;
                }

                // Cuvette plus a specific blank is rejected outright. In every other case the
                // blank must fit: it adds a column unless the replicate is a single vertical
                // column, and then it adds a row. Example: 2x1 on a 2-column Micro_Drop becomes 3
                // columns, which is invalid.
                var validSizes = PlateTemplateType == PlateTemplateType.Cuvette && value ? false : IsHorizontalReplicateSizeValid(XWells, YWells, Columns, value, PlateTemplateType) && IsVerticalReplicateSizeValid(YWells, XWells, Rows, value);
                if (validSizes == false)
                {
                    var validationMessage = Resources.SessionModule.InvalidValue;

                    if (PlateTemplateType == PlateTemplateType.Cuvette)
                    {
                        validationMessage = Resources.SessionModule.InvalidSpesificBlankCuvette;
                    }
                    else if (PlateTemplateType == PlateTemplateType.Micro_Drop)
                    {
                        validationMessage = Resources.SessionModule.InvalidSpesificBlankMicroDrop;
                    }
                    else if (PlateTemplateType == PlateTemplateType.Micro)
                    {
                        validationMessage = Resources.SessionModule.InvalidSpesificBlankMicro;
                    }

                    ValidationHelper.ShowMessageBox(validationMessage, Resources.SessionModule.SpesificBlank, MessageBoxButton.OK, MessageBoxImage.Hand);
                    // An invalid request is forced back to false. If the flag was already false,
                    // the early return below skips the notifications, so the checkbox keeps
                    // showing the rejected value until the re-raise at the end.
                    value = false;
                }

                if (value == _useSpesificBlank)
                {
                    return;
                }

                _useSpesificBlank = value;
                OnPropertyChanged();
                OnPropertyChanged(() => ReplicateSizeX);
                OnPropertyChanged(() => ReplicateSizeY);
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => UseSpesificBlank));

                if (_plateLayout != null)
                {
                    var size = new Size(ReplicateSizeX, ReplicateSizeY);
                    if (size.Width <= Columns && size.Height <= Rows)
                    {
                        _plateLayout.UpdateSelectionSize(size);
                    }

                    _plateLayout.UpdateReplicateInformation(this);
                }

                // The binding pushed true while the stored value stays false, so the property is
                // raised again to bring the view back in line with the stored value.
                if (validSizes == false)
                {
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can be use spesific blank.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can be use spesific blank; otherwise, <c>false</c>.
        /// </value>
        public bool CanUseSpesificBlank
        {
            get { return PlateTemplateType != PlateTemplateType.Cuvette; }
        }

        /// <summary>
        /// Gets the rows count of the plate template.
        /// </summary>
        /// <value>
        /// The rows.
        /// </value>
        public int Rows
        {
            get
            {
                // Without a template the size falls back to 1 by 1, which keeps the validation
                // well defined before UpdatePlateTemplate has run.
                if (!object.Equals(null, _plateTemplate))
                {
                    if (PlateTemplateType != PlateTemplateType.Cuvette)
                    {
                        // For plate types the row count comes from the template. Only cuvettes use
                        // the size passed to UpdateTemplateSize.
                        return _plateTemplate.WellCountY;
                    }

                    if (PlateTemplateType == PlateTemplateType.Cuvette)
                    {
                        return _rows;
                    }
                }

                return 1;
            }
        }

        /// <summary>
        /// Gets the columns count of the plate template.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        public int Columns
        {
            get
            {
                if (!object.Equals(null, _plateTemplate))
                {
                    if (PlateTemplateType == PlateTemplateType.Micro)
                    {
                        return _plateTemplate.WellCountX;
                    }

                    if (PlateTemplateType == PlateTemplateType.Cuvette)
                    {
                        return _columns;
                    }

                    if (PlateTemplateType == PlateTemplateType.Micro_Drop)
                    {
                        // A Micro_Drop template is always treated as 2 columns wide, whatever the
                        // template's own well count is.
                        return 2;
                    }
                }

                return 1;
            }
        }

        /// <summary>
        /// Gets or sets the wells count in the x direction in the replicate.
        /// </summary>
        /// <value>
        /// The wells x.
        /// </value>
        public int XWells
        {
            get
            {
                return _replicateRectangle.Width;
            }

            set
            {
                // Validation runs before the equality check and only shows a message box. It never
                // blocks the assignment, so an invalid width is still stored and reported through
                // GetErrors.
                ValidateReplicateInformation(YWells, value);

                if (object.Equals(_replicateRectangle.Width, value))
                {
                    return;
                }

                // Micro_Drop always has 2 columns, so the width is capped at 2. The change is
                // raised later through the dispatcher so that the binding that is currently
                // writing picks up the corrected value.
                if (PlateTemplateType == PlateTemplateType.Micro_Drop && value > 2)
                {
                    value = 2;
                    _replicateRectangle.Width = 2;
                    DispatcherHelper.ExecuteInBackground(() => OnPropertyChanged(() => XWells));
                }

                // This throws only when the plate is too narrow for the wells themselves. The
                // extra blank column is not counted here and is reported by GetErrorsList instead.
                if (value > Columns && !_copy)
                {
                    throw new ArgumentOutOfRangeException(@"value", @"XWells cannot be larger than column count.");
                }

                _replicateRectangle.Width = value;
                OnPropertyChanged();
                OnPropertyChanged(() => ReplicateModel);
                OnPropertyChanged(() => ReplicateSizeX);
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => UseSpesificBlank));
                var size = new Size(ReplicateSizeX, ReplicateSizeY);
                // The selection is resized only while the footprint, including any blank well,
                // fits the plate. Otherwise the last valid selection is kept.
                if (size.Width <= Columns && size.Height <= Rows && _plateLayout != null)
                {
                    _plateLayout.UpdateSelectionSize(size);
                }
            }
        }

        /// <summary>
        /// Gets or sets the wells count in the y direction in the replicate.
        /// </summary>
        /// <value>
        /// The wells y.
        /// </value>
        public int YWells
        {
            get
            {
                return _replicateRectangle.Height;
            }

            set
            {
                ValidateReplicateInformation(value, XWells);

                if (object.Equals(_replicateRectangle.Height, value))
                {
                    return;
                }

                // A cuvette holds a single row, so any greater height is brought down to 1.
                if (PlateTemplateType == PlateTemplateType.Cuvette && value > 1)
                {
                    value = 1;
                    _replicateRectangle.Height = 1;
                    OnPropertyChanged();
                }

                // Cuvette rows come from _rows, and a value above that throws unless this is a
                // copy.
                if (value > Rows && !_copy)
                {
                    throw new ArgumentOutOfRangeException(@"value", @"YWells cannot be larger than row count.");
                }

                _replicateRectangle.Height = value;
                OnPropertyChanged();
                OnPropertyChanged(() => ReplicateModel);
                OnPropertyChanged(() => ReplicateSizeY);
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => UseSpesificBlank));
                var size = new Size(ReplicateSizeX, ReplicateSizeY);
                if (size.Width <= Columns && size.Height <= Rows && _plateLayout != null)
                {
                    _plateLayout.UpdateSelectionSize(size);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [x wells has binding error].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [x wells has binding error]; otherwise, <c>false</c>.
        /// </value>
        public bool XWellsHasBindingError
        {
            get
            {
                return _xWellsHasBindingError;
            }

            set
            {
                if (object.Equals(_xWellsHasBindingError, value))
                {
                    return;
                }

                _xWellsHasBindingError = value;
                OnPropertyChanged();
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [y wells has binding error].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [y wells has binding error]; otherwise, <c>false</c>.
        /// </value>
        public bool YWellsHasBindingError
        {
            get
            {
                return _yWellsHasBindingError;
            }

            set
            {
                if (object.Equals(_yWellsHasBindingError, value))
                {
                    return;
                }

                _yWellsHasBindingError = value;
                OnPropertyChanged();
                NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
            }
        }

        /// <summary>
        /// Gets a value indicating whether [y wells editable].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [y wells editable]; otherwise, <c>false</c>.
        /// </value>
        public bool YWellsEditable
        {
            get { return PlateTemplateType != PlateTemplateType.Cuvette; }
        }

        /// <summary>
        /// Gets a value indicating whether [x wells editable].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [x wells editable]; otherwise, <c>false</c>.
        /// </value>
        public bool XWellsEditable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the replicate size x direction.
        /// </summary>
        /// <value>
        /// The replicate size x.
        /// </value>
        public int ReplicateSizeX
        {
            get
            {
                return GetReplicateColumns(UseSpesificBlank);
            }
        }

        /// <summary>
        /// Gets the replicate size y direction.
        /// </summary>
        /// <value>
        /// The replicate size y.
        /// </value>
        public int ReplicateSizeY
        {
            get
            {
                return GetReplicateRows(UseSpesificBlank);
            }
        }

        /// <summary>
        /// Gets the replicates model.
        /// </summary>
        /// <value>
        /// The replicates model.
        /// </value>
        public IList<IReplicateWellViewModel> ReplicateModel
        {
            get
            {
                return GetReplicateModel();
            }
        }

        /// <summary>
        /// Gets the type of the plate template.
        /// </summary>
        /// <value>
        /// The type of the plate template.
        /// </value>
        public PlateTemplateType PlateTemplateType
        {
            get
            {
                if (_plateTemplate == null)
                {
                    // Without a template the type is reported as Micro, so validation picks the
                    // Micro messages.
                    return PlateTemplateType.Micro;
                }

                return _plateTemplate.Type;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        /// true if this instance has errors; otherwise, false.
        public bool HasErrors
        {
            get
            {
                return GetErrorsList(null).Any();
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the errors for a given property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>instance which implements <see cref="IEnumerable"/>.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            return GetErrorsList(propertyName);
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <returns>Size as width represents the replicates columns; height represents the rows.</returns>
        internal Size GetSize()
        {
            return new Size(ReplicateSizeX, ReplicateSizeY);
        }

        /// <summary>
        /// Updates the size of the plate.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        internal void UpdateTemplateSize(int columns, int rows)
        {
            // Zero is accepted, and then the width and height below can be clamped to 0, which
            // GetErrorsList reports as too small.
            if (columns < 0)
            {
                throw new ArgumentOutOfRangeException("columns");
            }

            if (rows < 0)
            {
                throw new ArgumentOutOfRangeException("rows");
            }

            if (!object.Equals(_rows, rows))
            {
                _rows = rows;
                OnPropertyChanged(() => Rows);
            }

            if (!object.Equals(_columns, columns))
            {
                _columns = columns;
                OnPropertyChanged(() => Columns);
            }

            // Grow to at least 1 before clamping down, so that a zero-sized plate leaves the wells
            // at 0 and not at a negative value.
            if (XWells < 1 && Columns > 0)
            {
                XWells = 1;
            }

            if (YWells < 1 && Rows > 0)
            {
                YWells = 1;
            }

            // These clamps go through the setters, so each one also validates, raises
            // notifications and may resize the selection.
            if (XWells > Columns)
            {
                XWells = Columns;
            }

            if (YWells > Rows)
            {
                YWells = Rows;
            }

            NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
            NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
            NotifyErrorChanged(PropertyHelper.GetPropertyName(() => UseSpesificBlank));
        }

        /// <summary>
        /// Updates the plate template.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">if set to <c>true</c> [plates changed].</param>
        internal void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged)
        {
            if (plateTemplate == null)
            {
                throw new ArgumentNullException("plateTemplate");
            }

            // A disposed instance ignores template updates, so no notifications are raised after
            // it has been torn down.
            if (_disposed)
            {
                return;
            }

            // Without a plate change only the template reference is swapped. The current replicate
            // size and blank setting are kept, and no notifications are raised.
            if (!platesChanged)
            {
                _plateTemplate = plateTemplate;
                return;
            }

            // A new template resets the layout to its default: 2x1 when replicates are on and the
            // template has more than one column, otherwise 1x1, with no specific blank.
            if (!Equals(plateTemplate, _plateTemplate))
            {
                _plateTemplate = plateTemplate;
                bool update = false;

                // one horizontal and one vertical no spesific blank
                if ((UseReplicates && _plateTemplate.WellCountX > 1 && _replicateRectangle.Width != 2) || (!UseReplicates && _plateTemplate.WellCountX > 1 && _replicateRectangle.Width != 1) || (_plateTemplate.WellCountX == 1 && _replicateRectangle.Width != 1))
                {
                    // Fields are written directly instead of through the setters, so the old sizes
                    // are not validated against the new template and no message boxes appear.
                    _replicateRectangle.Width = UseReplicates && _plateTemplate.WellCountX > 1 ? 2 : 1;
                    update = true;
                    OnPropertyChanged(() => XWells);
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
                }

                if (_replicateRectangle.Height != 1)
                {
                    _replicateRectangle.Height = 1;
                    update = true;
                    OnPropertyChanged(() => YWells);
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
                }

                if (_useSpesificBlank)
                {
                    _useSpesificBlank = false;
                    update = true;
                    OnPropertyChanged(() => UseSpesificBlank);
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => YWells));
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => XWells));
                    NotifyErrorChanged(PropertyHelper.GetPropertyName(() => UseSpesificBlank));
                    _plateLayout.UpdateReplicateInformation(this);
                }

                if (update)
                {
                    var size = new Size(ReplicateSizeX, ReplicateSizeY);
                    _plateLayout.UpdateSelectionSize(size);
                    OnPropertyChanged(() => ReplicateSizeY);
                    OnPropertyChanged(() => ReplicateSizeX);
                    OnPropertyChanged(() => ReplicateModel);
                }
            }

            // These are raised even when the template did not change, because the cuvette-only
            // flags and sizes depend on the type.
            OnPropertyChanged(() => Rows);
            OnPropertyChanged(() => Columns);
            OnPropertyChanged(() => YWellsEditable);
            OnPropertyChanged(() => XWellsEditable);
            OnPropertyChanged(() => CanUseSpesificBlank);
        }

        /// <summary>
        /// Gets the errors list.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>List of errors.</returns>
        internal IEnumerable<string> GetErrorsList(string propertyName)
        {
            var result = new List<string>();

            // A null or empty name asks for every error, which is how HasErrors is computed.
            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => XWells) == propertyName)
            {
                // columns error
                if (ReplicateSizeX > Columns || XWellsHasBindingError)
                {
                    if (PlateTemplateType == PlateTemplateType.Cuvette)
                    {
                        result.Add(Resources.SessionModule.InvalidReplicateColumnsCuvette);
                    }
                    else if (PlateTemplateType == PlateTemplateType.Micro_Drop)
                    {
                        result.Add(Resources.SessionModule.InvalidReplicateColumnsMicroDrop);
                    }
                    else if (PlateTemplateType == PlateTemplateType.Micro)
                    {
                        result.Add(Resources.SessionModule.InvalidReplicateColumnsMicro);
                    }
                }
                else if (XWells < 1)
                {
                    result.Add(Resources.SessionModule.InvalidReplicateColumnsTooSmall);
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => YWells) == propertyName)
            {
                // rows error
                if (ReplicateSizeY > Rows || YWellsHasBindingError)
                {
                    if (PlateTemplateType == PlateTemplateType.Cuvette)
                    {
                        result.Add(Resources.SessionModule.InvalidReplicateRowsCuvette);
                    }
                    else if (PlateTemplateType == PlateTemplateType.Micro_Drop)
                    {
                        result.Add(Resources.SessionModule.InvalidReplicateRowsMicroDrop);
                    }
                    else if (PlateTemplateType == PlateTemplateType.Micro)
                    {
                        result.Add(Resources.SessionModule.InvalidReplicateRowsMicro);
                    }
                }
                else if (YWells < 1)
                {
                    result.Add(Resources.SessionModule.InvalidReplicateRowsTooSmall);
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => UseSpesificBlank) == propertyName)
            {
                if (UseSpesificBlank)
                {
                    // A blank error is listed only while the flag is set and the enlarged
                    // footprint leaves the plate.
                    if (ReplicateSizeX > Columns || ReplicateSizeY > Rows)
                    {
                        if (PlateTemplateType == PlateTemplateType.Cuvette)
                        {
                            result.Add(Resources.SessionModule.InvalidSpesificBlankCuvette);
                        }
                        else if (PlateTemplateType == PlateTemplateType.Micro_Drop)
                        {
                            result.Add(Resources.SessionModule.InvalidSpesificBlankMicroDrop);
                        }
                        else if (PlateTemplateType == PlateTemplateType.Micro)
                        {
                            result.Add(Resources.SessionModule.InvalidSpesificBlankMicro);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the values.
        /// </summary>
        /// <param name="replicatesViewModel">The replicates view model.</param>
        internal void UpdateValues(ReplicatesViewModel replicatesViewModel)
        {
            // The order matters. UseReplicates resets the sizes, so it must come first, and the
            // blank goes last so that it is checked against the copied sizes.
            UseReplicates = replicatesViewModel.UseReplicates;
            XWells = replicatesViewModel.XWells;
            YWells = replicatesViewModel.YWells;
            UseSpesificBlank = replicatesViewModel.UseSpesificBlank;
        }

        /// <summary>
        /// Gets the replicate columns.
        /// </summary>
        /// <param name="useSpesificBlank">if set to <c>true</c> [use spesific blank].</param>
        /// <returns>Columns replicate size.</returns>
        protected int GetReplicateColumns(bool useSpesificBlank)
        {
            // The blank adds a column to every shape except a single vertical column: a point, a
            // row or a block. Example: a 2x2 block with a blank takes 3 columns.
            if (useSpesificBlank && !RectangleExtensions.IsVerticalVector(_replicateRectangle))
            {
                if (RectangleExtensions.IsHorizontalVector(_replicateRectangle) || RectangleExtensions.IsRectangle(_replicateRectangle) || RectangleExtensions.IsPoint(_replicateRectangle))
                {
                    return _replicateRectangle.Width + 1;
                }
            }

            // Widths below 1 are reported as 1, so the selection size never becomes empty.
            if (_replicateRectangle.Width < 1)
            {
                return 1;
            }

            return _replicateRectangle.Width;
        }

        /// <summary>
        /// Gets the replicate size y.
        /// </summary>
        /// <param name="useSpesificBlank">if set to <c>true</c> [use spesific blank].</param>
        /// <returns>Rows replicate size.</returns>
        protected int GetReplicateRows(bool useSpesificBlank)
        {
            // The blank adds a row only for a single vertical column. Example: a 1x3 column with a
            // blank takes 4 rows.
            if (useSpesificBlank && !RectangleExtensions.IsHorizontalVector(_replicateRectangle) && !RectangleExtensions.IsPoint(_replicateRectangle) && !RectangleExtensions.IsRectangle(_replicateRectangle) && RectangleExtensions.IsVerticalVector(_replicateRectangle))
            {
                return _replicateRectangle.Height + 1;
            }

            if (_replicateRectangle.Height < 1)
            {
                return 1;
            }

            return _replicateRectangle.Height;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose of Managed Resources
                    _pipetContent.PropertyChanged -= PipetContent_PropertyChanged;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Determines whether [is horizontal replicate size valid] [the specified x wells].
        /// </summary>
        /// <param name="xWells">The x wells.</param>
        /// <param name="yWells">The y wells.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="useSpesificBlank">if set to <c>true</c> [use spesific blank].</param>
        /// <param name="type">The type.</param>
        /// <returns>returns true or false if the input values are valid or not</returns>
        private static bool IsHorizontalReplicateSizeValid(int xWells, int yWells, int columns, bool useSpesificBlank, PlateTemplateType type)
        {
            // This mirrors GetReplicateColumns: a vertical replicate means more than one row and
            // exactly one column, and in that case the blank does not add a column.
            bool verticalReplicate = yWells > 1 && xWells == 1;
            var cols = useSpesificBlank && !verticalReplicate ? xWells + 1 : xWells;
            // Micro_Drop is capped at 2 columns even when the columns argument is larger.
            if (type == PlateTemplateType.Micro_Drop && cols > 2)
            {
                return false;
            }

            if (cols > columns)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether [is vertical replicate size valid] [the specified y wells].
        /// </summary>
        /// <param name="yWells">The y wells.</param>
        /// <param name="xWells">The x wells.</param>
        /// <param name="rows">The rows.</param>
        /// <param name="useSpesificBlank">if set to <c>true</c> [use spesific blank].</param>
        /// <returns>
        ///   <c>true</c> if [is vertical replicate size valid] [the specified y wells]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsVerticalReplicateSizeValid(int yWells, int xWells, int rows, bool useSpesificBlank)
        {
            bool verticalReplicate = yWells > 1 && xWells == 1;
            var rws = useSpesificBlank && verticalReplicate ? yWells + 1 : yWells;
            if (rws > rows)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the replicate information.
        /// </summary>
        /// <param name="yWells">The y wells.</param>
        /// <param name="xWells">The x wells.</param>
        /// <returns>true if replicate sizes are valid; otherwise false.</returns>
        private bool ValidateReplicateInformation(int yWells, int xWells)
        {
            var validYReplicates = IsVerticalReplicateSizeValid(yWells, xWells, Rows, UseSpesificBlank);
            if (!validYReplicates)
            {
                var validationMessage = Resources.SessionModule.InvalidValue;

                if (PlateTemplateType == PlateTemplateType.Cuvette)
                {
                    validationMessage = Resources.SessionModule.InvalidReplicateRowsCuvette;
                }
                else if (PlateTemplateType == PlateTemplateType.Micro_Drop)
                {
                    validationMessage = Resources.SessionModule.InvalidReplicateRowsMicroDrop;
                }
                else if (PlateTemplateType == PlateTemplateType.Micro)
                {
                    validationMessage = Resources.SessionModule.InvalidReplicateRowsMicro;
                }

                // Messages appear only while replicates are on, and they are queued through the
                // dispatcher so they do not open during the binding update.
                if (UseReplicates)
                {
                    DispatcherHelper.ExecuteInBackground(() => ValidationHelper.ShowMessageBox(validationMessage, Resources.SessionModule.ReplicateRows, MessageBoxButton.OK, MessageBoxImage.Hand));
                }
            }

            var validXReplicates = IsHorizontalReplicateSizeValid(xWells, yWells, Columns, UseSpesificBlank, PlateTemplateType);
            if (!validXReplicates)
            {
                var validationMessage = Resources.SessionModule.InvalidValue;

                if (PlateTemplateType == PlateTemplateType.Cuvette)
                {
                    validationMessage = Resources.SessionModule.InvalidReplicateColumnsCuvette;
                }
                else if (PlateTemplateType == PlateTemplateType.Micro_Drop)
                {
                    validationMessage = Resources.SessionModule.InvalidReplicateColumnsMicroDrop;
                }
                else if (PlateTemplateType == PlateTemplateType.Micro)
                {
                    validationMessage = Resources.SessionModule.InvalidReplicateColumnsMicro;
                }

                if (UseReplicates)
                {
                    DispatcherHelper.ExecuteInBackground(() => ValidationHelper.ShowMessageBox(validationMessage, Resources.SessionModule.ReplicateColumns, MessageBoxButton.OK, MessageBoxImage.Hand));
                }
            }

            // The setters ignore this result. It only decides which messages are shown.
            return validXReplicates && validYReplicates;
        }

        /// <summary>
        /// Notifies the x has errors changed.
        /// </summary>
        /// <param name="viewModelPropertyName">Name of the view model property.</param>
        private void NotifyErrorChanged([CallerMemberName] string viewModelPropertyName = null)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(viewModelPropertyName));
            }
        }

        /// <summary>
        /// Gets the replicate model.
        /// </summary>
        /// <returns>replicate model.</returns>
        private IList<IReplicateWellViewModel> GetReplicateModel()
        {
            var list = new List<IReplicateWellViewModel>();

            int wellCounter = 0;
            // Wells are numbered row by row starting at 1. Example: a 2x2 replicate gives numbers
            // 1 to 4, each with a ReplicateCount of 4.
            int replicateCount = XWells * YWells;
            foreach (var row in Enumerable.Range(0, YWells))
            {
                foreach (var column in Enumerable.Range(0, XWells))
                {
                    wellCounter++;

                    var item = new ReplicateWellViewModel(ViewId)
                    {
                        Column = column,
                        Row = row,
                        ReplicateCount = replicateCount, 
                        ReplicateNumber = wellCounter
                    };

                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the PipetContent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void PipetContent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of sample type affects SampleColor, so every other property change is
            // ignored.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => _pipetContent.SampleType))
            {
                OnPropertyChanged(() => SampleColor);
            }
        }

        #endregion Methods
    }
}
