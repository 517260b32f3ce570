
/*
 * Adds no members to MeasurementValueModel; only its runtime type sets it apart.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class DisabledMeasurementValueModel : MeasurementValueModel
    {
        public DisabledMeasurementValueModel()
        {
        }
    }
}
