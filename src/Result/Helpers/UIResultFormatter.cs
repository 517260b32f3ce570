/*
 * Turns raw result cell values into display text. Both Format overloads first check the column
 * against NonFormattableFields and return such values unchanged. Otherwise they obtain a double
 * and pass it to ResultFormatter. The string overload parses with the current culture first and
 * then with the invariant culture, and it sends MeasurementTime columns to FormatTime instead. Any
 * value that cannot be read as a number comes back as it was given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.Helpers
{
    public static class UIResultFormatter
    {
        #region Public Methods and Operators

        public static string Format(object result, int numberFormat, CalculatedDataNumberFormatType numberFormatType, string fieldName)
        {
            if (!IsFormattableValue(fieldName))
            {
                return result.ToString();
            }

            double value;

            try
            {
                value = Convert.ToDouble(result);
            }
            catch (Exception)
            {
                return result.ToString();
            }

            return ResultFormatter.Format(value, numberFormat, numberFormatType);
        }

        /// <summary>
        /// This method is called if there is no exact type available. It does another measurement time range analysis and converts to seconds if possible.
        /// </summary>
        /// <param name="result">Value that needs to be formatted for display</param>
        /// <param name="numberFormat">Number format as retrieved from db</param>
        /// <param name="numberFormatType">Scientific or Decimal Point Settings</param>
        /// <param name="fieldName">Name of Column we're formatting for</param>
        /// <returns>Formatted number in string format</returns>
        public static string Format(string result, int numberFormat, CalculatedDataNumberFormatType numberFormatType, string fieldName)
        {
            if (!IsFormattableValue(fieldName))
            {
                return result;
            }

            // A clone is taken because the current culture's NumberFormatInfo may be read-only.
            // Editing the clone leaves the thread's culture as it was. The static cult field is
            // overwritten on each call.
            cult = (CultureInfo)CultureInfo.CurrentCulture.Clone();

            NumberFormatInfo numberFormatInfo = cult.NumberFormat;
            numberFormatInfo.NumberGroupSeparator = " ";

            double value;
            // This pass uses the current culture's decimal separator and allows a sign and an
            // exponent but no surrounding whitespace. For example, "1,5" under a comma-decimal
            // culture parses to 1.5.
            if (double.TryParse(result, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, numberFormatInfo, out value))
            {
                if (IsMeasurementTime(fieldName))
                {
                    return ResultFormatter.FormatTime(value);
                }
                return ResultFormatter.Format(value, numberFormat, numberFormatType);
            }

            // This is the fallback pass with invariant rules and surrounding whitespace allowed.
            // For example, " 1.5685E-05 " parses to 0.000015685 even when the first pass rejected
            // it.
            try
            {
                // 1.5685E-05 (Float) - invariant culture - .NET interprets '1 685           E - 05' to double ;  e ?= false -> no exception is thrown
                if (!double.TryParse(result, 
                    NumberStyles.AllowLeadingWhite | 
                    NumberStyles.AllowTrailingWhite | 
                    NumberStyles.AllowLeadingSign | 
                    NumberStyles.AllowDecimalPoint | 
                    NumberStyles.AllowExponent, 
                    CultureInfo.InvariantCulture, out value))
                {
                    // The text parsed under neither culture, so it is shown exactly as stored.
                    return result;
                }

                if (IsMeasurementTime(fieldName))
                {
                    return ResultFormatter.FormatTime(value);
                }
                return ResultFormatter.Format(value, numberFormat, numberFormatType);
            }
            catch (Exception)
            {
                return result;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// This is an exact, case-sensitive match against the enum member's name.
        /// </summary>
        private static bool IsMeasurementTime(string fieldName)
        {
            return fieldName == CalculationDataType.MeasurementTime.ToString();
        }

        private static bool IsFormattableValue(string fieldName)
        {
            return !NonFormattableFields.Contains(fieldName);
        }
        #endregion

        #region Static Fields

        /// <summary>
        /// Lists the column names whose values are never converted to numbers. Lookup is a linear
        /// Contains, so a repeated entry has no effect. The last entry is the localized group
        /// column header text, so matching follows the UI language.
        /// </summary>
        private static readonly List<string> NonFormattableFields = new List<string>
        {
            CalculationDataType.Wavelength.ToString(),
            CalculationDataType.WavelengthEm.ToString(),
            CalculationDataType.Plate.ToString(),
            CalculationDataType.Well.ToString(),
            CalculationDataType.Group.ToString(),
            CalculationDataType.Type.ToString(),
            CalculationDataType.Sample.ToString(),
            CalculationDataType.SerialNumber.ToString(),
            CalculationDataType.Sample.ToString(),
            CalculationDataType.KineticReading.ToString(),
            "#FOREGROUND#",
            Brimerel.MIP.UI.SessionModule.Resources.SessionModule.ColGroupHeader
        };

        /// <summary>
        /// Starts as the invariant culture and is replaced by a cloned current culture on each call
        /// of the string overload that reaches parsing.
        /// </summary>
        private static CultureInfo cult = CultureInfo.InvariantCulture;

        #endregion
    }
}
