/*
 * Contract for building one-dimensional measurement value models from results. Results are added
 * or cleared, then read back as either all models or only the newest ones. The builder offers a
 * single minimum and maximum value, number formatting updates, and flags for saturation, disabled
 * state and range changes.
 */
using System.Collections.Generic;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public interface IOneDimensionalResultBuilder
    {
        List<Models.Result> Results { get; }
        bool UpdateAll { get; }
        bool IsDisabled { get; }
        bool IsSaturated { get; }
        bool HasDisabledResults { get; }
        bool HasEnabledResults { get; }
        bool RangeUpdated { get; }

        void AddResults(IEnumerable<Models.Result> results);
        void ClearResults();

        List<MeasurementValueModel> GetResultModels();
        List<MeasurementValueModel> GetNewestResultModels();

        double GetMinValue();
        double GetMaxValue();

        void UpdateNumberFormatting(int numberFormat, CalculatedDataNumberFormatType numberFormatType);
    }
}
