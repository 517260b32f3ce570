namespace Brimerel.MIP.UI.SessionModule.Result
{
    using System;
    using System.Collections.Generic;

    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// Result Event Arguements representation
    /// </summary>
    public class ResultEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the step id separately from the step, because the session lookup may not find a
        /// step for that id.
        /// </summary>
        public ResultEventArgs(IEnumerable<Models.Result> results, Guid stepId, Step step)
        {
            Results = results;
            StepId = stepId;
            Step = step;
        }

        /// <summary>
        /// Results Enumerator
        /// </summary>
        public IEnumerable<Models.Result> Results { get; private set; }

        /// <summary>
        /// GUID for the Step ID
        /// </summary>
        public Guid StepId { get; private set; }

        /// <summary>
        /// Step Protocol
        /// </summary>
        public Step Step { get; private set; }
    }
}
