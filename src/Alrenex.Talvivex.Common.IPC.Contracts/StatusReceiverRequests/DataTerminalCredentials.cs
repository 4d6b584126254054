namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests
{
    /// <summary>
    /// Class representing data terminal user credentials.
    /// </summary>
    public class DataTerminalCredentials
    {
        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }
    }
}
