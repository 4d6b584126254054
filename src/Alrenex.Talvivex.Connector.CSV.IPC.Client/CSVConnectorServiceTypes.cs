/*
 * Maps the connector's own target and operation ids from CommonCSV to ushort enums.
 * CSVConnectorServiceTypes names the targets, and the other enums name operations.
 */
using Alrenex.Talvivex.Connector.CSV.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Client
{
    /// <summary>
    /// Target ids of the connector's own services, as CommonCSV declares them.
    /// </summary>
    public enum CSVConnectorServiceTypes : ushort
    {
        Topics = CommonCSV.TargetIdTopics,
        Settings = CommonCSV.TargetIdSettings,
        Storage = CommonCSV.TargetIdStorage
    }

    public enum GetTopicsRequestTypes : ushort
    {
        /// <summary>
        /// All topic operations sit in one enum, while each settings and storage operation gets an
        /// enum of its own.
        /// </summary>
        GetTopics = CommonCSV.OperationIdGetTopics,
        GetTopicById = CommonCSV.OperationIdGetTopicById,
        AddTopic = CommonCSV.OperationIdAddTopic,
        UpdateTopic = CommonCSV.OperationIdUpdateTopic,
        RemoveTopic = CommonCSV.OperationIdRemoveTopic,
        CloneTopic = CommonCSV.OperationIdCloneTopic,
        ExportTopics = CommonCSV.OperationIdExportTopics,
        ImportTopics = CommonCSV.OperationIdImportTopics
    }

    public enum GetSettingsRequestTypes : ushort
    {
        GetSettings = CommonCSV.OpIdGetSettings
    }

    public enum GetFolderNamesRequestTypes : ushort
    {
        /// <summary>
        /// These take the OpId constants of CommonCSV, not the OperationId ones the topic enum
        /// uses.
        /// </summary>
        GetFolderNames = CommonCSV.OpIdGetFolderNames
    }

    public enum GetFileNamesRequestTypes : ushort
    {
        GetFileNames = CommonCSV.OpIdGetFileNames
    }

    public enum GetFileContentRequestTypes : ushort
    {
        GetFileContent = CommonCSV.OpIdGetFileContent
    }
}
