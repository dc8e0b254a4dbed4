/*
 * Each JSON method wraps its work in a lambda and hands it to Run, along with a message naming the
 * file or type, so the catchError and reportError choices are made in one place. Both text and
 * files get their JSON from ToJsonBytes as UTF-8. The XML and binary XML methods bypass Run, so
 * their failures always reach the caller.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace SanguoSeason.Tools
{
    /// <summary>
    /// DataContract JSON text, and JSON files: user files through SeasonBase's user folder,
    /// read-only game files from Content. With catchError a failure gives default(T) (or writes
    /// nothing) instead of throwing, and reportError logs it as a warning. XML and binary XML
    /// serve the data tools of ProcessManager.
    /// </summary>
    public static class SimpleSerializer
    {
        public static T DeserializeJsonFile<T>(string fileName, bool userFile = true, bool catchError = true, bool reportError = true)
        {
            return Run(() =>
            {
                // When userFile is false, the file is read from the title's Content folder, with
                // backslashes in fileName turned into slashes.
                using (Stream stream = userFile ? SeasonBase.Current.LoadUserFileStream(fileName) : TitleContainer.OpenStream("Content/" + fileName.Replace('\\', '/')))
                {
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
                }
            }, catchError, reportError, "读取文件失败:" + fileName);
        }

        public static void SerializeJsonFile<T>(T obj, string fileName, bool catchError = true, bool reportError = true)
        {
            Run(() =>
            {
                SeasonBase.Current.SaveUserFile(fileName, ToJsonBytes(obj, false));
                // The value only satisfies Run's result type. SerializeJsonFile returns nothing,
                // so a caught failure shows only through the warning.
                return true;
            }, catchError, reportError, "保存文件失败:" + fileName);
        }

        public static string SerializeJson<T>(T obj, bool catchError = true, bool indent = false, bool reportError = true)
        {
            // A caught failure returns null, not an empty string.
            return Run(() => Encoding.UTF8.GetString(ToJsonBytes(obj, indent)), catchError, reportError, "序列化失败:" + typeof(T).Name);
        }

        public static T DeserializeJson<T>(string json, bool catchError = true, bool reportError = true)
        {
            return Run(() =>
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
                }
            }, catchError, reportError, "反序列化失败:" + typeof(T).Name);
        }

        public static string SerializeXML(object obj)
        {
            using (var writer = new StringWriter())
            {
                // obj.GetType() serializes the runtime type, so a derived object keeps its own
                // members. A null obj throws here.
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T DeserializeXML<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Binary XML of the DataContract types (the old .bin saves).
        /// </summary>
        public static T DeserializeBinary<T>(byte[] data)
        {
            // The Max quotas lift the reader's size limits.
            using (var reader = XmlDictionaryReader.CreateBinaryReader(data, XmlDictionaryReaderQuotas.Max))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        private static byte[] ToJsonBytes<T>(T obj, bool indent)
        {
            using (var stream = new MemoryStream())
            {
                // Passing false keeps the writer from owning the stream. The writer is disposed
                // before ToArray so that its buffered output is flushed into the stream.
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false, indent))
                {
                    new DataContractJsonSerializer(typeof(T)).WriteObject(writer, obj);
                }
                return stream.ToArray();
            }
        }

        private static T Run<T>(Func<T> action, bool catchError, bool reportError, string message)
        {
            if (!catchError)
            {
                // Without catchError, exceptions reach the caller unchanged and reportError has no
                // effect.
                return action();
            }
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                if (reportError)
                {
                    WebTools.TakeWarnMsg(message, "SimpleSerializer:", ex);
                }
                // default(T) is null for classes but 0 or false for value types, so a caught
                // failure can look like a real value.
                return default(T);
            }
        }
    }
}
