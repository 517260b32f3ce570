namespace Brimerel.MIP.UI.SessionModule.Models
{
    /// <summary>
    /// Class for Measurement Results
    /// </summary>
    public class MeasResult
    {
        /// <summary>
        /// Gets or Sets Measurment Result value
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Gets or Sets Measurment Result Index
        /// </summary>
        public double Index { get; set; }

        /// <summary>
        /// Gets or Sets Measurement Result ID
        /// </summary>
        public double Id { get; set; }
    }
}
