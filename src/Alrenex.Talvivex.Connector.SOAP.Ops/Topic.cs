using System.Collections.Generic;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces;

namespace Alrenex.Talvivex.Connector.SOAP.Ops
{
    /// <summary>
    /// A method of a web service as a data sink topic: values written to its input tags become one
    /// call, and the call's outputs come back as values of its output tags.
    /// </summary>
    public class Topic
    {
        private ILogger _logger;

        public int Id { get; set; }
        public string Name { get; set; }
        public string MethodName { get; set; }
        public int WebServiceId { get; set; }
        public string WebServiceBindingName { get; set; }
        public List<Tag> InputTags { get; set; }
        public List<Tag> OutputTags { get; set; }

        public void Init(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Calls the method with the given input values (virtual tags are not sent). Returns the
        /// output values under the output tag ids, or null when the call failed or the proxy is
        /// still pausing after a failure.
        /// </summary>
        public async Task<List<DataValue>> CallAsync(IWebServiceProxy proxy, List<DataValue> values)
        {
            if (!proxy.IsOperational)
            {
                _logger.LogWarning("Method {0} of web service {1} not called: the last call failed less than 15 seconds ago.", Name, proxy.Name);
                return null;
            }

            var inputs = new Dictionary<string, DataValue>();
            foreach (var value in values)
            {
                var tag = InputTags.Find(x => x.Id == value.valueId);
                if (tag != null && !tag.IsVirtual)
                    inputs[tag.PropertyName] = value;
            }

            SoapEndpointMethodCallResult result = null;
            try
            {
                result = await proxy.CallEndpointMethodAsync(WebServiceBindingName, MethodName ?? Name, inputs).ConfigureAwait(false);
            }
            finally
            {
                proxy.SetCallStatus(result != null && result.ResultCode == 0);
            }

            if (result == null || result.ResultCode != 0)
            {
                _logger.LogError("Method {0} of web service {1} failed: {2}", Name, proxy.Name, result?.ResultMessage);
                return null;
            }

            // Output keys are the property names: "" for a simple result, out parameter names,
            // ".Type.Prop" for members of a complex result.
            var outputs = new List<DataValue>();
            foreach (var tag in OutputTags)
            {
                if (result.OutputValues != null && result.OutputValues.TryGetValue(tag.PropertyName, out var output))
                    outputs.Add(new DataValue(tag.Id, output.value, output.timestamp, output.statusCode));
            }
            return outputs;
        }
    }
}
