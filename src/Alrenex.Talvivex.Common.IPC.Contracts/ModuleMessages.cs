namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Class representing arbitrary messages referencing to the data terminal domain.
    /// </summary>
    public class ModuleMessages
    {
        #region  Messages
        /// <summary>
        /// Message used to inform a runbook that the activation process is pending.
        /// </summary>
        public const string PendingModuleActivationMessage = "{0} module activation required.";

        #endregion
    }
}
