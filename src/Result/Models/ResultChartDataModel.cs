/*
 * A chart point that also records its wavelength, iteration, series name and saturation flag for
 * result charts.
 */
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
  public  class ResultChartDataModel : ChartDataModel
    {       
        public Wavelength Wavelength { get; set; }
        public int Iteration { get; set; }
        public string SeriesName { get; set; }
        public bool IsSaturated { get; set; }
    }
}
