/*
 * Builds measurement cells for one selected item, the first entry of items. A cuvette item is
 * matched to results by plate id and any other item by column and row. AddResults, ReplaceResults
 * and ClearResults each take the same lock, so a replace runs as one step with respect to the
 * other two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class ClassificationResultBuilder : OneDimensionalResultBuilder
    {
        /// <summary>
        /// The single item whose results are shown; the other entries of items are ignored.
        /// </summary>
        private readonly IKeyedSelectableItem _item;
        private readonly Object _lock = new Object();

        public ClassificationResultBuilder(
            IEnumerable<IKeyedNumberFormatSelectableItem> items,
            WavelengthType wavelengthType)
            : base(items, wavelengthType, false)
        {
            // This check runs after the base constructor has already received items; First below
            // throws on an empty sequence.
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            _item = items.First();
        }

        public override void AddResults(IEnumerable<Models.Result> results)
        {
            lock (_lock)
            {
                base.AddResults(results);
            }
        }

        public void ReplaceResults(IEnumerable<Models.Result> results)
        {
            lock (_lock)
            {
                // Clear and add run under one lock, so a concurrent AddResults or ClearResults
                // cannot slip in between them.
                base.ClearResults();
                base.AddResults(results);
            }
        }

        public override void ClearResults()
        {
            lock (_lock)
            {
                base.ClearResults();
            }
        }

        protected override IList<MeasurementValueModel> CreateResults(IList<Models.Result> results)
        {
            // Cuvette items compare PlateId; other items compare the result's WellCoordinate X
            // with Column and Y with Row.
            return results.Where(r =>
                _item is ResultCuvetteViewModel ? ((ResultCuvetteViewModel)_item).PlateId == r.PlateId : Object.Equals(r.WellCoordinate.X, _item.Column) && Object.Equals(r.WellCoordinate.Y, _item.Row)).Select(r =>
            {
                // Disabled wins over saturated: a saturated result gets the saturated model only
                // when it is not also disabled.
                if (r.IsDisabled || r.IsSaturated)
                {
                    if (!r.IsDisabled) return new SaturatedMeasurementValueModel {Value = GetValue(r)};

                    return new DisabledMeasurementValueModel {Value = GetValue(r)};

                }
                return new MeasurementValueModel {Value = GetValue(r)};
            }).ToList();
        }
    }
}
