/*
 * Writes objects to XML files and reads them back with XmlSerializer. Writing uses the object's
 * runtime type and reading uses a type given by the caller; the stream variant reads from an open
 * stream and then closes it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AlbeLix.Serialization
{
    public class SerializationHelper
    {
        /// <summary>
        /// Creates or overwrites the file. The serializer is built from o.GetType(), so a null o
        /// throws. Failures show up as exceptions, because the method returns true whenever it
        /// returns at all.
        /// </summary>
        public static bool Serialize(object o, string file)
        {
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            using (TextWriter textWriter = new StreamWriter(file))
            {
                serializer.Serialize(textWriter, o);
            }

            return true;
        }

        public static object Deserialize(Type type, string file)
        {
            // A missing file gives null instead of an exception.
            if (!File.Exists(file)) return null;
                XmlSerializer serializer = new XmlSerializer(type);
                using (TextReader textReader = new StreamReader(file))
                {
                    return serializer.Deserialize(textReader);
                }
        }
    }
    
    public class StreamBasedSerializationHelper : SerializationHelper
    {
        public static object Deserialize(Type type, Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            var res = serializer.Deserialize(stream);
            // Closes the caller's stream only after a successful read.
            stream.Close();

            return res;
        }
    }
}
