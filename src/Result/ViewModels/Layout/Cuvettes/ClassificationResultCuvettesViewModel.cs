/*
 * Lays out classification results on cuvettes, using the Stack well result type. CreateCuvette
 * builds every cuvette as a ClassificationResultCuvetteViewModel bound to the layout's
 * classification step, each with its own builder. AddResults lets the base store the results first
 * and, only when wells are updated, passes the same results to each cuvette to set its
 * classification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    using Model = Brimerel.MIP.UI.SessionModule.Layout.Model;

    /// <summary>
    /// Specific implemenation of <see cref="ResultCuvettesViewModel"/> for classification results.
    /// </summary>
    public class ClassificationResultCuvettesViewModel : ResultCuvettesViewModel
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="resultLayout">Result layout view model that is parent of this instance.</param>
        /// <param name="viewId">Id of view which contains this view model.</param>
        public ClassificationResultCuvettesViewModel(ResultLayoutViewModel resultLayout, Guid viewId) : base(resultLayout, WellResultType.Stack, viewId, resultLayout.EventAggregator)
        {
        }

        public override void AddResults(IEnumerable<Models.Result> results, bool updateWells)
        {
            base.AddResults(results, updateWells);

            if (updateWells)
            {
                // Cast throws InvalidCastException if any cuvette is not a
                // ClassificationResultCuvetteViewModel, the type CreateCuvette produces.
                foreach (ClassificationResultCuvetteViewModel cuvette in Cuvettes.Cast<ClassificationResultCuvetteViewModel>())
                {
                    // Each cuvette receives the whole results batch, not a per-cuvette subset.
                    cuvette.SetClassification(results);
                }
            }
        }

        protected override CuvetteViewModelBase CreateCuvette(CuvettesViewModelBase container, int index, Model.Plate plate, Model.Well well)
        {
            // The as cast yields null when the result entity is not a ClassificationStepViewModel,
            // and that null is passed to the cuvette.
            ClassificationResultCuvetteViewModel model = new ClassificationResultCuvetteViewModel(ResultLayout.ResultEntity as ClassificationStepViewModel, this, plate, well, index, ViewId);
            // The builder is given a one-item list holding the cuvette itself, so each builder
            // covers only its own cuvette.
            model.ResultBuilder = CreateResultBuilder(new List<WellViewModel> { model });
            return model;
        }
    }
}
