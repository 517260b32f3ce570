/*
 * Holds three text values describing a sample, with no behavior of its own.
 */
namespace Brimerel.MIP.UI.SessionModule.Summary.Models
{
    public class ChartExtraInfo
    {
        public string SampleName { get; set; }
        public string SampleType { get; set; }
        public string Info { get; set; }
    }
}
