using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// The standard curve parameters model.
    /// </summary>
    public class StandardCurveParametersModel : CurveFitParametersModel<StandardCurveStep>, IStandardCurveParameters
    {
        /// <summary>
        /// The saved curves.
        /// </summary>
        private readonly ObservableCollection<Curve> _savedCurves = new ObservableCollection<Curve>();

        /// <summary>
        /// The use extrapolation.
        /// </summary>
        private bool _useExtrapolation;

        /// <summary>
        /// The force line through origin.
        /// </summary>
        private bool _forceLineThroughOrigin;

        /// <summary>
        /// The use saved curve.
        /// </summary>
        private bool _useSavedCurve;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardCurveParametersModel"/> class.
        /// </summary>
        /// <param name="step">
        /// The step.
        /// </param>
        /// <param name="wavelengthInfo">
        /// The wavelength info.
        /// </param>
        /// <param name="requestRecalculation">
        /// The request recalculation.
        /// </param>
        public StandardCurveParametersModel(StandardCurveStep step, WavelengthInfo wavelengthInfo, Action<int> requestRecalculation)
            : base(step, wavelengthInfo, requestRecalculation)
        {
            // Read-only wrapper over the private list; only ResetSavedCurves changes its contents,
            // and views still get its change notifications.
            SavedCurves = new ReadOnlyObservableCollection<Curve>(_savedCurves);
            _savedCurves.CollectionChanged += (s, e) => OnPropertyChanged(() => CanReuseSavedCurveFit);
        }

        /// <summary>
        /// Gets or sets a value indicating whether use extrapolation.
        /// </summary>
        public bool UseExtrapolation
        {
            get
            {
                return _useExtrapolation;
            }

            set
            {
                if (value != _useExtrapolation)
                {
                    _useExtrapolation = value;
                    OnPropertyChanged(() => UseExtrapolation);

                    // Recalculation is requested only when the step's stored value differs, so a
                    // setter that merely catches up with the step (as in Initialize) does not
                    // trigger a new fit.
                    var isStepChange = false;

                    // to check extrapolation parameter change
                    if (!Step.Extrapolate.HasValue || Step.Extrapolate.Value != value)
                    {
                        isStepChange = true;
                    }

                    Step.Extrapolate = _useExtrapolation;
                    if (isStepChange)
                    {
                        // int.MinValue is passed to every recalculation request in this class.
                        RequestRecalculation(int.MinValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether force line through origin.
        /// </summary>
        public bool ForceLineThroughOrigin
        {
            get
            {
                return _forceLineThroughOrigin;
            }

            set
            {
                if (value != _forceLineThroughOrigin)
                {
                    _forceLineThroughOrigin = value;
                    OnPropertyChanged(() => ForceLineThroughOrigin);

                    // Same rule as UseExtrapolation: recalculate only when the step's stored value
                    // actually changes.
                    var isStepChange = false;

                    // to check force through origin parameter change
                    if (!Step.ForceThroughOrigin.HasValue || Step.ForceThroughOrigin.Value != value)
                    {
                        isStepChange = true;
                    }

                    Step.ForceThroughOrigin = _forceLineThroughOrigin;
                    if (isStepChange)
                    {
                        RequestRecalculation(int.MinValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether is force line through origin allowed.
        /// </summary>
        public bool IsForceLineThroughOriginAllowed
        {
            get
            {
                // Forcing through the origin needs both axis transformations set and neither
                // logarithmic; an unset transformation also disallows it.
                return Step != null
                       && Step.YAxisTransformation.HasValue
                       && Step.YAxisTransformation.Value != ScaleType.Logarithmic
                       && Step.XAxisTransformation.HasValue
                       && Step.XAxisTransformation.Value != ScaleType.Logarithmic;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether use saved curve.
        /// </summary>
        public bool UseSavedCurve
        {
            get
            {
                return _useSavedCurve;
            }

            set
            {
                if (value != _useSavedCurve)
                {
                    _useSavedCurve = value;
                    OnPropertyChanged(() => UseSavedCurve);
                    OnPropertyChanged(() => UseSavedCurveFit);
                    OnPropertyChanged(() => AreParamsEnabled);

                    // Turning the option off detaches the curve from the step before the flag is
                    // written, so SelectedCurve reads null straight away.
                    if (!_useSavedCurve)
                    {
                        Step.SavedCurve = null;
                        OnPropertyChanged(() => SelectedCurve);
                    }
                    else if (_useSavedCurve && SelectedCurve == null &&
                             SavedCurves != null && SavedCurves.Any())
                    {
                        // Select the first saved curve when none is selected yet
                        Step.SavedCurve = SavedCurves.First();
                        OnPropertyChanged(() => SelectedCurve);
                    }

                    // This check runs after the automatic selection above, so Step.SavedCurve
                    // already holds the first saved curve when one exists.
                    var isStepChange = false;

                    // to check useSavedCurve parameter change
                    if (!Step.UseSavedCurve.HasValue || Step.UseSavedCurve.Value != value)
                    {
                        // Switching on with no curve available requests no recalculation, since
                        // there is nothing to fit against yet.
                        if (value && Step.SavedCurve == null)
                        {
                            isStepChange = false;
                        }
                        else
                        {
                            isStepChange = true;
                        }
                    }

                    Step.UseSavedCurve = _useSavedCurve;
                    if (isStepChange)
                    {
                        RequestRecalculation(int.MinValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the curve is taken from a saved curve (see <see cref="UseSavedCurve"/>).
        /// </summary>
        public bool UseSavedCurveFit
        {
            get
            {
                return UseSavedCurve;
            }

            set
            {
                UseSavedCurve = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a saved curve is there to be used.
        /// </summary>
        public bool CanReuseSavedCurveFit
        {
            get
            {
                return SavedCurves.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the fit parameters can be edited: not while a saved curve is used.
        /// </summary>
        public override bool AreParamsEnabled
        {
            get
            {
                return !UseSavedCurve;
            }
        }

        /// <summary>
        /// Gets or sets the selected curve.
        /// </summary>
        public Curve SelectedCurve
        {
            get
            {
                return Step.SavedCurve;
            }

            set
            {
                // Setting a curve while the option is off is ignored, so the step never holds a
                // curve that is not in use.
                if (value != null && !UseSavedCurve)
                {
                    // Can't select a curve unless "UseSavedCurve" is enable
                    return;
                }

                // Clearing the curve while the option is on is ignored, so an active option never
                // loses its curve.
                if (value == null && UseSavedCurve)
                {
                    // Can't detach the curve when using saved curve
                    return;
                }

                bool isStepChanged = false;
                // Recalculation runs when the curve is cleared, or when the in-use option gets a
                // first curve or one with a different Id; picking the same Id again does not
                // request it.
                if (value == null || ((Step.SavedCurve == null || Step.SavedCurve.Id != value.Id) &&
                    Step.UseSavedCurve.HasValue && Step.UseSavedCurve.Value))
                {
                    isStepChanged = true;
                }

                Step.SavedCurve = value;
                OnPropertyChanged(() => SelectedCurve);

                if (isStepChanged)
                {
                    RequestRecalculation(int.MinValue);
                }
            }
        }

        /// <summary>
        /// Gets the saved curves.
        /// </summary>
        public ReadOnlyObservableCollection<Curve> SavedCurves { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The reset saved curves.
        /// </summary>
        /// <param name="curves">
        /// The curves.
        /// </param>
        public void ResetSavedCurves(IEnumerable<Curve> curves)
        {
            // Cleared first, so a null argument leaves the list empty rather than unchanged.
            _savedCurves.Clear();

            if (curves == null)
            {
                return;
            }

            foreach (var curve in curves)
            {
                _savedCurves.Add(curve);
            }
        }

        /// <summary>
        /// The initialize.
        /// </summary>
        protected override void Initialize()
        {
            // A value missing on the step maps to false. Each setter then writes its value back to
            // the step, so the nulls become explicit false.
            if (Step.Extrapolate.HasValue)
            {
                UseExtrapolation = Step.Extrapolate.Value;
            }
            else
            {
                UseExtrapolation = false;
            }

            if (Step.ForceThroughOrigin.HasValue)
            {
                ForceLineThroughOrigin = Step.ForceThroughOrigin.Value;
            }
            else
            {
                ForceLineThroughOrigin = false;
            }

            if (Step.UseSavedCurve.HasValue)
            {
                UseSavedCurve = Step.UseSavedCurve.Value;
            }
            else
            {
                UseSavedCurve = false;
            }

            // Runs after the flags are loaded so a stored force-through-origin setting gets
            // switched off when a logarithmic axis disallows it.
            UpdateForceThroughOrigin();

            // Raised unconditionally, because the selected curve is read straight from the step
            // and no setter above always announces it.
            OnPropertyChanged(() => SelectedCurve);
        }

        /// <summary>
        /// The update force through origin.
        /// </summary>
        private void UpdateForceThroughOrigin()
        {
            // Switch ForceThroughOrigin off when a logarithmic Y/X scale doesn't allow it
            if (Step.ForceThroughOrigin.HasValue)
            {
                if (Step.ForceThroughOrigin.Value)
                {
                    if (!IsForceLineThroughOriginAllowed)
                    {
                        ForceLineThroughOrigin = false;
                    }
                }
            }

            OnPropertyChanged(() => IsForceLineThroughOriginAllowed);
        }
    }
}
