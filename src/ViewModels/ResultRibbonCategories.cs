/*
 * Builds the ribbon category for result tools: one page of result steps, split into Basic, Curves,
 * Reduction, Processing and Extra Tools groups that hold sixteen commands. Each command ties one
 * StepType to the two delegates passed in. The caller therefore decides both what creating a step
 * does and when a step may be created. A new CategoryModel tree is built on every call.
 */
using System;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Resources;


namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
  using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

  /// <summary>
  /// A factory with no fields, so each call is independent of earlier ones.
  /// </summary>
  public static class ResultRibbonCategories
  {
    /// <summary>
    /// newResultStepAction runs when a button is pressed, and canBeCreated decides whether that
    /// step type may be created; both are keyed by StepType. The category is returned with its
    /// page, groups and commands already linked, so nothing else needs to be attached to it.
    /// </summary>
    public static CategoryModel GetResultCategoryViewModel(Action<StepType> newResultStepAction, Func<StepType, bool> canBeCreated, Action<int> debugAction)
    {
      // Name comes from the localized resource class aliased as SessionModule, but Style is a
      // plain string key, so a misspelled style name is not caught at compile time.
      CategoryModel resultCategory = new CategoryModel
      {
        Name = SessionModule.RibbonPageCategoryResultToolsCaption,
        Style = "RibbonPageCategoryResultToolsStyle"
      };

      // Result steps 
      PageModel resultStepsPage = new PageModel { Name = SessionModule.RibbonPageResultStepsCaption };      
      // Groups are added to the page in the order Basic, Curves, Reduction, Processing, Extra
      // Tools.
      resultCategory.Pages.Add(resultStepsPage);

      // Basic 
      PageGroupModel basicGroup = new PageGroupModel { Name = SessionModule.RibbonPageGroupBasicCaption };      
      resultStepsPage.Groups.Add(basicGroup);

      // Every command follows this pattern: the first lambda calls newResultStepAction with one
      // StepType, and the second ignores its parameter and asks canBeCreated about the same
      // StepType. Here a press calls newResultStepAction(StepType.ResultBlankSubtract), gated by
      // canBeCreated(StepType.ResultBlankSubtract). Because the predicate calls canBeCreated each
      // time it is evaluated, the answer follows the caller's current state rather than a value
      // fixed when the category is built.
      CommandModel blankSubtractionCommand = new CommandModel(() => newResultStepAction(StepType.ResultBlankSubtract), (_) => canBeCreated(StepType.ResultBlankSubtract)) { Style = "BarButtonItemBlankSubtractionStyle", Caption = SessionModule.BarButtonItemBlankSubtractionContent, Hint = SessionModule.BarButtonItemBlankSubtractionHint };      
      basicGroup.Commands.Add(blankSubtractionCommand);

      CommandModel basicStatisticsCommand = new CommandModel(() => newResultStepAction(StepType.ResultStatistics), (_) => canBeCreated(StepType.ResultStatistics)) { Style = "BarButtonItemBasicStatisticsStyle", Caption = SessionModule.BarButtonItemBasicStatisticsContent, Hint = SessionModule.BarButtonItemBasicStatisticsHint };      
      basicGroup.Commands.Add(basicStatisticsCommand);

      CommandModel calculationCommand = new CommandModel(() => newResultStepAction(StepType.ResultCalculation), (_) => canBeCreated(StepType.ResultCalculation)) { Style = "BarButtonItemBasicCalculcationStyle", Caption = SessionModule.BarButtonItemBasicCalculationContent, Hint = SessionModule.BarButtonItemBasicCalculationHint };      
      basicGroup.Commands.Add(calculationCommand);

      CommandModel dilutionFactorCommand = new CommandModel(() => newResultStepAction(StepType.ResultDilutionFactor), (_) => canBeCreated(StepType.ResultDilutionFactor)) { Style = "BarButtonItemDilutionFactorStyle", Caption = SessionModule.BarButtonItemDilutionFactorContent, Hint = SessionModule.BarButtonItemDilutionFactorHint };      
      basicGroup.Commands.Add(dilutionFactorCommand);

      // Normalization maps to StepType.ResultReferenceWell rather than a type named after
      // normalization; changing the step type here changes which step this button creates.
      CommandModel normalizationCommand = new CommandModel(() => newResultStepAction(StepType.ResultReferenceWell), (_) => canBeCreated(StepType.ResultReferenceWell)) { Style = "BarButtonItemDataNormalizationStyle", Caption = SessionModule.BarButtonItemNormalizationContent, Hint = SessionModule.BarButtonItemNormalizationHint };      
      basicGroup.Commands.Add(normalizationCommand);

      CommandModel pathlenghtCorrectionCommand = new CommandModel(() => newResultStepAction(StepType.ResultPathLengthCorrection), (_) => canBeCreated(StepType.ResultPathLengthCorrection)) { Style = "BarButtonItemPathlengthCorrectionStyle", Caption = SessionModule.BarButtonItemPathLengthCorrectionContent, Hint = SessionModule.BarButtonItemPathLengthCorrectionHint };      
      basicGroup.Commands.Add(pathlenghtCorrectionCommand);

      // Curves
      PageGroupModel curvesGroup = new PageGroupModel { Name = SessionModule.RibbonPageGroupCurvesCaption };
      resultStepsPage.Groups.Add(curvesGroup);

      CommandModel standardCurveCommand = new CommandModel(() => newResultStepAction(StepType.ResultStandardCurve), (_) => canBeCreated(StepType.ResultStandardCurve)) { Style = "BarButtonItemStandardCurveStyle", Caption = SessionModule.BarButtonItemStandardCurveContent, Hint = SessionModule.BarButtonItemStandardCurveHint };      
      curvesGroup.Commands.Add(standardCurveCommand);

      // The effective dose button creates a ResultDoseResponse step, and its caption and hint come
      // from the DoseResponse resources.
      CommandModel effectiveDoseCommand = new CommandModel(() => newResultStepAction(StepType.ResultDoseResponse), (_) => canBeCreated(StepType.ResultDoseResponse)) { Style = "BarButtonItemEffectiveDoseStyle", Caption = SessionModule.BarButtonItemDoseResponseContent, Hint = SessionModule.BarButtonItemDoseResponseHint };      
      curvesGroup.Commands.Add(effectiveDoseCommand);

      // Reduction
      PageGroupModel reductionGroup = new PageGroupModel { Name = SessionModule.RibbonPageGroupReductionCaption };
      resultStepsPage.Groups.Add(reductionGroup);

      // Kinetics, spectral and multipoint steps form the Reduction group, in that order.
      CommandModel kineticsCommand = new CommandModel(() => newResultStepAction(StepType.ResultKinetics), (_) => canBeCreated(StepType.ResultKinetics)) { Style = "BarButtonItemKineticsStyle", Caption = SessionModule.BarButtonItemKineticContent, Hint = SessionModule.BarButtonItemKineticHint };      
      reductionGroup.Commands.Add(kineticsCommand);

      CommandModel spectralCommand = new CommandModel(() => newResultStepAction(StepType.ResultSpectral), (_) => canBeCreated(StepType.ResultSpectral)) { Style = "BarButtonItemSpectralStyle", Caption = SessionModule.BarButtonItemSpectralContent, Hint = SessionModule.BarButtonItemSpectralHint };      
      reductionGroup.Commands.Add(spectralCommand);

      CommandModel multipointCommand = new CommandModel(() => newResultStepAction(StepType.ResultMultipoint), (_) => canBeCreated(StepType.ResultMultipoint)) { Style = "BarButtonItemMultipointStyle", Caption = SessionModule.BarButtonItemMultipointContent, Hint = SessionModule.BarButtonItemMultipointHint };      
      reductionGroup.Commands.Add(multipointCommand);

      // Processing
      PageGroupModel processingGroup = new PageGroupModel { Name = SessionModule.RibbonPageGroupProcessingCaption };      
      resultStepsPage.Groups.Add(processingGroup);

      CommandModel qualityControlCommand = new CommandModel(() => newResultStepAction(StepType.ResultQualityControl), (_) => canBeCreated(StepType.ResultQualityControl)) { Style = "BarButtonItemQualityControlStyle", Caption = SessionModule.BarButtonItemQualityControlContent, Hint = SessionModule.BarButtonItemQualityControlHint };      

      CommandModel qualitativeClassificationCommand = new CommandModel(() => newResultStepAction(StepType.ResultQualitative), (_) => canBeCreated(StepType.ResultQualitative)) { Style = "BarButtonItemQualitativeClassificationStyle", Caption = SessionModule.BarButtonItemClassificationContent, Hint = SessionModule.BarButtonItemClassificationHint };      
      // Quality control is built first but added to the group after qualitative classification, so
      // classification comes first in processingGroup.Commands.
      processingGroup.Commands.Add(qualitativeClassificationCommand);
      processingGroup.Commands.Add(qualityControlCommand);

      // User-defined equation steps take their caption and hint from the CustomFormula resources.
      CommandModel userDefinedCalculationCommand = new CommandModel(() => newResultStepAction(StepType.ResultUserDefinedEquation), (_) => canBeCreated(StepType.ResultUserDefinedEquation)) { Style = "BarButtonItemUserDefinedEquationStyle", Caption = SessionModule.BarButtonItemCustomFormulaContent, Hint = SessionModule.BarButtonItemCustomFormulaHint };      
      processingGroup.Commands.Add(userDefinedCalculationCommand);

      // ExtraTools
      PageGroupModel extraToolsGroup = new PageGroupModel { Name = SessionModule.RibbonPageGroupExtraToolsCaption };      
      resultStepsPage.Groups.Add(extraToolsGroup);

      // Merge and graph steps form the last group, Extra Tools.
      CommandModel mergeCommand = new CommandModel(() => newResultStepAction(StepType.ResultMerge), (_) => canBeCreated(StepType.ResultMerge)) { Style = "BarButtonItemMergeDataStyle", Caption = SessionModule.BarButtonItemMergeDataContent, Hint = SessionModule.BarButtonItemMergeDataHint };      
      extraToolsGroup.Commands.Add(mergeCommand);

      CommandModel graphCommand = new CommandModel(() => newResultStepAction(StepType.ResultGraph), (_) => canBeCreated(StepType.ResultGraph)) { Style = "BarButtonItemGraphStyle", Caption = SessionModule.BarButtonItemGraphContent, Hint = SessionModule.BarButtonItemGraphHint };      
      extraToolsGroup.Commands.Add(graphCommand);

      // All sixteen commands capture the same two delegates, so the category stays tied to the
      // caller that supplied them.
      return resultCategory;
    }
  }
}
