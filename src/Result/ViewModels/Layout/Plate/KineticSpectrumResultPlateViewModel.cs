/*
 * Shows kinetic spectrum results on a plate as three-dimensional graphs, adding a z-axis range to
 * the graph plate base. The base obtains a plate-wide builder and a per-well builder from the
 * overrides here, and the z-range properties and per-well bounds are read back from those
 * builders. UpdateSelectedIteration runs when an iteration is picked: it compares the pick with
 * the one kept in _currentIteration and groups the iteration's results by well for this plate. For
 * each well with data it then either appends results the well lacks, with the per-well bounds, or
 * only refreshes the well's bounds. UpdateMinMaxValues adds change notifications for the z-range.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    /// <summary>
    /// Class definition of the KineticSpectrumResultPlateViewModel object
    /// </summary>
    public class KineticSpectrumResultPlateViewModel : GraphResultPlateViewModel, IKineticResultViewModel
    {
        #region Fields

        /// <summary>
        /// Last selection passed to UpdateSelectedIteration; the next call compares against it to
        /// decide whether wells are cleared first.
        /// </summary>
        private IterationResultsViewModel _currentIteration;

        private readonly object _wellLock = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize a new instance of the <see cref="KineticSpectrumResultPlateViewModel"/> class.
        /// </summary>
        /// <param name="resultLayout">
        ///   <see cref="ResultLayoutViewModel"/> that was generated for the current session
        /// </param>
        /// <param name="model">
        ///   <see cref="Brimerel.MIP.UI.SessionModule.Layout.Model.Plate"/> that contains information about the wells that will be displayed
        /// </param>
        /// <param name="wells">The wells with data.</param>
        /// <param name="isMicroDrop">The microdrop plate format.</param>
        /// <param name="wavelengthType">The type of wavelength to set the default for this kinetic spectrum.</param>
        /// <param name="viewId">View ID.</param>
        /// <param name="useHeaders">Create column & row header rows and column.</param>
        public KineticSpectrumResultPlateViewModel(ResultLayoutViewModel resultLayout,
            Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model,
            Brimerel.MIP.Platform.Domain.Well[,] wells,
            bool isMicroDrop,
            WavelengthType wavelengthType,
            System.Guid viewId,
            bool useHeaders = true)
            : base(resultLayout, model, wells, isMicroDrop, wavelengthType, viewId, resultLayout.EventAggregator, useHeaders)
        {
        }
        #endregion

        #region Properties

        public override bool IsThreeDimensional { get { return true; } }

        /// <summary>
        /// Minimum z-axis value from all of the results.
        /// </summary>
        public double MinZValue
        {
            get
            {
                // Without a builder the range falls back to 0 to 1, so a bound axis still has a
                // non-empty span; otherwise the builder must implement IThreeDGraphResultBuilder
                // for the cast to succeed.
                if (GraphResultBuilder == null)
                {
                    return 0;
                }
                return ((IThreeDGraphResultBuilder)GraphResultBuilder).GetMinZValue();
            }
        }

        /// <summary>
        /// Maximum z-axis value from all of the results.
        /// </summary>
        public double MaxZValue
        {
            get
            {
                // Pairs with the 0 from MinZValue when no builder exists yet.
                if (GraphResultBuilder == null)
                {
                    return 1;
                }
                return ((IThreeDGraphResultBuilder)GraphResultBuilder).GetMaxZValue();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the selected iteration on the plate.
        /// </summary>
        /// <param name="iteration">The iteration to update.</param>
        public void UpdateSelectedIteration(IterationResultsViewModel iteration)
        {
            // Captured before the field is overwritten, so the check in the loop can tell a new
            // selection from a repeat of the same one.
            var previousIteration = _currentIteration;
            
            _currentIteration = iteration;
            // Only results for this plate's PlateId are kept, keyed by well coordinate; an
            // iteration with two results at A1 and one at B3 gives two entries holding lists of 2
            // and 1. A null iteration gives an empty dictionary, so every data well takes the
            // no-results branch.
            var iterationResults = iteration != null ? iteration.Results.Where(r => r.PlateId == this.PlateId)
                .GroupBy(x => x.WellCoordinate)
                .ToDictionary(g => g.Key, g => g.ToList()) : new Dictionary<WellCoordinate, List<Models.Result>>();

            foreach (var well in Wells.Where(w => w.HasData).Cast<GraphResultWellViewModel>())
            {
                // Equals(object, object) handles nulls; a removed or changed selection clears the
                // well so results from another iteration are not mixed in, while re-selecting the
                // same iteration keeps what the well shows.
                if (_currentIteration == null || !Equals(previousIteration, _currentIteration))
                {
                    well.ClearResults(true);
                }
                var coordinates = well.GetCoordinates();
                var wellResults = new List<Models.Result>();
                if (iterationResults.ContainsKey(coordinates))
                {
                    wellResults = iterationResults[coordinates];
                }
                if (wellResults.Any())
                {

                    // Except drops results already in the well builder's TargetsResults, along
                    // with duplicates, so repeating the same iteration only appends results the
                    // well does not yet hold.
                    var resCollection = wellResults.ToList().Except(well.GraphResultBuilder.TargetsResults).ToList();
                    if (resCollection.Any())
                    {
                        AddResultsToWell(well, resCollection);
                    }
                    else
                    {
                        // Nothing new to add, but the well is still given the current per-well
                        // bounds.
                        UpdateWellsMinAndMaxValues(well);
                    }
                }
                else
                {
                    //no results for the iteration, therefore no data to check.
                    well.ClearResults(true);
                    // The well is cleared again even if it was cleared above, then given the
                    // current bounds so its empty graph uses the same axes as the others.
                    UpdateWellsMinAndMaxValues(well);
                }
            }

        }

        #endregion

        #region private Methods
        /// <summary>
        /// Gets the header for the z-axis.
        /// </summary>
        /// <returns>Z-axis header.</returns>
        protected override string GetZAxisName()
        {
            // Requires GraphResultBuilder to be set and to implement IThreeDGraphResultBuilder;
            // unlike MinZValue and MaxZValue there is no null fallback.
            return ((IThreeDGraphResultBuilder)this.GraphResultBuilder).GetZAxisName();
        }

        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            // The plate-wide builder casts its items to WellViewModel, a narrower type than the
            // IKeyedNumberFormatSelectableItem the per-well builder takes.
            return new KineticSpectrumResultBuilder(items.Cast<WellViewModel>(), this._wavelengthType, this.ResultLayout);
        }

        protected override IGraphResultBuilder CreateWellGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {

            // Whether this per-well builder implements IThreeDGraphResultBuilder decides which
            // AddResults and UpdateMinAndMaxValues overloads are used below.
            return new SpectrumResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), this._wavelengthType, this.ResultLayout);
        }

        protected override GraphType GetGraphType()
        {
            return GraphType.KineticSpectrum;
        }
        
        /// <summary>
        /// Called to update the min and max values.
        /// </summary>
        protected override void UpdateMinMaxValues()
        {
            base.UpdateMinMaxValues();

            // Raised after the base update so listeners re-read MinZValue and MaxZValue, which
            // come straight from the builder rather than from a stored field.
            OnPropertyChanged(() => this.MinZValue);
            OnPropertyChanged(() => this.MaxZValue);
        }

        private void AddResultsToWell(GraphResultWellViewModel well, IEnumerable<Models.Result> results)
        {
            // A builder with a z-range passes six bounds to the well; any other builder passes
            // only the x and y bounds.
            if (this.WellGraphResultBuilder is IThreeDGraphResultBuilder)
            {
                well.AddResults(results,
                    WellGraphResultBuilder.GetMinXValue(),
                    WellGraphResultBuilder.GetMaxXValue(),
                    WellGraphResultBuilder.GetMinYValue(),
                    WellGraphResultBuilder.GetMaxYValue(), 
                    ((IThreeDGraphResultBuilder) this.WellGraphResultBuilder).GetMinZValue(),
                    ((IThreeDGraphResultBuilder)this.WellGraphResultBuilder).GetMaxZValue());
            }
            else
            {
                well.AddResults(results, WellGraphResultBuilder.GetMinXValue(),
                    WellGraphResultBuilder.GetMaxXValue(),
                    WellGraphResultBuilder.GetMinYValue(),
                    WellGraphResultBuilder.GetMaxYValue());
            }
        }

        private void UpdateWellsMinAndMaxValues(GraphResultWellViewModel well)
        {
            if (this.WellGraphResultBuilder is IThreeDGraphResultBuilder)
            {
                well.UpdateMinAndMaxValues(this.WellGraphResultBuilder.GetMinXValue(),
                    WellGraphResultBuilder.GetMaxXValue(),
                    WellGraphResultBuilder.GetMinYValue(),
                    WellGraphResultBuilder.GetMaxYValue(),
                    ((IThreeDGraphResultBuilder)this.WellGraphResultBuilder).GetMinZValue(),
                    ((IThreeDGraphResultBuilder)this.WellGraphResultBuilder).GetMaxZValue());
            }
            else
            {
                // The is test is false for a null builder, so a missing builder reaches this check
                // and the well is left unchanged.
                if(this.WellGraphResultBuilder != null)
                    well.UpdateMinAndMaxValues(this.WellGraphResultBuilder.GetMinXValue(),
                    WellGraphResultBuilder.GetMaxXValue(),
                    WellGraphResultBuilder.GetMinYValue(),
                    WellGraphResultBuilder.GetMaxYValue());
            }
        }
        #endregion
    }
}
