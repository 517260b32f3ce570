namespace Brimerel.MIP.UI.SessionModule.Protocol.Interfaces
{
    /// <summary>
    /// Interface for SessionExecutor
    /// </summary>
    public interface ISessionExecutor
    {
        /// <summary>
        /// Decides if Protocol States (e.g. Protocol Control VMs) can be added.
        /// </summary>
        /// <returns>can be added or not</returns>
        bool CanAddProtocolSteps();

        /// <summary>
        /// This method starts the session.
        /// </summary>
        void ExecuteSession();

        /// <summary>
        /// This function aborts the session.
        /// </summary>
        void AbortSession();

        /// <summary>
        /// Verifies if session execution is allowed
        /// </summary>
        /// <returns>The bool</returns>
        bool CanExecuteSession();

        /// <summary>
        /// Verifies if session abortion is allowed
        /// </summary>
        /// <returns>The bool</returns>
        bool CanAbortSession();

        /// <summary>
        /// Reevaluates the can execute of the protoolsteps and the sessionbar
        /// </summary>
        /// <param name="fromValidate">re-evaluation for validation errors?</param>
        void ReEvaluateCanExecute(bool fromValidate = true);

        /// <summary>
        /// Recomputes the dirty state of the session.
        /// </summary>
        void UpdateIsDirty();

        /// <summary>
        /// Gets a value indicating whether Plate Commands can be used.
        /// </summary>
        /// <returns>The bool.</returns>
        bool CanUsePlateCommands();

        /// <summary>
        /// Gets a value indicating whether Dispenser Commands can be used.
        /// </summary>
        /// <returns>The bool.</returns>
        bool CanUseDispenserCommands();

        /// <summary>
        /// Starts the session again. CanRerunSession gates this.
        /// </summary>
        void RerunSession();

        bool CanRerunSession();

        /// <summary>
        /// Reports whether a session is currently running.
        /// </summary>
        bool IsSessionActive();
    }
}
