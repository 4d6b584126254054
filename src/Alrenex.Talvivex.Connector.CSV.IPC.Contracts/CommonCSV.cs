/*
 * Defines the numeric target and operation IDs that address connector RPC calls, grouped by
 * target, and builds RpcRoute values from them; it also derives a log file path under a data
 * folder. Operation IDs are only unique within their target, so a route needs both numbers:
 * operation 1 means get-providers under target 11 but get-topics under target 12.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using System;
using System.IO;


namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    public class CommonCSV
    {
        public const int TargetIdTopicProvider = 11;
        public const int OperationIdGetProviders = 1;
        public const int OperationIdGetProviderById = 2;
        public const int OperationIdGetServerTestResult = 3;
        public const int OperationIdAddProvider = 5;
        public const int OperationIdRemoveProvider = 6;
        public const int OperationIdUpdateProvider = 7;
        public const int OperationIdGetProviderTopics = 8;

        public const int TargetIdTopics = 12;
        public const int OperationIdGetTopics = 1;
        public const int OperationIdGetTopicById = 2;
        public const int OperationIdAddTopic = 3;
        public const int OperationIdUpdateTopic = 4;
        public const int OperationIdRemoveTopic = 5;
        public const int OperationIdGetTopicTags = 6;
        public const int OperationIdGetTableFields = 7;
        public const int OperationIdAddTopicTags = 8;
        public const int OperationIdRemoveTopicTags = 9;
        public const int OperationIdCloneTopic          = 10;
        public const int OperationIdExportTopics        = 11;
        public const int OperationIdImportTopics        = 12;

        public const int TargetIdSettings = 13;
        public const int OpIdGetSettings = 1;

        public const int TargetIdStorage = 14;
        public const int OpIdGetFolderNames = 1;
        public const int OpIdGetFileNames = 2;
        public const int OpIdGetFileContent = 3;

        /// <summary>
        /// The int constants can be passed straight in because constant values within ushort range
        /// convert implicitly; a non-constant int would need a cast.
        /// </summary>
        public static RpcRoute CreateRoute(ushort targetId, ushort operationId)
        {
            return new RpcRoute
            {
                TargetId = targetId,
                OperationId = operationId
            };
        }

        /// <summary>
        /// Joins the parts in order, so with data folder "data", module "CSV" and logger "main" the
        /// result is data/modules/CSV/logs/main.txt where the path separator is '/'; a null or
        /// empty data folder throws before any path is built.
        /// </summary>
        public static string GetLogFolder(string dataFolder, string moduleName, string loggerName)
        {
            if (string.IsNullOrEmpty(dataFolder))
            {
                throw new Exception("Data folder not defined");
            }

            return Path.Combine(dataFolder, "modules", moduleName, "logs", $"{loggerName}.txt");
        }
    }
}
