using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Alrenex.Talvivex.Connector.CSV.IPC.Client;
using Alrenex.Talvivex.Connector.CSV.WebApi.Common;
using Alrenex.Talvivex.Connector.CSV.WebApi.Models;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.CSV.WebApi.Controllers
{
    /// <summary>
    /// Topic create, read, update, clone, export, import and delete, limited to the Admin and
    /// Architect roles.
    /// </summary>
    [Route("api/v2/topics")]
    [Authorize(Roles = "Admin, Architect")]

    public class TopicsController : Controller
    {
        readonly ITopicsRpc _rpc;

        public TopicsController(ITopicsRpc rpc)
        {
            _rpc = rpc;
        }

        /// <summary>
        /// Gets a list of existing topics.
        /// </summary>
        /// <returns>A list with topic objects.</returns>
        [HttpGet]
        public async Task<JsonResult> Index(int? id)
        {
            // GET with a query id such as ?id=5 gives the same result as GET /5.
            if (id != null)
            {
                return await Get((int)id);
            }

            var topics = await _rpc.GetTopics();
            return new JsonResult(TopicConverter.ContractToModel(topics));
        }

        /// <summary>
        /// Adds a new topic to the settings list.
        /// </summary>
        /// <param name="topic">Object representing the topic.</param>
        /// <returns>The new topic object.</returns>
        [HttpPost]
        public async Task<JsonResult> Add([FromBody] Topic topic)
        {
            var addedTopic = await _rpc.AddTopic(TopicConverter.ModelToContract(topic));
            var model = TopicConverter.ContractToModel(addedTopic);
            return new JsonResult(model);
        }

        /// <summary>
        /// Gets a topic by its unique id.
        /// </summary>
        /// <param name="id">The unique topic id.</param>
        /// <returns>The requested topic object.</returns>
        [HttpGet("{id}")]
        public async Task<JsonResult> Get(int id)
        {
            var topic = await _rpc.GetTopicById(id);
            return new JsonResult(TopicConverter.ContractToModel(topic));
        }

        /// <summary>
        /// Updates the topic by the given unique id.
        /// </summary>
        /// <param name="id">The unique topic id.</param>
        /// <param name="topic">The modified topic.</param>
        /// <returns>The modified topic object.</returns>
        [HttpPatch("{id}")]
        public async Task<JsonResult> Update(int id, [FromBody] Topic topic)
        {
            // The route id takes precedence over any id sent in the body.
            topic.Id = id;
            // The body must carry every option string, because ModelToContract throws on a missing
            // or unknown value, even on a PATCH.
            var updatedTopic = await _rpc.UpdateTopic(TopicConverter.ModelToContract(topic));
            return new JsonResult(TopicConverter.ContractToModel(updatedTopic));
        }

        /// <summary>
        /// A POST to an existing id clones that topic and returns the new copy instead of creating
        /// a topic from a body.
        /// </summary>
        [HttpPost("{id}")]
        public async Task<JsonResult> DuplicateTopic(int id)
        {
            var clonedTopic = await _rpc.CloneTopic(id);
            return new JsonResult(TopicConverter.ContractToModel(clonedTopic));
        }

        /// <summary>
        /// The body is a plain JSON array of topic ids, for example [1, 2].
        /// </summary>
        [HttpPost("export")]
        public async Task<JsonResult> ExportTopicJson([FromBody] int[] topicIds)
        {
            return new JsonResult(await _rpc.ExportTopicsToJsonAsync(topicIds));
        }

        [HttpPost("import")]
        public async Task<JsonResult> ImportTopicJson([FromBody] ImportJsonParams importParams)
        {
            // Only the conversion runs after the await, and it does not need the request context,
            // so ConfigureAwait(false) is harmless here.
            var topics = await _rpc.ImportTopicsFromJsonAsync(importParams.Json, importParams.ItemFilterIds).ConfigureAwait(false);
            return new JsonResult(TopicConverter.ContractToModel(topics));
        }

        /// <summary>
        /// Deletes a topic by its unique topic id.
        /// </summary>
        /// <param name="id">The unique topic id.</param>
        /// <returns>Boolean value whether item been deleted.</returns>
        [HttpDelete("{id}")]
        public async Task<JsonResult> DeleteTopic(int id)
        {
            // The service's boolean result is returned unchanged.
            var retVal = await _rpc.RemoveTopic(id);
            return new JsonResult(retVal);
        }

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
    }
}
