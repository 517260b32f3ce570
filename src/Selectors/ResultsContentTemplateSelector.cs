/*
 * Chooses the DataTemplate for a result step view model by testing its runtime type against a
 * fixed list and returning the matching template property. The properties are plain settable
 * slots, and any left unassigned makes its case return null. Items that are not
 * IResultEntityViewModel go to the base selector, and recognised view models that match no test
 * get DefaultViewTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Selectors
{
    using Result = Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

    public class ResultsContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Template properties are tied to view model types only inside SelectTemplate; their order
        /// here does not affect selection.
        /// </summary>
        public DataTemplate BlankSubtractionTemplate { get; set; }

        public DataTemplate BasicCalculationTemplate { get; set; }
        
        public DataTemplate DefaultViewTemplate { get; set; }

        public DataTemplate DilutionCorrectionTemplate { get; set; }

        public DataTemplate NormalizationTemplate { get; set; }

        public DataTemplate ClassificationTemplate { get; set; }

        public DataTemplate CustomFormulaTemplate { get; set; }

        public DataTemplate AverageSdCvTemplate { get; set; }

        public DataTemplate SpectralReductionTemplate { get; set; }

        public DataTemplate KineticReductionTemplate { get; set; }

        public DataTemplate MultipointReductionTemplate { get; set; }

        public DataTemplate PhotometricMeasurementTemplate { get; set; }

        public DataTemplate PathlengthCorrectionTemplate { get; set; }

        public DataTemplate DispenseResultTemplate { get; set; }

        public DataTemplate QualityControlTemplate { get; set; }
        
        public DataTemplate MergeDataTemplate { get; set; }

        /// <summary>
        /// Tests run top to bottom and the first match returns, so a view model that is a listed
        /// class and also implements IPhotometricMeasurementResultViewModel gets the class's
        /// template when that class is tested first; a new step type needs a property and a test
        /// placed above the final fallback.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var viewModel = item as Result.Interfaces.IResultEntityViewModel;

            if (viewModel == null)
            {
                // The base DataTemplateSelector returns null, leaving WPF to find a template by
                // its own rules, such as implicit DataType templates.
                return base.SelectTemplate(item, container);
            }

            if (viewModel is Result.BasicCalculationStepViewModel)
            {
                return this.BasicCalculationTemplate;
            }

            if (viewModel is Result.BlankSubstractionStepViewModel)
            {
                return this.BlankSubtractionTemplate;
            }

            if (viewModel is Result.DilutionCorrectionStepViewModel)
            {
                return this.DilutionCorrectionTemplate;
            }

            if (viewModel is Result.NormalizationStepViewModel)
            {
                return this.NormalizationTemplate;
            }

            if (viewModel is Result.ClassificationStepViewModel)
            {
                return this.ClassificationTemplate;
            }

            if (viewModel is Result.CustomFormulaStepViewModel)
            {
                return this.CustomFormulaTemplate;
            }

            if (viewModel is Result.AverageSDCVStepViewModel)
            {
                return this.AverageSdCvTemplate;
            }

            if (viewModel is Result.SpectralReductionViewModel)
            {
                return this.SpectralReductionTemplate;
            }

            if (viewModel is Result.KineticReductionViewModel)
            {
                return this.KineticReductionTemplate;
            }
            if (viewModel is Result.MultipointReductionViewModel)
            {
                return this.MultipointReductionTemplate;
            }
            // The only interface test in the chain: any view model implementing it that matched
            // none of the earlier classes lands here, whatever its own class.
            if (viewModel is Result.IPhotometricMeasurementResultViewModel)
            {
                return this.PhotometricMeasurementTemplate;
            }
            if (viewModel is Result.PathlengthCorrectionStepViewModel)
            {
                return this.PathlengthCorrectionTemplate;
            }
            if (viewModel is Result.DispenseResultViewModel)
            {
                return this.DispenseResultTemplate;
            }
            if (viewModel is Result.QualityControlStepViewModel)
            {
                return this.QualityControlTemplate;
            }
            if(viewModel is Result.MergeDataStepViewModel)
            {
                return this.MergeDataTemplate;
            }
            // Reached by any IResultEntityViewModel that none of the fifteen tests matched.
            return this.DefaultViewTemplate;
        }
    }
}
