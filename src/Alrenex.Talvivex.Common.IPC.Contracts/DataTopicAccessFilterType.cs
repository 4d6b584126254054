namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    /// <summary>
    /// None means the topics are not filtered by access.
    /// </summary>
    public enum DataTopicAccessFilterType
    {
        None = 0,

        // Filter topics to readable topics only
        Readable = 1,

        // Filter topics to writable topics only
        Writable = 2
    }
}
