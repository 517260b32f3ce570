/*
 * Dialog result chart that adds a title, axis titles and a wavelength to ResultGraphViewModel. New
 * series are created as ResultSeriesViewModel, each with a legend looked up by series id in the
 * name map given at construction. UpdateTitles refreshes both axis titles from a graph result
 * builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    public class ResultDialogGraphViewModel : ResultGraphViewModel
    {
        /// <summary>
        /// Maps series id to legend text; ids missing from the map get an empty legend.
        /// </summary>
        protected readonly IDictionary<int, string> _nameMap;

        public ResultDialogGraphViewModel(string title, string xAxisTitle, string yAxisTitle, IDictionary<int, string> nameMap, Wavelength wavelength, Guid viewId)
            : base(viewId)
        {
            Title = title;
            XAxisTitle = xAxisTitle;
            YAxisTitle = yAxisTitle;
            Wavelength = wavelength;

            _nameMap = nameMap;
        }
 
        #region Properties

        public string Title
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string XAxisTitle
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string YAxisTitle
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public Wavelength Wavelength
        {
            get { return Get<Wavelength>(); }
            private set { Set(value); }
        }

        #endregion

        internal virtual void UpdateTitles(IGraphResultBuilder graphResultBuilder)
        {
            XAxisTitle = graphResultBuilder.GetXAxisName();
            YAxisTitle = graphResultBuilder.GetYAxisName();
        }

        /// <summary>
        /// Overrides the base factory so each new series carries a legend. For example, with the
        /// map {2: "A"}, id 2 gets legend "A" and id 5 gets an empty string. The points must be
        /// ResultChartDataModel for the cast to succeed.
        /// </summary>
        protected override SeriesViewModel CreateSeries(int id, IEnumerable<Platform.Domain.ChartDataModel> data)
        {
            string legend = string.Empty;
            if (_nameMap.ContainsKey(id))
            {
                legend = _nameMap[id];
            }

            return new ResultSeriesViewModel(id, legend, this, data.Cast<ResultChartDataModel>(), ViewId);
        }
    }
}
