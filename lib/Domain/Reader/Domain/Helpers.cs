namespace Brimerel.MIP.Reader.Domain
{
    using System;
    using System.Globalization;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>Rounds values the way they are displayed.</summary>
    public static class ValueFormat
    {
        /// <summary>Rounds a value to the digits of a number format.</summary>
        public static double GetRoundedValue(double value, int digits, CalculatedDataNumberFormatType format)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value == 0)
            {
                return value;
            }

            digits = Math.Max(0, Math.Min(15, digits));
            switch (format)
            {
                case CalculatedDataNumberFormatType.Exact:
                    return value;
                case CalculatedDataNumberFormatType.Scientific:
                    return (double)RoundToSignificantDigits((decimal)Clamp(value), Math.Max(1, Math.Min(28, digits + 1)));
                case CalculatedDataNumberFormatType.ESignificantFigure:
                    return (double)RoundToSignificantDigits((decimal)Clamp(value), Math.Max(1, digits));
                default:
                    return Math.Round(value, digits, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>Rounds a value to the digits of a number format; null stays null.</summary>
        public static double? GetRoundedValue(double? value, int digits, CalculatedDataNumberFormatType format)
        {
            return value.HasValue ? GetRoundedValue(value.Value, digits, format) : (double?)null;
        }

        /// <summary>Rounds a value to a number of significant digits.</summary>
        public static decimal RoundToSignificantDigits(decimal value, int digits)
        {
            if (value == 0)
            {
                return 0;
            }

            var scale = (int)Math.Floor(Math.Log10((double)Math.Abs(value))) + 1;
            var decimals = digits - scale;
            if (decimals >= 0)
            {
                return Math.Round(value, Math.Min(28, decimals), MidpointRounding.AwayFromZero);
            }

            var factor = (decimal)Math.Pow(10, -decimals);
            return Math.Round(value / factor, MidpointRounding.AwayFromZero) * factor;
        }

        private static double Clamp(double value)
        {
            return Math.Max((double)decimal.MinValue / 10, Math.Min((double)decimal.MaxValue / 10, value));
        }
    }

    /// <summary>Formats result values for display.</summary>
    public static class ResultFormatter
    {
        /// <summary>Formats a value with the digits and type of a number format.</summary>
        public static string Format(double value, int digits, CalculatedDataNumberFormatType format)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            digits = Math.Max(0, Math.Min(15, digits));
            switch (format)
            {
                case CalculatedDataNumberFormatType.Exact:
                    return value.ToString("R", CultureInfo.CurrentCulture);
                case CalculatedDataNumberFormatType.Fixed:
                    return value.ToString("F" + digits, CultureInfo.CurrentCulture);
                case CalculatedDataNumberFormatType.Scientific:
                    return value.ToString("E" + digits, CultureInfo.CurrentCulture);
                case CalculatedDataNumberFormatType.ESignificantFigure:
                    return ValueFormat.GetRoundedValue(value, digits, format).ToString("G" + Math.Max(1, digits), CultureInfo.CurrentCulture);
                default:
                    return ValueFormat.GetRoundedValue(value, digits, format).ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>Formats a time in milliseconds as hours:minutes:seconds.milliseconds.</summary>
        public static string FormatTime(double milliseconds)
        {
            if (double.IsNaN(milliseconds) || double.IsInfinity(milliseconds))
            {
                return string.Empty;
            }

            var time = TimeSpan.FromMilliseconds(Math.Abs(milliseconds));
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}:{3:00}.{4:000}", milliseconds < 0 ? "-" : string.Empty, (int)time.TotalHours, time.Minutes, time.Seconds, time.Milliseconds);
        }
    }

    /// <summary>Helpers shared by the reader modules.</summary>
    public static class ReaderCommonHelpers
    {
        /// <summary>Returns the symbol of a replicate: the sample name and the well address (row letters and column number, or
        /// the position alone when the plate has one row).</summary>
        public static string ToSymbol(string sampleName, int x, int y, int wellCountY, char separator)
        {
            var row = y < 26 ? ((char)('A' + y)).ToString() : string.Concat((char)('A' + (y / 26) - 1), (char)('A' + (y % 26)));
            return sampleName + separator + (wellCountY > 1 ? row : string.Empty) + (x + 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Identifies instrument models.</summary>
    public static class InstrumentIdentification
    {
        /// <summary>Returns the product key of an instrument model, used to choose its facades.</summary>
        public static string GetProduct(InstrumentType instrumentType)
        {
            return instrumentType == null ? string.Empty : instrumentType.Identifier ?? string.Empty;
        }

        /// <summary>Returns whether the model belongs to the Ascent family.</summary>
        public static bool IsAscentFamily(InstrumentType instrumentType)
        {
            return GetProduct(instrumentType).StartsWith("Ascent", StringComparison.OrdinalIgnoreCase);
        }
    }
}
