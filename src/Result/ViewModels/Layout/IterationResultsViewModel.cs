/*
 * Wraps one iteration's results for display, with equality and hashing keyed only on the iteration
 * number. Two instances with the same number but different results therefore count as equal.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
  public class IterationResultsViewModel : ViewModelBase, IEquatable<IterationResultsViewModel>
    {
        public IterationResultsViewModel(int iterationNumber, IEnumerable<Models.Result> results, Guid viewId)
            : base(viewId)
        {
            Iteration = iterationNumber;
            Results = results.ToObservable();
        }

        public int Iteration { get; private set; }

        /// <summary>
        /// Read-only alias of Iteration; both return the same number.
        /// </summary>
        public int IterationNumber
        {
            get { return Iteration; }
        }

        public IEnumerable<Models.Result> Results { get; private set; }

        public bool Equals(IterationResultsViewModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            // Results and viewId play no part in equality, matching GetHashCode, which hashes only
            // Iteration.
            return ReferenceEquals(this, other) ? true : object.Equals(Iteration, other.Iteration);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as IterationResultsViewModel;
            // An object of another type falls through to false rather than throwing.
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            return Iteration.GetHashCode();
        }
    }
}
