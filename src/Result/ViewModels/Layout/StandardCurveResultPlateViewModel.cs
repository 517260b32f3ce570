/*
 * Plate view model for standard-curve results: passes the Stack result type and a final true flag
 * to the base plate, and swaps in a standard-curve result builder in place of the default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class StandardCurveResultPlateViewModel : ResultPlateViewModel
    {
        public StandardCurveResultPlateViewModel(ResultLayoutViewModel resultLayout, Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model, Brimerel.MIP.Platform.Domain.Well[,] wells, bool isMicroDrop, WavelengthType wavelengthType, Guid viewId, IEventAggregator eventAggregator, bool useHeaders = true) 
		: 
		base(resultLayout, WellResultType.Stack, model, wells, isMicroDrop, wavelengthType, viewId, eventAggregator, useHeaders, true)
        {
        }

		/// <summary>
		/// Each item is cast to IKeyedNumberFormatSelectableItem, and Cast throws during
		/// enumeration if one is not; the builder uses the layout's wavelength type, not the
		/// wavelengthType passed to the constructor.
		/// </summary>
		protected override IOneDimensionalResultBuilder CreateResultBuilder(IEnumerable<IKeyedSelectableItem> items)
		{
			return new StandardCurveResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), ResultLayout.WavelengthType);
		}
	}
}
