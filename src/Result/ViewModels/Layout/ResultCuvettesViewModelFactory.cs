/*
 * Chooses the cuvette view model for a result layout. The step type is checked first:
 * classification and standard-curve steps get their own view models whatever the result type.
 * Otherwise the result type picks the family, and within each family an AverageSDCVStepViewModel
 * step selects the AvgSdCv variant. Both multipoint result types throw InvalidOperationException.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public static class ResultCuvettesViewModelFactory
    {
        public static ResultCuvettesViewModel CreateCuvettesViewModel(ResultLayoutViewModel resultLayout, ResultType resultType, Models.WavelengthType wavelengthType, Guid viewId)
        {
			if (resultLayout.ResultEntity is Result.ViewModels.Steps.ClassificationStepViewModel)
			{
				return new ClassificationResultCuvettesViewModel(resultLayout, viewId);
			}
			else if (resultLayout.ResultEntity is Result.ViewModels.Steps.StandardCurveStepViewModel)
			{
				return new StandardCurveResultCuvettesViewModel(resultLayout, viewId);
			}
			// For example, a KineticMultiWavelength result on an AverageSDCVStepViewModel step
			// reaches the first case and returns AvgSdCvKineticResultCuvettesViewModel.
			switch (resultType)
			{
				case ResultType.KineticSingleWavelength:
				case ResultType.KineticMultiWavelength:
					if (resultLayout.ResultEntity is Result.ViewModels.Steps.AverageSDCVStepViewModel)
					{
						return new AvgSdCvKineticResultCuvettesViewModel(resultLayout, wavelengthType, viewId);
					}
					else
					{
						return new KineticResultCuvettesViewModel(resultLayout, wavelengthType, viewId);
					}

				case ResultType.Spectrum:
					if (resultLayout.ResultEntity is Result.ViewModels.Steps.AverageSDCVStepViewModel)
					{
						return new AvgSdCvSpectrumResultCuvettesViewModel(resultLayout, wavelengthType, viewId);
					}
					else
					{
						return new SpectrumResultCuvettesViewModel(resultLayout, wavelengthType, viewId);
					}
				// Multipoint measurements do not apply to cuvettes, so both multipoint result
				// types throw instead of returning a view model.
				case ResultType.MultipointSingleWavelength:
					throw new InvalidOperationException("Cuvettes cannot have multipoint measurements.");
				case ResultType.MultipointMultiWavelength:
					throw new InvalidOperationException("Cuvettes cannot have multipoint measurements.");
				case ResultType.KineticSpectrum:
					if (resultLayout.ResultEntity is Result.ViewModels.Steps.AverageSDCVStepViewModel)
					{
						return new AvgSdCvKineticSpectrumResultCuvettesViewModel(resultLayout, wavelengthType, viewId);
					}
					else
					{
						return new KineticSpectrumResultCuvettesViewModel(resultLayout, wavelengthType, viewId);
					}
				// Covers every result type not listed above; unlike the other branches, neither
				// view model here takes wavelengthType, and the plain one uses the Stack result
				// type with the layout's event aggregator.
				default:
					if (resultLayout.ResultEntity is Result.ViewModels.Steps.AverageSDCVStepViewModel)
					{
						return new AvgSdCvResultCuvettesViewModel(resultLayout, viewId);
					}
					else
					{
						return new ResultCuvettesViewModel(resultLayout, WellResultType.Stack,
							viewId, resultLayout.EventAggregator);
					}
			}
        }
    }
}
