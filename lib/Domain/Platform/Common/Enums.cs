namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// The action an audit trail entry records.
    /// </summary>
    public enum AuditTrailActionType
    {
        /// <summary>A comment.</summary>
        Comment,
        /// <summary>The session was saved.</summary>
        SessionSaved,
        /// <summary>The session was signed and saved.</summary>
        SessionSignedAndSaved,
        /// <summary>An interrupted run was recovered and saved.</summary>
        SessionBeforeRunRecoveredSave,
    }

    /// <summary>
    /// How a run is aborted.
    /// </summary>
    public enum AbortType
    {
        /// <summary>Stop at once.</summary>
        TrueAbort,
    }

    /// <summary>
    /// A row of the run progress display.
    /// </summary>
    public enum ExecutionInfoId
    {
        /// <summary>The running step.</summary>
        Name,
        /// <summary>The current iteration.</summary>
        CurrentIteration,
        /// <summary>The remaining shake (or pause) time.</summary>
        ShakeTimeRemaining,
        /// <summary>A message to the user.</summary>
        Message,
    }
}
