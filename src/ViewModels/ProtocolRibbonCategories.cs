/*
 * Builds the ribbon category model for the protocol tools: one steps page holding groups of
 * buttons, each button adding a protocol step of a fixed StepType. Clicking a button calls the
 * caller's newProtocolStepAction with that type, and the caller's canAdd predicate governs whether
 * it can run. Whether a group or button shows depends on the step types the protocol rules allow.
 * That is worked out twice: once when the tree is built (IsVisible), and again through CanShow
 * delegates that take a rules object later. Every one of these checks goes through CanHave.
 */
using System;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    /// <summary>
    /// provides helper methods to create protocol ribbon category
    /// </summary>
    public static class ProtocolRibbonCategories
    {
        #region Methods

        /// <summary>
        /// Gets a category view model for the protocol tools.
        /// </summary>
        /// <param name="rules">The rules.</param>
        /// <param name="newProtocolStepAction">The new protocol step action.</param>
        /// <param name="canAdd">The function to determine if commands can run or not.</param>
        /// <param name="execute">Execute Method to register in Abort Command.</param>
        /// <param name="canExecute">CanExecute method to handle the command handle.</param>
        /// <param name="abort">The abort action.</param>
        /// <param name="canAbort">The can abort predicate.</param>
        /// <returns>
        /// The category view model for the protocol tools.
        /// </returns>
        public static CategoryModel GetProtocolCategoryViewModel(IProtocolRules rules, System.Action<StepType> newProtocolStepAction, Predicate<object> canAdd,System.Action execute,Func<bool> canExecute, System.Action abort, Func<bool> canAbort)
        {
            // The category is the root of the returned tree. Style holds a plain string key rather
            // than a typed reference, so a misspelt key is not caught when compiling; the same
            // holds for every Style string below.
            CategoryModel protocolToolsCategory = new CategoryModel
            {
                Name = SessionModule.RibbonPageCategoryProtocolToolsCaption,
                Style = "RibbonPageCategoryProtocolToolsStyle"
            };

            // Every group built below goes onto this single page. The order of the Groups.Add
            // calls sets the order in the page's collection: Absorbance, Fluorescence,
            // Luminescence, Alpha, TRF, Control, Actions.
            PageModel stepsPage = new PageModel { Name = SessionModule.RibbonPageProtocolStepsCaption };
            protocolToolsCategory.Pages.Add(stepsPage);

            // The measurement groups follow one pattern. IsVisible is a snapshot taken from the
            // rules passed in now, and CanShow repeats the same test against whatever rules it is
            // given later. Both must name the same step types, or the first state and later checks
            // disagree. Here the group shows when any of the three absorbance types is allowed.
            PageGroupModel absorbanceGroup = new PageGroupModel
            {
                Name = SessionModule.RibbonPageGroupAbsorbanceCaption,
                GroupType = ProtocolRibbonGroupType.Absorbance,
                IsVisible = CanHave(rules, StepType.AbsorbanceEndpointMeasurement) || CanHave(rules, StepType.AbsorbanceSpectrumCuvetteMeasurement) || CanHave(rules, StepType.AbsorbanceSpectrum),
                CanShow = r => CanHave(r, StepType.AbsorbanceEndpointMeasurement) || CanHave(r, StepType.AbsorbanceSpectrumCuvetteMeasurement) ||
                              CanHave(r, StepType.AbsorbanceSpectrum)

            };
            // Picks the single step type the first absorbance button will add. If the rules allow
            // both types, it is the endpoint measurement; if they allow only the cuvette spectrum,
            // it is the cuvette spectrum. If they allow neither, it is still the cuvette spectrum,
            // but that button's IsVisible comes out false.
            StepType allowedType = CanHave(rules, StepType.AbsorbanceEndpointMeasurement)
                ? StepType.AbsorbanceEndpointMeasurement
                : StepType.AbsorbanceSpectrumCuvetteMeasurement;

            // The lambda captures allowedType as chosen at build time. Calling CanShow later with
            // other rules can change whether this button shows, but not which step type it adds.
            // canAdd is passed as the second argument to every command in this method, so one
            // predicate governs all of them.
            absorbanceGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(allowedType), canAdd)
            {
                Style = "BarButtonItemAbsorbanceMeasurementStyle",
                Caption = SessionModule.BarButtonItemAbsorbanceMeasurementContent,
                Hint = SessionModule.BarButtonItemAbsorbanceMeasurementHint,
                IsVisible = CanHave(rules, StepType.AbsorbanceEndpointMeasurement) || CanHave(rules, StepType.AbsorbanceSpectrumCuvetteMeasurement),
                CanShow = r => CanHave(r, StepType.AbsorbanceEndpointMeasurement) || CanHave(r, StepType.AbsorbanceSpectrumCuvetteMeasurement)
            });

            // This button is tested on AbsorbanceSpectrum alone, so the group can show with only
            // this button when neither type behind the first button is allowed.
            absorbanceGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.AbsorbanceSpectrum), canAdd)
            {
                Style = "BarButtonItemAbsorbanceSpectrumStyle",
                Caption = SessionModule.BarButtonItemAbsorbanceSpectrumContent,
                Hint = SessionModule.BarButtonItemAbsorbanceSpectrumHint,
                IsVisible = CanHave(rules, StepType.AbsorbanceSpectrum),
                CanShow = r => CanHave(r, StepType.AbsorbanceSpectrum)
            });

            // The group is attached to the page only after both of its commands are added; the
            // other measurement groups follow the same order.
            stepsPage.Groups.Add(absorbanceGroup);

            // CanShow lists the same three fluorescence types as IsVisible but in a different
            // order. With || the result is the same either way; only the point where the CanHave
            // calls stop differs.
            PageGroupModel fluorescenceGroup = new PageGroupModel
            {
                Name = SessionModule.RibbonPageGroupFluorescenceCaption,
                GroupType = ProtocolRibbonGroupType.Fluorescence,
                IsVisible = CanHave(rules, StepType.FluorescenceCalibrationMeasurement) || CanHave(rules, StepType.FluorescenceEndpointMeasurement) || CanHave(rules, StepType.FluorescenceSpectrum),
                CanShow = r => CanHave(r, StepType.FluorescenceEndpointMeasurement) ||
                              CanHave(r, StepType.FluorescenceCalibrationMeasurement) ||
                              CanHave(r, StepType.FluorescenceSpectrum)
            };

            // The calibration and endpoint buttons share style, caption and hint, and differ only
            // in the step type they add and the rule they test. If the rules allow both types, the
            // group holds two buttons that look the same.
            fluorescenceGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.FluorescenceCalibrationMeasurement), canAdd)
            {
                Style = "BarButtonItemFluorescenceMeasurementStyle",
                Caption = SessionModule.BarButtonItemFluorescenceMeasurementContent,
                Hint = SessionModule.BarButtonItemFluorescenceMeasurementHint,
                IsVisible = CanHave(rules, StepType.FluorescenceCalibrationMeasurement),
                CanShow = r => CanHave(r, StepType.FluorescenceCalibrationMeasurement)
            });

            fluorescenceGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.FluorescenceEndpointMeasurement), canAdd)
            {
                Style = "BarButtonItemFluorescenceMeasurementStyle",
                Caption = SessionModule.BarButtonItemFluorescenceMeasurementContent,
                Hint = SessionModule.BarButtonItemFluorescenceMeasurementHint,
                IsVisible = CanHave(rules, StepType.FluorescenceEndpointMeasurement),
                CanShow = r => CanHave(r, StepType.FluorescenceEndpointMeasurement)
            });

            // The spectrum button has its own style and texts and shows on its own rule test,
            // independent of the two buttons above.
            fluorescenceGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.FluorescenceSpectrum), canAdd)
            {
                Style = "BarButtonItemFluorescenceSpectrumStyle",
                Caption = SessionModule.BarButtonItemFluorescenceSpectrumContent,
                Hint = SessionModule.BarButtonItemFluorescenceSpectrumHint,
                IsVisible = CanHave(rules, StepType.FluorescenceSpectrum),
                CanShow = r => CanHave(r, StepType.FluorescenceSpectrum)
            });

            stepsPage.Groups.Add(fluorescenceGroup);

            // Luminescence covers two step types; the group shows when either is allowed, and each
            // button tests only its own type.
            PageGroupModel luminescenceGroup = new PageGroupModel
            {
                Name = SessionModule.RibbonPageGroupLuminescenceCaption,
                GroupType = ProtocolRibbonGroupType.Luminescence,
                IsVisible = CanHave(rules, StepType.LuminescenceEndpointMeasurement) || CanHave(rules, StepType.LuminescenceSpectrum),
                CanShow = r => CanHave(r, StepType.LuminescenceEndpointMeasurement) || CanHave(r, StepType.LuminescenceSpectrum)
            };

            luminescenceGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.LuminescenceEndpointMeasurement), canAdd)
            {
                Style = "BarButtonItemLuminescenceMeasurementStyle",
                Caption = SessionModule.BarButtonItemLuminescenceMeasurementContent,
                Hint = SessionModule.BarButtonItemLuminescenceMeasurementHint,
                IsVisible = CanHave(rules, StepType.LuminescenceEndpointMeasurement),
                CanShow = r => CanHave(r, StepType.LuminescenceEndpointMeasurement)
            });

            luminescenceGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.LuminescenceSpectrum), canAdd)
            {
                Style = "BarButtonItemLuminescenceSpectrumStyle",
                Caption = SessionModule.BarButtonItemLuminescenceSpectrumContent,
                Hint = SessionModule.BarButtonItemLuminescenceSpectrumHint,
                IsVisible = CanHave(rules, StepType.LuminescenceSpectrum),
                CanShow = r => CanHave(r, StepType.LuminescenceSpectrum)
            });

            stepsPage.Groups.Add(luminescenceGroup);

            // Alpha has one step type, so the group and its only button use the same test and show
            // or hide together.
            PageGroupModel alphaGroup = new PageGroupModel
            {
                Name = SessionModule.RibbonPageGroupAlphaCaption,
                GroupType = ProtocolRibbonGroupType.Alpha,
                IsVisible = CanHave(rules, StepType.AlphaEndpointMeasurement),
                CanShow = r => CanHave(r, StepType.AlphaEndpointMeasurement)
            };

            alphaGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.AlphaEndpointMeasurement), canAdd)
            {
                Style = "BarButtonItemAlphaMeasurementStyle",
                Caption = SessionModule.BarButtonItemAlphaMeasurementContent,
                Hint = SessionModule.BarButtonItemAlphaMeasurementHint,
                IsVisible = CanHave(rules, StepType.AlphaEndpointMeasurement),
                CanShow = r => CanHave(r, StepType.AlphaEndpointMeasurement)
            });

            stepsPage.Groups.Add(alphaGroup);

            // The TRF group shows when any of the plain endpoint, reference endpoint or spectrum
            // types is allowed.
            PageGroupModel trfGroup = new PageGroupModel
            {
                Name = SessionModule.RibbonPageGroupTrfCaption,
                GroupType = ProtocolRibbonGroupType.TRF,
                IsVisible = CanHave(rules, StepType.TResolvedFluorescenceEndpointMeasurement) || CanHave(rules, StepType.TResolvedFluorescenceEndpointMeasurementWithReference) || CanHave(rules, StepType.TResolvedFluorescenceSpectrum),
                CanShow = r => CanHave(r, StepType.TResolvedFluorescenceEndpointMeasurement) || CanHave(r, StepType.TResolvedFluorescenceEndpointMeasurementWithReference) ||
                              CanHave(r, StepType.TResolvedFluorescenceSpectrum)
            };

            // Like the fluorescence pair, this endpoint button and the one with reference below
            // share style, caption and hint, and are told apart only by the step type they add.
            trfGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.TResolvedFluorescenceEndpointMeasurement), canAdd)
            {
                Style = "BarButtonItemTrfMeasurementStyle",
                Caption = SessionModule.BarButtonItemTrfMeasurementContent,
                Hint = SessionModule.BarButtonItemTRFMeasurementHint,
                IsVisible = CanHave(rules, StepType.TResolvedFluorescenceEndpointMeasurement),
                CanShow = r => CanHave(r, StepType.TResolvedFluorescenceEndpointMeasurement)
            });
            // Adds TResolvedFluorescenceEndpointMeasurementWithReference; it shows only when the
            // rules allow that exact type, independent of the plain endpoint type.
            trfGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.TResolvedFluorescenceEndpointMeasurementWithReference), canAdd)
            {
                Style = "BarButtonItemTrfMeasurementStyle",
                Caption = SessionModule.BarButtonItemTrfMeasurementContent,
                Hint = SessionModule.BarButtonItemTRFMeasurementHint,
                IsVisible = CanHave(rules, StepType.TResolvedFluorescenceEndpointMeasurementWithReference),
                CanShow = r => CanHave(r, StepType.TResolvedFluorescenceEndpointMeasurementWithReference)
            });

            // The TRF spectrum button uses its own spectrum style and texts.
            trfGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.TResolvedFluorescenceSpectrum), canAdd)
            {
                Style = "BarButtonItemTrfSpectrumStyle",
                Caption = SessionModule.BarButtonItemTrfSpectrumContent,
                Hint = SessionModule.BarButtonItemTRFSpectrumHint,
                IsVisible = CanHave(rules, StepType.TResolvedFluorescenceSpectrum),
                CanShow = r => CanHave(r, StepType.TResolvedFluorescenceSpectrum)
            });
            // The TRF group is the last measurement group; the two groups after it hold control
            // and action steps.
            stepsPage.Groups.Add(trfGroup);

            // The Control and Actions groups set neither IsVisible nor CanShow, so their own
            // visibility stays at whatever PageGroupModel holds by default; only their commands
            // are filtered by the rules.
            PageGroupModel controlGroup = new PageGroupModel
            {
                Name = SessionModule.RibbonPageGroupControlCaption,
                GroupType = ProtocolRibbonGroupType.Control
            };

            // Unlike the measurement groups, this group is attached to the page before its
            // commands are filled in.
            stepsPage.Groups.Add(controlGroup);

            #region Loops
            // Adds a kinetic loop step; it shows only when the rules allow KineticLoop.
            controlGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.KineticLoop), canAdd)
            {
                Style = "BarButtonItemKineticLoopStyle",
                Caption = SessionModule.BarButtonItemKineticLoopContent,
                Hint = SessionModule.BarButtonItemKineticLoopHint,
                IsVisible = CanHave(rules, StepType.KineticLoop),
                CanShow = r => CanHave(r, StepType.KineticLoop)
            });

            // Adds a well loop step; it shows only when the rules allow WellLoop.
            controlGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.WellLoop), canAdd)
            {
                Style = "BarButtonItemWellLoopStyle",
                Caption = SessionModule.BarButtonItemWellLoopContent,
                Hint = SessionModule.BarButtonItemWellLoopHint,
                IsVisible = CanHave(rules, StepType.WellLoop),
                CanShow = r => CanHave(r, StepType.WellLoop)
            });

            // AreaSelection is the only command here that also sets CanEnable, using the same rule
            // test as CanShow, and Type, which records its step type on the model. Every other
            // command leaves both properties unset.
            controlGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.AreaSelection), canAdd)
            {
                Style = "BarButtonItemAreaSelectionStyle",
                Caption = SessionModule.BarButtonItemAreaContent,
                Hint = SessionModule.BarButtonItemAreaHint,
                CanEnable = r=>CanHave(r, StepType.AreaSelection),
                IsVisible = CanHave(rules, StepType.AreaSelection),
                CanShow = r => CanHave(r, StepType.AreaSelection),
                Type  = StepType.AreaSelection
            });
            #endregion

            // The Actions group holds device and plate-handling steps: shaking, pause, dispensing
            // and moving the plate out and in.
            PageGroupModel actionsGroup = new PageGroupModel
            {
                Name = SessionModule.RibbonPageGroupActionsCaption,
                GroupType = ProtocolRibbonGroupType.Actions
            };
            stepsPage.Groups.Add(actionsGroup);

            // Adds a shaking step when the rules allow ShakingControlDevice.
            actionsGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.ShakingControlDevice), canAdd)
            {
                Style = "BarButtonItemShakeStyle",
                Caption = SessionModule.BarButtonItemShakeContent,
                Hint = SessionModule.BarButtonItemShakeHint,
                IsVisible = CanHave(rules, StepType.ShakingControlDevice),
                CanShow = r => CanHave(r, StepType.ShakingControlDevice)
            });

            // Adds a pause step when the rules allow PauseControlDevice.
            actionsGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.PauseControlDevice), canAdd)
            {
                Style = "BarButtonItemPauseStyle",
                Caption = SessionModule.BarButtonItemPauseContent,
                Hint = SessionModule.BarButtonItemPauseHint,
                IsVisible = CanHave(rules, StepType.PauseControlDevice),
                CanShow = r => CanHave(r, StepType.PauseControlDevice)
            });

            // Adds a dispense step when the rules allow DispensePump.
            actionsGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.DispensePump), canAdd)
            {
                Style = "BarButtonItemDispenseStyle",
                Caption = SessionModule.BarButtonItemDispenseContent,
                Hint = SessionModule.BarButtonItemDispenseHint,
                IsVisible = CanHave(rules, StepType.DispensePump),
                CanShow = r => CanHave(r, StepType.DispensePump)
            });

            // Plate-out and plate-in are separate buttons, each with its own style and its own
            // rule test, so the rules can allow one without the other.
            actionsGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.LoadPlateOut), canAdd)
            {
                Style = "BarButtonItemRunPlateOutStyle",
                Caption = SessionModule.BarButtonItemRunPlateOutContent,
                Hint = SessionModule.BarButtonItemRunPlateOutHint,
                IsVisible = CanHave(rules, StepType.LoadPlateOut),
                CanShow = r => CanHave(r, StepType.LoadPlateOut)
            });

            // Adds the plate-in step; it is the last command, so it comes last in the Actions
            // group's collection.
            actionsGroup.Commands.Add(new CommandModel(() => newProtocolStepAction(StepType.LoadPlateIn), canAdd)
            {
                Style = "BarButtonItemRunPlateInStyle",
                Caption = SessionModule.BarButtonItemRunPlateInContent,
                Hint = SessionModule.BarButtonItemRunPlateInHint,
                IsVisible = CanHave(rules, StepType.LoadPlateIn),
                CanShow = r => CanHave(r, StepType.LoadPlateIn)
            });

            // Nothing is cached: each call builds a new tree with new delegates and reads the
            // rules again for every IsVisible value.
            return protocolToolsCategory;
        }

        /// <summary>
        /// Determines whether added step type is available or not.
        /// </summary>
        /// <param name="rules">The rules.</param>
        /// <param name="protocolStepType">Type of the protocol step.</param>
        /// <returns>return true if it is available else false.</returns>
        private static bool CanHave(IProtocolRules rules, StepType protocolStepType)
        {
            // Asks the rules for their available step types on every call and copies them into a
            // list before Contains. One build of the category runs this dozens of times, and every
            // CanShow or CanEnable call runs it again. A null rules object throws
            // NullReferenceException, and a null sequence from GetAvailableStepTypes makes ToList
            // throw ArgumentNullException. Duplicate entries in the sequence do not change the
            // result.
            return rules.GetAvailableStepTypes().ToList().Contains(protocolStepType);
        }
        #endregion
    }
}
