/*
 * Base table for the report data: it passes its arguments to SqlDataTable with a BIGINT identity
 * type. It adds lookup by long ID and a search for an unused negative ID.
 */
using System.Data.SqlClient;
using System.Data;
using JB.Data;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport
{
    public class TelriNoTable : SqlDataTable
    {
        #region " Constructor "
        public TelriNoTable(string tableName, string SqlSelectQuery, bool _IsSavingEnabled = true, string _IDColumn = "ID", string _connectionString = "")
            : base(_connectionString, tableName, SqlSelectQuery, _IsSavingEnabled, _IDColumn, "BIGINT")
        {
        }

        public TelriNoTable(string tableName = "", bool _IsSavingEnabled = true, string _IDColumn = "ID", string _connectionString = "")
            : base(_connectionString, tableName, _IsSavingEnabled, _IDColumn, "BIGINT")
        {
        }
        #endregion

        #region " FindBy "
        public DataRow FindByID(long ID)
        {
            return FindByIdentity<long>(ID);
        }
        #endregion

        #region " Methodes "
        /// <summary>
        /// Counts down from -1 and returns the first ID that FindByID does not find, so rows -1 and
        /// -2 give -3. It never returns 0 or above.
        /// </summary>
        public long GetInsertDummyID()
        {
            long DummyID = 0;
            do
            {
                DummyID--;
            }
            while (FindByID(DummyID) != null);

            return DummyID;
        }
        #endregion
    }
}
