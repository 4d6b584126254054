/*
 * Turns a value into JSON text and back with DataContractJsonSerializer, passing UTF-8 bytes
 * through a MemoryStream. The contract comes from the type argument T, so both calls must use the
 * same T.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Alrenex.Talvivex.Common.IPC
{
    public class JsonConverter
    {
        public static string ConvertObjectToJSon<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

            MemoryStream msObj = new MemoryStream();
            //write object as a json string in to  MemoryStream
            serializer.WriteObject(msObj, obj);

            string jsonString = Encoding.UTF8.GetString(msObj.ToArray());
            msObj.Close();
            return jsonString;

        }

        /// <summary>
        /// Malformed JSON, or JSON that does not match T's contract, makes ReadObject throw.
        /// </summary>
        public static T ConvertJSonToObject<T>(string jsonString)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

            MemoryStream msObj = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)serializer.ReadObject(msObj);            

        }

    }
}
