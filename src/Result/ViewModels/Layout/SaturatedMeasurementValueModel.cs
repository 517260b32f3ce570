
/*
 * Adds no members to MeasurementValueModel; it differs only by runtime type.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class SaturatedMeasurementValueModel : MeasurementValueModel
    {
        public SaturatedMeasurementValueModel()
        {
        }
    }
}
