namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// A forest of steps, built from their Parent links.
    /// </summary>
    /// <typeparam name="T">The step type.</typeparam>
    public class Tree<T>
    {
        /// <summary>Creates an empty forest.</summary>
        public Tree()
        {
            this.Roots = new List<Node<T>>();
        }

        /// <summary>Gets the root nodes.</summary>
        public List<Node<T>> Roots { get; private set; }
    }

    /// <summary>
    /// A step and its child nodes.
    /// </summary>
    /// <typeparam name="T">The step type.</typeparam>
    public class Node<T>
    {
        /// <summary>Creates the node of a step.</summary>
        public Node(T current, Guid id)
        {
            this.Current = current;
            this.Id = id;
            this.Childs = new List<Node<T>>();
        }

        /// <summary>Gets the step.</summary>
        public T Current { get; private set; }

        /// <summary>Gets the step's id.</summary>
        public Guid Id { get; private set; }

        /// <summary>Gets the child nodes, in step order.</summary>
        public List<Node<T>> Childs { get; private set; }
    }

    /// <summary>
    /// Builds step trees.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>Builds the forest of the steps: a step whose parent is not among them is a root.</summary>
        public static Tree<T> CreateTree<T>(IEnumerable<T> steps) where T : Step
        {
            var list = steps.ToList();
            var ids = new HashSet<Guid>(list.Select(s => s.Id));
            var tree = new Tree<T>();
            tree.Roots.AddRange(list.Where(s => s.Parent == null || !ids.Contains(s.Parent.Id)).OrderBy(s => s.OrderNumber).Select(s => Build(s, list)));
            return tree;
        }

        /// <summary>Builds the tree below one step.</summary>
        public static Tree<T> CreateTree<T>(T root, IEnumerable<T> steps) where T : Step
        {
            var tree = new Tree<T>();
            tree.Roots.Add(Build(root, steps.ToList()));
            return tree;
        }

        /// <summary>Builds the result tree: the protocol steps that can have results, with the result steps below the steps they evaluate.</summary>
        public static Tree<Step> CreateResultTree(IEnumerable<ProtocolStep> protocolSteps, IEnumerable<ResultStep> resultSteps)
        {
            return CreateTree(protocolSteps.Where(s => s.CanHaveResults()).Cast<Step>().Concat(resultSteps ?? Enumerable.Empty<ResultStep>()));
        }

        private static Node<T> Build<T>(T step, IList<T> steps) where T : Step
        {
            var node = new Node<T>(step, step.Id);
            node.Childs.AddRange(steps.Where(s => s.Parent != null && s.Parent.Id == step.Id && !ReferenceEquals(s, step)).OrderBy(s => s.OrderNumber).Select(s => Build(s, steps)));
            return node;
        }
    }
}
