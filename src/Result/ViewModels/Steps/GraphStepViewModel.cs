/*
 * View model for a graph result step: it exposes the step's titles, wavelength choice and well
 * selection for binding, and hands the calculated graph data to either a line or a bar chart. When
 * result data arrives, AddResultData first stores the session's plate layout. On the first
 * non-null layout, that seeds the well selection with all available wells and requests a
 * recalculation; every non-null layout refreshes the wavelengths. The base class then handles the
 * data, and the calculation's graph data is published. Wavelength pairs come from the parent
 * result entity's wavelength info, and the chosen pair is stored on the model as two nullable
 * integers. Well edits go through a popup whose WellsChanged event writes the selection back to
 * the model and recalculates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Graph;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// ViewModel class the GraphStep
    /// </summary>
    public class GraphStepViewModel : ResultStepViewModel<GraphStep>
    {
        /// <summary>
        /// Property-name keys for the model's excitation and emission wavelengths. They are
        /// resolved once here and used by WavelengthsValidationHandler to look up those properties'
        /// validation errors.
        /// </summary>
        private readonly string _excitationWavelengthProperty;
        private readonly string _emissionWavelengthProperty;
        /// <summary>
        /// Last plate layout received. While it is null, UpdatePlateLayout treats the next non-null
        /// layout as its first run.
        /// </summary>
        private PlateLayout _plateLayout;

        public GraphStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            Wavelengths = new ObservableCollection<UIWavelengthPair>();
            RefreshWavelengthsCommand = new RelayCommand(o => UpdateWavelengths());
            SelectWellsCommand = new RelayCommand(o => OpenWellPopup());

            WellPopup = new WellPopupViewModel(viewId);
            // This subscription is removed again in Dispose.
            WellPopup.WellsChanged += WellPopup_WellsChanged;

            // Set SelectWellsCommand as a substitute for Wells property for validation
            ValidationManager.PropertyMapper.AddPropertyMapping("SelectWellsCommand", "Wells");

            _excitationWavelengthProperty = PropertyHelper.GetPropertyName(() => ModelOrDummy.ExcitationWavelength);
            _emissionWavelengthProperty = PropertyHelper.GetPropertyName(() => ModelOrDummy.EmissionWavelength);

            // Wavelengths has no model property of its own, so its error list is built by merging
            // the excitation and emission wavelength errors.
            ValidationManager.HandlerEngine.AddValidationHandler(PropertyHelper.GetPropertyName(() => Wavelengths), WavelengthsValidationHandler);

            // Each time validation errors are set, the handlers are rerun so the Wavelengths error
            // list follows the latest excitation and emission errors.
            ValidationErrorsSet += GraphStepViewModel_ValidationErrorsSet;
        }

        public RelayCommand RefreshWavelengthsCommand { get; set; }

        public RelayCommand RefreshWellsCommand { get; private set; }

        public RelayCommand SelectWellsCommand { get; private set; }

        public WellPopupViewModel WellPopup { get; private set; }

        public IGraphCalculationData GraphDataLine { get; private set; }

        public IGraphCalculationData GraphDataBar { get; private set; }

        public GraphCalculationType GraphType { get; private set; }

        public string GraphTitle
        {
            // A null title is read as an empty string so bindings always get a string; the same
            // holds for XTitle and YTitle.
            get { return ModelOrDummy.GraphTitle ?? string.Empty; }

            set
            {
                ModelOrDummy.GraphTitle = value;

                // Each title edit reports a session XML data update by passing true, but only if
                // that action was supplied.
                if (UpdateSessionXmlDataAction != null)
                {
                    UpdateSessionXmlDataAction(true);
                }

                OnPropertyChanged(nameof(GraphTitle));
            }
        }

        public string XTitle
        {
            get { return ModelOrDummy.XTitle ?? string.Empty; }

            set
            {
                ModelOrDummy.XTitle = value;

                if (UpdateSessionXmlDataAction != null)
                {
                    UpdateSessionXmlDataAction(true);
                }

                OnPropertyChanged(nameof(XTitle));
            }
        }

        public string YTitle
        {
            get { return ModelOrDummy.YTitle ?? string.Empty; }

            set
            {
                ModelOrDummy.YTitle = value;

                if (UpdateSessionXmlDataAction != null)
                {
                    UpdateSessionXmlDataAction(true);
                }

                OnPropertyChanged(nameof(YTitle));
            }
        }

        public ObservableCollection<UIWavelengthPair> Wavelengths { get; private set; }

        public UIWavelengthPair SelectedWavelength
        {
            // The selection is derived from the model on each read by matching the stored pair
            // against the current list. It is null when the stored pair is not in the list.
            get { return FindSelectedWavelength(); }

            set
            {
                // A null pair, or a component equal to 0, is stored as null. For example, a pair
                // with excitation 485 and emission 0 stores ExcitationWavelength 485 and
                // EmissionWavelength null.
                var wavelength = value?.EmissionWavelength ?? 0;
                var excitationWavelength = value?.ExcitationWavelength ?? 0;

                ModelOrDummy.EmissionWavelength = wavelength == 0 ? null : (int?)wavelength;
                ModelOrDummy.ExcitationWavelength = excitationWavelength == 0 ? null : (int?)excitationWavelength;

                OnPropertyChanged(nameof(SelectedWavelength));
                RequestRecalculation();
            }
        }

        /// <summary>
        /// The selector is enabled only with two or more pairs; a single pair is always
        /// auto-selected by UpdateWavelengths.
        /// </summary>
        public bool IsWavelengthSelectable => Wavelengths.Count() > 1;

        public bool IsLineChart => GraphType == GraphCalculationType.Line;

        public bool IsBarChart => GraphType == GraphCalculationType.Bar;

        public override void AddResultData(ResultData resultData, Session session)
        {
                // A null layout still overwrites the stored one, so the next non-null layout
                // counts as a first time again: wells are seeded if empty and a recalculation is
                // requested.
                UpdatePlateLayout(session.PlateLayout);

            base.AddResultData(resultData, session);

            // The calculation is cast to IGraphCalculation, and its data goes to the chart that
            // matches its graph type.
            SetGraphData(resultData.Calculation as IGraphCalculation);
        }

        public override void UpdateParameters(Session session)
        {
            base.UpdateParameters(session);
            UpdateWavelengths();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing happens only once and only for managed disposal; base.Dispose is
            // called in every case.
            if (!_disposed)
            {
                if (disposing)
                {
                    WellPopup.Dispose();
                    WellPopup.WellsChanged -= WellPopup_WellsChanged;
                    ValidationErrorsSet -= GraphStepViewModel_ValidationErrorsSet;
                }
            }

            base.Dispose(disposing);
        }

        private void SetGraphData(IGraphCalculation calculation)
        {
            // IsLineChart and IsBarChart are computed from GraphType, so their change
            // notifications are raised by hand here.
            GraphType = calculation.Data.GraphType;
            OnPropertyChanged(() => IsLineChart);
            OnPropertyChanged(() => IsBarChart);

            // Only the property for the current type is replaced; the other chart keeps whatever
            // data it had before.
            if (IsLineChart)
            {
                GraphDataLine = calculation.Data;
                OnPropertyChanged(() => GraphDataLine);
            }

            if (IsBarChart)
            {
                GraphDataBar = calculation.Data;
                OnPropertyChanged(() => GraphDataBar);
            }
        }

        private void UpdatePlateLayout(PlateLayout plateLayout)
        {
            bool firstTime = _plateLayout == null;

            // Not need to be refresh lacking PlateLayout from ResultEntity
            _plateLayout = plateLayout;
            if (_plateLayout == null)
            {
                return;
            }

            if (firstTime)
            {
                // Wells are seeded only on the first layout and only when the model has none, so a
                // stored selection is kept.
                InitializeSelectedWells();
            }

            UpdateWavelengths();

            if (firstTime)
            {
                // Later layouts only refresh the wavelength list. Even then, a changed list can
                // still trigger a recalculation through the SelectedWavelength setter.
                RequestRecalculation();
            }
        }

        private void InitializeSelectedWells()
        {
            var availableWells = WellPopup.GetAvailableWells(_plateLayout);

            // Initialize Selected Wells with All Available Wells
            if (ModelOrDummy.Wells.Count() == 0 && availableWells.Count() > 0)
            {
                ModelOrDummy.Wells = availableWells.ToList();
            }
        }

        private void UpdateWavelengths()
        {
            var resultEntityViewModel = Parent as IResultEntityViewModel;
            var resultItem = resultEntityViewModel?.ResultItem;

            var wavelengthInfo = resultItem?.WavelengthInfo;
            // With no result entity parent or no wavelength info, the list is empty. That leads
            // below to a null selection, which clears both model wavelengths.
            var availableWavelengths = wavelengthInfo != null
                ? wavelengthInfo.ToWavelengthPairList().Select(x => new UIWavelengthPair(x)).ToList()
                    : new List<UIWavelengthPair>();

            // When the new list matches the current one, the method returns early, with no
            // selection change and no notifications.
            var equal = AreWavelengthsEqual(availableWavelengths);
            if (equal)
            {
                return;
            }

            // The collection is replaced rather than refilled, which is why Wavelengths is
            // notified explicitly below.
            Wavelengths = new ObservableCollection<UIWavelengthPair>(availableWavelengths);

            // The first pair is auto-selected when nothing is stored or fewer than two pairs
            // exist. A one-pair list always forces that pair, and an empty list sets null. The
            // setter also requests a recalculation.
            if (IsWavelengthSelected() == false || Wavelengths.Count() < 2)
            {
                SelectedWavelength = Wavelengths.FirstOrDefault();
            }

            OnPropertyChanged(() => Wavelengths);
            OnPropertyChanged(() => SelectedWavelength);
            OnPropertyChanged(() => IsWavelengthSelectable);
        }

        private List<ValidationError> WavelengthsValidationHandler()
        {
            List<ValidationError> excitationErrors;
            // Missing keys count as no errors, so the result is just the excitation errors
            // followed by the emission errors.
            if (ValidationErrors.TryGetValue(_excitationWavelengthProperty, out excitationErrors) == false)
            {
                excitationErrors = new List<ValidationError>();
            }

            List<ValidationError> emissionErrors;
            if (ValidationErrors.TryGetValue(_emissionWavelengthProperty, out emissionErrors) == false)
            {
                emissionErrors = new List<ValidationError>();
            }

            return excitationErrors.Concat(emissionErrors).ToList();
        }

        private UIWavelengthPair FindSelectedWavelength()
        {
            // Null entries are skipped; the first pair matching both stored values wins.
            return Wavelengths.FirstOrDefault(x => x != null && x.IsEqual(ModelOrDummy.ExcitationWavelength, ModelOrDummy.EmissionWavelength));
        }

        private bool IsWavelengthSelected()
        {
            return ModelOrDummy.EmissionWavelength.HasValue || ModelOrDummy.ExcitationWavelength.HasValue;
        }

        private bool AreWavelengthsEqual(List<UIWavelengthPair> wavelengths)
        {
            return Wavelengths.ToList().AreEqual(wavelengths);
        }

        private void OpenWellPopup()
        {
            // The popup is loaded with the model's wells and the current layout before opening, so
            // it shows the stored selection.
            WellPopup.Update(ModelOrDummy.Wells, _plateLayout);
            WellPopup.IsOpen = true;
        }

        private void OnWellsChanged()
        {
            // The popup's selection replaces the model's well list as a whole.
            ModelOrDummy.Wells = WellPopup.GetSelectedWells().ToList();
            RequestRecalculation();
        }

        private void WellPopup_WellsChanged(object sender, EventArgs e)
        {
            // Raised by the popup when its selection changes; subscribed in the constructor and
            // removed in Dispose.
            OnWellsChanged();
        }

        private void GraphStepViewModel_ValidationErrorsSet(object sender, ValidationErrorsSetEventArgs e)
        {
            // Rerunning the handlers rebuilds derived error lists such as the one for Wavelengths.
            ValidationManager.HandlerEngine.RunValidationHandlers();
        }
    }
}
