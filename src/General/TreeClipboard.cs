/*
 * Holds one cut or copied tree node and pastes it under another node, raising an event that names
 * both the source step and the pasted step. The base class tracks State and Node, and subclasses
 * do the real work in DoCopy, DoCut, DoPaste and DoCancel. Each Copy or Cut first clears any
 * earlier entry. A Paste that reaches DoPaste clears the clipboard afterwards whether it succeeded
 * or not, so one copy serves one paste.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.General {
    public class PasteEventArgs : EventArgs {
        public PasteEventArgs(Guid cutCopyStepId, Guid pastedStepId) {
            this.CutCopyStepId = cutCopyStepId;
            this.PastedStepId = pastedStepId;
        }
        public Guid CutCopyStepId { get; private set; }
        public Guid PastedStepId { get; private set; }
    }

    public abstract class TreeClipboard {
        #region Member variables and accessors
        public event EventHandler<PasteEventArgs> StepCopyPasted;
        public event EventHandler<PasteEventArgs> StepCutPasted;

        public IBaseTreeViewModel Node { get; private set; }
        protected ClipboardAction State { get; private set; }

        protected enum ClipboardAction { Idle, Copy, Cut, Paste}
        #endregion


        public TreeClipboard() {
            State = ClipboardAction.Idle;
        }

        public bool Copy(IBaseTreeViewModel node) {
            // Reset clears IsCut on any previously held node, so an earlier cut mark disappears
            // even when this call then returns false for a disabled node.
            Reset();

            if (!node.IsEnabled) {
                return false;
            }

            State = ClipboardAction.Copy;
            Node = node;
            Node.IsCut = false;

            var result = DoCopy();
            if (!result) {
                Reset();
            }

            return result;
        }

        public bool Cut(IBaseTreeViewModel node) {
            Reset();

            if (!node.IsEnabled) {
                return false;
            }

            State = ClipboardAction.Cut;
            Node = node;
            // The cut mark stays on the node until Reset runs after a failed DoCut, a paste or a
            // cancel.
            Node.IsCut = true;

            var result = DoCut();

            if (!result) {
                Reset();
            }

            return result;
        }

        public bool Paste(IBaseTreeViewModel parentNode, IBaseTreeViewModel adjacent) {
            if (State != ClipboardAction.Copy && State != ClipboardAction.Cut) {
                return false;
            }
            // These early returns keep the clipboard contents, so the user can still paste under
            // another node.
            if (!parentNode.IsEnabled) {
                return false;
            }
            Guid pastedNodeId;
            bool result = this.DoPaste(parentNode, adjacent, out pastedNodeId);

            if (result) {
                // OnPasted must run before Reset because it reads State to pick the event and Node
                // for the source id.
                OnPasted(pastedNodeId);
            }

            Reset();
            return result;
        }

        public void Cancel() {
            // State and Node are already cleared, and the cut mark removed, by the time DoCancel
            // runs.
            Reset();
            DoCancel();
        }

        protected abstract bool DoCopy();
        protected abstract bool DoCut();
        protected abstract bool DoPaste(IBaseTreeViewModel parentNode, IBaseTreeViewModel adjacentNode, out Guid pastedNodeId);
        protected abstract void DoCancel();

        private void Reset() {
            State = ClipboardAction.Idle;
            if (Node != null) {
                Node.IsCut = false;
            }
            Node = null;
        }

        private void OnPasted(Guid pastedGuidId) {
            if (State == ClipboardAction.Copy && StepCopyPasted != null) {
                StepCopyPasted(this, new PasteEventArgs(Node.Id, pastedGuidId));
            } else if (State == ClipboardAction.Cut && StepCutPasted != null) {
                StepCutPasted(this, new PasteEventArgs(Node.Id, pastedGuidId));
            }
        }

    }
}
