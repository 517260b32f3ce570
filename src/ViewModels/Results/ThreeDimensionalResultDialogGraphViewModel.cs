/*
 * Three-dimensional version of the dialog chart that adds a Z axis title, a Z range and a keyed
 * selectable item. It passes the base a Wavelength of type None with zero values. Both overrides
 * cast the builder to IThreeDGraphResultBuilder to read the Z values.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    public class ThreeDimensionalResultDialogGraphViewModel : ResultDialogGraphViewModel
    {
        public ThreeDimensionalResultDialogGraphViewModel (string title, string xAxisTitle, string yAxisTitle, string zAxisTitle,
            IDictionary<int, string> nameMap, IKeyedSelectableItem item, Guid viewId)
            : base(title, xAxisTitle, yAxisTitle, nameMap, new Wavelength(WavelengthType.None, 0, 0), viewId)
        {
            ZAxisTitle = zAxisTitle;
            Item = item;
        }

        #region Properties

        public string ZAxisTitle
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public Double MinZValue
        {
            get { return Get<Double>(); }
            set { Set(value); }
        }

        public Double MaxZValue
        {
            get { return Get<Double>(); }
            set { Set(value); }
        }

        public IKeyedSelectableItem Item
        {
            get { return Get<IKeyedSelectableItem>(); }
            private set { Set(value); }
        }

        #endregion

        /// <summary>
        /// The builder must implement IThreeDGraphResultBuilder, or the cast throws
        /// InvalidCastException. The Z bounds are set before the base raises Serieses, so charts
        /// see the full range.
        /// </summary>
        public override void UpdateMinAndMaxValues(IGraphResultBuilder builder)
        {
            IThreeDGraphResultBuilder gb = (IThreeDGraphResultBuilder)builder;
            MinZValue = gb.GetMinZValue();
            MaxZValue = gb.GetMaxZValue();
            base.UpdateMinAndMaxValues(builder);
        }

        internal override void UpdateTitles(IGraphResultBuilder graphResultBuilder) {
            // The base sets the X and Y titles first. The Z title then comes from the same
            // builder, which must meet the same cast requirement.
            base.UpdateTitles(graphResultBuilder);
            
            ZAxisTitle = ((IThreeDGraphResultBuilder)graphResultBuilder).GetZAxisName();
        }
    }
}
