/*
 * Holds the document type table and can seed it with three captions; RechnungID looks up the ID of
 * the "Rechnung" row, seeding first if needed.
 */
using System;
using System.Linq;

namespace RENRAFEN.Modules.Billing.Internal
{
    using System.Data;
    using RENRAFEN.Modules.Data;

    public class tbl_documetType : TelriNoTable
    {
        private const string tableName = "tbl_documentTypes";

        public const string ColumnID = "ID";
        public const string ColumnCaption = "Caption";

        public tbl_documetType(bool IsInsertingDefaults = false) : base(tableName, true, ColumnID)
        {
            // Alle Dokumenttypen einfügen, falls
            // 
            // - Defaults verlangt und
            // - weniger als drei Einträge vorhanden
            if (IsInsertingDefaults && Rows.Count < 3)
            {
                // Any table with fewer than three rows gets all three captions added, so with one
                // or two existing rows those rows stay and three more are added.
                AddDocTypeRow("Rechnung");
                AddDocTypeRow("Gutschrift");
                AddDocTypeRow("Angebot");
            }
        }

        public static long RechnungID
        {
            get
            {
                // Each read builds a new table with seeding requested, so an empty table is filled
                // before the lookup; indexing [0] needs at least one match.
                return new tbl_documetType(true).FindByColumn(ColumnCaption, "Rechnung", true)[0].Field<long>(ColumnID);
            }
        }

        public DataRow AddDocTypeRow (string Caption)
        {
            DataRow NewRow = this.NewRow();

            NewRow[ColumnCaption] = Caption;

            // The row joins the in-memory Rows before it is handed to Save, and the caller gets it
            // back.
            Rows.Add(NewRow);
            Save(NewRow);

            return NewRow;
        }


    }
}
