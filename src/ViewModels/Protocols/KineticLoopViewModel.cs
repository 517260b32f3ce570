using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
  /// <summary>
  /// ViewModel for a kinetic loop step
  /// </summary>
  public class KineticLoopViewModel : ProtocolStepViewModel<KineticLoopStep>
  {
    #region Fields

    /// <summary>
    /// Cached value for total duration.
    /// </summary>
    private TimeSpan? _cachedTotalDuration;

    /// <summary>
    /// Cached value for loop count.
    /// </summary>
    private int? _cachedLoopCount;

    /// <summary>
    /// Storage of duration days values
    /// </summary>
    private int _totalDurationDays;

    /// <summary>
    /// Storage of duration time as timespan containing values to hours, min, sec
    /// </summary>
    private TimeSpan _totalDurationTime;
    /// <summary>
    /// Limits from the protocol rules, used for binding only. They are not enforced when LoopCount
    /// is set.
    /// </summary>
    private int _loopCountMin;
    private int _loopCountMax;
    /// <summary>
    /// False while UpdateEstimates writes LoopCount itself, so the setter does not call
    /// UpdateEstimates again.
    /// </summary>
    private bool _updateViaUI;

    #endregion //Fields
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="KineticLoopViewModel"/> class.
    /// </summary>
    public KineticLoopViewModel() : this(null, Guid.Empty)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="KineticLoopViewModel"/> class.
    /// </summary>
    /// <param name="step">The step.</param>
    /// <param name="viewId">The view id.</param>
    ///
    public KineticLoopViewModel(ProtocolStep step, Guid viewId) : base(step, viewId)
    {
      // Maps view property names to model property names so that validation errors on the model
      // show on the right fields, for example TotalDurationTime to TotalDuration.
      ValidationManager.PropertyMapper.AddPropertyMapping("TotalDurationTime", "TotalDuration");
      ValidationManager.PropertyMapper.AddPropertyMapping("IterationInterval", "IterationInterval");
      ValidationManager.PropertyMapper.AddPropertyMapping("ShakeOnTime", "ShakeOnTime");
      ValidationManager.PropertyMapper.AddPropertyMapping("ShakeOffTime", "ShakeOffTime");
      ValidationManager.PropertyMapper.AddPropertyMapping("LoopCount", "LoopCount");

      ValidationManager.PropertyMapper.AddPropertyMapping("ShakeType", "IsContinuousShake");

      InitializeCached();
      this.ModelSet += new EventHandler<EventArgs>(this.KineticLoopViewModel_ModelSet);
      this.ProtocolRulesSet += new EventHandler<EventArgs>(this.KineticLoopViewModel_ProtocolRulesSet);
      this.UpdateModelCommands += new EventHandler(this.KineticLoopViewModel_UpdateModelCommands);

      // Set last, so that UI edits of LoopCount recompute the estimates from here on.
      _updateViaUI = true;
    }

    #endregion //Constructors

    #region Public properties

    /// <summary>
    /// Sets interval between each measuring round for all wells
    /// </summary>
    public TimeSpan IterationInterval
    {
      get
      {
        // A null interval reads as zero.
        return ModelOrDummy.IterationInterval ?? new TimeSpan(0,0,0);
      }
      set
      {
        ModelOrDummy.IterationInterval = value;
        OnPropertyChanged("IterationInterval");
        this.OnModelChanged();
        this.UpdateEstimates();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the number of iterations to do for the task. Negative or zero value indicates that the protocol should be repeated until stop is pressed.
    /// </summary>
    public int LoopCount
    {
      // The model value wins. When it is null (duration mode), the cached count is shown, and 0 if
      // nothing is cached.
      get { return ModelOrDummy.LoopCount ?? _cachedLoopCount ?? 0; }
      set
      {
        // Compares with the cache, not the model, so writing the cached value again after a mode
        // switch does nothing.
        if (value == _cachedLoopCount) return;
              
        // Kept in the cache as well, so switching back to loop-count mode restores it.
        _cachedLoopCount = value;
        ModelOrDummy.LoopCount = _cachedLoopCount;
        OnPropertyChanged("LoopCount");
        this.OnModelChanged();

        if (_updateViaUI)
        {
          this.UpdateEstimates();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the minimum number of iterations for the loop count.
    /// </summary>
    public int LoopCountMin
    {
      get { return _loopCountMin; }
      private set
      {
        if (value == _loopCountMin) return;

        _loopCountMin = value;
        OnPropertyChanged("LoopCountMin");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the maximum number of iterations for the loop count.
    /// </summary>
    public int LoopCountMax
    {
      get { return _loopCountMax; }
      private set
      {
        if (value == _loopCountMax) return;

        _loopCountMax = value;
        OnPropertyChanged("LoopCountMax");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the total duration of the kinetic loop step.
    /// </summary>
    public TimeSpan TotalDuration
    {
      // The model value wins. In loop-count mode the model is null and the cached duration is
      // shown.
      get { return ModelOrDummy.TotalDuration ?? _cachedTotalDuration ?? TimeSpan.Zero; }
      set
      {
        _cachedTotalDuration = value;
        ModelOrDummy.TotalDuration = _cachedTotalDuration;
        OnPropertyChanged("TotalDuration");
        this.OnModelChanged();
        this.UpdateEstimates();
      }
    }

    /// <summary>
    /// Gets or sets value of DurationTime converted to TimeSpan variable
    /// </summary>
    public TimeSpan TotalDurationTime
    {
      get
      {
        return ModelOrDummy.TotalDuration ?? _totalDurationTime;
      }
      set
      {
        _totalDurationTime = value;
        // Days come from TotalDurationDays and the rest from the time part. Days in the given
        // value are dropped, so 1.02:00:00 with 3 days stored becomes 3.02:00:00.
        this.TotalDuration = new TimeSpan(TotalDurationDays, _totalDurationTime.Hours, _totalDurationTime.Minutes,
                                          _totalDurationTime.Seconds);
      }
    }

    /// <summary>
    /// Gets or sets days of TotalDurtion variable
    /// </summary>
    public int TotalDurationDays
    {
      get
      {
        // Days are read from the model first and fall back to the local field only when no
        // duration is set.
        return ModelOrDummy.TotalDuration == null ? _totalDurationDays : ModelOrDummy.TotalDuration.Value.Days;
      }
      set
      {
        _totalDurationDays = value;
        // Rebuilds the duration from the new days and the current time part, for example 2 days
        // with 05:30:00 gives 2.05:30:00.
        this.TotalDuration = new TimeSpan(_totalDurationDays, TotalDurationTime.Hours, TotalDurationTime.Minutes,
                                          TotalDurationTime.Seconds);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the step is configured by loop count instead of total duration.
    /// </summary>
    public bool IsLoopCountMode
    {
      get
      {
        // The mode is not stored anywhere: a null TotalDuration in the model means loop-count
        // mode.
        return ModelOrDummy.TotalDuration == null;
      }
      set
      {
        this.OnLoopCountModeChanged(value);
      }

    }

    /// <summary>
    /// Gets or sets a value indicating if the kinetic loop step uses interval based shake (fine grained kinetic shake) or continuous kinetic shaking (shake between two measuring round)
    /// </summary>
    public ShakeTypeExtended ShakeType
    {
      get
      {
        // A null IsContinuousShake counts as interval shaking.
        return !ModelOrDummy.IsContinuousShake.HasValue || !ModelOrDummy.IsContinuousShake.Value
                 ? ShakeTypeExtended.Interval
                 : ShakeTypeExtended.Continuous;
      }
      set
      {
        this.ModelOrDummy.IsContinuousShake = value == ShakeTypeExtended.Continuous;
        this.OnPropertyChanged("ShakeType");
        this.OnPropertyChanged(() => this.IsShakeEndTimeVisualizerVisible);
        this.OnModelChanged();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating if background shaking is on or off for the loop.
    /// </summary>
    public bool IsBackgroundShakeSet
    {
      get { return ModelOrDummy.BackGroundShake != null && (bool)ModelOrDummy.BackGroundShake; }
      set
      {
        ModelOrDummy.BackGroundShake = value;
        OnPropertyChanged("IsBackgroundShakeSet");
        this.OnModelChanged();
      }

    }

    /// <summary>
    /// Gets a value indicating if the visualizer is visible.
    /// </summary>
    public bool IsShakeEndTimeVisualizerVisible
    {
      // Shown only when rules are set, the capability allows it, and shaking is interval based.
      get { return (this.ProtocolRules != null) && this.ProtocolRules.CapabilityKnowledge.IsShakeEndTimeModifyVisible && (this.ShakeType == ShakeTypeExtended.Interval); }
    }

    /// <summary>
    /// Gets shake speed control viewmodel
    /// </summary>
    public KineticLoopShakeSpeedViewModel ShakeSpeed
    {
      get { return this.GetControlViewModel<KineticLoopShakeSpeedViewModel>(); }
    }

    /// <summary>
    /// Gets a value indicating Graphical timing visualizer control
    /// </summary>
    public IShakeVisualizerViewModel VisualizerModel
    {
      get { return this.GetControlViewModel<IShakeVisualizerViewModel>(); }
    }

    /// <summary>
    /// Gets value of shake on TimeSpan
    /// </summary>
    /// <remarks>
    /// This value is never used in anyway. It is here just for the sake of consistency between the other task types.
    /// </remarks>
    public TimeSpan ShakeOnTime
    {
      get
      {
        return ModelOrDummy.ShakeOnTime ?? new TimeSpan(0,0,0);
      }
      set
      {
        ModelOrDummy.ShakeOnTime = value;
        OnPropertyChanged("ShakeOnTime");
        this.OnModelChanged();
      }
    }

    /// <summary>
    /// Gets value of Shake off TimeSpan
    /// </summary>
    /// <remarks>
    /// This value is never used in anyway. It is here just for the sake of consistency between the other task types.
    /// </remarks>
    public TimeSpan ShakeOffTime
    {
      get
      {
        return ModelOrDummy.ShakeOffTime ?? new TimeSpan(0,0,0);
      }
      set
      {
        ModelOrDummy.ShakeOffTime = value;
        OnPropertyChanged("ShakeOffTime");
        this.OnModelChanged();
      }
    }

    /// <summary>
    /// Gets the estimation of the total time of the step. This as an estimation and might change as protocol commands are added in front of this step or some other factors. This value should not be used for any logic as it is here just for presentation purposes.
    /// </summary>
    public TimeSpan GetEstimatedTotalTime
    {
      get
      {
        TimeSpan totalTimeEstimate = TimeSpan.Zero;

        if ((this.ModelOrDummy != null) && (this.ProtocolRules != null) &&
            (this.ProtocolRules.GetEstimatedTotalTime(ref totalTimeEstimate, this.ModelOrDummy.Id)))
        {
          return totalTimeEstimate;
        }

        // Zero when there are no rules, no model, or the rules give no estimate.
        return TimeSpan.Zero;
      }
    }

    /// <summary>
    /// Gets the estimation of the number of iterations of the step. This as an estimation and might change as protocol commands are added in front of this step or some other factors. This value should not be used for any logic as it is here just for presentation purposes.
    /// </summary>
    public int EstimatedLoopCount
    {
      get
      {
        Int32 count = 0;
        // Zero when there are no rules, no model, or the rules give no iteration count.
        if ((this.ModelOrDummy != null) && (this.ProtocolRules != null) && (this.ProtocolRules.GetNumberOfKineticIterations(ref count, ModelOrDummy.Id)) )
        {
          return count;
        }

        return 0;
      }
    }

    #endregion //Public properties

    #region Protected methods
    /// <summary>
    /// Called when the plate template has been updated
    /// </summary>
    /// <param name="plateTemplate">The plate template.</param>
    /// <param name="platesChanged">if set to <c>true</c> [plates changed].</param>
    protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
    {
      base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
      this.ShakeSpeed.OnPlateTemplateUpdated();
    }

    /// <summary>
    /// Dispose method.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> if Dispose is called explicitly.</param>
    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          this.ModelSet -= new EventHandler<EventArgs>(this.KineticLoopViewModel_ModelSet);
          this.ProtocolRulesSet -= new EventHandler<EventArgs>(this.KineticLoopViewModel_ProtocolRulesSet);
          this.UpdateModelCommands -= new EventHandler(this.KineticLoopViewModel_UpdateModelCommands);
        }
      }

      base.Dispose(disposing);
    }
    #endregion //Protected methods

    #region Private methods

    /// <summary>
    /// Loop count Validation mode changed event handler. Changes the model to either LoopCount or TotalDuration mode based on the given parameter.
    /// </summary>
    private void OnLoopCountModeChanged(bool isLoopCountMode)
    {
      // Exactly one of LoopCount and TotalDuration is non-null in the model. The other is restored
      // from its cache.
      ModelOrDummy.LoopCount = isLoopCountMode ? _cachedLoopCount : null;
      ModelOrDummy.TotalDuration = isLoopCountMode ? null : _cachedTotalDuration;

      OnPropertyChanged(() => LoopCount);
      OnPropertyChanged(() => TotalDuration);
      OnPropertyChanged(() => IsLoopCountMode);
      this.UpdateEstimates();
      this.OnModelChanged();
    }

    /// <summary>
    /// Initializes the cached values from the model as needed.
    /// </summary>
    private void InitializeCached()
    {
      if (this.Model == null)
        return;

      // Keeps cached values already present. A model with no loop count defaults to 10 iterations.
      _cachedLoopCount = _cachedLoopCount ?? Model.LoopCount ?? 10;
      _cachedTotalDuration = _cachedTotalDuration ?? Model.TotalDuration ?? TimeSpan.Zero;
    }

    /// <summary>
    /// Protocols the rules set handler. Updates the min and max loop counts.
    /// </summary>
    private void OnProtocolRulesSet()
    {
      this.UpdateLoopCountLimits();
    }

    /// <summary>
    /// Updates the minimum and maximum loop counts.
    /// </summary>
    private void UpdateLoopCountLimits()
    {
      int min;
      int max;

      ValidationUtils.GetKineticLoopCountLimits(ProtocolRules, out min, out max);

      this.LoopCountMin = min;
      this.LoopCountMax = max;
    }

    /// <summary>
    /// Updates the estimated values.
    /// </summary>
    private void UpdateEstimates()
    {
      // In loop-count mode the total time is derived from the count. In duration mode the count is
      // derived from the duration and written back to LoopCount.
      if (this.IsLoopCountMode)
      {
        OnPropertyChanged(() => GetEstimatedTotalTime);
      }
      else
      {
        // Stops the LoopCount setter from calling UpdateEstimates again while the derived count is
        // written.
        this._updateViaUI = false;
        this.LoopCount = this.EstimatedLoopCount;
        this._updateViaUI = true;
        OnPropertyChanged(() => EstimatedLoopCount);
      }
    }

    /// <summary>
    /// Handler for model changed event. Initializes the cached value fields.
    /// </summary>
    private void KineticLoopViewModel_ModelSet(object sender, EventArgs e)
    {
      this.InitializeCached();
    }

    /// <summary>
    /// Handler for the protocol rules set event. Calls the correct method.
    /// </summary>
    private void KineticLoopViewModel_ProtocolRulesSet(object sender, EventArgs e)
    {
      this.OnProtocolRulesSet();
    }

    /// <summary>
    /// Handler for when the editor command mechanism has detected a change that required the update of the estimates
    /// </summary>
    private void KineticLoopViewModel_UpdateModelCommands(object sender, EventArgs e)
    {
      this.UpdateEstimates();
    }

    #endregion //Private methods
  }
}
