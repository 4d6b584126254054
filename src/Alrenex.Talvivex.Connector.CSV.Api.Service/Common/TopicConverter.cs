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
        /// <param name="m">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static IPC.Contracts.Topic ModelToContract(Models.Topic m)
        {
            // Null in gives null out. Any unknown option string, including null, makes the
            // conversion throw System.Exception.
            if (m == null)
            {
                return null;
            }

            // The id is copied as given. For an add, it is left to the service to decide which id
            // the new topic receives.
            var contractTopic = new IPC.Contracts.Topic
            {
                Id = m.Id
            };
            contractTopic.Name = m.Name;
            contractTopic.AddHeader = m.AddHeader;

            // The match is exact and case-sensitive, so "UTF8" is rejected.
            switch (m.TextEncoding)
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

            switch (m.ValueSeparatorOption)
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

            switch (m.BeginNewFileOption)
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

            switch (m.WriteUncertainValueOption)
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

            // Bad values accept only writeNull or ignore, although uncertain values also allow
            // writeValue.
            switch (m.WriteBadValueOption)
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

            // The remaining flags and numbers are copied one to one.
            contractTopic.WriteSampleDateTimeUtc = m.WriteSampleDateTimeUtc;
            contractTopic.WriteSampleDateTimeLocal = m.WriteSampleDateTimeLocal;
            contractTopic.WriteValueTimestamp = m.WriteValueTimestamp;
            contractTopic.WriteValueStatus = m.WriteValueStatus;

            contractTopic.OverwriteFileContent = m.OverwriteFileContent;
            contractTopic.LegacyStorageFormat = m.LegacyStorageFormat;


            return contractTopic;
        }

        /// <summary>
        /// Converts a list of Web API Model objects to IPC Contract objects.
        /// </summary>
        /// <param name="topics">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static List<IPC.Contracts.Topic> ContractToModel(List<Models.Topic> topics)
        {
            if (topics == null)
            {
                return null;
            }

            var result = new List<IPC.Contracts.Topic>();
            foreach (var t in topics)
            {
                result.Add(ModelToContract(t));
            }
            return result;
        }

        /// <summary>
        /// Converts a IPC Contract object to a Web API Model object.
        /// </summary>
        /// <param name="t">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static Models.Topic ContractToModel(IPC.Contracts.Topic t)
        {
            // Null in gives null out. An enum value without a case here throws instead of
            // producing an empty string.
            if (t == null)
            {
                return null;
            }

            var modelTopic = new Models.Topic
            {
                Id = t.Id,
                Name = t.Name,
                AddHeader = t.AddHeader
            };

            switch (t.TextEncoding)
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
                default:
                    throw new System.Exception("Invalid topic text encoding value.");
            }

            switch (t.ValueSeparatorOption)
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

            switch (t.BeginNewFileOption)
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

            switch (t.WriteUncertainValueOption)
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

            // This mirrors the stricter rule for bad values: only ignore and writeNull are mapped,
            // and any other value throws.
            switch (t.WriteBadValueOption)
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

            modelTopic.WriteSampleDateTimeUtc = t.WriteSampleDateTimeUtc;
            modelTopic.WriteSampleDateTimeLocal = t.WriteSampleDateTimeLocal;
            modelTopic.WriteValueTimestamp = t.WriteValueTimestamp;
            modelTopic.WriteValueStatus = t.WriteValueStatus;

            modelTopic.OverwriteFileContent = t.OverwriteFileContent;
            modelTopic.LegacyStorageFormat = t.LegacyStorageFormat;

            return modelTopic;
        }

        /// <summary>
        /// Converts a list of IPC Contract objects to Web API Model objects.
        /// </summary>
        /// <param name="topics">Object to convert</param>
        /// <returns>Converted object or null if conversion failed</returns>
        public static List<Models.Topic> ContractToModel(List<IPC.Contracts.Topic> topics)
        {
            // A null list gives null. Each element is converted on its own, so one invalid topic
            // makes the whole list fail.
            if (topics == null)
            {
                return null;
            }

            var result = new List<Models.Topic>();
            foreach (var t in topics)
            {
                result.Add(ContractToModel(t));
            }

            return result;
        }
    }
}
