using System;
using System.IO;
using System.Xml.Serialization;

namespace RALDAVEL.Library.Modules
{
    /// <summary>
    /// Connection data of a telriNo database as stored in a .tsco or .config.xml file (XML).
    /// An empty UserName means Windows authentication.
    /// </summary>
    public class ConnectionSettings
    {
        public string HostName { get; set; }
        public string InstanceName { get; set; }
        public string DataBaseName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Reads the file into this object; false when it cannot be read or is no connection file.
        /// </summary>
        public bool Load(string _FileName)
        {
            try
            {
                ConnectionSettings loaded;
                using (StreamReader reader = new StreamReader(_FileName))
                {
                    loaded = (ConnectionSettings)new XmlSerializer(typeof(ConnectionSettings)).Deserialize(reader);
                }
                HostName = loaded.HostName;
                InstanceName = loaded.InstanceName;
                DataBaseName = loaded.DataBaseName;
                UserName = loaded.UserName;
                Password = loaded.Password;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Save(string _FileName)
        {
            using (StreamWriter writer = new StreamWriter(_FileName))
            {
                new XmlSerializer(typeof(ConnectionSettings)).Serialize(writer, this);
            }
        }
    }
}
