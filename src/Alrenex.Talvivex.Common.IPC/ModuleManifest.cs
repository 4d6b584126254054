/*
 * Loads a module manifest from a JSON file into a data-contract object whose public fields mirror
 * the JSON members: the module's identity, version texts, capabilities, and the IDs and names of
 * its service, status service and API service. ReadFromFile reads the whole file as text, turns it
 * back into UTF-8 bytes and hands them to DataContractJsonSerializer set to the simple dictionary
 * format.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Alrenex.Talvivex.Common.IPC
{
    [DataContract]
    public class ModuleManifest
    {
        [DataMember]
        public string category;
        [DataMember]
        public Guid instanceId;
        [DataMember]
        public string name;
        [DataMember]
        public Guid typeId;
        [DataMember]
        public string typeName;
        [DataMember]
        public string version;
        [DataMember]
        public string description;
        [DataMember]
        public string releaseNotes;
        [DataMember]
        public string direction;
        [DataMember]
        public string[] capabilities;
        [DataMember]
        public string serviceModule;
        [DataMember]
        public string webServiceModule;
        [DataMember]
        public Guid serviceId;
        [DataMember]
        public string serviceName;
        [DataMember]
        public Guid statusServiceId;
        [DataMember]
        public string statusServiceName;
        [DataMember]
        public Guid apiServiceId;
        [DataMember]
        public string apiServiceName;
        /// <summary>
        /// Members missing from the JSON keep their defaults: null for strings and arrays,
        /// Guid.Empty for Guids, and 0 here.
        /// </summary>
        [DataMember]
        public int compatibility;

        /// <summary>
        /// Reads a .talvivex module manifest file
        /// </summary>
        /// <param name="fileName">File to read from</param>
        public static ModuleManifest ReadFromFile(String fileName)
        {
            string jsonText = File.ReadAllText(fileName);
            ModuleManifest manifest = new ModuleManifest();
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonText));
            // The contract type comes from a throwaway instance, and DataMember sets no Name, so
            // JSON member names must match these field names exactly.
            ModuleManifest deserializedManifest = new DataContractJsonSerializer(manifest.GetType(),
                new DataContractJsonSerializerSettings()
                {
                    UseSimpleDictionaryFormat = true
                }).ReadObject(stream) as ModuleManifest;
            stream.Close();
            return deserializedManifest;
        }
    }
}
