/*
 * Derives topic names that do not clash with a given set of names. One helper gathers existing
 * names into a set, one picks the first free "TopicN", and one builds a copy name from a root
 * name. Callers build the set once and pass it in. None of these methods adds the name it returns
 * to the set, so a caller naming several topics must add each result itself.
 */
using System.Collections.Generic;
using DTO = Alrenex.Talvivex.Connector.CSV.Persistence.Interfaces.DTO;

namespace Alrenex.Talvivex.Connector.CSV.Api.Common
{
    internal class NameFinder
    {
        /// <summary>
        /// Duplicate names collapse into one entry, because HashSet.Add ignores repeats.
        /// </summary>
        internal static HashSet<string> GetAllTopicNames(IEnumerable<DTO.Topic> allTopics)
        {
            var allTopicNames = new HashSet<string>();
            foreach (var t in allTopics)
            {
                allTopicNames.Add(t.Name);
            }

            return allTopicNames;
        }

        /// <summary>
        /// Probes Topic1, Topic2 and so on, and returns the first name that is absent. For example,
        /// with {Topic1, Topic2, Topic4} it returns Topic3, not Topic5.
        /// </summary>
        internal static string FindUniqueName(HashSet<string> names)
        {
            string? uniqueName;
            var i = 1;
            while (true)
            {
                var name = "Topic" + i.ToString();
                if (!names.Contains(name))
                {
                    uniqueName = name;
                    break;
                }

                i++;
            }

            return uniqueName;
        }

        /// <summary>
        /// Same copy naming as TopicService.CloneTopicAsync: "A" or "A Copy" becomes "A Copy", then
        /// "A Copy (1)" and upward; only a trailing " Copy" or " Copy (n)" is stripped.
        /// </summary>
        internal static string FindCopyName(HashSet<string> allTopicNames, string topicName)
        {
            var topicRootName = topicName;
            var copyStrPos = topicName.LastIndexOf(" Copy");
            // For "A Copy (2)", LastIndexOf finds " Copy", the regex matches " Copy (2)", and the
            // root becomes "A". For "A Copyist" the regex fails and the name stays whole.
            if (copyStrPos > 0 && System.Text.RegularExpressions.Regex.IsMatch(topicName.Substring(copyStrPos), @"^ Copy( \(\d+\))?$"))
            {
                topicRootName = topicName.Substring(0, copyStrPos);
            }

            var newName = topicRootName + " Copy";
            var copy = 1;
            // The counter restarts at 1 on every call. With "A Copy" and "A Copy (1)" taken, it
            // tries "A Copy (1)" and then returns "A Copy (2)".
            while (allTopicNames.Contains(newName))
            {
                newName = $"{topicRootName}{" Copy"} ({copy})";
                copy++;
            }

            return newName;
        }
    }
}
