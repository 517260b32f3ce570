/*
 * Picks and builds the result plate view model for a result layout. The step type of the layout's
 * result entity is checked before the result type: classification and standard curve steps always
 * get their own plate models. Otherwise the result type selects a kinetic, spectrum, multipoint,
 * kinetic spectrum or plain stack model, and for every family except multipoint an average/SD/CV
 * step swaps in its AvgSdCv variant. Whether the plate is a microplate comes from the plate
 * template.
 */
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using System;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
    using Well = Brimerel.MIP.Platform.Domain.Well;

    /// <summary>
    /// Factory for creating specific result plate view models.
    /// </summary>
    public static class ResultPlateViewModelFactory
    {
        /// <summary>
        /// Creates specific result plate layout view model.
        /// </summary>
        /// <param name="resultLayout">ResultLayoutViewModel passed to constructor.</param>
        /// <param name="resultType">Selcted result type.</param>
        /// <param name="wavelengthType">Indicates which number of wavelengths is selected (None, Single, Pair)</param>
        /// <param name="model">Plate model representing this result plate view model.</param>
        /// <param name="wells">Array of wells.</param>
        /// <param name="viewId">View id.</param>
        /// <param name="plateTemplate">The PlateTemplate used for this result plate.</param>
        /// <param name="useHeaders">Indicates whether use headers.</param>
        /// <param name="wellDiameterPointCount">Amount of Cells-Points in the Well</param>
        /// <returns>Specific result plate view model.</returns>
        public static ResultPlateViewModel CreatePlateViewModel(ResultLayoutViewModel resultLayout, ResultType resultType, WavelengthType wavelengthType, Plate model, Well[,] wells, Guid viewId, PlateTemplate plateTemplate, bool useHeaders = true,
            int wellDiameterPointCount = 7)
        {
            // plateTemplate is dereferenced here, before any branch, so a null template throws
            // NullReferenceException whatever the result type.
            var isMicroplate = plateTemplate.Type == PlateTemplateType.Microplate;
            
            // Step type wins over result type: a classification step with a Spectrum result type
            // still gets ClassificationResultPlateViewModel.
            if (resultLayout.ResultEntity is ClassificationStepViewModel)
            {
                return new ClassificationResultPlateViewModel(resultLayout, WellResultType.Other, model, wells, isMicroplate, wavelengthType, viewId, resultLayout.EventAggregator, useHeaders, true);
            }

            if (resultLayout.ResultEntity is StandardCurveStepViewModel)
            {
                return new StandardCurveResultPlateViewModel(resultLayout, model, wells, isMicroplate, wavelengthType, viewId, resultLayout.EventAggregator, useHeaders);
            }

            // Reached only when the entity is neither a classification nor a standard curve step.
            switch (resultType)
            {
                case ResultType.KineticSingleWavelength:
                // Single and multi-wavelength kinetic results share one branch, and the wavelength
                // type is passed on unchanged.
                case ResultType.KineticMultiWavelength:
                    if (resultLayout.ResultEntity is AverageSDCVStepViewModel)
                    {
                        return new AvgSdCvKineticResultPlateViewModel(resultLayout, model, wells, isMicroplate, wavelengthType, viewId, useHeaders);
                    }
                    return new KineticResultPlateViewModel(resultLayout, model, wells, isMicroplate, wavelengthType, viewId, useHeaders);
                case ResultType.Spectrum:
                    if (resultLayout.ResultEntity is AverageSDCVStepViewModel)
                    {
                        return new AvgSdCvSpectrumResultPlateViewModel(resultLayout, model, wells, isMicroplate, wavelengthType, viewId, useHeaders);
                    }
                    return new SpectrumResultPlateViewModel(resultLayout, model, wells, isMicroplate, wavelengthType, viewId, useHeaders);
                // Multipoint has no average/SD/CV variant; its model receives the whole template
                // and the point count, and turns WavelengthType.None into Pair itself.
                case ResultType.MultipointSingleWavelength:
                    return new MultipointResultPlateViewModel(resultLayout, model, wells, plateTemplate, wavelengthType, viewId, resultLayout.EventAggregator, useHeaders, wellDiameterPointCount);
                case ResultType.MultipointMultiWavelength:
                    // Unlike the single-wavelength case, no event aggregator is passed here.
                    return new MultipointMultiWavelengthResultPlateViewModel(resultLayout, model, wells, plateTemplate, wavelengthType, viewId, useHeaders, wellDiameterPointCount);
                case ResultType.KineticSpectrum:
                    if (resultLayout.ResultEntity is AverageSDCVStepViewModel)
                    {
                        return new AvgSdCvKineticSpectrumResultPlateViewModel(resultLayout, model, wells, isMicroplate, wavelengthType, viewId, useHeaders);
                    }
                    return new KineticSpectrumResultPlateViewModel(resultLayout, model, wells, isMicroplate, wavelengthType, viewId, useHeaders);
                // Any other result type, including values not named above, falls here and gets a
                // Stack well result type.
                default:
                    if (resultLayout.ResultEntity is AverageSDCVStepViewModel)
                    {
                        // The average/SD/CV stack model is built without the final boolean that
                        // the plain model below receives as true.
                        return new AvgSdCvResultPlateViewModel(resultLayout, WellResultType.Stack, model, wells, isMicroplate, wavelengthType, viewId, resultLayout.EventAggregator, useHeaders);
                    }
                    return new ResultPlateViewModel(resultLayout, WellResultType.Stack, model, wells, isMicroplate, wavelengthType, viewId, resultLayout.EventAggregator, useHeaders, true);
            }
        }
    }
}
