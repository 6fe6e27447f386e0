/*
 * Loads every contract with "c"-prefixed columns and a computed Rating. It then picks the best
 * contract for a client, project and date in memory through a filtered DataView.
 */
using System;
using System.Data;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport
{
    public class ContractsRated : TelriNoTable
    {
        #region " Init table "
        /// <summary>
        /// Rating adds 10 when a contract names a client and 100 when it names a project. A
        /// contract with both scores 110, project-only 100, client-only 10 and general 0.
        /// </summary>
        public ContractsRated(string _connectionString)
            : base(tableName: "ContractsRated",
                SqlSelectQuery:
                    "SELECT bam.*\r\n" +
                    "FROM\r\n" +
                    "(SELECT \r\n" +
                    "\tc.ID                  AS 'cID' ,\r\n" +
                    "\tc.Caption             AS 'cCaption' ,\r\n" +
                    "\tc.[Description]       AS 'cDescription' ,\r\n" +
                    "\tc.Client_ID           AS 'cClient_ID' ,\r\n" +
                    "\tc.Project_ID          AS 'cProject_ID' ,\r\n" +
                    "\tc.Rounding            AS 'cRounding' ,\r\n" +
                    "\tc.ValidTo             AS 'cValidTo' ,\r\n" +
                    "\tc.ValidFrom           AS 'cValidFrom' ,\r\n" +
                    "\tc.CashDiscountValue   AS 'cCashDiscountValue' ,\r\n" +
                    "\tc.CashDiscountInDays  AS 'cCashDiscountInDays' ,\r\n" +
                    "\tc.TermOfCreditInDays  AS 'cTermOfCreditInDays' ,\r\n" +
                    "\r\n" +
                    "\t(CASE WHEN (c.Client_ID IS NOT NULL) THEN 1 ELSE 0 END)*10 + \r\n" +
                    "    (CASE WHEN (c.Project_ID IS NOT NULL) THEN 1 ELSE 0 END)*100 AS 'Rating'\r\n" +
                    "FROM\r\n" +
                    "\ttbl_contract c) bam\r\n" +
                    "ORDER BY bam.Rating DESC",
                _IsSavingEnabled: false,
                _IDColumn: "ID",
                _connectionString: _connectionString) { }
        #endregion

        #region " Suchfunktionen "
        /// <summary>
        /// Returns the highest-rated contract valid on Date whose client is NULL or equals
        /// Client_ID, or null if none matches. A NULL ValidFrom or ValidTo leaves that side of the
        /// period open.
        /// </summary>
        public DataRow Find(DateTime Date, Int64 Client_ID, Int64? Project_ID = null, bool Skonto = false)
        {
            // Formatting with the invariant culture inside #...# lets the DataView filter read the
            // date the same way under any current culture.
            String filter = String.Format("({0} >= cValidFrom OR cValidFrom IS NULL) AND (cValidTo >= {0} OR cValidTo IS NULL) AND (cClient_ID IS NULL OR cClient_ID={1})",
               String.Format(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, "#{0}#", Date),
               Client_ID
             );

            // With Skonto and no project, only contracts without a project qualify. Without Skonto
            // and no project, contracts of any project can match.
            if (Skonto)
            {
                if (!Project_ID.HasValue)
                {
                    filter += "AND cProject_ID IS NULL";
                }
                else
                {
                    filter += String.Format(" AND (cProject_ID IS NULL OR cProject_ID = {0})", Project_ID.Value);
                }
            }
            else 
            { 
                if (Project_ID.HasValue)
                {
                    filter += String.Format(" AND (cProject_ID IS NULL OR cProject_ID = {0})", Project_ID.Value);
                }
            }
            


            // Sorting by Rating descending puts the most specific match first, so a 110 contract
            // wins over a 10 one.
            DataView result = new DataView(table: this, RowFilter: filter, Sort: "Rating DESC", RowState: DataViewRowState.CurrentRows);
            if (result.Count > 0)
            {
                return result[0].Row;
            }
            return null;
        }
        #endregion
    }
}
