namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// Constants containing project format types.
    /// </summary>
    public class ProjectFormatTypes
    {
        /// <summary>
        /// Represents the allowed network host setting opyions, when downloading.
        /// </summary>
        public enum NetworkHostOptionType
        {
            /// <summary>
            /// Enum members take implicit values from zero, so reordering changes what a stored or
            /// sent value means.
            /// </summary>
            ConvertToLocalHost,
            Retain
        }

        /// <summary>
        /// Represents the allowed encryption opyions, when downloading.
        /// </summary>
        public enum EncryptionOptionType
        {
            /// <summary>
            /// MachineEncryption is value zero, so it is what an unset request field defaults to.
            /// </summary>
            MachineEncryption,
            PasswordEncryption,
            NoEncryption
        }

        /// <summary>
        /// Represents the allowed credentials opyions, when downloading.
        /// </summary>
        public enum CredentialsOptionType
        {
            /// <summary>
            /// DoNotRetain is value zero and is therefore the default for an unset field.
            /// </summary>
            DoNotRetain,
            Retain
        }
    }
}
