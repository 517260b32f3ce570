using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain.Filters
{
    /// <summary>
    /// Edits the result steps; the step tree's moves, copies and deletions are those of <see cref="IStepManager"/>.
    /// </summary>
    public interface IResultManager : IStepManager
    {
        /// <summary>Returns the result step types that can be added under the step (null: at the top).</summary>
        IEnumerable<StepType> GetAllowedResultSteps(Step parent);

        /// <summary>Adds a result step under the parent; returns its id.</summary>
        Guid AddStep(StepType type, string name, Guid parentId);
    }
}
