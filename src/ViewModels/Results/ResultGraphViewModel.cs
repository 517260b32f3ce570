/*
 * Chart view model whose series are created as ResultSeriesViewModel and that reports whether any
 * of them is saturated. GraphViewModel.AddData raises IsSaturated after each merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    public class ResultGraphViewModel : GraphViewModel
    {
        public ResultGraphViewModel(Guid viewId) : base(viewId)
        {
        }

        public bool IsSaturated
        {
            // Relies on CreateSeries returning ResultSeriesViewModel for every series in the
            // collection.
            get { return Serieses != null && Serieses.Cast<ResultSeriesViewModel>().Any(s => s.IsSaturated); }
        }

        protected override SeriesViewModel CreateSeries(int id, IEnumerable<ChartDataModel> data)
        {
            return new ResultSeriesViewModel(id, this, data.Cast<ResultChartDataModel>(), ViewId);
        }
    }
}
