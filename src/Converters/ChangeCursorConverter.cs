using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Input;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  /// <summary>
  ///   Changes the cursor icon when a specific operation is running.
  /// </summary>
  [ValueConversion(typeof(bool), typeof(Cursor))]
  public class ChangeCursorConverter : IValueConverter, IMultiValueConverter
  {
    /// <summary>
    /// Cursors built from resource bytes are cached by resource name so each one is read only once
    /// per converter instance.
    /// </summary>
    private Dictionary<string, Cursor> _cursorDict;
    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="ChangeCursorConverter" /> class.
    /// </summary>
    public ChangeCursorConverter()
    {
      _cursorDict = new Dictionary<string, Cursor>();
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///   Converts a binding source value to the value passed to the UI target element according to predefined logic.
    /// </summary>
    /// <param name="value">The length converted from.</param>
    /// <param name="targetType">The target type.</param>
    /// <param name="parameter">The value of the parameter.</param>
    /// <param name="culture">The culture of the conversion.</param>
    /// <returns>The converted type.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return GetCursor(value, parameter);
    }

    /// <summary>
    ///   Converts a binding source value to the value passed to the UI target element according to predefined logic.
    /// </summary>
    /// <param name="values">The values converted from.</param>
    /// <param name="targetType">The type of the target element.</param>
    /// <param name="parameter">Parameter passed from the XAML.</param>
    /// <param name="culture">The culture of the conversion.</param>
    /// <returns>converted value</returns>
    /// <exception cref="System.ArgumentException">Invalid amount of parameters.;values</exception>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // values[0] is the running flag; an optional values[1] gives the cursor to show when not
      // running.
      if (values.Length < 1)
      {
        throw new ArgumentException("Invalid amount of parameters.", nameof(values));
      }

      var defaultCursor = values.Length > 1 ? values[1] as Cursor : null;

      var resultValue = GetCursor(values[0], parameter, defaultCursor);
      return resultValue;
    }

    /// <summary>
    ///   This converter is not supposed to support two-way binding.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <exception cref="System.NotImplementedException">Not implemented.</exception>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    ///   Converts value back from the binding target to the source object.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetTypes">The target types.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <exception cref="NotImplementedException"></exception>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
    #endregion

    /// <summary>
    ///   Get a cursor from a string parameter.
    /// </summary>
    /// <param name="value">Whether the operation is running.</param>
    /// <param name="parameter">The value as string.</param>
    /// <param name="defaultCursor">The default cursor.</param>
    /// <returns>The resulting cursor.</returns>
    private object GetCursor(object value, object parameter, Cursor defaultCursor = null)
    {
      // Neither call path has to supply a default; the arrow is used then.
      if (defaultCursor == null)
      {
        defaultCursor = Cursors.Arrow;
      }

      // A value that is not a bool, such as null or an unset value, counts as not running.
      var isCheck = value is bool b && b;
      if (isCheck && parameter != null)
      {
        // A Cursor passed directly as the parameter is returned as is.
        if (parameter is Cursor c)
        {
          return c;
        }

        string parameterString = parameter.ToString();
        if (!String.IsNullOrEmpty(parameterString) && _cursorDict.ContainsKey(parameterString))
        {
          return _cursorDict[parameterString];
        }

        // The parameter names a resource in the module's resources; when it is not a byte array
        // the code falls through to the default cursor.
        if (Resources.SessionModule.ResourceManager.GetObject(parameterString) is byte[] bytes)
        {
          try
          {
            Cursor cResult = new Cursor(new MemoryStream(bytes));
            _cursorDict.Add(parameterString, cResult);
            return cResult;
          }
          catch (ArgumentException)
          {
            // Bytes that do not form a valid cursor give the arrow and are not cached, so they are
            // read again on the next call.
            return Cursors.Arrow;
          }
        }
      }

      // Running with no parameter always shows the arrow, ignoring any default cursor.
      if (isCheck && parameter == null)
      {
        return Cursors.Arrow;
      }

      return defaultCursor;
    }
  }
}
