/*
 * Exposes an Alpha filter measurement step's excitation, delay and integration times as whole
 * milliseconds over the model's nullable TimeSpan values, along with their allowed ranges and
 * their sum. The constructor links the measurement interval control to the filter selection, wires
 * three spin commands and registers validation name mappings. It also subscribes to
 * ProtocolRulesSet, so each time rules are set the min and max limits are refreshed from them.
 * Each spin snaps the current time to a multiple of 10 and then clamps it to those limits before
 * writing it back. Dispose removes the rules subscription.
 */
using System;
using System.Linq;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;


namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
  /// <summary>
  /// This is the view model for Alpha measurement media.
  /// </summary>
  public class AlphaMeasurementViewModel : MeasurementStepViewModel<AlphaFilterMeasurementStep>
  {
    #region Constructors
    public AlphaMeasurementViewModel() : this(null, Guid.Empty)
    {
    }

    public AlphaMeasurementViewModel(ProtocolStep step, Guid viewId) : base(step, viewId)
    {
      // The measurement interval control is initialised with the filter selection control, and
      // both are obtained through GetControlViewModel.
      MeasurementInterval.InitializeWithEntities(Filters);
      // The command parameter is unboxed to bool, so the view must bind a bool value; anything
      // else makes the cast throw when the command runs.
      ExcitationSpinCommand = new RelayCommand((spinUp) => { ExcitationSpin((bool)spinUp); });
      DelaySpinCommand = new RelayCommand((spinUp) => { DelaySpin((bool)spinUp); });
      IntegrationSpinCommand = new RelayCommand((spinUp) => { IntegrationSpin((bool)spinUp); });

      // These map view model property names to model property names for validation; DelayTime to
      // Delay is the only pair whose names differ.
      ValidationManager.PropertyMapper.AddPropertyMapping("ExcitationTime", "ExcitationTime");
      ValidationManager.PropertyMapper.AddPropertyMapping("DelayTime", "Delay");
      ValidationManager.PropertyMapper.AddPropertyMapping("IntegrationTime", "IntegrationTime");
      ValidationManager.PropertyMapper.AddPropertyMapping("UseSmallerAperture", "UseSmallerAperture");

      // This keeps the Min/Max properties in step with the rules each time they are set; Dispose
      // removes this handler again.
      ProtocolRulesSet += UpdateTimeRanges;
    }
    #endregion //Constructors

    #region Public commands
    public RelayCommand ExcitationSpinCommand { get; private set; }
    public RelayCommand DelaySpinCommand { get; private set; }
    public RelayCommand IntegrationSpinCommand { get; private set; }
    #endregion //Public commands

    #region Public properties

    /// <summary>
    /// Gets a value specifying the filter wheel filter that the step is configured to use.
    /// </summary>
    public IAlphaMultiFilterSelectionViewModel Filters
    {
      get { return GetControlViewModel<IAlphaMultiFilterSelectionViewModel>(); }
    }

    // excitation wavelength is fixed for Alpha plate
    public int FixedExcitationWavelength
    {
      get { return 680; }
    }

    public int ExcitationTime
    {
      // An unset model time reads as 0; otherwise the milliseconds are rounded to the nearest
      // integer, so 12.6 ms reads as 13.
      get { return ModelOrDummy.ExcitationTime == null ? 0 : (int) Math.Round(ModelOrDummy.ExcitationTime.Value.TotalMilliseconds);  }
      // MeasurementTime is raised too, because it is derived from this value.
      set { ModelOrDummy.ExcitationTime = TimeSpan.FromMilliseconds(value); OnPropertyChanged("ExcitationTime"); OnPropertyChanged(()=> MeasurementTime); OnModelChanged();}
    }
    /// <summary>
    /// Each limit defaults to 0 until UpdateTimeRanges sets it. Until then a spin clamps every
    /// value to 0, since Min(value, 0) is followed by Max(…, 0).
    /// </summary>
    public int ExcitationTimeMin
    {
      get { return Get<int>();  }
      set { Set(value); }
    }
    public int ExcitationTimeMax
    {
      get { return Get<int>();  }
      set { Set(value); }
    }

    public int DelayTime
    {
      get { return ModelOrDummy.Delay == null ? 0 : (int)Math.Round(ModelOrDummy.Delay.Value.TotalMilliseconds); }
      set { ModelOrDummy.Delay = TimeSpan.FromMilliseconds(value); OnPropertyChanged("DelayTime"); OnPropertyChanged(() => MeasurementTime); OnModelChanged(); }
    }
    public int DelayTimeMin
    {
      get { return Get<int>();  }
      set { Set(value); }
    }
    public int DelayTimeMax
    {
      get { return Get<int>();  }
      set { Set(value); }
    }

    public int IntegrationTime
    {
      get { return ModelOrDummy.IntegrationTime == null ? 0 : (int)Math.Round(ModelOrDummy.IntegrationTime.Value.TotalMilliseconds); }
      set { ModelOrDummy.IntegrationTime = TimeSpan.FromMilliseconds(value); OnPropertyChanged("IntegrationTime"); OnPropertyChanged(() => MeasurementTime); OnModelChanged(); }
    }
    public int IntegrationTimeMin
    {
      get { return Get<int>();  }
      set { Set(value); }
    }
    public int IntegrationTimeMax
    {
      get { return Get<int>();  }
      set { Set(value); }
    }

    /// <summary>
    /// This is sum of excitation, pause and emission (mesaurement) times since user can not read them directly.
    /// </summary>
    public int MeasurementTime
    {
      // Unset parts count as 0 through their getters, so 10 + unset + 50 gives 60.
      get { return ExcitationTime + DelayTime + IntegrationTime; }
    }

    /// <summary>
    /// If enabled user can select custom lag time. 
    /// If set to zero reader uses default pause.
    /// </summary>
    public ILagTimeViewModel LagTime
    {
      get { return GetControlViewModel<ILagTimeViewModel>(); }
    }

    public IStepDurationViewModel StepDuration
    {
      get { return GetControlViewModel<IStepDurationViewModel>(); }
    }

    /// <summary>
    /// The Measurement Interval control model.
    /// </summary>
    public IMeasurementIntervalViewModel MeasurementInterval
    {
      get { return GetControlViewModel<IMeasurementIntervalViewModel>(); }
    }

    public bool UseSmallerAperture
    {
      get
      {
        // An unset model flag reads as false.
        return ModelOrDummy.UseSmallerAperture != null ? ModelOrDummy.UseSmallerAperture.Value : false;
      }
      set
      {
        ModelOrDummy.UseSmallerAperture = value;
        OnPropertyChanged("UseSmallerAperture");
        OnModelChanged();
      }
    }

    public bool FilterNameVisible
    {
      get
      {
        // Visible when no filters are available, or when the first filter has a non-empty name;
        // only index 0 is inspected.
        return Filters.AvailableFilterItems.Count <= 0 ||
          (Filters.AvailableFilterItems[0].Name != null && !String.IsNullOrEmpty(Filters.AvailableFilterItems[0].Name));
      }
    }

    #endregion //Public properties

    #region Protected methods
    /// <summary>
    /// Dispose method.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> if Dispose is called explicitly.</param>
    protected override void Dispose(bool disposing)
    {
      // The handler is removed only on explicit disposal and only once; the base Dispose is still
      // called in every case.
      if (!_disposed)
      {
        if (disposing)
        {
          this.ProtocolRulesSet -= UpdateTimeRanges;
        }
      }

      base.Dispose(disposing);
    }
    #endregion //Protected methods

    #region Private methods

    private void UpdateTimeRanges(object sender, EventArgs e)
    {
      // Without rules, or when the limits query returns false, the method returns early and the
      // previous limits stay in place.
      if (ProtocolRules == null)
      {
        return;
      }

      TimeSpan excitationTimeRangeMin = default(TimeSpan);
      TimeSpan excitationTimeRangeMax = default(TimeSpan);
      TimeSpan delayTimeRangeMin = default(TimeSpan);
      TimeSpan delayTimeRangeMax = default(TimeSpan);
      TimeSpan integrationTimeRangeMin = default(TimeSpan);
      TimeSpan integrationTimeRangeMax = default(TimeSpan);

      if (!ProtocolRules.GetAlphaMeasurementTimeLimits(ref excitationTimeRangeMin, ref excitationTimeRangeMax, ref delayTimeRangeMin, ref delayTimeRangeMax, ref integrationTimeRangeMin, ref integrationTimeRangeMax))
      {
        return;
      }

      // The casts truncate fractional milliseconds instead of rounding, so 9.9 ms gives 9.
      ExcitationTimeMin = (int)excitationTimeRangeMin.TotalMilliseconds;
      ExcitationTimeMax = (int)excitationTimeRangeMax.TotalMilliseconds;
      DelayTimeMin = (int)delayTimeRangeMin.TotalMilliseconds;
      DelayTimeMax = (int)delayTimeRangeMax.TotalMilliseconds;
      IntegrationTimeMin = (int)integrationTimeRangeMin.TotalMilliseconds;
      IntegrationTimeMax = (int)integrationTimeRangeMax.TotalMilliseconds;
    }

    private void ExcitationSpin(bool spinUp)
    {
      // The value is rounded first and clamped afterwards, so the result can leave the 10 ms grid
      // when a limit is not a multiple of 10.
      int newValue = Round(ExcitationTime, spinUp);

      // limits check 
      newValue = Math.Min(newValue, ExcitationTimeMax);
      // The upper bound is applied first, so if Min exceeds Max the result equals Min.
      newValue = Math.Max(newValue, ExcitationTimeMin);

      ExcitationTime = newValue;
    }

    private void DelaySpin(bool spinUp)
    {
      int newValue = Round(DelayTime, spinUp);

      // limits check 
      newValue = Math.Min(newValue, DelayTimeMax);
      newValue = Math.Max(newValue, DelayTimeMin);

      DelayTime = newValue;
    }

    private void IntegrationSpin(bool spinUp)
    {
      int newValue = Round(IntegrationTime, spinUp);

      // limits check 
      newValue = Math.Min(newValue, IntegrationTimeMax);
      newValue = Math.Max(newValue, IntegrationTimeMin);

      IntegrationTime = newValue;
    }
    
    // Time spin control should round values to nearest 10
    private int Round(int value, bool up)
    {
      const int step = 10;

      // On a multiple of 10 the value moves a full step, so 40 becomes 50 up or 30 down. Otherwise
      // it snaps to the neighbouring multiple, so 37 becomes 40 up or 30 down. For negative input,
      // C# % yields a negative remainder, so -3 becomes 10 up and 0 down.
      int rest = value % step;
      if (rest == 0)
      {
        if (!up)
        {
          return value - step;
        }
        else
        {
          return value + step;
        }
      }
      else
      {
        if (!up)
        {
          return value - rest;
        }
        else
        {
          return value + (step - rest);
        }
      }
    }
    #endregion //Private methods
  }
}
