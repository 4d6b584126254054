/*
 * Read-only browsing of connector storage for the Admin and Architect roles. Each GET forwards its
 * route values to the storage RPC client and returns the result unconverted, serialized as JSON.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Alrenex.Talvivex.Connector.CSV.IPC.Client;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.WebApi.Controllers
{
    [Route("api/v2/storage")]
    [Authorize(Roles = "Admin, Architect")]
    public class StorageController : Controller
    {
        readonly IStorageRpc _rpc;

        public StorageController(IStorageRpc rpc)
        {
            _rpc = rpc;
        }

        [HttpGet("folders")]
        public async Task<JsonResult> GetFolderNames()
        {
            return new JsonResult(await _rpc.GetFolderNamesAsync());
        }

        [HttpGet("folders/{folder}/files")]
        public async Task<JsonResult> GetFileNames(string folder)
        {
            return new JsonResult(await _rpc.GetFileNamesAsync(folder));
        }

        /// <summary>
        /// The folder and filename values are bound from the URL path segments of the same names.
        /// </summary>
        [HttpGet("folders/{folder}/files/{filename}")]
        public async Task<JsonResult> GetFileContent(string folder, string filename)
        {
            return new JsonResult(await _rpc.GetFileContentAsync(folder, filename));
        }
    }
}
