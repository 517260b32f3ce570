/*
 * Base for objects that keep a tree of step nodes in line with a session and raise events when
 * nodes are selected, added, removed, moved, renamed or changed. It holds the session, facade,
 * event aggregator and view id for subclasses. Subclasses build the tree, react to session updates
 * and signing, and mark the running step. They use the protected helpers to find nodes by id,
 * remove whole subtrees, choose where a new step may go, and move a node to match its step. Update
 * and SessionSigned store the new session before calling the hook, so each hook sees it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.General {
    public class TreeNodeEventArgs : EventArgs {
        public TreeNodeEventArgs(IBaseTreeViewModel node) {
            Node = node;
        }
        public IBaseTreeViewModel Node { get; private set; }

    }
    public abstract class TreeManager<T> where T : IBaseTreeViewModel {
        public event EventHandler<TreeNodeEventArgs> NodeSelected;
        public event EventHandler<TreeNodeEventArgs> NodeAdded;
        public event EventHandler<TreeNodeEventArgs> NodeRemoved;
        public event EventHandler<TreeNodeEventArgs> NodeMoved;
        public event EventHandler<TreeNodeEventArgs> NodeRenamed;
        public event EventHandler<TreeNodeEventArgs> NodeChanged;

        public T RootNode { get; set; }
        public bool SessionLoaded { get; set; }
        public IBaseTreeViewModel SelectedNode { get; private set; }


        protected Session Session { get; private set; }
        protected ISessionFacade SessionFacade { get; private set; }
        protected IEventAggregator EventAggregator { get; private set; }
        protected Guid ViewId { get; private set; }
        protected bool SummaryCreated { get; set; }

        public TreeManager(Session session, ISessionFacade facade, IEventAggregator eventAggregator, Guid viewId) {
            ViewId = viewId;
            Session = session;
            this.SessionFacade = facade;
            this.EventAggregator = eventAggregator;
        }
        public void Update(Session session) {
            this.Session = session;
            OnSessionUpdated();
        }
        public void SessionSigned(Session session) {
            this.Session = session;
            OnSessionSigned();
        }

        public void UpdateProtocolStepRunningStatus(Guid currentRunningId) {
            this.SetProtocolStepNodeRunning(currentRunningId);
        }

        public abstract void Dispose();
        public abstract T CreateTree();

        protected abstract void OnSessionUpdated();
        protected virtual void OnSessionSigned() {
        }
        protected abstract void SetProtocolStepNodeRunning(Guid id);

        protected virtual void OnNodeSelected(IBaseTreeViewModel obj) {
            SelectedNode = obj;
            NodeSelected?.Invoke(this, new TreeNodeEventArgs(obj));
        }
        protected virtual void OnNodeAdded(IBaseTreeViewModel obj) {
            NodeAdded?.Invoke(this, new TreeNodeEventArgs(obj));
        }
        protected virtual void OnNodeRemoved(IBaseTreeViewModel obj) {
            // A removed node is selected no more, so new steps go under a node in the tree.
            if (SelectedNode == obj) {
                SelectedNode = null;
            }
            NodeRemoved?.Invoke(this, new TreeNodeEventArgs(obj));
        }
        protected virtual void OnNodeRenamed(IBaseTreeViewModel obj) {
            NodeRenamed?.Invoke(this, new TreeNodeEventArgs(obj));
        }
        protected virtual void OnNodeChanged(IBaseTreeViewModel obj) {
            NodeChanged?.Invoke(this, new TreeNodeEventArgs(obj));
        }

        /// <summary>
        /// Returns the first node in the flattened tree whose runtime type is TNode or derives from
        /// it and whose Id matches. With no root or no match it returns default, which is null for
        /// reference types.
        /// </summary>
        protected TNode GetNode<TNode>(Guid guid) where TNode : IBaseTreeViewModel {
            if (RootNode == null) {
                return default(TNode);
            }

            var flattenNodes = RootNode.Flatten();
            var nodeType = typeof(TNode);
            var node = flattenNodes.FirstOrDefault(i => nodeType.IsAssignableFrom(i.GetType()) && i.Id == guid);
            if (node == null) {
                return default(TNode);
            }
            return (TNode)node;
        }

        /// <summary>
        /// Children are removed depth first, always from index 0, and each removal shrinks the list
        /// until it is empty. For a node with two children that each have one child, the order is
        /// grandchild, child, grandchild, child, then the node itself. NodeRemoved is raised for
        /// every parented node.
        /// </summary>
        protected TNode RemoveNodeAndChildren<TNode>(TNode node) where TNode : IBaseTreeViewModel {
            if (node == null) {
                throw new ArgumentException("Cannot remove a node, node not found", "guid");
            }

            while (node.Children.Count > 0) {
                RemoveNodeAndChildren(node.Children[0]);
            }

            return RemoveNode(node);
        }

        /// <summary>
        /// A node without a parent, such as the root, is returned unchanged and no NodeRemoved is
        /// raised. Otherwise the parent link is cleared, the parent is told its children changed,
        /// and then OnNodeRemoved also drops the selection if it pointed here.
        /// </summary>
        protected TNode RemoveNode<TNode>(TNode node) where TNode : IBaseTreeViewModel {
            if (node == null) {
                throw new ArgumentException("Cannot remove a node, node not found", "guid");
            }

            var parent = node?.Parent;
            if (parent == null) {
                return node;
            }

            var removed = parent.Children.Remove(node);
            if (!removed) {
                // Reached when the node's Parent points to a parent whose Children do not contain
                // it.
                throw new InvalidOperationException("Failed to remove child");
            }

            node.Parent = null;
            parent.ChildrenChanged();
            OnNodeRemoved(node);
            return node;
        }

        /// <summary>
        /// Walks upward from selectedNode until the manager allows a child of this type under the
        /// node. For example, a selected leaf that cannot hold the type yields its parent if the
        /// parent can. A null manager returns null, but a null selectedNode, or walking past the
        /// root, throws.
        /// </summary>
        protected IBaseTreeViewModel FindParentNodeForAdding(IStepManager manager, StepType type, IBaseTreeViewModel selectedNode) {
            if (manager == null) {
                return null;
            }

            var node = selectedNode;
            var canAdd = false;
            while (!canAdd && node != null) {
                canAdd = manager.CanHaveAsChild(type, node.Id);
                if (!canAdd) {
                    node = node.Parent;
                }
            }

            if (node == null) {
                throw new InvalidOperationException(string.Format("Cannot add protocol step of type '{0}'", type));
            }

            return node;
        }

        protected void UpdateNodeLocation(Step step) {
            var node = GetNode<IBaseTreeViewModel>(step.Id);
            var oldParent = node?.Parent;
            // A step without a parent belongs directly under RootNode.
            var newParent = step.Parent == null ? (IBaseTreeViewModel)RootNode : GetNode<IBaseTreeViewModel>(step.Parent.Id);
            if (node == null || oldParent == null || newParent == null) {
                throw new Exception("Node or parent nodes not found for moving the node");
            }

            var from = oldParent.Children.IndexOf(node);
            // The step's OrderNumber is used as the node's index among the new parent's children.
            var to = step.OrderNumber;
            // The node is already at the right place, so no change notice or move event is raised.
            if (oldParent == newParent && from == to) {
                return;
            }

            if (newParent != oldParent) {
                // The node is removed before the insert, and the target index counts positions in
                // the new parent's list.
                oldParent.Children.Remove(node);
                newParent.Children.Insert(to, node);
                node.Parent = newParent;
                oldParent.ChildrenChanged();
                newParent.ChildrenChanged();
                // The hook runs for both parents because both lists changed order.
                OnChildrenOrderChanged(oldParent);
                OnChildrenOrderChanged(newParent);
            } else {
                oldParent.Children.Move(@from, to);
                oldParent.ChildrenChanged();
                OnChildrenOrderChanged(oldParent);
            }

            // The node is notified first, then NodeMoved listeners.
            node.NodeMoved();
            OnNodeMoved(node);
        }

        /// <summary>
        /// Empty by default. It is called for every parent whose child order changed during a move.
        /// </summary>
        protected virtual void OnChildrenOrderChanged(IBaseTreeViewModel parent) {
        }
        private void OnNodeMoved(IBaseTreeViewModel obj) {
            this.NodeMoved?.Invoke(this, new TreeNodeEventArgs(obj));
        }
    }
}
