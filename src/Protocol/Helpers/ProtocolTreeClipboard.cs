/*
 * Carries out tree clipboard actions on protocol steps through an `IStepManager` set by
 * `Initialize`. Until then every copy, cut and paste fails.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Protocol.Helpers
{
    public class ProtocolTreeClipboard : TreeClipboard
    {
        private IStepManager _protocolManager;

        public void Initialize(IStepManager protocolManager)
        {
            _protocolManager = protocolManager;
        }

        /// <summary>
        /// Copy and cut only report readiness here; the step manager is called only when pasting.
        /// </summary>
        protected override bool DoCopy()
        {
            return _protocolManager != null;
        }

        protected override bool DoCut()
        {
            return _protocolManager != null;
        }

        protected override bool DoPaste(IBaseTreeViewModel parentNode, IBaseTreeViewModel adjacentNode, out Guid pastedGuidId)
        {
            pastedGuidId = Guid.Empty;
            if (_protocolManager == null)
            {
                return false;
            }

            // deal with paste on or into procotol root
            var parentId = parentNode is IProtocolStepViewModel ? parentNode.Id : Guid.Empty;
            // Tree nodes that are not protocol steps, such as the protocol root, become
            // `Guid.Empty`, which the step manager receives as "no parent" or "no neighbour".
            var adjacentId = adjacentNode is IProtocolStepViewModel ? adjacentNode.Id : Guid.Empty;

            // A copy creates a new step and returns its new id, while a cut moves the existing
            // step and keeps its id.
            pastedGuidId = State == ClipboardAction.Copy ? CopyPaste(Node, parentId, adjacentId) : CutPaste(Node, parentId, adjacentId);
            // Paste counts as successful only if the step manager can find a step under the
            // resulting id.
            return _protocolManager.GetStep(pastedGuidId) != null;
        }

        protected override void DoCancel()
        {
        }

        private Guid CopyPaste(IBaseTreeViewModel node, Guid parentId, Guid adjacentId)
        {
            _protocolManager.Copy(node.Id);
            return _protocolManager.PasteCopiedStep(parentId, adjacentId);
        }

        private Guid CutPaste(IBaseTreeViewModel node, Guid parentId, Guid adjacentId)
        {
            _protocolManager.Cut(node.Id);
            _protocolManager.PasteCutStep(parentId, adjacentId);

            // The moved step keeps the id of the cut node, so that id is returned.
            return node.Id;
        }
    }
}
