using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DALVALIA.Licensing {
    /// <summary>
    /// Some Serialization Helper Functions
    /// </summary>
    public class Xml
    {
        /// <summary>
        /// Serializes an Classinformation into an xml file
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static string SerializeObject(object Item, string FileName = null)
        {
            // Item must not be null, since its runtime type selects the serializer.
            XmlSerializer xmlSerializer = new XmlSerializer(Item.GetType());
            StringWriter stringWriter = new StringWriter();
            xmlSerializer.Serialize((TextWriter)stringWriter, Item);
            // A named file is overwritten with the same XML that is returned.
            if (FileName != null)
            {
                StreamWriter streamWriter = new StreamWriter(FileName);
                streamWriter.Write(stringWriter.ToString());
                streamWriter.Close();
            }
            return stringWriter.ToString();
        }
        /// <summary>
        /// Loads an class from an file wiht given Type
        /// </summary>
        /// <typeparam name="Type"></typeparam>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static Type SerializeFromFile<Type>(string FileName)
        {
            // A missing file, an unreadable file or invalid XML all return default(Type), which is
            // null for classes.
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Type));
                using (StreamReader streamReader = new StreamReader(FileName))
                using (XmlReader xmlReader = XmlReader.Create(streamReader, SafeSettings()))
                {
                    return (Type)xmlSerializer.Deserialize(xmlReader);
                }
            }
            catch { return default(Type); }
        }

        /// <summary>
        /// Loads an class from an string with given Type
        /// </summary>
        /// <typeparam name="Type"></typeparam>
        /// <param name="String"></param>
        /// <returns></returns>
        public static Type SerializeFromString<Type>(string String)
        {
            // Unlike SerializeFromFile, errors propagate here. A null string throws from
            // StringReader.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Type));
            StringReader stringReader = new StringReader(String);
            XmlReader xmlReader = XmlReader.Create(stringReader, SafeSettings());
            return (Type)xmlSerializer.Deserialize(xmlReader);
        }

        /// <summary>
        /// Reader settings without DTD processing and external resolving
        /// </summary>
        /// <returns></returns>
        private static XmlReaderSettings SafeSettings()
        {
            // Documents containing a DTD throw, and no external resources are resolved.
            return new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        }
    }
}
