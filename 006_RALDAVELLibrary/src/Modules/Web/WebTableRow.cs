using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace RALDAVEL.Library.Modules.Web
{
    /// <summary>
    /// Eigene Klasse, welche DatenRow repräsentiert
    /// </summary>
    public class WebTableRow : IComparable
    {

        [XmlElement(ElementName = "FK")]
        public Int64 ID { get; set; }

        [XmlArray(ElementName = "Columns")]
        [XmlArrayItem(ElementName = "Column")]
        public List<WebTableRowField> Columns { get; set; }

        /// <summary>
        /// Vergleichsfunktion, nach welchem sich die Webserver-Operation DataRows abgleicht.
        /// </summary>
        public int CompareTo(object obj)
        {
            // A non-row argument compares as equal instead of throwing, so mixed lists sort
            // without error.
            if (!(obj is WebTableRow)) { return 0; }
            WebTableRow _Row = obj as WebTableRow;

            // Rows are ordered only by ID; the column values play no part in the comparison.
            return ID.CompareTo(_Row.ID);
        }

        /// <summary>
        /// Erstellt eine leere Zeile
        /// </summary>
        public WebTableRow() {
            Columns = new List<WebTableRowField>();

            // -1 marks a row with no database identity yet; it is also written into the ID and
            // TransferTicket columns.
            ID = -1;
            SetValue("ID", ID);
            SetValue("TransferTicket", ID);
        }

        /// <summary>
        /// Erstellt Zeile auf der Basis einer DataRow
        /// </summary>
        public WebTableRow(DataRow Row, string IDColumn = "ID") {
            Columns = new List<WebTableRowField>();
            // A table without the ID column, or a NULL ID, yields ID -1 rather than an exception.
            if (Row.Table.Columns.Contains(IDColumn) && !Row.IsNull(IDColumn))
                ID = Convert.ToInt64(Row[IDColumn].ToString());
            else
                ID = -1;

            foreach (DataColumn col in Row.Table.Columns)
                Columns.Add(new WebTableRowField() { ColumnName = col.ColumnName, Value = Row.IsNull(col.ColumnName) ? "" : Row[col] });
    
            // unbedingt noch das (potentiell fehlende) ID-Feld generieren
            if (!Contains("ID")) { SetValue("ID", ID); }
            // TransferTicket always mirrors ID, overwriting any column of that name taken from the
            // DataRow.
            SetValue("TransferTicket", ID);
        }

        /// <summary>
        /// Prüft das Vorhandensein einer Spalte
        /// </summary>
        public bool Contains(string Column) { return this[Column] != null; }

        /// <summary>
        ///  Liefert Inhalt einer Zelle
        /// </summary>
        public object GetValue(string Column) { 
            if (Contains(Column))
                return this[Column].Value;

            return null;
        }

        /// <summary>
        /// Setzt den wert einer Spalte
        /// </summary>
        /// <param name="Column">zu aktualisierende Spalte</param>
        /// <param name="Value">neuer Wert der Spalte</param>
        public void SetValue(string Column, object Value) {
            // Setting an unknown column appends it, so SetValue never fails for a missing name.
            if (!Contains(Column))
                Columns.Add(new WebTableRowField() { ColumnName = Column });

            this[Column].Value = Value;
        }

        /// <summary>
        /// Zugriff auf ein Element
        /// </summary>
        public WebTableRowField this[string Column]
        {
            get {
                // Linear search with case-sensitive, ordinal name matching; the first match wins
                // if names repeat.
                foreach (WebTableRowField wtrf in Columns)
                    if (wtrf.ColumnName == Column)
                        return wtrf;

                // Null signals a missing column; Contains and GetValue rely on this.
                return null;
            }
        }

    }    

    /// <summary>
    /// Public fields rather than properties, so XmlSerializer writes both as elements.
    /// </summary>
    public class WebTableRowField
    {
        public string ColumnName;
        public object Value;
    }
}
