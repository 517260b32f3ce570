using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    /// <summary>
    ///   <para>Provide a view model for a spectrum wavelength cuvette result item.</para>
    /// </summary>
    public class SpectrumResultCuvettesViewModel : GraphResultCuvettesViewModel
    {
        /// <summary>
        ///   <para>Initialises a new instance of a
        ///   Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes.SpectrumResultCuvettesViewModel class.</para>
        /// </summary>
        /// <param name="resultLayout" type="Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls.ResultLayoutViewModel">
        ///   <para>The result layout.</para>
        /// </param>
        /// <param name="wavelengthType" type="Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType">
        ///   <para>The wavelength type.</para>
        /// </param>
        /// <param name="viewId" type="System.Guid">
        ///   <para>The view identifier.</para>
        /// </param>
        public SpectrumResultCuvettesViewModel(ResultLayoutViewModel resultLayout, WavelengthType wavelengthType, Guid viewId)
            : base(resultLayout, wavelengthType, viewId)
        {
        }

        /// <summary>
        ///   <para>Creates the graph result builder.</para>
        /// </summary>
        /// <param name="items" type="System.Collections.Generic.IEnumerable{Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.IKeyedSelectableItem}">
        ///   <para>The well items</para>
        /// </param>
        /// <returns type="Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders.IGraphResultBuilder">
        ///   <para>The result builder.</para>
        /// </returns>
        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            // Items must implement IKeyedNumberFormatSelectableItem; both the plate and the
            // cuvettes rely on this builder unless the cuvette factory is overridden.
            return new SpectrumResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType,
                ResultLayout);
        }

        /// <summary>
        ///   <para>Gets the graph type.</para>
        /// </summary>
        /// <returns type="Brimerel.MIP.UI.SessionModule.Result.Models.GraphType">
        ///   <para>The graph type</para>
        /// </returns>
        protected override GraphType GetGraphType()
        {
            // This graph type chooses the spectrum chart, with wavelength against reading.
            return GraphType.Spectrum;
        }
    }
}
