/*
 * Prepares a SOAP data sink for an IPC client and relays its send results back over IPC. Within
 * one unit of work it resolves each requested topic to its stored method and loads each referenced
 * web service once, together with its WSDL parts. It then builds Ops topics and tags with
 * sequential ids and binds each data point to a method parameter by direction and name. Where the
 * client gave no credentials, it adds stored basic credentials, prepares an Ops.DataSink and
 * returns it with the data point to tag mapping. Completed sends come back through
 * SendDataSinkResult, because the service passes itself to the sink as its result dispatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Server;
using Alrenex.Talvivex.Common.Telemetry;
using Alrenex.Talvivex.Connector.SOAP.Api.Common;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Ops;
using Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO;
using Method = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.Method;
using MethodParam = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.MethodParam;
using WebService = Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.DTO.WebService;

namespace Alrenex.Talvivex.Connector.SOAP.Api;

public class DataSinkService : DataSinkServiceBase, IDataSinkService, IDataSinkResultDispatch
{
    private IUnitOfWorkFactory _unitOfWorkFactory;
    private ITopicService _topicService;
    private string _moduleName;
    private IWebServiceProxyContainer _webServiceProxyContainer;
    private IConnectorTelemetry? _telemetry;

    public DataSinkService(IUnitOfWorkFactory unitOfWorkFactory, ITopicService topicService,
        IWebServiceProxyContainer webServiceProxyContainer, string moduleName, Alrenex.Talvivex.Common.Interfaces.ILogger logger,
        IConnectorTelemetry? telemetry): base(logger)
    {
        _unitOfWorkFactory = unitOfWorkFactory;
        _topicService = topicService;
        _webServiceProxyContainer = webServiceProxyContainer;
        _moduleName = moduleName;
        _telemetry = telemetry;
    }
    
    /// <summary>
    /// Maps each requested topic to the Method stored under the topic's id. Generic topics and
    /// unknown ids throw TalvivexException, so the result either has one entry per input topic or
    /// nothing is returned. An empty list yields an empty dictionary.
    /// </summary>
    public async Task<Dictionary<DataTopic, Method>> FetchTopics(
        IUnitOfWork unitOfWork,
        List<DataTopic> dataSinkTopics)
    {
        // Pre-fetch all associated topic entities
        var dtoTopics = new Dictionary<DataTopic, Method>();
        foreach (var dataTopic in dataSinkTopics)
        {
            Method? method = null;
            // Only topics with GenericsType.None are accepted; any generic topic is rejected.
            if (dataTopic.Generics == DataTopic.GenericsType.None)
            {
                method = await unitOfWork.MethodRepository.GetByIdAsync(dataTopic.Id)
                    .ConfigureAwait(false);
                if (method == null)
                {
                    throw new TalvivexException($"Invalid specific topic {dataTopic.Name}");
                }
            }
            else
            {
                throw new TalvivexException($"Invalid generic topic {dataTopic.Name}");
            }

            if (method == null)
            {
                throw new TalvivexException($"Invalid topic {dataTopic.Name}");
            }
            
            dtoTopics.Add(dataTopic, method);
        } // foreach (var dataTopic in dataSinkTopics)

        return dtoTopics;
    }

    protected override async Task<PreparedDataSink> PrepareDataSink(
        uint clientId,
        string clientName,
        List<DataTerminalCredentials>? credentials,
        List<DataTopic> dataSinkTopics)
    {
        // The unit of work is disposed when the method ends, so all repository reads below share
        // it.
        using var unitOfWork = _unitOfWorkFactory.Create();

        var dtoTopics = await FetchTopics(unitOfWork, dataSinkTopics)
            .ConfigureAwait(false);
        
        // Build Ops layer webservice dictionary and DTO methods dictionary.
        var dtoWebServices = new Dictionary<int, WebService>();      // id -> DTO
        var topicWebServices = new Dictionary<int, WebService>();    // topicId -> DTO
        var dtoMethods = new Dictionary<int, Method>();              // topicId -> DTO
        foreach (var entry in dtoTopics)
        {
            var dataTopic = entry.Key;
            var method = entry.Value;
            
            // Web services are cached by id, so each one is fetched once. For example, three
            // methods that all reference web service 5 cause a single GetByIdAsync and a single
            // GetAllAsync.
            if (!dtoWebServices.TryGetValue(method.WebServiceId, out var dtoWebService))
            {
                dtoWebService =
                    await unitOfWork.WebServiceRepository.GetByIdAsync(method.WebServiceId).ConfigureAwait(false);
                dtoWebService.WsdlParts =
                    await unitOfWork.WsdlPartRepository.GetAllAsync(dtoWebService.Id).ConfigureAwait(false);
                dtoWebServices.Add(method.WebServiceId, dtoWebService);
            }
            // This map is keyed by topic id and is read back per topic when the Ops topics are
            // built.
            topicWebServices[dataTopic.Id] = dtoWebService;
            if (!dtoMethods.ContainsKey(dataTopic.Id))
                dtoMethods.Add(dataTopic.Id, method);
        }
        
        // Build the ops layer objects.
        var dataMap = new List<GenericDataPointMapping>();
        // These counters are local to this call and pre-incremented, so ids start at 1 and are
        // unique only within this sink. For example, two topics with 2 and 3 data points get topic
        // ids 1 and 2 and tag ids 1 to 5.
        int tagId = 0;
        int topicId = 0;
        var tagMap = new Dictionary<int, SinkTag>();
        var opTopics = new List<Ops.Topic>();
        foreach (var dataTopic in dataSinkTopics)
        {
            var topicWebService = topicWebServices[dataTopic.Id];
            if (!dtoMethods.TryGetValue(dataTopic.Id, out var topicMethod))
            {
                throw new TalvivexException(
                    string.Format("Invalid data sink topic '{0}'.", dataTopic.Name));
            }

            Ops.Topic topic = MethodConverter.FromDataTopic(dataTopic, topicMethod.Name, topicMethod.MethodName,
                topicWebService.Id, topicWebService.BindingName);
            // Topic ids follow the order of dataSinkTopics.
            topic.Id = ++topicId;
            topic.Init(_logger);
            // A topic without data points fails the whole preparation.
            if (dataTopic.DataPoints == null || dataTopic.DataPoints.Count == 0)
            {
                throw new TalvivexException("The data sink topic does not contain any tags: " + dataTopic.Name);
            }

            // The wire format of DataPoints is all data points of a tag grouped together spanning multiple topics.
            // Not sure if this is a bug, but we use the first topics supplied for parameter definitions.
            // Fortunately for now in/out tag names must be unique. If not, we better should fix this in a more maintainable way.
            var inParams = new Dictionary<string, MethodParam>();
            var outParams = new Dictionary<string, MethodParam>();
            // In parameters are keyed by name. Every other direction goes into outParams, with a
            // null name keyed as the empty string. Two parameters with the same key in one
            // dictionary make Add throw ArgumentException.
            if (topicMethod.Params != null)
            {
                foreach (var param in topicMethod.Params)
                {
                    if (param.Direction == MethodParam.ParamDirectionType.In)
                    {
                        inParams.Add(param.Name, param);
                    }
                    else if (param.Name == null)
                    {
                        outParams.Add("", param);
                    }
                    else
                    {
                        outParams.Add(param.Name, param);
                    }
                }
            }
            
            opTopics.Add(topic);

            foreach (var dataPoint in dataTopic.DataPoints)
            {
                Ops.Tag tag = new Ops.Tag();
                tag.Id = ++tagId;
                // Each client data point id is paired with its generated tag id, and the pairs are
                // returned to the client in BeginReceiveResult.
                dataMap.Add(new GenericDataPointMapping(dataPoint.Id, tag.Id));
                MethodParam? methodParam;
                // Input data points are resolved among In parameters; any other direction is
                // resolved among the remaining parameters.
                if (dataPoint.Direction == DataPoint.DirectionType.Input)
                {
                    inParams.TryGetValue(dataPoint.Name, out methodParam);
                }
                else
                {
                    outParams.TryGetValue(dataPoint.Name, out methodParam);
                }

                // When the name lookup fails, a data point named "Result" falls back to the out
                // parameter whose direction is Result and whose PropertyName is empty. Exactly one
                // such parameter must exist: zero or two matches throw. For example, an unnamed
                // result parameter stored under key "" is found this way.
                if (methodParam == null)
                {
                    // Map the unnamed control parameter of the response to the 'Result' tag.
                    var found = 0;
                    if (dataPoint.Name == "Result")
                    {
                        foreach (var param in outParams)
                        {
                            var outParam = param.Value;
                            if (outParam.Direction == MethodParam.ParamDirectionType.Result &&
                                string.IsNullOrEmpty(outParam.PropertyName))
                            {
                                methodParam = param.Value;
                                found++;
                            }
                        }

                        if (found != 1)
                        {
                            throw new TalvivexException(
                                string.Format("Invalid data sink tag reference {0}.", dataPoint.Name));
                        }
                    }
                }

                // Any other name without a matching parameter is rejected.
                if (methodParam == null)
                {
                    throw new TalvivexException(
                        string.Format("Invalid data sink tag reference {0}.", dataPoint.Name));
                }
                
                // Tag properties come from the method parameter, not the data point, and a null
                // PropertyName becomes the empty string.
                tag.DisplayName = methodParam.Name;
                tag.PropertyName = methodParam.PropertyName ?? "";
                tag.IsVirtual = methodParam.IsVirtual;
                tag.TopicId = topic.Id;

                // tagMap lets the Ops layer find each tag's topic by tag id.
                SinkTag opTag = new SinkTag(topic, tag);
                tagMap.Add(tag.Id, opTag);
                // Output data points become output tags; every other direction becomes an input
                // tag.
                if (dataPoint.Direction == DataPoint.DirectionType.Output)
                {
                    topic.OutputTags.Add(tag);
                }
                else
                {
                    topic.InputTags.Add(tag);
                }
            } // foreach (var dataPoint in dataTopic.DataPoints)
        }

        // For each loaded web service with Basic authentication and StoreCredentials set, the
        // stored username and password are appended only when the client supplied none for that
        // service id. Both values must be non-empty. Client-supplied credentials therefore take
        // precedence, and the list is created if it was null.
        foreach (var entry in dtoWebServices)
        {
            var dtoWebService = entry.Value;
            
            if (WebServiceProxyContainer.GetSubjectCredentials(dtoWebService.Id, credentials) == null &&
                dtoWebService.Authentication == WebService.AuthenticationType.Basic && dtoWebService.StoreCredentials)
            {
                var username = dtoWebService.Username;
                var password = dtoWebService.Password;
                if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                {
                    var cred = new DataTerminalCredentials();
                    cred.SubjectId = dtoWebService.Id;
                    cred.SubjectName = dtoWebService.Name;
                    cred.Username = username;
                    cred.Password = password;
                    if (credentials == null)
                    {
                        credentials = new List<DataTerminalCredentials>();
                    }

                    credentials.Add(cred);
                }
            }
        }

        // Passing this as the result dispatch routes completed sends back to SendDataSinkResult.
        var dataSink =
            new Ops.DataSink(_webServiceProxyContainer, this, clientName, _moduleName,
                _logger, _telemetry);
        var opWebServices = WebServiceConverter.DtoToOps(dtoWebServices.Values.ToList());
        // The preparation result always reports success; failures surface earlier as exceptions.
        await dataSink.PrepareDataSink(opWebServices, opTopics, tagMap, credentials).ConfigureAwait(false);
        return new PreparedDataSink()
        {
            DataSink = dataSink,
            PreparationResult =
                new BeginReceiveResult(true, dataMap)
        };
    }
    
    public void KeepAlive(ModuleActiveStateType activeState)
    {
        // ActiveState is set through the type, so the value is shared by every Ops.DataSink rather
        // than tied to one instance.
        Ops.DataSink.ActiveState = activeState;
    }

    /// <summary>
    /// This method is called when the data sink connector completed a SendDataSink send operation.
    /// </summary>
    /// <param name="channel">The channel.</param>
    /// <param name="transactionId">The transaction identifier.</param>
    /// <param name="resultCode">The result code.</param>
    /// <param name="returnValues">The return values.</param>
    public void SendDataSinkResult(IChannel channel, uint transactionId, int resultCode, List<DataValue> returnValues)
    {
        // Forwards the transaction's result code and return values to the channel as an ack or
        // nack through the base class.
        SendAckNackWithValues(channel, transactionId, resultCode, returnValues);
    }
}
