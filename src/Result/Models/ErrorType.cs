/*
 * Enumerations for error severity (none, error, warning) and for measurement time units in
 * seconds, minutes or hours.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    /// <summary>
    /// Error type
    /// </summary>
    public enum ErrorType
    {
        None,

        Error,

        Warning
    }

    public enum MeasurementTimeRange
    {
        Seconds,
        Minutes,
        Hours
    }
}
