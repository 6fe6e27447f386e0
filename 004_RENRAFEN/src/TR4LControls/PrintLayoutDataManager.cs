/*
 * Loads and saves the list of print layouts as one XML string in the central settings under the
 * key PrintLayouts. Reads go through PrintLayoutSettings. The first get parses the stored XML into
 * SaveObj, turns each SerialObj into a PrintLayoutRecord and caches the list in Settings; building
 * a record resolves the font by name, rebuilds the address field table and renders the letterhead,
 * and later gets return the cached list. Setting the property replaces the cache and writes every
 * record back as XML at once. Each DataTable is stored as binary-formatted row arrays plus an XML
 * schema.
 */
using DALVALIA.Licensing;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using RENRAFEN.Modules.Settings.Central;

namespace RENRAFEN.TR4LControls
{
    public class PrintLayoutDataManager
    {
        #region Declarations
        /// <summary>
        /// Cached layout list; null until the first read or write, after which every get returns
        /// this same instance.
        /// </summary>
        private List<PrintLayoutRecord> Settings;
        private CentralSettings cs = new CentralSettings();
        private SaveObj SaveItem = new SaveObj();
        /// <summary>
        /// ID looked up by SelectedLayout; its default of 0 matches the ID of the single default
        /// layout.
        /// </summary>
        public int SelectedID;
        /// <summary>
        /// Holds one container per layout loaded, for as long as the manager lives; entries are
        /// only ever added.
        /// </summary>
        private List<XpsContainer> XpsList = new List<XpsContainer>();
        #endregion

        #region Construction
        /// <summary>
        /// Deletes the Temp folder under the user's local application data folder with all its
        /// contents, ignoring any error such as a file still in use.
        /// </summary>
        public PrintLayoutDataManager()
        {
            try
            {
                string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DALVALIA\\TelriNo\\2\\Temp";

                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Properties
        public List<PrintLayoutRecord> PrintLayoutSettings
        {
            get
            {
                return getPrintLayoutSettings();
            }
            set
            {
                setPrintLayoutSettings(value);
            }
        }

        public PrintLayoutRecord SelectedLayout
        {
            get
            {
                // The layout whose ID is SelectedID; falls back to the first layout when no layout
                // has that ID.
                return PrintLayoutSettings.FirstOrDefault(p => p.ID == SelectedID) ?? PrintLayoutSettings[0];
            }
        }
        #endregion

        private List<PrintLayoutRecord> getPrintLayoutSettings()
        {
            #region Return Settings if exists
            // Once cached, the stored string is not read again, so later changes to the central
            // settings made elsewhere are not seen by this instance.
            if (Settings != null)
                return Settings;
            #endregion

            #region Read Settings
            string str = cs["PrintLayouts"];
            // With no stored layouts the result is one default layout, which
            // GetDefaultPrintLayoutRecordList also caches in Settings.
            if (string.IsNullOrEmpty(str))
                return GetDefaultPrintLayoutRecordList();

            #region create new list only if string not empty
            Settings = new List<PrintLayoutRecord>();
            #endregion

            SaveItem.objList.Clear();
            SaveItem = Xml.SerializeFromString<SaveObj>(str);
            foreach (var item in SaveItem.objList)
            {
                PrintLayoutRecord rec = new PrintLayoutRecord();
                rec.ID = item.ID;
                rec.Caption = item.Caption;
                rec.DefaultBorder = item.DefaultBorder;
                // The font is matched by exact family name among the installed fonts; with no
                // match the record keeps its default Segoe UI.
                foreach (var f in Fonts.SystemFontFamilies)
                {
                    if (f.Source == item.Font)
                    {
                        rec.Font = f;
                        break;
                    }
                }
                rec.AddressFieldPositionTable = LightWeightDeserialize(item.DataTable, item.DataTableSchema);
                rec.SelectedAddressFieldPositionID = item.SelectedAddressFieldPositionID;
                rec.PaintFoldMarks = item.PaintFoldMarks;
                rec.PaintSender = item.PaintSender;
                rec.PaintSiteNumbers = item.PaintSiteNumbers;
                rec.PaintSiteNumbersBeginnPageTwo = item.PaintSiteNumbersBeginnPageTwo;
                rec.FirstPageDifferent = item.FirstPageDifferent;
                rec.FirstPageDifferentBorder = item.FirstPageDifferentBorder;
                rec.Letterhead = item.Letterhead;
                XpsContainer XpsContainer = new XpsContainer();
                XpsContainer.SetXpsDoc(rec.Letterhead);
                rec.LetterheadAsImage = XpsContainer.XpsDocumentAsImage;
                XpsList.Add(XpsContainer);

                if (XpsContainer.ImagePath != null)
                {
                    // The image file is copied into memory and closed before the bitmap is built,
                    // so the bitmap does not keep the file open.
                    FileStream fs = File.OpenRead(XpsContainer.ImagePath);
                    rec.LetterheadBitmapWithStreamSource = new BitmapImage();

                    MemoryStream ms = new MemoryStream();
                    fs.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    fs.Close();

                    rec.LetterheadBitmapWithStreamSource.BeginInit();
                    rec.LetterheadBitmapWithStreamSource.StreamSource = ms;
                    rec.LetterheadBitmapWithStreamSource.EndInit();
                }

                Settings.Add(rec);
            }
            #endregion

            return Settings;
        }

        private void setPrintLayoutSettings(List<PrintLayoutRecord> _Settings)
        {
            // The old list is emptied only when a different list is passed; clearing the same
            // instance would empty _Settings before the loop below reads it.
            if (Settings != null && !ReferenceEquals(Settings, _Settings))
                Settings.Clear();

            SaveItem.objList.Clear();
            Settings = _Settings;
            foreach (var item in _Settings)
            {
                SerialObj obj = new SerialObj();
                obj.ID = item.ID;
                obj.Caption = item.Caption;
                obj.DefaultBorder = item.DefaultBorder;
                // A record with a null Font or a null AddressFieldPositionTable throws here,
                // before anything is written.
                obj.Font = item.Font.Source;
                LightWeightSerialize(item.AddressFieldPositionTable, out obj.DataTable, out obj.DataTableSchema);
                obj.SelectedAddressFieldPositionID = item.SelectedAddressFieldPositionID;
                obj.PaintFoldMarks = item.PaintFoldMarks;
                obj.PaintSender = item.PaintSender;
                obj.PaintSiteNumbers = item.PaintSiteNumbers;
                obj.PaintSiteNumbersBeginnPageTwo = item.PaintSiteNumbersBeginnPageTwo;
                obj.FirstPageDifferent = item.FirstPageDifferent;
                obj.FirstPageDifferentBorder = item.FirstPageDifferentBorder;
                obj.Letterhead = item.Letterhead;
                SaveItem.objList.Add(obj);
            }
            // The whole list is written every time, replacing the previously stored string.
            cs["PrintLayouts"] = Xml.SerializeObject(SaveItem, null);
        }

        #region light weight serialization
        /// <summary>
        /// Example: a table of 3 rows and 4 columns becomes an object[3][] whose entries are the
        /// 4-value ItemArrays, which are serialized to bytes, while the column names and types go
        /// to tableSchema as XML.
        /// </summary>
        public static void LightWeightSerialize(DataTable myDataTable, out byte[] serializedTableData, out string tableSchema)
        {
            object[][] readablDataTable = new object[myDataTable.Rows.Count][];

            for (int count = 0; count < myDataTable.Rows.Count; count++)
            {
                readablDataTable[count] = myDataTable.Rows[count].ItemArray;
            }

            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            formatter.Serialize(memoryStream, readablDataTable);

            serializedTableData = memoryStream.ToArray();
            StringBuilder strb = new StringBuilder();
            myDataTable.WriteXmlSchema(new StringWriter(strb));
            tableSchema = strb.ToString();
        }

        public static DataTable LightWeightDeserialize(byte[] serializedTableData, string tableSchema)
        {
            DataTable myDataTable = new DataTable();
            // The schema is read first because Rows.Add maps each object[] to columns by position,
            // so the columns must exist in the same order as when the table was serialized.
            myDataTable.ReadXmlSchema(new StringReader(tableSchema));
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new RowDataBinder();
            MemoryStream memoryStream = new MemoryStream(serializedTableData);
            object[][] readableTable = (object[][])formatter.Deserialize(memoryStream);

            // Capacity is set to the row count, and BeginLoadData suspends notifications, index
            // upkeep and constraint checks until EndLoadData; an empty array gives an empty table
            // with the schema's columns.
            myDataTable.MinimumCapacity = readableTable.Length;
            myDataTable.BeginLoadData();
            for (int count = 0; count < readableTable.Length; count++)
            {
                myDataTable.Rows.Add(readableTable[count]);
            }
            myDataTable.EndLoadData();
            return myDataTable;
        }

        /// <summary>
        /// Limits what the formatter may create to the listed simple types and the object arrays
        /// that wrap rows; any other type, or a name that does not resolve, throws
        /// SerializationException and stops the deserialization.
        /// </summary>
        private sealed class RowDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && (type.IsPrimitive
                    || type == typeof(string)
                    || type == typeof(decimal)
                    || type == typeof(DateTime)
                    || type == typeof(DateTimeOffset)
                    || type == typeof(TimeSpan)
                    || type == typeof(Guid)
                    || type == typeof(DBNull)
                    || type == typeof(byte[])
                    || type == typeof(object[])
                    || type == typeof(object[][])))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
        #endregion

        /// <summary>
        /// Builds a single layout with ID 0 and border 2.5, 2, 2, 1.5, leaving the other fields at
        /// PrintLayoutRecord's defaults. Assigning Settings caches it, but nothing is saved until
        /// the setter runs.
        /// </summary>
        private List<PrintLayoutRecord> GetDefaultPrintLayoutRecordList()
        {
            Settings = new List<PrintLayoutRecord>();

            PrintLayoutRecord item = new PrintLayoutRecord();
            item.DefaultBorder = new Thickness(2.5, 2, 2, 1.5);
            item.ID = 0;
            Settings.Add(item);

            return Settings;
        }

        #region Serialisation classes
        /// <summary>
        /// XML shape of the stored string: a root PrintLayouts containing a PrintLayoutList of
        /// PrintLayout elements.
        /// </summary>
        [Serializable]
        [XmlRoot("PrintLayouts")]
        public class SaveObj
        {
            [XmlArray("PrintLayoutList"), XmlArrayItem(typeof(SerialObj), ElementName = "PrintLayout")]
            public List<SerialObj> objList = new List<SerialObj>();
        }

        /// <summary>
        /// Stored form of one PrintLayoutRecord, with the font kept by name and the table as bytes
        /// plus schema; the letterhead images are not stored and are rebuilt from Letterhead on
        /// load.
        /// </summary>
        [Serializable]
        public class SerialObj
        {
            public int ID;
            public string Caption = "Default";
            public Thickness DefaultBorder = new Thickness(0, 0, 0, 0);
            public string Font = "Segoe UI";
            public byte[] DataTable;
            public string DataTableSchema = string.Empty;
            public bool PaintFoldMarks;
            public bool PaintSender;
            public bool PaintSiteNumbers;
            public bool PaintSiteNumbersBeginnPageTwo;
            public bool FirstPageDifferent;
            public int SelectedAddressFieldPositionID = 1;
            public Thickness FirstPageDifferentBorder = new Thickness(0, 0, 0, 0);
            public byte[] Letterhead;
        }
        #endregion
    }
}
