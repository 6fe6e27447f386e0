/*
 * Holds a record as a list of named fields plus a numeric ID. It is built empty or from a DataRow,
 * and serializes to XML with the ID as element FK and the fields under Columns. Field lookup is a
 * linear scan by exact, case-sensitive name that returns the first match. SetValue appends a field
 * only when no field has that name. Both constructors ensure that ID and TransferTicket fields
 * exist, and tickets order by ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace DALVALIA.Licensing
{
    public class DALVALIALicenseTransferTicket : IComparable
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DALVALIALicenseTransferTicket()
        {
            Columns = new List<DALVALIALicenseTransferTicketField>();
            ID = -1;
            // Both fields start at -1, so a fresh ticket carries them before any data is set.
            SetValue("ID", ID);
            SetValue("TransferTicket", ID);
        }

        /// <summary>
        /// IComparable
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Any object that is not a ticket, null included, compares as equal and returns 0.
            if(obj is DALVALIALicenseTransferTicket)
            {
                DALVALIALicenseTransferTicket BB = obj as DALVALIALicenseTransferTicket;
                return ID.CompareTo(BB.ID);
            }
            return 0;
        }


        /// <summary>
        /// Datarow Constructor
        /// </summary>
        /// <param name="Row"></param>
        /// <param name="IDColumn"></param>
        public DALVALIALicenseTransferTicket(DataRow Row, string IDColumn = "ID")
        {
            Columns = new List<DALVALIALicenseTransferTicketField>();

            // A missing ID column leaves ID at -1. A present one must hold text that parses as a
            // 64-bit integer, otherwise Convert.ToInt64 throws; e.g. DBNull gives "" and fails.
            if (Row.Table.Columns.Contains(IDColumn))
                ID = Convert.ToInt64(Row[IDColumn].ToString());
            else
                ID = -1;
            // Every column is copied in table order, with database nulls stored as empty strings.
            foreach (DataColumn Column in Row.Table.Columns)
            {
                this.Columns.Add(new DALVALIALicenseTransferTicketField()
                {
                    ColumnName = Column.ColumnName,
                    Value = Row.IsNull(Column.ColumnName) ? "" : Row[Column]
                }
                );
            }
            //sets ID and TransferTicket
            if (!Contains("ID")) SetValue("ID", ID);
            // TransferTicket is always set to ID, while an existing ID column keeps the value it
            // had in the row.
            SetValue("TransferTicket", ID);
        }

        #region Properties

        /// <summary>
        /// ID is written as element FK, so XML on both sides must use that name.
        /// </summary>
        [XmlElementAttribute(ElementName = "FK")]
        public Int64 ID { get; set; }

        [XmlArray("Columns")]
        [XmlArrayItem("Column")]
        public List<DALVALIALicenseTransferTicketField> Columns { get; set; }

        #endregion

        #region NoXmlePart

        /// <summary>
        /// Checks, if the Column exists
        /// </summary>
        /// <param name="Column"></param>
        /// <returns></returns>
        public bool Contains(string Column) { return this[Column] != null; }

        /// <summary>
        /// reads an value
        /// </summary>
        /// <param name="Column"></param>
        /// <returns></returns>
        public object GetValue(string Column)
        {
            // Returns the stored value, which may itself be null, so null does not prove the
            // column is missing.
            if (Contains(Column)) return this[Column].Value;
            return null;
        }
        /// <summary>
        /// Sets an value
        /// </summary>
        /// <param name="Column"></param>
        /// <param name="Value"></param>
        public void SetValue(string Column, object Value)
        {
            if (!Contains(Column))
            {
                // The new field is added with a null value and filled by the next line, so the
                // indexer there always finds it.
                Columns.Add( new DALVALIALicenseTransferTicketField() { ColumnName = Column });
            }
            this[Column].Value = Value;
        }

        /// <summary>
        /// Columnaccessor - returns null if nout found.
        /// </summary>
        /// <param name="Column"></param>
        /// <returns></returns>
        public DALVALIALicenseTransferTicketField this[string Column]
        {
            get {
                // Scans the columns in insertion order; the cost grows with each field, and each
                // Contains, GetValue and SetValue call repeats the scan.
                foreach (DALVALIALicenseTransferTicketField Field in Columns)
                {
                    if (Field.ColumnName == Column) return Field;
                }
                return null;
            }
        }
        #endregion
    }

    public class DALVALIALicenseTransferTicketField
    {
        public string ColumnName;

        public object Value;
    }
}
