
/*
 * A measurement value model that adds no members; only its runtime type differs.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class BoldMeasurementValueModel : MeasurementValueModel
    {
        public BoldMeasurementValueModel()
        {
        }
    }
}
