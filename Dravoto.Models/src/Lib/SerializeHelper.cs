using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Dravoto.Models.Lib
{
    public static class SerializeHelper
    {
        /// <summary>
        /// Write this object as XML to a file.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="filePath">The file path.</param>
        public static void WriteToXmlFile<T>(this T obj, string filePath)
        {
            // Any failure is logged and then rethrown, so the caller knows the file was not written.
            try
            {
                XmlSerializer x = new XmlSerializer(obj.GetType());
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                using (Stream stream = File.Create(filePath))
                {
                    TextWriter writer = new StreamWriter(stream);
                    x.Serialize(writer, obj);
                }
            }
            catch(Exception ex)
            {
                Debug.WriteLine("WriteToXmlFile - Exception: " + ex.GetType().Name + "\nmsg: " + ex.Message);
                if (ex.InnerException != null)
                {
                    while (ex.InnerException != null)
                    {
                        Debug.WriteLine("WriteToXmlFile - Inner Exception: " + ex.GetType().Name + "\nmsg: " + ex.Message);
                        ex = ex.InnerException;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Read an XML formatted file previously saved.
        /// </summary>
        /// <param name="objectType">Type of the object to be deserialzed.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static object ReadFromXmlFile(this Type objectType, string filePath)
        {
            // Exceptions from reading or deserializing reach the caller.
            object result = null;
            {
                XmlSerializer xs = new XmlSerializer(objectType);
                using (Stream stream = File.OpenRead(filePath))
                {
                    result = xs.Deserialize(stream);
                }
            }
            return result;
        }

        /// <summary>
        /// Create an object from serialized XML string.
        /// </summary>
        /// <param name="objectType">Type of the object to be deserialzed.</param>
        /// <param name="xmlString">The XML serialized string.</param>
        /// <returns></returns>
        public static object CreateFromXmlString(this Type objectType, string xmlString)
        {
            object result = null;

            // A null string throws ArgumentNullException; malformed XML throws
            // InvalidOperationException.
            using (StringReader sr = new StringReader(xmlString))
            {
                using (XmlReader xIn = XmlReader.Create(sr))
                {
                    XmlSerializer xs = new XmlSerializer(objectType);
                    result = xs.Deserialize(xIn);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates an object from a Json string, as the web service returns it.
        /// </summary>
        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Creates a serialised Json string.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public static string ConvertToJson(this object obj)
        {
            // DataContractJsonSerializer writes only [DataMember] members of [DataContract] types,
            // so JobProgressDump leaves out PhotoLog.
            string result = "";
            using (var ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms))
                {
                    DataContractJsonSerializer serOut = new DataContractJsonSerializer(obj.GetType());
                    serOut.WriteObject(sw.BaseStream, obj);
                    sw.Flush();
                    // The stream must be rewound after writing, or ReadToEnd returns an empty
                    // string.
                    ms.Position = 0;
                    result = new StreamReader(ms).ReadToEnd();
                }
            }
            return result;
        }

    }
}
