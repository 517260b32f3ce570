using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    /// <summary>
    ///   <para>Provide a view model for a cuvette result item.</para>
    /// </summary>
    public class KineticSpectrumResultCuvettesViewModel : GraphResultCuvettesViewModel, IKineticResultViewModel
    {
        /// <summary>
        /// Serialises the clear-and-add sequence per cuvette so that concurrent iteration updates
        /// do not interleave on the same cuvette.
        /// </summary>
        private readonly object _cuvetteLock = new object();
        private IterationResultsViewModel _currentIteration;

        /// <summary>
        ///   <para>Initialises a new instance of the
        ///   Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes.KineticSpectrumResultCuvettesViewModel class.</para>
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
        public KineticSpectrumResultCuvettesViewModel(ResultLayoutViewModel resultLayout, WavelengthType wavelengthType, Guid viewId)
            : base(resultLayout, wavelengthType, viewId)
        {
        }

        /// <summary>
        ///   <para>Gets a value indicating whether the graph is three dimensional.</para>
        /// </summary>
        public override bool IsThreeDimensional
        {
            get { return true; }
        }

        /// <summary>
        ///   <para>Gets the min Z value of the plate.</para>
        /// </summary>
        public double MinZValue
        {
            get
            {
                if (GraphResultBuilder == null)
                {
                    // While no builder is assigned, the Z axis defaults to the range 0 to 1.
                    return 0;
                }
                // The cast assumes the builder created by CreateGraphResultBuilder, which is
                // always a KineticSpectrumResultBuilder in this class.
                var builder = (IThreeDGraphResultBuilder)GraphResultBuilder;
                return builder.GetMinZValue();
            }
        }

        /// <summary>
        ///   <para>Gets the max Z values of the plate.</para>
        /// </summary>
        public double MaxZValue
        {
            get
            {
                if (GraphResultBuilder == null)
                {
                    return 1;
                }
                var builder = (IThreeDGraphResultBuilder)GraphResultBuilder;
                return builder.GetMaxZValue();
            }
        }

        /// <summary>
        /// <para>Updates all cuvettes with concatenated data from the selected iteration results and a previously selected iteration.</para>
        /// </summary>
        /// <param name="iteration" type="IterationResultsViewModel">
        /// <para>The iteration results</para>
        /// </param>
        public void UpdateSelectedIteration(IterationResultsViewModel iteration)
        {
            // The previous iteration is kept so that reselecting the same iteration keeps existing
            // data and adds only what is missing.
            var lastIteration = _currentIteration;
            _currentIteration = iteration;
            // Results are grouped by plate id once, so each cuvette looks up only its own
            // readings; with no iteration the map is empty and every cuvette is cleared.
            var plateResultsForCurrentIteration = iteration != null
                ? iteration.Results.GroupBy(x => x.PlateId)
                    .ToDictionary(g => g.Key, g => g.ToList())
                : new Dictionary<Guid, List<Models.Result>>();

            foreach (var cuvette in Cuvettes.Cast<GraphResultCuvetteViewModel>())
            {
                lock (_cuvetteLock)
                {
                    // Switching to a different iteration, or to none, wipes the old curves before
                    // the new ones are added.
                    if (_currentIteration == null || !Equals(lastIteration, _currentIteration))
                    {
                        cuvette.ClearResults(notFromDialogs: true);
                    }
                    var key = cuvette.PlateId;

                    List<Models.Result> kineticResultsForIteration = new List<Models.Result>();
                    var results = plateResultsForCurrentIteration;
                    if (results.ContainsKey(key))
                    {
                        kineticResultsForIteration = results[key];
                    }

                    if (kineticResultsForIteration.Any())
                    {
                        // Results the builder already holds are removed, so reselecting the same
                        // iteration does not duplicate curves. Except also drops duplicates within
                        // the list.
                        List<Models.Result> resultsToAdd = kineticResultsForIteration.Except(cuvette.GraphResultBuilder.TargetsResults).ToList();

                        if (resultsToAdd.Any())
                        {
                            AddResultsToCuvette(cuvette, resultsToAdd);
                        }
                        else
                        {
                            // With nothing new to add, the cuvette still takes the shared limits,
                            // so all cuvettes keep the same axes.
                            UpdateCuvettesMinAndMaxValues(cuvette);
                        }
                    }
                    else
                    {
                        // A cuvette with no readings in this iteration is emptied but still gets
                        // the common axis range.
                        cuvette.ClearResults(notFromDialogs: true);
                        UpdateCuvettesMinAndMaxValues(cuvette);
                    }
                }
            }
        }

        /// <summary>
        ///   <para>Updates the min max values.</para>
        /// </summary>
        protected override void UpdateMinMaxValues()
        {
            // The Z limits come from the three dimensional builder, so they need their own
            // notifications next to the X and Y limits.
            base.UpdateMinMaxValues();
            OnPropertyChanged(() => MinYValue);
            OnPropertyChanged(() => MaxYValue);
            OnPropertyChanged(() => MinXValue);
            OnPropertyChanged(() => MaxXValue);
            OnPropertyChanged(() => MinZValue);
            OnPropertyChanged(() => MaxZValue);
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
            // Every item must be a WellViewModel here, which is stricter than the other builders;
            // Cast throws otherwise.
            return new KineticSpectrumResultBuilder(items.Cast<WellViewModel>(), _wavelengthType, ResultLayout);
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
            // Each cuvette draws a plain spectrum for the selected iteration, while the plate view
            // uses the kinetic spectrum builder.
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
            return GraphType.KineticSpectrum;
        }

        /// <summary>
        /// <para>Add results to the given cuvette graph result builder.</para>
        /// </summary>
        /// <param name="cuvette" type="Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes.GraphResultCuvetteViewModel">
        /// <para>The cuvette to be updated</para>
        /// </param>
        /// <param name="results" type="IEnumerable{Models.Result}">
        /// <para>The results to be displayed</para>
        /// </param>
        private void AddResultsToCuvette(GraphResultCuvetteViewModel cuvette, IEnumerable<Models.Result> results)
        {
            // The shared cuvette builder supplies the common limits, so every cuvette is drawn on
            // the same scale. Z limits are passed only when it is three dimensional.
            if (CuvetteGraphResultBuilder is IThreeDGraphResultBuilder)
            {
                cuvette.AddResults(results,
                CuvetteGraphResultBuilder.GetMinXValue(),
                CuvetteGraphResultBuilder.GetMaxXValue(),
                CuvetteGraphResultBuilder.GetMinYValue(),
                CuvetteGraphResultBuilder.GetMaxYValue(),
                ((IThreeDGraphResultBuilder) CuvetteGraphResultBuilder).GetMinZValue(),
                ((IThreeDGraphResultBuilder) CuvetteGraphResultBuilder).GetMaxZValue()
                );
            }
            else
            {
                cuvette.AddResults(results,
                    CuvetteGraphResultBuilder.GetMinXValue(),
                    CuvetteGraphResultBuilder.GetMaxXValue(),
                    CuvetteGraphResultBuilder.GetMinYValue(),
                    CuvetteGraphResultBuilder.GetMaxYValue());
            }
        }

        /// <summary>
        /// <para>Update the given cuvette graph result builder.</para>
        /// </summary>
        /// <param name="cuvette" type="Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes.GraphResultCuvetteViewModel">
        /// <para>The cuvette to be updated</para>
        /// </param>
        private void UpdateCuvettesMinAndMaxValues(GraphResultCuvetteViewModel cuvette)
        {
            if (CuvetteGraphResultBuilder is IThreeDGraphResultBuilder)
            {
                cuvette.UpdateMinAndMaxValues(CuvetteGraphResultBuilder.GetMinXValue(),
                CuvetteGraphResultBuilder.GetMaxXValue(),
                CuvetteGraphResultBuilder.GetMinYValue(),
                CuvetteGraphResultBuilder.GetMaxYValue(),
                ((IThreeDGraphResultBuilder) CuvetteGraphResultBuilder).GetMinZValue(),
                ((IThreeDGraphResultBuilder) CuvetteGraphResultBuilder).GetMaxZValue()
                );
            }
            else
            {
                // Only this branch checks for null; the three dimensional branch needs a builder
                // to be present.
                if (CuvetteGraphResultBuilder != null)
                {
                    cuvette.UpdateMinAndMaxValues(CuvetteGraphResultBuilder.GetMinXValue(),
                        CuvetteGraphResultBuilder.GetMaxXValue(),
                        CuvetteGraphResultBuilder.GetMinYValue(),
                        CuvetteGraphResultBuilder.GetMaxYValue());
                }
            }
        }
    }
}
