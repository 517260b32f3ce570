/*
 * Wraps one CutoffLimit of a classification step for the UI. Name, colour, formula and order write
 * straight through to the model and raise change notifications, while the shown value and tooltips
 * are read from the parent step's CutoffLimitValues. A mini calculator edits the formula. When a
 * plate layout is present, opening it closes the calculator on the step's other limits and loads
 * this formula into it; closing it copies the formula back. Formula errors are taken from the
 * step's CutOffLimits errors whose index matches ListIndex. The step pushes changes in through
 * OnValueChanged and OnSessionSet.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using SessionModuleResources = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Classification
{
  public class CutoffLimitViewModel : EntityControlViewModel<ClassificationStepViewModel, ClassificationStep>
  {
    /// <summary>
    /// Shown instead of a number when the step has no value for this limit or the value is NaN.
    /// </summary>
    private static readonly string EMPTY_VALUE_TEXT = String.Empty;

    /// <summary>
    /// Not readonly because OnSessionSet replaces it; while it is null the calculator cannot be
    /// filled.
    /// </summary>
    private PlateLayout _plateLayout;
    private readonly ClassificationStepViewModel _step;
    private readonly CutoffLimit _cutoffLimit;

    public CutoffLimitViewModel( ClassificationStepViewModel stepViewModel, CutoffLimit cutoffLimit, int listIndex, PlateLayout plateLayout, Guid viewId )
      : base( stepViewModel, viewId )
    {
      if( cutoffLimit == null )
        throw new ArgumentNullException( "cutoffLimit" );
      if( stepViewModel == null )
        throw new ArgumentNullException( "stepViewModel" );

      _cutoffLimit = cutoffLimit;
      ListIndex = listIndex;
      _step = stepViewModel;
      _plateLayout = plateLayout;
      // Set once from the model's OrderNum here; assigning OrderNum later does not recompute it.
      IsBottom = cutoffLimit.OrderNum == 0;

      Calculator = new MiniCalculatorViewModel( viewId );

      OpenCalculatorCommand = new RelayCommand( OpenCalculator, CanOpenCalculator );
      CloseCalculatorCommand = new RelayCommand( CloseCalculator, CanCloseCalculator );

      // Ties the Formula property's errors to FormulaValidatorHandler, so per-limit errors come
      // from the step's collection-level validation.
      ValidationManager.HandlerEngine.AddValidationHandler( PropertyHelper.GetPropertyName( () => Formula ), FormulaValidatorHandler );
    }

    public Guid Id
    {
      get { return _cutoffLimit.Id; }
    }

    #region Properties bound to UI

    public RelayCommand OpenCalculatorCommand
    {
      get { return Get<RelayCommand>( "OpenCalculatorCommand" ); }
      set { Set( value, "OpenCalculatorCommand" ); }
    }

    public RelayCommand CloseCalculatorCommand
    {
      get { return Get<RelayCommand>( "CloseCalculatorCommand" ); }
      set { Set( value, "CloseCalculatorCommand" ); }
    }

    // Indicates whether this cutoff limit is at the bottom of the limit list.
    public Boolean IsBottom
    {
      get { return Get<Boolean>( "IsBottom" ); }
      set { Set( value, "IsBottom" ); }
    }

    // Indicates whether this cutoff limit is at the top of the limit list.
    public Boolean IsTop
    {
      get { return Get<Boolean>( "IsTop" ); }
      set { Set( value, "IsTop" ); }
    }

    public string CategoryName
    {
      get { return _cutoffLimit.CategoryName; }
      set
      {
        _cutoffLimit.CategoryName = value;
        OnPropertyChanged( "CategoryName" );
        // CategoryTooltip contains the name, so it must be refreshed with it.
        OnPropertyChanged( () => CategoryTooltip );
      }
    }

    public Color Color
    {
      // The model keeps the colour as an ARGB int, so it is converted on every get and set.
      get { return Color.FromArgb( _cutoffLimit.Color ); }
      set
      {
        _cutoffLimit.Color = value.ToArgb();
        OnPropertyChanged( "Color" );
      }
    }

    public string Formula
    {
      get { return _cutoffLimit.Formula; }
      set
      {
        _cutoffLimit.Formula = value;
        OnPropertyChanged( "Formula" );
      }
    }

    public int OrderNum
    {
      get { return _cutoffLimit.OrderNum; }
      set
      {
        _cutoffLimit.OrderNum = value;
        OnPropertyChanged( "OrderNum" );
      }
    }

    public Boolean IsCalculatorOpen
    {
      get { return Get<Boolean>( "IsCalculatorOpen" ); }
      set
      {
        // The value is stored before OpenCalculator or CloseCalculator runs, so both see the new
        // state and the commands' CanExecute checks agree with it.
        Set( value, "IsCalculatorOpen" );
        if( value )
          OpenCalculator();
        else
          CloseCalculator();
      }
    }

    public string Value
    {
      get
      {
        // Looks the limit up by Id in the step's values. A missing entry or NaN gives the empty
        // text; otherwise double.ToString() uses the current culture and no step number format.
        if( !_step.CutoffLimitValues.Any( x => x.Key.Id == Id ) )
          return EMPTY_VALUE_TEXT;

        var cutoffLimitValue = _step.CutoffLimitValues.First( x => x.Key.Id == Id ).Value;
        return !double.IsNaN( cutoffLimitValue )
          ? cutoffLimitValue.ToString()
          : EMPTY_VALUE_TEXT;
      }
    }

    public string LimitTooltip
    {
      get
      {
        var pair = _step.CutoffLimitValues.FirstOrDefault( x => x.Key.Id == Id );
        // A missing entry shows up as a pair with a null Key.
        if( pair.Key == null || double.IsNaN( pair.Value ) )
          return string.Format( SessionModuleResources.ClassificationCutoffLimitTooltip, EMPTY_VALUE_TEXT );

        // Unlike Value, the tooltip uses the step's number format and format type.
        var formattedLimit = ResultFormatter.Format( pair.Value, _step.NumberFormat, _step.NumberFormatType );
        return string.Format( SessionModuleResources.ClassificationCutoffLimitTooltip, formattedLimit );
      }
    }

    public string CategoryTooltip
    {
      get
      {
        // The next limit is the one whose OrderNum is one higher. With no next limit, its value is
        // empty.
        var nextCutoffLimit = FindSibling( 1 );
        var nextCutoffLimitValue = nextCutoffLimit == null ? String.Empty : nextCutoffLimit.Value;

        // IsBottom is checked first, so it wins if both flags are set. Example: order 1 named
        // Medium with value 1.5 and the next limit at 3 gives "1.5 ≤ Medium < 3".
        if( IsBottom )
          return String.Format( "{0} < {1}", CategoryName, nextCutoffLimitValue );
        if( IsTop )
          return String.Format( "{0} ≥ {1}", CategoryName, Value );
        return String.Format( "{0} ≤ {1} < {2}", Value, CategoryName, nextCutoffLimitValue );
      }
    }

    public MiniCalculatorViewModel Calculator
    {
      get { return Get<MiniCalculatorViewModel>( "Calculator" ); }
      set { Set( value, "Calculator" ); }
    }

    #endregion

    #region Properties not bound to UI

    internal CutoffLimit CutoffLimit
    {
      get { return _cutoffLimit; }
    }

    /// <summary>
    /// The position in the step's list. FormulaValidatorHandler matches it against CollectionIndex.
    /// </summary>
    internal int ListIndex
    {
      get { return Get<int>( "ListIndex" ); }
      set
      {
        Set( value, "ListIndex" );
        OnPropertyChanged( () => CategoryTooltip );
      }
    }

    #endregion

    #region Methods not bound to UI

    internal void OnSessionSet( Session session )
    {
      var oldPlateLayout = _plateLayout;
      _plateLayout = session != null ? session.PlateLayout : null;
      // The calculator is rebuilt only when the layout really changes; a null session clears it.
      if( !Equals( oldPlateLayout, _plateLayout ) )
        UpdateCalculator();
    }

    /// <summary>
    /// No-op while the calculator is closed. With no layout it closes the calculator, and that
    /// copies the formula back through CloseCalculator.
    /// </summary>
    internal void UpdateCalculator()
    {
      if( !IsCalculatorOpen )
        return;

      if( _plateLayout == null )
      {
        IsCalculatorOpen = false;
        return;
      }

      // The edited formula is saved to the model before Reset is called with the new layout and
      // sample groups.
      Formula = Calculator.CalculatorFormula.Formula;
      Calculator.Reset( _plateLayout, _step.SelectedSampleGroups.Cast<SampleGroup>().ToList() );
    }

    /// <summary>
    /// Called when the step's values change. It refreshes the three properties derived from them.
    /// </summary>
    internal void OnValueChanged()
    {
      OnPropertyChanged( () => Value );
      OnPropertyChanged( () => LimitTooltip );
      OnPropertyChanged( () => CategoryTooltip );
    }

    #endregion

    #region Event handlers

    protected override void NotifyErrorsChanged()
    {
      base.NotifyErrorsChanged();

      // Re-runs the Formula handler each time errors change, so this limit's errors follow the
      // step's list.
      ValidationManager.HandlerEngine.RunValidationHandler( PropertyHelper.GetPropertyName( () => Formula ) );
    }

    #endregion

    #region Parent overrides

    protected override void Dispose( Boolean disposing )
    {
      if( !_disposed )
      {
        if( disposing )
        {
          Calculator.Dispose();
        }
      }

      base.Dispose( disposing );
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Goes through IsCalculatorOpen so the setter's open or close logic runs. The paired
    /// CanExecute methods are mutually exclusive.
    /// </summary>
    private void OpenCalculator( Object param )
    {
      if( !IsCalculatorOpen )
        IsCalculatorOpen = true;
    }

    private Boolean CanOpenCalculator( Object param )
    {
      return !IsCalculatorOpen;
    }

    private void CloseCalculator( Object param )
    {
      if( IsCalculatorOpen )
        IsCalculatorOpen = false;
    }

    private Boolean CanCloseCalculator( Object param )
    {
      return IsCalculatorOpen;
    }

    private void OpenCalculator()
    {
      if( _plateLayout != null )
      {
        // Only one calculator per step stays open. Each one closed here writes its formula back
        // first.
        _step.CutoffLimits
          .Where( l => l.Id != Id && l.IsCalculatorOpen )
          .ForEach( l => l.IsCalculatorOpen = false );

        Calculator.Reset( _plateLayout, _step.SelectedSampleGroups.Cast<SampleGroup>().ToList() );
        // Loaded after Reset so the calculator starts from the model's current formula.
        Calculator.CalculatorFormula.Formula = Formula;
      }
      OpenCalculatorCommand.RaiseCanExecuteChanged();
      CloseCalculatorCommand.RaiseCanExecuteChanged();
    }

    private void CloseCalculator()
    {
      Formula = Calculator.CalculatorFormula.Formula;
      OpenCalculatorCommand.RaiseCanExecuteChanged();
      CloseCalculatorCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Returns null when the parent holds no errors under the CutOffLimits key. Otherwise it keeps
    /// only errors for this limit, so ListIndex 2 keeps entries with CollectionIndex 2.
    /// </summary>
    private List<ValidationError> FormulaValidatorHandler()
    {
      var key = PropertyHelper.GetPropertyName( () => ModelOrDummy.CutOffLimits );
      List<ValidationError> errors;
      if( !EntityViewModel.ValidationErrors.TryGetValue( key, out errors ) )
        return null;

      return errors.Where( x => x.CollectionIndex == ListIndex ).ToList();
    }

    private CutoffLimitViewModel FindSibling( int orderNumberDelta )
    {
      // Matches by OrderNum plus the delta, not by list position. Returns null when no limit has
      // that order.
      return _step.CutoffLimits.FirstOrDefault( x => x.OrderNum == OrderNum + orderNumberDelta );
    }

    #endregion
  }
}
