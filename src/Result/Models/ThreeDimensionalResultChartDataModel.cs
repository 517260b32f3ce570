/*
 * A result chart point with a group value, sample name and Z value for three-dimensional charts.
 * Its explicit I3DData X and Y members read and write the base point's XValue and YValue, so both
 * views of a point share the same coordinates.
 */
using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    public class ThreeDimensionalResultChartDataModel : ResultChartDataModel, I3DData
    {
        public string ItemGroupValue { get; set; }

        public string SampleName { get; set; }

        public double ZValue { get; set; }

        double I3DData.XValue
        {
            get
            {
                return base.XValue;
            }
            set
            {
                base.XValue = value;
            }
        }

        double I3DData.YValue
        {
            get
            {
                return base.YValue;
            }
            set
            {
                base.YValue = value;
            }
        }

    }
}
