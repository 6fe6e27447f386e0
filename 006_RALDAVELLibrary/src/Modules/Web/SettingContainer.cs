/*
 * Stores named text values as a list of WebTableRowField and turns the whole list to and from XML
 * with XmlSerializer, under a Settings element that holds one Setting element per entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RALDAVEL.Library.Modules.Web
{
    /// <summary>
    /// Named text settings kept as one XML string (e.g. in a tbl_settings row). A missing name
    /// reads as null.
    /// </summary>
    public class SettingContainer
    {
        [XmlArray(ElementName = "Settings")]
        [XmlArrayItem(ElementName = "Setting")]
        public List<WebTableRowField> Settings { get; set; }

        public SettingContainer()
        {
            Settings = new List<WebTableRowField>();
        }

        /// <summary>
        /// Names match exactly, case included, and the first entry with the name is used. A value
        /// that is not a string reads as null, and setting a name not yet present appends an entry.
        /// </summary>
        public string this[string Name]
        {
            get
            {
                foreach (WebTableRowField s in Settings)
                    if (s.ColumnName == Name)
                        return s.Value as string;
                return null;
            }
            set
            {
                foreach (WebTableRowField s in Settings)
                    if (s.ColumnName == Name)
                    {
                        s.Value = value;
                        return;
                    }
                Settings.Add(new WebTableRowField() { ColumnName = Name, Value = value });
            }
        }

        public static SettingContainer FromString(string Xml)
        {
            // XmlSerializer throws if the text is not XML of this shape.
            return (SettingContainer)new XmlSerializer(typeof(SettingContainer)).Deserialize(new StringReader(Xml));
        }

        public override string ToString()
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(SettingContainer)).Serialize(writer, this);
            return writer.ToString();
        }
    }
}
