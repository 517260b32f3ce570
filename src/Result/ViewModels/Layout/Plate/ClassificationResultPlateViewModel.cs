/*
 * Shows classification results on a plate. Every well it creates is a
 * ClassificationResultWellViewModel tied to the layout's classification step. When results arrive,
 * the base class stores them first. Then, if well updates are requested, each well is handed the
 * full result set to work out its own classification. Each well also gets its own result builder,
 * made over a list holding just that well.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public class ClassificationResultPlateViewModel : ResultPlateViewModel
    {
        public ClassificationResultPlateViewModel(ResultLayoutViewModel resultLayout, WellResultType resultType, global::Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model, global::Brimerel.MIP.Platform.Domain.Well[,] wells, bool isMicroDrop, Models.WavelengthType wavelengthType, System.Guid viewId, IEventAggregator eventAggregator, bool useHeaders = true, bool createWellWrappers = true)
            : base(resultLayout, resultType, model, wells, isMicroDrop, wavelengthType, viewId, eventAggregator, useHeaders, createWellWrappers)
        {
        }

        /// <summary>
        /// Base handling runs before the classification pass, so wells classify against results the
        /// base has already recorded.
        /// </summary>
        public override void AddResults(IEnumerable<Models.Result> results, bool updateWells)
        {
            base.AddResults(results, updateWells);

            if (updateWells)
            {
                // The cast holds because both CreateWellViewModel overrides below produce
                // ClassificationResultWellViewModel; a well of any other type would throw here.
                foreach (var well in Wells.Cast<ClassificationResultWellViewModel>())
                {
                    // Every well receives the whole result collection, not a filtered subset.
                    well.SetClassification(results);
                }
            }
        }

        protected override WellViewModel CreateWellViewModel(int index, global::Brimerel.MIP.UI.SessionModule.Layout.Model.Well well)
        {
            // The as-cast yields null when the layout's result entity is not a
            // ClassificationStepViewModel, and that null is passed straight into the well.
            var resultWell = new ClassificationResultWellViewModel((ResultLayout.ResultEntity as ClassificationStepViewModel), ResultType, this, well, index, ViewId);
            // The builder is assigned after construction because it needs the finished well
            // instance in its list.
            resultWell.ResultBuilder = CreateResultBuilder(new List<WellViewModel> { resultWell });

            return resultWell;
        }

        protected override WellViewModel CreateWellViewModel(int index, int column, int row)
        {
            // This overload builds a well from an index and a column/row position instead of a
            // layout well model; it is wired up the same way.
            var resultWell = new ClassificationResultWellViewModel((ResultLayout.ResultEntity as ClassificationStepViewModel), ResultType, this, index, column, row, ViewId);
            resultWell.ResultBuilder = CreateResultBuilder(new List<WellViewModel> { resultWell });

            return resultWell;
        }
    }
}
