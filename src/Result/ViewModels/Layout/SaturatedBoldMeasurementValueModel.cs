
/*
 * A measurement value model that adds no members; only its runtime type differs.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class SaturatedBoldMeasurementValueModel : MeasurementValueModel
    {
        public SaturatedBoldMeasurementValueModel()
        {
        }
    }
}
