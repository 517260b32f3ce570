/*
 * Holds a plate layout's concentration and dilution settings and turns them into per-sample
 * concentration values. Values come either from a series built from Initial, Step and an operator
 * symbol, or from numbers the user types one per line into Values. Every setter raises
 * PropertyChanged, and the constructor routes each such event into ErrorsChanged for the same
 * property name. INotifyDataErrorInfo validation lives in GetErrorsList, which checks one
 * property, or all of them when the name is null or empty. Callers walk samples through
 * GetConcentrationValue, passing the previous result and starting from null.
 */
namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Globalization;
  using System.Linq;
  using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;
  using Brimerel.MIP.UI.SessionModule.Resources;
  using Brimerel.MIP.Platform.Common;
  using Brimerel.MIP.Reader.Domain;
  using System.Threading;

  /// <summary>
  /// Validation is computed on demand from current state rather than stored, so HasErrors and
  /// GetErrors always reflect the latest property values.
  /// </summary>
  public class ContentCalculationViewModel : PlateLayoutViewModelBase, INotifyDataErrorInfo
  {
    #region constants

    /// <summary>
    /// Limit for total, integral and fractional digits of dilution and typed values, and the digit
    /// budget GetConcentrationValue rounds into.
    /// </summary>
    internal const int MaxConcentrationDigitCount = 28;

    internal const int MaxDilutionDigitCount = 28;

    /// <summary>
    /// Digit limit applied to Initial and Step in GetErrorsList.
    /// </summary>
    internal const int MaxFractionalDigitCount = 28;

    /// <summary>
    /// Lower bound for Initial, Step and each typed value; zero itself is accepted.
    /// </summary>
    internal static readonly decimal ConcentrationMinValue = 0;

    /// <summary>
    /// This is the smallest positive decimal (10^-28), so any dilution of zero or below fails
    /// validation.
    /// </summary>
    internal static readonly decimal DilutionMinValue = 0.0000000000000000000000000001M;

    internal const int UnitMaxLength = 20;

    #endregion constants

    #region fields

    /// <summary>
    /// Maps each operator to its display symbol; the Operator property and its setter translate
    /// between the two through this map.
    /// </summary>
    private IDictionary<Operator, string> _operatorsArray;

    /// <summary>
    /// Stored as the enum so CalculateNextValue can switch on it, while bindings see only the
    /// symbol.
    /// </summary>
    private Operator _operator;
    private IList<string> _operators;

    private decimal _step;

    private decimal _initial;

    private decimal _dilution;

    private string _unit;

    private string _values;

    private bool _useConcentrations;

    /// <summary>
    /// Chooses between series calculation and parsing of typed lines, both in GetConcentrationValue
    /// and in whether Values is validated.
    /// </summary>
    private ValueType _valueType;

    #endregion fields

    #region constructors

    public ContentCalculationViewModel()
      : this(Guid.Empty)
    {
    }

    public ContentCalculationViewModel(Guid viewId)
      : base(viewId)
    {
      // Symbols must stay unique because the Operator setter finds the enum by its symbol.
      this._operatorsArray = new Dictionary<Operator, string>();
      this._operatorsArray.Add(ViewModels.Operator.Add, "+");
      this._operatorsArray.Add(ViewModels.Operator.Subtract, "-");
      this._operatorsArray.Add(ViewModels.Operator.Multiply, "*");
      this._operatorsArray.Add(ViewModels.Operator.Divide, "/");

      // Snapshot of the symbols for binding; it is not rebuilt if the map changes later.
      this._operators = this._operatorsArray.Values.ToList();

      // These starting values match what SetDefaults restores.
      this._initial = 1;
      this._step = 1;
      this._unit = string.Empty;
      this._values = string.Empty;
      this._operator = ViewModels.Operator.Add;
      this._valueType = ValueType.Series;
      this._dilution = 1;

      // Subscribing to its own event means every raised PropertyChanged, including those for
      // derived properties, also raises ErrorsChanged with that name; Dispose removes the handler.
      this.PropertyChanged += this.OnPropertyChanged;
    }

    #endregion constructors

    #region events

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    #endregion events

    #region properties

    /// <summary>
    /// Runs the full validation on every read, because a null name makes GetErrorsList check all
    /// properties.
    /// </summary>
    public bool HasErrors =>
      this.GetErrorsList(null).Any();

    /// <summary>
    /// Switching mode changes whether Values is validated at all, so besides the derived flags it
    /// raises ErrorsChanged for Values explicitly.
    /// </summary>
    public ValueType ValueType
    {
      get
      {
        return this._valueType;
      }

      set
      {
        if (Equals(this._valueType, value))
        {
          return;
        }

        this._valueType = value;
        this.OnPropertyChanged();
        this.OnPropertyChanged(() => this.UseSeries);
        this.OnPropertyChanged(() => this.UseValues);
        this.OnPropertyChanged(() => this.HasErrors);
        this.NotifyErrorChanged(PropertyHelper.GetPropertyName(() => this.Values));
      }
    }

    public bool UseConcentrations
    {
      get
      {
        return this._useConcentrations;
      }

      set
      {
        // Only the visibility alias depends on this flag; it plays no part in validation.
        if (Equals(this._useConcentrations, value))
        {
          return;
        }

        this._useConcentrations = value;
        this.OnPropertyChanged();
        this.OnPropertyChanged(() => this.ContentCalculationVisible);
      }
    }

    public bool ContentCalculationVisible =>
      this.UseConcentrations;

    public bool UseSeries =>
      this._valueType == ValueType.Series;

    public bool UseValues =>
      this._valueType == ValueType.Values;

    /// <summary>
    /// Raising HasErrors here lets bindings on the overall error state refresh after a dilution
    /// edit.
    /// </summary>
    public decimal Dilution
    {
      get
      {
        return this._dilution;
      }

      set
      {
        if (Equals(this._dilution, value))
        {
          return;
        }

        this._dilution = value;
        this.OnPropertyChanged();
        this.OnPropertyChanged(() => this.HasErrors);
      }
    }

    public decimal Initial
    {
      get
      {
        return this._initial;
      }

      set
      {
        if (Equals(this._initial, value))
        {
          return;
        }

        this._initial = value;
        // The expression form resolves to the same property name as the parameterless call used in
        // other setters.
        this.OnPropertyChanged(() => this.Initial);
        this.OnPropertyChanged(() => this.HasErrors);
      }
    }

    public string Values
    {
      get
      {
        return this._values;
      }

      set
      {
        if (Equals(this._values, value))
        {
          return;
        }

        this._values = value;
        this.OnPropertyChanged(() => this.Values);
        this.OnPropertyChanged(() => this.HasErrors);
      }
    }

    public decimal Step
    {
      get
      {
        return this._step;
      }

      set
      {
        if (Equals(this._step, value))
        {
          return;
        }

        this._step = value;
        this.OnPropertyChanged(() => this.Step);
        this.OnPropertyChanged(() => this.HasErrors);
      }
    }

    public string Unit
    {
      get
      {
        return this._unit;
      }

      set
      {
        if (Equals(this._unit, value))
        {
          return;
        }

        this._unit = value;
        this.OnPropertyChanged();
        this.OnPropertyChanged(() => this.HasErrors);
      }
    }

    public string Operator
    {
      get
      {
        return this._operatorsArray[this._operator];
      }
      
      // A linear search over the symbols; an unknown symbol throws ArgumentException and leaves
      // the current operator untouched. There is no equality guard, so notifications fire even
      // when the same symbol is set again.
      set
      {
        var foundValue = false;
        foreach (var pair in this._operatorsArray)
        {
          if (string.Equals(pair.Value, value))
          {
            foundValue = true;
            this._operator = pair.Key;
            break;
          }
        }

        if (!foundValue)
        {
          throw new ArgumentException($"Operator {value} is not defined.", nameof(value));
        }

        this.OnPropertyChanged(() => this.Operator);
        // The divide-by-zero check on Step depends on the operator, so Step's errors must be
        // re-queried when it changes.
        this.NotifyErrorChanged(PropertyHelper.GetPropertyName(() => this.Step));
      }
    }

    public IList<string> Operators
    {
      get
      {
        return this._operators;
      }
    }

    #endregion properties

    #region methods

    /// <summary>
    /// Interface entry point; shares GetErrorsList with HasErrors.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
      return this.GetErrorsList(propertyName);
    }

    /// <summary>
    /// Removes first defined concentration values.
    /// </summary>
    /// <param name="count">Amount of values to be removed.</param>
    /// <param name="values">Optional exisitng values list.</param>
    internal void RemoveConcentrationValues(int count, IList<string> values = null)
    {
      // A count of zero or less returns without editing Values or raising any notification.
      if (count < 1)
      {
        return;
      }

      // Parsing once up front keeps the indices stable while Values is rewritten inside the loop.
      if (values == null)
      {
        values = this.GetUserDefinedValues();
      }

      foreach (var index in Enumerable.Range(0, count))
      {
        // Stops early when fewer lines exist than the requested count.
        if (values.Count <= index)
        {
          break;
        }

        var value = values[index];
        var valueWithNewLine = value + Environment.NewLine;
        // When the value and the value followed by a newline are found at the same position, the
        // line is removed together with its line break; otherwise only the value's characters go.
        // With a two-character newline, removing "2" from "1" + newline + "2" finds the value at 3
        // and no trailing newline, so only one character is removed and "1" plus its newline
        // remain.
        var firstIndex = this.Values.IndexOf(value, StringComparison.Ordinal);
        var lastIndex = this.Values.IndexOf(valueWithNewLine, StringComparison.Ordinal);
        if (firstIndex == lastIndex && firstIndex >= 0)
        {
          this.Values = this.Values.Remove(firstIndex, valueWithNewLine.Length);
        }
        else
        {
          this.Values = this.Values.Remove(firstIndex, value.Length);
        }
      }

      this.OnPropertyChanged(() => this.Values);
    }

    /// <summary>
    /// Calculates and returns next value by adding, multiplying or dividing the current value with step value.
    /// </summary>
    /// <remarks>If resulting value is too small or cannot be presented,
    /// method returns null. Value will have 15 most significant digits.</remarks>
    /// <param name="previousValue">Value which is used to calculate next value.</param>
    /// <returns>Next value or null.</returns>
    public decimal? CalculateNextValue(decimal previousValue)
    {
      // Works on a copy so that the Divide case can still compare against the original
      // previousValue.
      var newValue = previousValue;

      try
      {
        switch (this._operator)
        {
          case ViewModels.Operator.Add:
            newValue += this.Step;
            break;
          case ViewModels.Operator.Divide:
            newValue /= this.Step;
            // A nonzero value divided down to exactly zero has dropped below decimal precision, so
            // the series ends with null instead of continuing at zero.
            if (newValue == 0 && previousValue != 0)
            {
              return null;
            }

            // Only division results are shortened to 15 significant digits when they exceed the
            // digit limits.
            newValue = this.RoundTooLargeAmountOfDigits(newValue);
            break;
          case ViewModels.Operator.Multiply:
            newValue *= this.Step;
            break;
          case ViewModels.Operator.Subtract:
            newValue -= this.Step;
            break;
          default:
            throw new InvalidOperationException("Calculation with current operator is not supported.");
        }
      }
      catch (OverflowException)
      {
        return null;
      }
      catch (DivideByZeroException)
      {
        return null;
      }

      // Negative results also end the series: previous 1 with Step 2 and Subtract gives -1, so
      // null is returned.
      return newValue >= 0 ? newValue : (decimal?)null;
    }

    public IList<string> GetUserDefinedValues()
    {
      // An empty Values gives an empty list rather than null.
      var values = new string[0];
      if (!string.IsNullOrEmpty(this.Values))
      {
        // Splits on each newline character separately, so CRLF and lone LF both separate lines,
        // and empty pieces are dropped.
        values = this.Values.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      }

      // Whitespace-only lines are discarded, but kept entries are not trimmed.
      values = values.Where(v => !string.IsNullOrWhiteSpace(v)).ToArray();
      return values;
    }

    /// <summary>
    /// sampleNumber is 1-based; sample 1 reads the first line. A list with fewer lines than
    /// sampleNumber yields null.
    /// </summary>
    public decimal? GetNextValue(int sampleNumber, IList<string> values = null)
    {
      values = values ?? this.GetUserDefinedValues();
      if (values.Count < sampleNumber)
      {
        return null;
      }

      var valueString = values[sampleNumber - 1];
      try
      {
        // Parsing follows the current thread culture, so the decimal separator depends on the
        // user's settings; NumberStyles.Float also allows a sign and an exponent.
        var numberFormatInfo = Thread.CurrentThread.CurrentCulture.NumberFormat;
        var newValue = decimal.Parse(valueString, NumberStyles.Float, numberFormatInfo);
        // If the text parses to zero but still holds characters other than zeros and the
        // separator, for example "1E-40", the value could not be represented and null is returned;
        // "0.00" with a "." separator passes as zero.
        if (newValue == 0 && valueString.Replace(numberFormatInfo.NumberDecimalSeparator, string.Empty).Replace("0", string.Empty).Length > 0)
        {
          return null;
        }

        return newValue;
      }
      catch (FormatException)
      {
        return null;
      }
      catch (OverflowException)
      {
        return null;
      }
    }

    internal decimal? GetConcentrationValue(int sampleNumber, decimal? previousValue, IList<string> values = null)
    {
      decimal? newValue;
      if (this.ValueType == ValueType.Series)
      {
        // A null previous value marks the first sample of a series, which takes Initial unchanged.
        newValue = previousValue == null ? Initial : CalculateNextValue(previousValue.Value);
      }
      else
      {
        newValue = this.GetNextValue(sampleNumber, values);
      }

      // The lifted comparison is false for null, so a missing value passes through to the final
      // return.
      if (newValue < 0)
      {
        return null;
      }
      
      if (newValue.HasValue)
      {
        var integralDigits = newValue.Value.GetNumberOfIntegralDigits();
        var fractionalDigits = newValue.Value.GetNumberOfFractionalDigits();
        var totalDigits = integralDigits + fractionalDigits;
        // A value with more than 28 integral digits cannot fit the budget and is rejected.
        if (integralDigits > MaxConcentrationDigitCount)
        {
          return null;
        }

        // Otherwise the fractional part is rounded so the total fits: 3 integral plus 27
        // fractional digits is 30, so the value is rounded to 25 decimal places.
        if (totalDigits > MaxConcentrationDigitCount || fractionalDigits > MaxConcentrationDigitCount)
        {
          var digits = MaxConcentrationDigitCount - integralDigits;
          newValue = Math.Round(newValue.Value, digits, MidpointRounding.AwayFromZero);
        }

        return newValue;
      }

      return newValue;
    }

    /// <summary>
    /// Goes through the setters so bindings and ErrorsChanged fire, except for the operator, which
    /// is reset on the field because its setter takes a symbol, then announced by hand.
    /// </summary>
    internal void SetDefaults(bool setDilution = true, bool setConcentration = true)
    {
      if (setConcentration)
      {
        this.Initial = 1;
        this.Step = 1;
        this.Unit = string.Empty;
        this.Values = string.Empty;
        this.ValueType = ValueType.Series;
        this.UseConcentrations = false;
        this._operator = ViewModels.Operator.Add;
        this.OnPropertyChanged(() => this.Operator);
      }

      if (setDilution)
      {
        this.Dilution = 1;
      }
    }

    /// <summary>
    /// Copies every setting from another instance through the setters; Operator is set from its
    /// symbol, which also refreshes Step errors.
    /// </summary>
    internal void UpdateValues(ContentCalculationViewModel contentCalculationViewModel)
    {
      this.UseConcentrations = contentCalculationViewModel.UseConcentrations;
      this.Unit = contentCalculationViewModel.Unit;
      this.Values = contentCalculationViewModel.Values;
      this.ValueType = contentCalculationViewModel.ValueType;
      this.Initial = contentCalculationViewModel.Initial;
      this.Step = contentCalculationViewModel.Step;
      this.Dilution = contentCalculationViewModel.Dilution;
      this.Operator = contentCalculationViewModel.Operator;
    }

    /// <summary>
    /// Each block runs when the name is null or empty or matches its property, so a single call can
    /// gather messages for every property.
    /// </summary>
    internal IList<string> GetErrorsList(string propertyName)
    {
      var result = new List<string>();
      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Dilution) == propertyName)
      {
        // A dilution below the minimum gets only the minimum message, because the digit checks
        // below run only for values at or above it.
        if (this.Dilution < DilutionMinValue)
        {
          result.Add(string.Format(Thread.CurrentThread.CurrentCulture.NumberFormat, SessionModule.DilutionMinValue, DilutionMinValue));
        }

        var integralDigits = this.Dilution.GetNumberOfIntegralDigits();
        var fractionalDigits = this.Dilution.GetNumberOfFractionalDigits();
        var totalDigits = integralDigits + fractionalDigits;
        if (this.Dilution >= DilutionMinValue)
        {
          if (totalDigits > MaxConcentrationDigitCount)
          {
            result.Add(SessionModule.DilutionLengthError);
          }
          else if (fractionalDigits > MaxConcentrationDigitCount)
          {
            result.Add(string.Format(SessionModule.MaxFractionalDigitsError, MaxConcentrationDigitCount));
          }
        }
      }

      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Initial) == propertyName)
      {
        // Initial and Step follow the same pattern as dilution, using MaxFractionalDigitCount as
        // their digit limit.
        if (this.Initial < ConcentrationMinValue)
        {
          result.Add(SessionModule.InitialTooSmallError);
        }

        var integralDigits = this.Initial.GetNumberOfIntegralDigits();
        var fractionalDigits = this.Initial.GetNumberOfFractionalDigits();
        var totalDigits = integralDigits + fractionalDigits;
        if (this.Initial >= ConcentrationMinValue)
        {
          if (totalDigits > MaxFractionalDigitCount)
          {
            result.Add(SessionModule.InitialLengthError);
          }
          else if (fractionalDigits > MaxFractionalDigitCount)
          {
            result.Add(string.Format(SessionModule.MaxFractionalDigitsError, MaxFractionalDigitCount));
          }
        }
      }

      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Step) == propertyName)
      {
        if (this.Step < ConcentrationMinValue)
        {
          result.Add(SessionModule.StepTooSmallError);
        }

        var integralDigits = this.Step.GetNumberOfIntegralDigits();
        var fractionalDigits = this.Step.GetNumberOfFractionalDigits();
        var totalDigits = integralDigits + fractionalDigits;
        if (this.Step >= ConcentrationMinValue)
        {
          if (totalDigits > MaxFractionalDigitCount)
          {
            result.Add(SessionModule.StepLengthError);
          }
          else if (fractionalDigits > MaxFractionalDigitCount)
          {
            result.Add(string.Format(SessionModule.MaxFractionalDigitsError, MaxFractionalDigitCount));
          }
        }

        // Zero is a valid step for the other operators; only division by it is flagged.
        if (this.Step == 0 && this._operator == ViewModels.Operator.Divide)
        {
          result.Add(SessionModule.DivideByZeroError);
        }
      }

      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Values) == propertyName)
      {
        // Typed values are checked only in Values mode, and an empty text produces no error.
        if (this.ValueType == ValueType.Values && !string.IsNullOrEmpty(this.Values))
        {
          if (string.IsNullOrWhiteSpace(this.Values))
          {
            result.Add(SessionModule.ConcentrationValuesNotSpesified);
          }
          else
          {
            var parsedValues = this.GetUserDefinedValues();

            // Reached when the text holds only line breaks, which survive the whitespace check
            // only if they are not whitespace; the split then leaves nothing.
            if (parsedValues.Count == 0)
            {
              result.Add(SessionModule.ConcentrationValuesNotSpesified);
            }

            if (parsedValues.Any())
            {
              foreach (var concentrationValue in parsedValues)
              {
                try
                {
                  var decimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                  var parsedValue = decimal.Parse(concentrationValue, NumberStyles.Float, Thread.CurrentThread.CurrentCulture.NumberFormat);
                  // Same underflow rule as GetNextValue, reported as a length error; the remaining
                  // checks for that entry are skipped.
                  if (parsedValue == 0 && concentrationValue.Replace(decimalSeparator, string.Empty).Replace("0", string.Empty).Length > 0)
                  {
                    result.Add(string.Format(SessionModule.ConcentrationValueLengthError, concentrationValue));
                    continue;
                  }

                  if (parsedValue < ConcentrationMinValue)
                  {
                    result.Add(string.Format(SessionModule.ConcentrationValueTooSmallError, concentrationValue));
                  }

                  // Digit counts are taken from the text as typed, with the current culture,
                  // rather than from the parsed decimal.
                  var integralDigits = concentrationValue.GetNumberOfIntegralDigits(Thread.CurrentThread.CurrentCulture);
                  var fractionalDigits = concentrationValue.GetNumberOfFractionalDigits(Thread.CurrentThread.CurrentCulture);

                  if (integralDigits + fractionalDigits > MaxConcentrationDigitCount)
                  {
                    result.Add(string.Format(SessionModule.ConcentrationValueLengthError, concentrationValue));
                  }
                  else if (fractionalDigits > MaxConcentrationDigitCount)
                  {
                    result.Add(string.Format(SessionModule.MaxFractionalDigitsOnValueError, concentrationValue, MaxConcentrationDigitCount));
                  }
                }
                catch (OverflowException)
                {
                  result.Add(string.Format(SessionModule.ConcentrationValueLengthError, concentrationValue));
                }
                catch (Exception)
                {
                  result.Add(string.Format(SessionModule.ConcentrationValueInvalidSyntax, concentrationValue));
                }
              }
            }
          }
        }
      }

      if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Unit) == propertyName)
      {
        // A null or empty unit is allowed.
        if (!string.IsNullOrEmpty(this.Unit) && this.Unit.Length > UnitMaxLength)
        {
          result.Add(SessionModule.UnitTooLongError);
        }
      }

      return result;
    }

    /// <summary>
    /// The self-subscription is removed only on the first disposal with disposing true; the base
    /// class is disposed either way.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!this._disposed)
      {
        if (disposing)
        {
          this.PropertyChanged -= this.OnPropertyChanged;
        }
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Round result of simple mathematical operation by fifteen most significant digits if
    /// integral digits count or fractional digits count is greater than <see cref="MaxConcentrationDigitCount"/>.
    /// </summary>
    /// <param name="newValue">Result of mathematical operation.</param>
    /// <returns>Result that has maximum <see cref="MaxConcentrationDigitCount"/> digits.</returns>
    private decimal RoundTooLargeAmountOfDigits(decimal newValue)
    {
      var integralDigits = newValue.GetNumberOfIntegralDigits();
      var fractionalDigits = newValue.GetNumberOfFractionalDigits();
      // Any one of the three digit limits being exceeded triggers the rounding.
      if (fractionalDigits > MaxConcentrationDigitCount || integralDigits > MaxConcentrationDigitCount
                                                        || integralDigits + fractionalDigits > MaxConcentrationDigitCount)
      {
        newValue = ValueFormat.RoundToSignificantDigits(newValue, 15);
      }

      return newValue;
    }

    /// <summary>
    /// Bridges PropertyChanged to ErrorsChanged so validation feedback follows every property
    /// change.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      this.NotifyErrorChanged(args.PropertyName);
    }

    private void NotifyErrorChanged(string viewModelPropertyName)
    {
      // With no subscribers the call does nothing.
      if (this.ErrorsChanged != null)
      {
        this.ErrorsChanged(this, new DataErrorsChangedEventArgs(viewModelPropertyName));
      }
    }

    #endregion methods
  }
}
