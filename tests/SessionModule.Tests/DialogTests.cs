/*
 * Drives the session's small dialog view models through their commands and checks what each one
 * allows, calls back and leaves open. Callbacks are captured in local counters or strings, so each
 * assertion shows which action ran and how often. Prompts, comment and signature dialogs are
 * checked with CanExecute before and after each input. The incubator popups are filled through
 * Update and then checked against their limits.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.Resources;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Xunit;

    /// <summary>
    /// The session's small dialogs: yes/no/cancel prompts, invalid-data tab, save comment, signature, pre-run checks, incubator temperature and gas targets.
    /// </summary>
    public class DialogTests
    {
        [Fact]
        public void TheClosePromptsCancelKeepsTheSessionAndAYesNoPromptHasNoCancel()
        {
            var answers = string.Empty;
            // The first delegate is the yes action and the second the no action: NoCommand later
            // appends "close".
            var close = new SimpleChildWindowViewModel(c => answers += "save", c => answers += "close", Guid.Empty)
            {
                NoButtonVisible = true,
                CancelButtonText = AppWpf_UI_Common.BtnCancel,
                IsOpen = true,
            };
            // Cancel runs neither action but still closes the window, so nothing happens to the
            // session.
            close.CancelCommand.Execute(null);
            Assert.Equal(string.Empty, answers);
            Assert.False(close.IsOpen);
            close.NoCommand.Execute(null);
            Assert.Equal("close", answers);
            // With a no action given, the cancel button is expected to stay visible.
            Assert.True(close.CancelButtonVisible);

            // With a single action, No only closes: answers stays "close", and "abort" would run
            // only on yes.
            var abort = new SimpleChildWindowViewModel(c => answers += "abort", Guid.Empty) { CancelButtonText = AppWpf_UI_Common.BtnNo };
            Assert.True(abort.NoButtonVisible && !abort.CancelButtonVisible);
            abort.NoCommand.Execute(null);
            Assert.Equal("close", answers);
        }

        [Fact]
        public void AnInvalidSessionTabCanOnlyBeClosed()
        {
            var closed = 0;
            var invalid = new InvalidDataViewModel(Guid.NewGuid(), () => closed++);

            invalid.Close();

            Assert.Equal(1, closed);
            // Closing calls the callback once, and neither save command is ever allowed.
            Assert.False(invalid.CanSave() || invalid.CanSaveAs());
        }

        [Fact]
        public void ASaveCommentIsRequiredAndHandedOnWithThePathAndTheSignFlag()
        {
            Tuple<string, string, bool> saved = null;
            // The tuple handed on holds the comment, the path and the sign flag, in that order,
            // and Accept is blocked while the comment is empty.
            var comment = new AddCommentViewModel(t => saved = t, "C:\\s.skax", true) { IsOpen = true };
            Assert.False(comment.AcceptCommand.CanExecute(null));

            comment.UserMessage = "checked";
            // Cancel with true as its argument is expected to leave the dialog open.
            comment.CancelCommand.Execute(true);
            Assert.True(comment.IsOpen);
            comment.AcceptCommand.Execute(null);

            Assert.Equal(Tuple.Create("checked", "C:\\s.skax", true), saved);
            Assert.False(comment.IsOpen);
        }

        [Fact]
        public void ASignatureNeedsAChosenTypeAndOnBehalfTheOtherName()
        {
            // Two signature types are offered, and Accept waits until one is chosen.
            var sign = new SignSessionViewModel(o => { }, false) { PrintName = "Ann" };
            Assert.Equal(2, sign.SigatureTypes.Count);
            Assert.False(sign.AcceptCommand.CanExecute(null));

            sign.SignatureType = SignatureType.Session;
            Assert.True(sign.AcceptCommand.CanExecute(null));
            sign.SignedBehalf = true;
            // Signing on behalf blocks Accept again until the other person's name is given.
            Assert.False(sign.AcceptCommand.CanExecute(null));
            sign.BehalfOfName = "Bob";

            Assert.True(sign.AcceptCommand.CanExecute(null));
            // Once on-behalf signing is chosen, the type list holds a single entry.
            Assert.Single(sign.SigatureTypes);
        }

        [Fact]
        public void APreRunErrorHoldsTheRunBackAndRetryChecksAgain()
        {
            var retried = 0;
            var prompt = new PreExecutionPromptViewModel(b => { }, () => retried++) { IsOpen = true };

            // A warning alone lets the run go ahead. Update replaces the list, so adding an error
            // to it blocks Accept but leaves Retry allowed.
            prompt.Update(new[] { new PreExecutionInformation(PreExecutionInformationType.Warning) });
            Assert.True(prompt.AcceptCommand.CanExecute(null));
            prompt.Update(new[] { new PreExecutionInformation(PreExecutionInformationType.Warning), new PreExecutionInformation(PreExecutionInformationType.Error) });
            Assert.False(prompt.AcceptCommand.CanExecute(null));
            Assert.True(prompt.IsRetryAllowed);
            // Retry calls the retry callback once and closes the prompt.
            prompt.RetryCommand.Execute(null);

            Assert.Equal(1, retried);
            Assert.False(prompt.IsOpen);
        }

        [Fact]
        public void TheTemperatureTargetIsAcceptedOnlyWithinTheLimits()
        {
            var popup = new InstrumentTemperaturePopup(Guid.Empty);
            var accepted = 0;
            popup.ValuesChanged += (s, e) => accepted++;

            // Update with no instrument data gives the limits 10 to 40 and a target of 20.
            popup.Update(null, false, 0);
            Assert.Equal(new[] { 10m, 20m, 40m }, new[] { popup.MinTargetTemperature, popup.TargetTemperature, popup.MaxTargetTemperature });
            popup.IsTargetTemperatureSet = true;
            popup.TargetTemperature = 40.5m;
            // A target of 40.5 is above the maximum of 40, so OK is blocked.
            Assert.False(popup.OkCommand.CanExecute(null));
            popup.TargetTemperature = 37.5m;
            popup.OkCommand.Execute(null);
            // Cancel after OK raises no second ValuesChanged, so the count stays at 1.
            popup.CancelCommand.Execute(null);

            Assert.Equal(1, accepted);
        }

        [Fact]
        public void AGasTargetIsCheckedOnlyWhenItIsSet()
        {
            var popup = new InstrumentGasPopup(Guid.Empty);

            // After Update the O2 target reads 21 and OK is blocked. With O2 at 99 and CO2 at 5,
            // OK is allowed.
            popup.Update(null, false, 0, true, 30);

            Assert.Equal(21m, popup.TargetO2);
            Assert.False(popup.OkCommand.CanExecute(null));
            popup.TargetO2 = 99;
            popup.TargetCO2 = 5;
            Assert.True(popup.OkCommand.CanExecute(null));
        }
    }
}
