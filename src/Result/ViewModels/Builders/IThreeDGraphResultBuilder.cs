/*
 * Extends the graph result builder with a Z axis: its minimum, maximum and name, plus a range
 * update that covers all three axes.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public interface IThreeDGraphResultBuilder : IGraphResultBuilder
    {
        double GetMinZValue();
        double GetMaxZValue();
        string GetZAxisName();

        void UpdateMinAndMaxValues(double? minXValue, double? maxXValue, double? minYValue, double? maxYValue, double? minZValue, double? maxZValue);
    }
}
