/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using UTF-8 in-memory
 * streams in both directions so callers handle only strings.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace TouchServer.SetupApp.Serialization
{
    internal static class JsonUtil
    {
        /// <summary>
        /// Serializes the specified obj into JSON.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public static string Serialize(object obj)
        {
            // The serializer is built for the runtime type, so a derived object is written with
            // its own contract. A null obj throws here.
            var serializer = new DataContractJsonSerializer(obj.GetType());
            string retVal = "";
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter writer = JsonReaderWriterFactory.CreateJsonWriter(ms, Encoding.UTF8, false))
                {
                    serializer.WriteObject(writer, obj);
                    writer.Flush();
                }
                // GetBuffer can be longer than the data written, so only Length bytes are decoded.
                // The writer was disposed first, so all output is already flushed.
                retVal = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }

            return retVal;
        }

        public static T Deserialize<T>(string json)
        {
            T retval;
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
                ms.Write(jsonBytes, 0, jsonBytes.Length);
                // Rewinds after writing so the reader starts at the first byte. The Max quotas
                // lift the reader's size limits on the input.
                ms.Seek(0, SeekOrigin.Begin);

                using (XmlReader reader = JsonReaderWriterFactory.CreateJsonReader(ms, Encoding.UTF8, XmlDictionaryReaderQuotas.Max, null))
                {
                    var serializer = new DataContractJsonSerializer(typeof(T));
                    retval = (T)serializer.ReadObject(reader);
                }
            }
            return retval;
        }
    }
}
