/*
 * Keeps a reference count per topic id, so callers can detect the first add and the last release
 * of each topic.
 */
using System.Collections.Generic;
using Alrenex.Talvivex.Common.IPC.Contracts;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class TopicReferenceCounters
    {
        public delegate void SendPendingUpdatesDelegate(Dictionary<int, ValueObject> tagValues);

        private Dictionary<int, int> _topicRefsById;

        public TopicReferenceCounters()
        {
            _topicRefsById = new Dictionary<int, int>();
        }

        /// <summary>
        /// Returns the new count, so a result of 1 means the topic id was not tracked before this
        /// call.
        /// </summary>
        public int AddTopicRef(int topicId)
        {
            if (!_topicRefsById.ContainsKey(topicId))
                return _topicRefsById[topicId] = 1;

            return ++_topicRefsById[topicId];
        }

        /// <summary>
        /// Returns the remaining count and removes the entry at 0, so a later add starts again at
        /// 1. An id that is not tracked throws KeyNotFoundException.
        /// </summary>
        public int ReleaseTopicRef(int topicId)
        {
            var newRefCount = --_topicRefsById[topicId];
            if (newRefCount == 0)
            {
                _topicRefsById.Remove(topicId);
            }
            return newRefCount;
        }
    }
}
