
/*
 * A measurement value model with no members of its own; only its runtime type differs from its
 * base.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class SaturatedPercentageMeasurementValueModel : MeasurementValueModel
    {
        public SaturatedPercentageMeasurementValueModel()
        {
        }
    }
}
