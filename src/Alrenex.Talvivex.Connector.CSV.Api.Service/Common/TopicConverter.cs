/*
 * Translates topics in both directions between the Web API model, whose options are camel-case
 * strings, and the IPC contract, whose options are enums. The single-topic methods copy the id,
 * name, the boolean flags and LegacyStorageFormat directly, and map each option through its own
 * switch. The list overloads call the single-topic method for each element. Null input yields
 * null. An option string or enum value with no matching case throws System.Exception, so a
 * TopicsController request with unknown option text fails and no default is stored.
 */
using System.Collections.Generic;
using Alrenex.Talvivex.Connector.CSV.WebApi.Models;

namespace Alrenex.Talvivex.Connector.CSV.WebApi.Common
{
    /// <summary>
    /// Converts from a IPC Contract object to a Web API Model object and vice versa
    /// </summary>
    public class TopicConverter
    {
        /// <summary>
        /// Converts a Web API Model object to a IPC Contract object.
        /// </summary>
        /// <param name="modelTopic">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static IPC.Contracts.Topic ModelToContract(Models.Topic modelTopic)
        {
            // A null model maps to null rather than throwing, so the list overload passes null
            // elements through as null entries.
            if (modelTopic == null)
            {
                return null;
            }

            var contractTopic = new IPC.Contracts.Topic
            {
                Id = modelTopic.Id
            };
            // Name and AddHeader are copied verbatim with no validation, so an empty or null name
            // passes through unchanged.
            contractTopic.Name = modelTopic.Name;
            contractTopic.AddHeader = modelTopic.AddHeader;

            // String matching is exact and case-sensitive: "utf8" maps to Utf8, but "UTF8",
            // "utf-8" or a null value falls to default and throws.
            switch (modelTopic.TextEncoding)
            {
                case "ascii":
                    contractTopic.TextEncoding = IPC.Contracts.Topic.TextEncodingType.Ascii;
                    break;
                case "utf8":
                    contractTopic.TextEncoding = IPC.Contracts.Topic.TextEncodingType.Utf8;
                    break;
                case "utf16":
                    contractTopic.TextEncoding = IPC.Contracts.Topic.TextEncodingType.Utf16;
                    break;
                default:
                    throw new System.Exception("Invalid topic text encoding value.");
            }

            // Accepts exactly the five names listed in the model's comment; any other text,
            // including an empty string, throws.
            switch (modelTopic.ValueSeparatorOption)
            {
                case "comma":
                    contractTopic.ValueSeparatorOption = IPC.Contracts.Topic.ValueSeparatorOptionType.Comma;
                    break;
                case "semicolon":
                    contractTopic.ValueSeparatorOption = IPC.Contracts.Topic.ValueSeparatorOptionType.Semicolon;
                    break;
                case "tab":
                    contractTopic.ValueSeparatorOption = IPC.Contracts.Topic.ValueSeparatorOptionType.Tab;
                    break;
                case "commaWithIndicator":
                    contractTopic.ValueSeparatorOption = IPC.Contracts.Topic.ValueSeparatorOptionType.CommaWithIndicator;
                    break;
                case "semicolonWithIndicator":
                    contractTopic.ValueSeparatorOption = IPC.Contracts.Topic.ValueSeparatorOptionType.SemicolonWithIndicator;
                    break;
                default:
                    throw new System.Exception("Invalid topic value separator option value.");
            }

            // Only everyHour, everyDay and never are accepted; for example "daily" throws here,
            // before the uncertain and bad value options are examined.
            switch (modelTopic.BeginNewFileOption)
            {
                case "everyHour":
                    contractTopic.BeginNewFileOption = IPC.Contracts.Topic.BeginNewFileOptionType.EveryHour;
                    break;
                case "everyDay":
                    contractTopic.BeginNewFileOption = IPC.Contracts.Topic.BeginNewFileOptionType.EveryDay;
                    break;
                case "never":
                    contractTopic.BeginNewFileOption = IPC.Contracts.Topic.BeginNewFileOptionType.Never;
                    break;
                default:
                    throw new System.Exception("Invalid topic begin new file option value.");
            }

            // All three WriteValueOptionType choices are valid for uncertain values, including
            // writeValue.
            switch (modelTopic.WriteUncertainValueOption)
            {
                case "writeValue":
                    contractTopic.WriteUncertainValueOption = IPC.Contracts.Topic.WriteValueOptionType.WriteValue;
                    break;
                case "writeNull":
                    contractTopic.WriteUncertainValueOption = IPC.Contracts.Topic.WriteValueOptionType.WriteNull;
                    break;
                case "ignore":
                    contractTopic.WriteUncertainValueOption = IPC.Contracts.Topic.WriteValueOptionType.Ignore;
                    break;
                default:
                    throw new System.Exception("Invalid topic uncertain value write option value.");
            }

            // Bad values accept only writeNull and ignore. "writeValue", which is valid for
            // uncertain values just above, throws here, so this path never gives a topic
            // WriteValue as its bad-value option.
            switch (modelTopic.WriteBadValueOption)
            {
                case "writeNull":
                    contractTopic.WriteBadValueOption = IPC.Contracts.Topic.WriteValueOptionType.WriteNull;
                    break;
                case "ignore":
                    contractTopic.WriteBadValueOption = IPC.Contracts.Topic.WriteValueOptionType.Ignore;
                    break;
                default:
                    throw new System.Exception("Invalid topic bad value write option value.");
            }

            // These plain copies run only after every option switch has succeeded, so a rejected
            // option returns no partly converted topic to the caller.
            contractTopic.WriteSampleDateTimeUtc = modelTopic.WriteSampleDateTimeUtc;
            contractTopic.WriteSampleDateTimeLocal = modelTopic.WriteSampleDateTimeLocal;
            contractTopic.WriteValueTimestamp = modelTopic.WriteValueTimestamp;
            contractTopic.WriteValueStatus = modelTopic.WriteValueStatus;

            contractTopic.OverwriteFileContent = modelTopic.OverwriteFileContent;
            contractTopic.LegacyStorageFormat = modelTopic.LegacyStorageFormat;


            return contractTopic;
        }

        /// <summary>
        /// Converts a list of Web API Model objects to IPC Contract objects.
        /// </summary>
        /// <param name="topics">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static List<IPC.Contracts.Topic> ModelToContract(List<Models.Topic> topics)
        {
            // A null list gives null, but an empty list gives a new empty list.
            if (topics == null)
            {
                return null;
            }

            var result = new List<IPC.Contracts.Topic>();
            foreach (var t in topics)
            {
                // An element with an invalid option throws out of the loop and discards the
                // elements already converted. A null element adds a null entry.
                result.Add(ModelToContract(t));
            }
            return result;
        }

        /// <summary>
        /// Converts a IPC Contract object to a Web API Model object.
        /// </summary>
        /// <param name="contractTopic">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static Models.Topic ContractToModel(IPC.Contracts.Topic contractTopic)
        {
            // This mirrors ModelToContract: each enum case yields the same string the other method
            // accepts. A topic converted one way and back therefore keeps its option text, for
            // example Utf8 becomes "utf8", which maps back to Utf8.
            if (contractTopic == null)
            {
                return null;
            }

            var modelTopic = new Models.Topic
            {
                Id = contractTopic.Id,
                Name = contractTopic.Name,
                AddHeader = contractTopic.AddHeader
            };

            switch (contractTopic.TextEncoding)
            {
                case IPC.Contracts.Topic.TextEncodingType.Ascii:
                    modelTopic.TextEncoding = "ascii";
                    break;
                case IPC.Contracts.Topic.TextEncodingType.Utf8:
                    modelTopic.TextEncoding = "utf8";
                    break;
                case IPC.Contracts.Topic.TextEncodingType.Utf16:
                    modelTopic.TextEncoding = "utf16";
                    break;
                // Reached by any TextEncodingType value not listed above, such as an integer cast
                // to the enum; the whole topic then fails to convert.
                default:
                    throw new System.Exception("Invalid topic text encoding value.");
            }

            switch (contractTopic.ValueSeparatorOption)
            {
                case IPC.Contracts.Topic.ValueSeparatorOptionType.Comma:
                    modelTopic.ValueSeparatorOption = "comma";
                    break;
                case IPC.Contracts.Topic.ValueSeparatorOptionType.Semicolon:
                    modelTopic.ValueSeparatorOption = "semicolon";
                    break;
                case IPC.Contracts.Topic.ValueSeparatorOptionType.Tab:
                    modelTopic.ValueSeparatorOption = "tab";
                    break;
                case IPC.Contracts.Topic.ValueSeparatorOptionType.CommaWithIndicator:
                    modelTopic.ValueSeparatorOption = "commaWithIndicator";
                    break;
                case IPC.Contracts.Topic.ValueSeparatorOptionType.SemicolonWithIndicator:
                    modelTopic.ValueSeparatorOption = "semicolonWithIndicator";
                    break;
                default:
                    throw new System.Exception("Invalid topic value separator option value.");
            }

            switch (contractTopic.BeginNewFileOption)
            {
                case IPC.Contracts.Topic.BeginNewFileOptionType.EveryHour:
                    modelTopic.BeginNewFileOption = "everyHour";
                    break;
                case IPC.Contracts.Topic.BeginNewFileOptionType.EveryDay:
                    modelTopic.BeginNewFileOption = "everyDay";
                    break;
                case IPC.Contracts.Topic.BeginNewFileOptionType.Never:
                    modelTopic.BeginNewFileOption = "never";
                    break;
                default:
                    throw new System.Exception("Invalid topic begin new file option value.");
            }

            // All three WriteValueOptionType members are valid here, unlike the bad-value switch
            // below.
            switch (contractTopic.WriteUncertainValueOption)
            {
                case IPC.Contracts.Topic.WriteValueOptionType.WriteValue:
                    modelTopic.WriteUncertainValueOption = "writeValue";
                    break;
                case IPC.Contracts.Topic.WriteValueOptionType.WriteNull:
                    modelTopic.WriteUncertainValueOption = "writeNull";
                    break;
                case IPC.Contracts.Topic.WriteValueOptionType.Ignore:
                    modelTopic.WriteUncertainValueOption = "ignore";
                    break;
                default:
                    throw new System.Exception("Invalid topic uncertain value option value.");
            }

            // A contract whose bad-value option is WriteValue lands in default and throws, which
            // matches the two strings the model direction accepts.
            switch (contractTopic.WriteBadValueOption)
            {
                case IPC.Contracts.Topic.WriteValueOptionType.Ignore:
                    modelTopic.WriteBadValueOption = "ignore";
                    break;
                case IPC.Contracts.Topic.WriteValueOptionType.WriteNull:
                    modelTopic.WriteBadValueOption = "writeNull";
                    break;
                default:
                    throw new System.Exception("Invalid topic bad value option value.");
            }

            modelTopic.WriteSampleDateTimeUtc = contractTopic.WriteSampleDateTimeUtc;
            modelTopic.WriteSampleDateTimeLocal = contractTopic.WriteSampleDateTimeLocal;
            modelTopic.WriteValueTimestamp = contractTopic.WriteValueTimestamp;
            modelTopic.WriteValueStatus = contractTopic.WriteValueStatus;

            modelTopic.OverwriteFileContent = contractTopic.OverwriteFileContent;
            modelTopic.LegacyStorageFormat = contractTopic.LegacyStorageFormat;

            return modelTopic;
        }

        /// <summary>
        /// Converts a list of IPC Contract objects to Web API Model objects.
        /// </summary>
        /// <param name="topics">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static List<Models.Topic> ContractToModel(List<IPC.Contracts.Topic> topics)
        {
            if (topics == null)
            {
                return null;
            }

            var result = new List<Models.Topic>();
            // Elements are converted in order, so result index i corresponds to input index i. One
            // unconvertible element throws for the whole list.
            foreach (var t in topics)
            {
                result.Add(ContractToModel(t));
            }

            return result;
        }
    }
}
