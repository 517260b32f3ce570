/*
 * Contract for building chart data from results. Results are added, optionally recalculating
 * minimum and maximum values, or cleared, and are then read back as chart data models, either all
 * of them or only the newest. Axis ranges and names are queried per axis, and ranges are set
 * through UpdateMinAndMaxValues with nullable bounds. A separate graph-specific Y range is updated
 * for a wavelength pair given as an integer tuple. Flags report saturation, disabled state,
 * whether results exist and whether the range changed.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public interface IGraphResultBuilder
    {
        IEnumerable<Models.Result> Results { get; }
        IEnumerable<Models.Result> TargetsResults { get; }
        bool IsSaturated { get; }
        bool IsDisabled { get; }
        bool HasDisabledResults { get; }
        bool HasEnabledResults { get; }
        bool UpdateAll { get; }
        bool HasResults { get; }
        bool RangeUpdated { get; }

        void AddResults(IEnumerable<Models.Result> results, bool calculateMinAndMaxValues = false, bool calculateOnlyMinMax = false);
        void ClearResults();

        double GetMinXValue();
        double GetMaxXValue();
        double GetMinYValue();
        double GetMaxYValue();
        double GetMinYGraphSpecificValue();
        double GetMaxYGraphSpecificValue();

        string GetXAxisName();
        string GetYAxisName();

        IEnumerable<ResultChartDataModel> GetResultModels();
        IEnumerable<ResultChartDataModel> GetNewestResultModels();

        void UpdateMinAndMaxValues(double? minXValue, double? maxXValue, double? minYValue, double? maxYValue);

        void UpdateGraphSpecificYMinAndMax(Tuple<int, int> wlPair);

        void UpdateNumberFormatting(int numberFormat, CalculatedDataNumberFormatType numberFormatType);
    }
}
