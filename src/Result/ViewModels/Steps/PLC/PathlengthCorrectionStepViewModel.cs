/*
 * Drives the pathlength-correction step editor. Each setter writes straight into the step model
 * through ModelOrDummy, raises a change notification and requests a recalculation. The wavelength
 * list is rebuilt from the parent result entity's wavelength info when result data or parameters
 * change. K-factor editing is enabled only for plate layouts that are not cuvette layouts and
 * contain no PCR plate. A popup view model loads K-factors on demand, and choosing one copies its
 * value into the KFactor property. Several boolean pairs are kept as one stored flag plus its
 * computed negation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Converters;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.PLC;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class PathlengthCorrectionStepViewModel : ResultStepViewModel<PathlengthCorrectionStep>
    {
        #region Constructors

        #region Constructors

        public PathlengthCorrectionStepViewModel(ResultStep step,
                                                 PlateTemplate plateTemplate,
                                                 Guid viewId,
                                                 Action<List<Guid>, bool> resultDisableAction,
                                                 Action<bool> updateSessionXmlDataAction,
                                                 IAuthorization authorization,
                                                 Action setSessionDirty) :
            base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            KFactorPopup = new KFactorPopupViewModel(viewId);
            // Unsubscribed again in Dispose, before the popup itself is disposed.
            KFactorPopup.KFactorSelected += KFactorPopup_KFactorSelected;
            // Starts empty; UpdateWavelengths later swaps in a new collection instead of editing
            // this one.
            Wavelengths = new ObservableCollection<UIWavelengthPair>();

            RefreshWavelengthsCommand = new RelayCommand(o =>
                                                         {
                                                             UpdateWavelengths();
                                                         });
            OpenKFactorsPopupCommand = new RelayCommand(o =>
                                                        {
                                                            OpenKFactorsPopup();
                                                        });

            // Links each bound property name to the name used for validation. Pathlength is paired
            // with the model's PathLength spelling, and the others are paired with themselves.
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(SelectedWavelength), nameof(SelectedWavelength));
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(KFactor), nameof(KFactor));
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(FormulaFactor), nameof(FormulaFactor));
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(Pathlength), nameof(PathlengthCorrectionStep.PathLength));
        } 
        #endregion

        #endregion Constructors

        #region Properties

        public RelayCommand RefreshWavelengthsCommand { get; private set; }

        public RelayCommand OpenKFactorsPopupCommand { get; private set; }

        public ObservableCollection<UIWavelengthPair> Wavelengths { get; private set; }

        public KFactorPopupViewModel KFactorPopup { get; private set; }

        public UIWavelengthPair SelectedWavelength
        {
            // Finds the pair that matches the stored excitation wavelength; returns null when the
            // list is empty or nothing matches.
            get { return Wavelengths.FirstOrDefault(x => x != null && x.IsEqual(ModelOrDummy.SelectedWavelength)); }
            set
            {
                var currentWavelength = ModelOrDummy.SelectedWavelength;
                // A null choice stores 0 rather than clearing the value.
                ModelOrDummy.SelectedWavelength = value?.ExcitationWavelength ?? 0;
                OnPropertyChanged();

                // Recalculates only when the stored wavelength actually changed, while the
                // notification above is raised on every assignment.
                if (ModelOrDummy.SelectedWavelength != currentWavelength)
                {
                    RequestRecalculation();
                }
            }
        }

        public double KFactor
        {
            // An unset model value reads as 0; the setter always stores a value, so after any edit
            // it is no longer null.
            get { return ModelOrDummy.KFactor ?? 0; }
            set
            {
                ModelOrDummy.KFactor = value;
                OnPropertyChanged();
                RequestRecalculation();
            }
        }

        public double Pathlength
        {
            get { return ModelOrDummy.PathLength ?? 0; }
            set
            {
                ModelOrDummy.PathLength = value;
                OnPropertyChanged();
                RequestRecalculation();
            }
        }

        public bool IsWavelengthSelectable
        {
            // A choice is offered only when there are two or more wavelengths; with one,
            // UpdateWavelengths selects it automatically.
            get { return Wavelengths.Count() > 1; }
        }

        public bool IsKFactorSelectable
        {
            get { return Get<bool>(); }
            set
            {
                Set(value);
                OnPropertyChanged();
                // IsPathlengthSelectable is derived from this flag, so it is notified too; exactly
                // one of the two inputs is editable at a time.
                OnPropertyChanged(() => IsPathlengthSelectable);
            }
        }

        public bool IsPathlengthSelectable
        {
            get { return !IsKFactorSelectable; }
        }

        public bool AreConcentrationsCalculated
        {
            get { return ModelOrDummy.CalculateConcentrations ?? false; }
            set
            {
                ModelOrDummy.CalculateConcentrations = value;
                OnPropertyChanged();
                RequestRecalculation();
            }
        }

        public bool UseDefaultFormula
        {
            get { return ModelOrDummy.UseDefaultFormula ?? false; }
            set
            {
                // An unset nullable never matches, so the first assignment always goes through,
                // even when it equals the default false.
                if (ModelOrDummy.UseDefaultFormula.HasValue && ModelOrDummy.UseDefaultFormula.Value == value)
                {
                    return;
                }

                ModelOrDummy.UseDefaultFormula = value;
                var oldFormulaFactor = FormulaFactor;
                // Switching formula inverts the factor, for example 4 becomes 0.25 and then 4
                // again. A factor of 0 is left alone to avoid dividing by zero. The FormulaFactor
                // setter also requests its own recalculation.
                if (oldFormulaFactor != 0)
                {
                    FormulaFactor = 1 / oldFormulaFactor;
                }

                OnPropertyChanged();
                OnPropertyChanged(() => UseExtinctionCoefficient);
                RequestRecalculation();
            }
        }

        public bool UseExtinctionCoefficient
        {
            get { return !UseDefaultFormula; }
        }

        public double FormulaFactor
        {
            get { return ModelOrDummy.FormulaFactor ?? 0; }
            set
            {
                ModelOrDummy.FormulaFactor = value;
                OnPropertyChanged();
                RequestRecalculation();
            }
        }

        public string Unit
        {
            get { return ModelOrDummy.Unit ?? string.Empty; }
            set
            {
                ModelOrDummy.Unit = value;
                OnPropertyChanged();
                RequestRecalculation();
            }
        }

        public bool UseAbsWithChildren
        {
            get { return ModelOrDummy.UseAbsInSubCalculations ?? false; }
            set
            {
                ModelOrDummy.UseAbsInSubCalculations = value;
                OnPropertyChanged();
                // Same stored-flag-plus-negation pattern as UseDefaultFormula and
                // UseExtinctionCoefficient.
                OnPropertyChanged(() => UseConcentrationWithChildren);
                RequestRecalculation();
            }
        }

        public bool UseConcentrationWithChildren
        {
            get { return !UseAbsWithChildren; }
        } 
        #endregion Properties

        #region Private Method
        #region Public Methods

        public override void AddResultData(ResultData resultData,
                                           Session session)
        {
            base.AddResultData(resultData, session);
            // Wavelengths depend on the result item, so they are re-read after the base has taken
            // the new data; the K-factor flag depends on the session's plate layout.
            UpdateWavelengths();
            UpdateKFactorSelectability();
        }

        public override void UpdateParameters(Session session)
        {
            base.UpdateParameters(session);
            UpdateWavelengths();
        }

        protected override void OnSessionSet(Session session)
        {
            base.OnSessionSet(session);
            // Runs once a session is available, since the check needs its plate layout; with no
            // layout, the flag keeps its previous value.
            UpdateKFactorSelectability();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    KFactorPopup.KFactorSelected -= KFactorPopup_KFactorSelected;
                    KFactorPopup.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void UpdateWavelengths()
        {
            var detectionModeViewModel = Parent as IResultEntityViewModel;
            var detectionModeResultItem = detectionModeViewModel?.ResultItem;
            var wavelengthInfo = detectionModeResultItem?.WavelengthInfo;

            // A missing parent, result item or wavelength info all yield an empty list rather than
            // null.
            var wavelengths = wavelengthInfo?.ToWavelengthPairList().Select(x => new UIWavelengthPair(x)).ToList() ?? new List<UIWavelengthPair>();
            // An unchanged list returns early, keeping the current collection and selection and
            // raising no notifications.
            if (AreWavelengthsEqual(wavelengths))
            {
                return;
            }

            Wavelengths = new ObservableCollection<UIWavelengthPair>(wavelengths);
            // A stored selection is kept when several wavelengths exist; otherwise the first one
            // is forced. For example, a one-entry list makes that entry the selection, and an
            // empty list stores 0 through the setter.
            if (!ModelOrDummy.SelectedWavelength.HasValue || Wavelengths.Count() < 2)
            {
                SelectedWavelength = Wavelengths.FirstOrDefault();
            }

            // The collection object was replaced, so bindings must be told to pick up the new
            // instance along with the derived properties.
            OnPropertyChanged(() => Wavelengths);
            OnPropertyChanged(() => SelectedWavelength);
            OnPropertyChanged(() => IsWavelengthSelectable);
        }

        private bool AreWavelengthsEqual(List<UIWavelengthPair> wavelengths)
        {
            return Wavelengths.ToList().AreEqual(wavelengths);
        }

        private void UpdateKFactorSelectability()
        {
            var plateLayout = Session?.PlateLayout;
            if (plateLayout == null)
            {
                return;
            }

            var hasPcr = plateLayout.Plates.Any(p => p.PlateTemplate.Type == PlateTemplateType.Pcr);
            // True only when the layout is not a cuvette layout and no plate uses a PCR template;
            // otherwise pathlength entry is offered instead.
            IsKFactorSelectable = !plateLayout.IsCuvetteLayout() && !hasPcr;
        }

        private async void OpenKFactorsPopup()
        {
            // Factors are fetched each time the popup opens, then handed to it as a list before it
            // is shown.
            var kFactors = await SessionFacade.GetKFactors();
            KFactorPopup.UpdateKFactors(kFactors.ToList());
            KFactorPopup.IsOpen = true;
        }

        private void SetKFactor(KFactor kFactor)
        {
            // A null selection leaves the current K-factor unchanged.
            if (kFactor == null)
            {
                return;
            }
            KFactor = kFactor.Value;
        }

        #endregion

        #region Event Handlers

        private void KFactorPopup_KFactorSelected(object sender,
                                                  KFactorPopupEvent e)
        {
            SetKFactor(e.KFactor);
        } 
        #endregion
        #endregion Private Method
    }
}
