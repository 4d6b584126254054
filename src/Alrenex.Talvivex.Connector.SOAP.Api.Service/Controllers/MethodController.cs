/*
 * Serves REST calls under api/v2/methods for users in the Admin or Architect role. Each action
 * forwards its work to the connector service through IMethodsRpc. MethodConverter turns request
 * models into RPC contracts and, for the read, update and clone actions, turns the replies back
 * into models before they are sent as JSON.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Alrenex.Talvivex.Connector.SOAP.IPC.Client;
using Alrenex.Talvivex.Connector.SOAP.WebApi.Common;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.WebApi.Controllers
{
    /// <summary>
    /// Handles the API calls for web service methods
    /// </summary>
    [Route("api/v2/methods")]
    [Authorize(Roles = "Admin, Architect")]
    public class MethodController : Controller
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
        private readonly IMethodsRpc _rpc;

        /// <summary>
        /// Constructor
        /// </summary>
        public MethodController(IMethodsRpc rpc)
        {
            _rpc = rpc;
        }

        /// <summary>
        /// Retrieves the web service methods from the data store
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<JsonResult> Index(int? id)
        {
            // A query-string id turns the list request into a single lookup, so GET
            // api/v2/methods?id=5 answers like GET api/v2/methods/5.
            if (id != null)
            {
                return await Get(id.Value);
            }

            var methods = await _rpc.GetMethods();
            return new JsonResult(MethodConverter.ContractToModel(methods));
        }

        /// <summary>
        /// Creates a new method
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JsonResult> Add([FromBody] Models.Method method)
        {
            // The reply of AddMethod is returned as the RPC gives it, without conversion back to
            // the model.
            var addedMethod = await _rpc.AddMethod(MethodConverter.ModelToContract(method));
            return new JsonResult(addedMethod);
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<JsonResult> Get(int id)
        {
            var method = await _rpc.GetMethodById(id);

            return new JsonResult(MethodConverter.ContractToModel(method));
        }

        /// <summary>
        /// Updates a web service method
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        [HttpPatch]
        [Route("{id}")]
        public async Task<JsonResult> Update(int id, [FromBody] Models.Method method)
        {
            // The route id overwrites any id in the body, so the URL decides which method is
            // updated.
            method.id = id;
            var updatedMethod = await _rpc.UpdateMethod(MethodConverter.ModelToContract(method));
            return new JsonResult(MethodConverter.ContractToModel(updatedMethod));
        }

        /// <summary>
        /// Clones a method
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{id}")]
        public async Task<JsonResult> DuplicateMethod(int id)
        {
            // A POST with an id in the route clones that method instead of creating one from a
            // body.
            var clonedMethod = await _rpc.CloneMethod(id);
            return new JsonResult(MethodConverter.ContractToModel(clonedMethod));
        }
        
        /// <summary>
        /// Deletes a web service method
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("{id}")]
        public async Task<JsonResult> DeleteMethod(int id)
        {
            // The removal status is passed through unchanged.
            var status = await _rpc.RemoveMethod(id);
            return new JsonResult(status);
        }
    }
}
