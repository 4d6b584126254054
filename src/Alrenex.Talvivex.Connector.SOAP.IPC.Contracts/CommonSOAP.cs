/*
 * Holds the numeric routing table for the SOAP connector's RPC calls and two small helpers. Each
 * request and response class that has a CreateRoute builds its RpcRoute through CreateRoute here,
 * from one target ID and one operation ID below. A route is identified by the pair, not by either
 * number alone. For example, operation 1 is GetProviders under target 11 but GetWebServices under
 * target 12. GetLogFolder builds per-logger file paths under a data folder.
 */
using System;
using System.IO;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    public class CommonSOAP
    {
        /// <summary>
        /// The int constants below are passed straight in. C# converts a constant int to ushort
        /// only when it fits 0 to 65535, so moving a target or operation ID outside that range
        /// stops those callers from compiling.
        /// </summary>
        public static RpcRoute CreateRoute(ushort targetId, ushort operationId)
        {
            return new RpcRoute
            {
                TargetId = targetId,
                OperationId = operationId
            };
        }

        public static string GetLogFolder(string dataFolder, string moduleName, string loggerName)
        {
            // A null or empty data folder throws here instead of producing a relative path
            // resolved against the working directory.
            if (string.IsNullOrEmpty(dataFolder)) { throw new Exception("Data folder not defined"); }
            // For example, dataFolder C:\data, moduleName SOAP and loggerName Runtime give
            // C:\data\modules\SOAP\logs\Runtime.txt. A rooted moduleName or loggerName makes
            // Path.Combine drop every segment before it.
            return System.IO.Path.Combine(new string[] { dataFolder, "modules", moduleName, "logs", loggerName + ".txt" });
        }


        //Target ID Topic Provider
        public const int TargetIdTopicProvider = 11;
        /// <summary>
        /// Operation IDs for target 11. They are only meaningful together with that target.
        /// </summary>
        public const int OperationIdGetProviders = 1;
        public const int OperationIdGetProviderById = 2;
        public const int OperationIdGetServerTestResult = 3;
        public const int OperationIdAddProvider = 5;
        public const int OperationIdRemoveProvider = 6;
        public const int OperationIdUpdateProvider = 7;
        public const int OperationIdGetProviderTopics = 8;

        //Target ID Web Services
        public const int TargetIdWebServices = 12;
        /// <summary>
        /// Operation IDs for target 12. They reuse the numbers used by other targets.
        /// </summary>
        public const int OperationIdGetWebServices = 1;
        public const int OperationIdGetWebServiceById = 2;
        public const int OperationIdAddWebService = 3;
        public const int OperationIdUpdateWebService = 4;
        public const int OperationIdRemoveWebService = 5;
        public const int OperationIdGetWebServiceTags = 6;
        public const int OperationIdAddWebServiceTags = 7;
        public const int OperationIdRemoveWebServiceTags = 8;
        public const int OperationIdCloneWebService = 9;
        public const int OperationIdParseWsdl = 10;
        public const int OperationIdGetWebServiceMethods = 11;
        public const int OperationIdCallWebServiceMethod = 12;

        //Target ID Methods
        public const int TargetIdMethods = 13;
        /// <summary>
        /// Operation IDs for target 13.
        /// </summary>
        public const int OperationIdGetMethods = 1;
        public const int OperationIdGetMethodById = 2;
        public const int OperationIdAddMethod = 3;
        public const int OperationIdUpdateMethod = 4;
        public const int OperationIdRemoveMethod = 5;
        public const int OperationIdGetMethodTags = 6;
        public const int OperationIdGetTableFields = 7;
        public const int OperationIdAddMethodTags = 8;
        public const int OperationIdRemoveMethodTags = 9;
        public const int OperationIdCloneMethod = 10;

        // Info of platform service

        public const int TargetIdPlatformService = 14;
        /// <summary>
        /// Operation IDs for target 14, the platform service. They are used by the endpoint
        /// keep-alive and destroy routes.
        /// </summary>
        public const int OpIdRuntimeParseWsdl = 1;
        public const int OpIdRuntimeCallWebServiceMethod = 2;
        public const int OpIdRuntimeCreateEndpoint = 3;
        public const int OpIdRuntimeKeepEndpointAlive = 4;
        public const int OpIdRuntimeCallEndpointMethod = 5;
        public const int OpIdRuntimeDestroyEndpoint = 6;
    }
}
