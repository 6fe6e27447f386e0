using System.Data;
using System.Windows;

namespace RENRAFEN.Modules.Settings.Central
{
    /// <summary>
    /// Key/value store over tbl_settings where Caption is the key and Content the value, both text.
    /// </summary>
    class CentralSettings : RENRAFEN.Modules.Data.TelriNoTable
    {
        // tabellenname
        private const string tableName = "tbl_settings";

        /// <summary>Column ID</summary>
        public const string columnId = "ID";
        /// <summary>Column Caption</summary>
        public const string columnCaption = "Caption";
        /// <summary>Column Content</summary>
        public const string columnContent = "Content";

        /// <summary>
        /// Standard constructor
        /// </summary>
        public CentralSettings()
            : base(tableName, true, columnId)
        {
        }

        /// <summary>
        /// Finds the row with the given caption, if it does not exist it is created with empty content
        /// </summary>
        private DataRow GetByCaption(string Caption)
        {
            // Reading a missing setting creates and saves an empty one, so a lookup can write to
            // the database.
            if (FindByCaption(Caption) == null)
            {
                DataRow newRow = NewRow();
                newRow[columnCaption] = Caption;
                newRow[columnContent] = string.Empty;
                Rows.Add(newRow);
                Save(newRow);
            }
            // Looks the row up again instead of returning newRow so that the row found after Save
            // is the one returned.
            return FindByCaption(Caption);
        }

        /// <summary>
        /// Finds the first row with the given caption, returns null if there is none
        /// </summary>
        private DataRow FindByCaption(string Caption)
        {
            // Captions are not checked for uniqueness here; with duplicates the first match wins.
            var found = FindByColumn<string>(columnCaption, (object)Caption);
            if (found.Length != 0)
                return found[0];
            return null;
        }

        /// <summary>
        /// Gets or sets the content of the setting with the given caption, a missing setting is created; setting null deletes it
        /// </summary>
        public string this[string Caption]
        {
            get
            {
                // A setting that has never been set reads as an empty string, never null.
                return GetByCaption(Caption)[columnContent].ToString();
            }
            set
            {
                var result = GetByCaption(Caption);
                // Setting null first creates the row if it is missing, then deletes it, so it
                // takes two writes in that case.
                if (value == null)
                    result.Delete();
                else
                    result[columnContent] = value;
                Save(result);
            }
        }
    }
}
