namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.BasicCalculation
{
    /// <summary>
    /// The data source type enum.
    /// </summary>
    public enum DataSourceType
    {
        /// <summary>
        /// Names one of two data sources for a basic calculation.
        /// </summary>
        A, 
        B,

        /// <summary>
        /// Second name of <see cref="A"/>.
        /// </summary>
        DataSourceA = A
    }
}
