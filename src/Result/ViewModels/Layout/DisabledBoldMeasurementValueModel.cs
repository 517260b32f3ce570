
/*
 * A measurement value model with no added members; it differs only by runtime type.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class DisabledBoldMeasurementValueModel : MeasurementValueModel
    {
        public DisabledBoldMeasurementValueModel()
        {
        }
    }
}
