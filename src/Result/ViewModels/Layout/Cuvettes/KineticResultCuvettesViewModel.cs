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
    ///   <para>Provide a view model for a cuvette result item.</para>
    /// </summary>
    public class KineticResultCuvettesViewModel : GraphResultCuvettesViewModel
    {
        /// <summary>
        ///   <para>Initialises a new instance of the
        ///   Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes.KineticResultCuvettesViewModel class.</para>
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
        public KineticResultCuvettesViewModel(ResultLayoutViewModel resultLayout, WavelengthType wavelengthType, Guid viewId)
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
            // Each item must implement IKeyedNumberFormatSelectableItem; Cast throws
            // InvalidCastException otherwise.
            return new KineticResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType,
                ResultLayout);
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
        protected override IGraphResultBuilder CreateCuvetteGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            // Single cuvettes use the per-iteration builder, while the plate-level view uses the
            // whole kinetic builder created above.
            return new KineticIterationResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType,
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
            // This graph type selects the kinetic single wavelength chart for this view.
            return GraphType.KineticWavelength;
        }
    }
}
