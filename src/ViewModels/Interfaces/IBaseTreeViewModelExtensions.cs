/*
 * Flattens a tree of view models into a depth-first, pre-order list, and sorts sibling lists of
 * protocol step nodes by their step order number. Both walks recurse through each node's Children
 * collection. Also declares an event-args type that carries no data.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;

    public static class IBaseTreeViewModelExtensions
    {
        #region public methods

        /// <summary>
        /// Puts the node itself first and then all its descendants. For example, root A with
        /// children B (which has child C) and D gives A, B, C, D.
        /// </summary>
        public static IEnumerable<IBaseTreeViewModel> Flatten(this IBaseTreeViewModel node)
        {
            var result = new List<IBaseTreeViewModel>() { node };
            result.AddRange(Flatten((IEnumerable<IBaseTreeViewModel>)node.Children));

            return result;
        }

        public static IEnumerable<IBaseTreeViewModel> Flatten(this IEnumerable<IBaseTreeViewModel> e)
        {
            var result = new List<IBaseTreeViewModel>();

            // A node whose Children is null is still added; only the descent into its children is
            // skipped.
            foreach (IBaseTreeViewModel bid in e)
            {
                result.Add(bid);

                // Check if we need to visit the children
                if (bid.Children != null)
                {
                    result.AddRange(Flatten((IEnumerable<IBaseTreeViewModel>)bid.Children));
                }
            }

            return result;
        }

        /// <summary>
        /// Every element must be an IProtocolStepViewModel whose model is a step, or the sort's
        /// cast throws. Children must be non-null here, since its Count is read without a check.
        /// </summary>
        public static IEnumerable<IBaseTreeViewModel> OrderTree(this IEnumerable<IBaseTreeViewModel> e)
        {
            var result = new List<IBaseTreeViewModel>();

            foreach (IBaseTreeViewModel bvm in e)
            {
                result.Add(bvm);

                if (bvm.Children.Count > 0)
                {
                    bvm.Children.OrderTree();
                }
            }

            //// Order list that is bound to
            return result.OrderBy(x => ((IProtocolStepViewModel)x).GetModel<Platform.Domain.Step>().OrderNumber).ToList();
        }

        #endregion public methods
    }

    /// <summary>
    /// Signals that validation errors were set; it carries no payload.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "True")]
    public class ValidationErrorsSetEventArgs : System.EventArgs
    {
        #region Constructor

        public ValidationErrorsSetEventArgs()
        {
        }

        #endregion Constructor
    }
}
