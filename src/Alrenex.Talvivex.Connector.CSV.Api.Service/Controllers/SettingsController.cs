/*
 * A GET on api/v2/settings, limited to the Admin and Architect roles, fetches the settings over
 * RPC and returns them as the JSON model.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Alrenex.Talvivex.Connector.CSV.IPC.Client;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.CSV.WebApi.Common;

namespace Alrenex.Talvivex.Connector.CSV.WebApi.Controllers
{
    [Route("api/v2/settings")]
    [Authorize(Roles = "Admin, Architect")]

    public class SettingsController : Controller
    {
        readonly ISettingsRpc _rpc;

        public SettingsController(ISettingsRpc rpc)
        {
            _rpc = rpc;
        }
        [HttpGet]
        public async Task<JsonResult> Index()
        {
            var settings = await _rpc.GetSettingsAsync();
            // A null RPC result converts to null, giving a null JSON body.
            return new JsonResult(SettingsConverter.ContractToModel(settings));
        }
    } 
}
