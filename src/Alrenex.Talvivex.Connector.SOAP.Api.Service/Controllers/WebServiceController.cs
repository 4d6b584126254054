/*
 * Serves REST calls under api/v2/webservices for users in the Admin or Architect role. It lists,
 * adds, reads, updates, clones and deletes web services, lists a service's methods, parses WSDL
 * documents and calls a method. Each action forwards its work to the connector service through
 * IWebServicesRpc. Where a body or reply needs it, the action converts between the JSON models and
 * RPC contracts with WebServiceConverter or MethodConverter, so the controller keeps no data of
 * its own.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Alrenex.Talvivex.Connector.SOAP.IPC.Client;
using Alrenex.Talvivex.Connector.SOAP.WebApi.Common;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Controllers
{
    /// <summary>
    /// Handles the API calls for web services
    /// </summary>
    [Route("api/v2/webservices")]
    [Authorize(Roles="Admin, Architect")]
    public class WebServiceController : Controller
    {
        /// <summary>
        /// Wraps a numeric id so that it serialises as an object with an Id property.
        /// </summary>
        public class PostResult
        {
            public PostResult(int id)
            {
                Id = id;
            }

            public int Id { get; set; }
        }

        /// <summary>
        /// String counterpart of PostResult, serialised as an object with an Id property.
        /// </summary>
        public class StringPostResult
        {
            public StringPostResult(string id)
            {
                Id = id;
            }

            public string Id { get; set; }
        }


        /// <summary>
        /// Per-request RPC client, registered as transient in Startup.
        /// </summary>
        private readonly IWebServicesRpc _rpc;

        /// <summary>
        /// Constructor
        /// </summary>
        public WebServiceController(IWebServicesRpc rpc)
        {
            _rpc = rpc;
        }

        /// <summary>
        /// Retrieves the web services from the data store
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> Index(int? id)
        {
            // A query-string id turns the list request into a single lookup, so GET
            // api/v2/webservices?id=3 answers like GET api/v2/webservices/3.
            if (id != null)
            {
                return await Get(id.Value);
            }

            var webServices = await _rpc.GetWebServices();
            return new JsonResult(WebServiceConverter.ContractToModel(webServices));
        }

        /// <summary>
        /// Adds a web service
        /// </summary>
        /// <param name="webService"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> Add([FromBody]Models.WebService webService)
        {
            // The added web service is returned as the RPC reply, not converted back to the model.
            var addedWebService = await _rpc.AddWebService(WebServiceConverter.ModelToContract(webService));
            return new JsonResult(addedWebService);
        }

        /// <summary>
        /// Retrieves a web service by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{id}")]
        public async Task<JsonResult> Get(int id)
        {
            var webService = await _rpc.GetWebServiceById(id);

            return new JsonResult(WebServiceConverter.ContractToModel(webService));
        }

        /// <summary>
        /// Updates a web service
        /// </summary>
        /// <param name="webService"></param>
        /// <returns></returns>
        [HttpPatch]
        [Route("{id}")]
        public async Task<JsonResult> Update(int id, [FromBody]Models.WebService webService)
        {
            // The route id overwrites the body's id, so a PATCH to api/v2/webservices/7 updates
            // service 7 whatever id the body carries.
            webService.id = id;
            var updatedWebService = await _rpc.UpdateWebService(WebServiceConverter.ModelToContract(webService));
            return new JsonResult(WebServiceConverter.ContractToModel(updatedWebService));
        }

        /// <summary>
        /// Clones a web service
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{id}")]
        public async Task<JsonResult> DuplicateWebService(int id)
        {
            // A POST with an id in the route clones that service rather than adding one from a
            // body.
            var clonedWebService = await _rpc.CloneWebService(id);
            return new JsonResult(WebServiceConverter.ContractToModel(clonedWebService));
        }
        
        /// <summary>
        /// Deletes a web service
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("{id}")]
        public async Task<JsonResult> DeleteWebService(int id)
        {
            // The removal status is passed through unchanged.
            var status = await _rpc.RemoveWebService(id);
            return new JsonResult(status);
        }
        
        [HttpGet]
        [Route("{id}/methods")]
        public async Task<JsonResult> GetWebServiceMethods(int id)
        {
            // The methods come back as contracts and are mapped with MethodConverter, the same
            // mapping the methods controller uses.
            var methods = await _rpc.GetWebServiceMethodsAsync(id);
            return new JsonResult(MethodConverter.ContractToModel(methods));
        }

        /// <summary>
        /// Resolves the WSDL and returns the web service methods
        /// </summary>
        /// <param name="wsdl"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("wsdl")]
        public async Task<JsonResult> ParseWsdl([FromBody]Models.Wsdl wsdl)
        {
            // Only the WSDL parts are converted. The URL and the redirect and certificate flags
            // are passed to the RPC as given.
            var wsdlParts = WebServiceConverter.WsdlPartsToContract(wsdl.WsdlParts);

            var parseWsdlResult = await _rpc.ParseWsdl(wsdl.WsdlUrl, wsdlParts, wsdl.FollowRedirects, wsdl.AcceptAnyCertificate);
            return new JsonResult(WebServiceConverter.ContractToModel(parseWsdlResult));
        }


        /// <summary>
        /// Call a web service method
        /// </summary>
        /// <param name="webServiceId"></param>
        /// <param name="methodId"></param>
        /// <param name="callParams"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{webServiceId}/methods/{methodId}/call")]
        public async Task<JsonResult> CallMethod(int webServiceId, int methodId, [FromBody]Models.MethodCallParams callParams)
        {
            // Only the parameter values are converted. The username, password and StoreCredentials
            // flag are passed alongside them as separate arguments.
            var paramValues = MethodConverter.ModelToContract(callParams.ParamValues);

            // The route supplies both ids, so POST api/v2/webservices/2/methods/9/call passes web
            // service 2 and method 9.
            var callResult = await _rpc.CallMethod(webServiceId, methodId, callParams.Username, callParams.Password, callParams.StoreCredentials, paramValues);
            var result = MethodConverter.ContractToModel(callResult);
            return new JsonResult(result);
        }
    }
}
