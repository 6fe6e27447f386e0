using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;


namespace RENRAFEN.Modules.Data
{
    public class Query
    {
        /// <summary>
        /// Returns a <see cref="DataTable"/> filled with the given <paramref name="_queryString"/>. When no connection string is supplied the default tr4l property of the application settings will be used.
        /// </summary>
        /// <param name="_queryString"></param>
        /// <param name="_connectionString">When no connection string is supplied the default tr4l property of the application settings will be used.</param>
        /// <returns></returns>
        public static DataTable ToDataTable(String _queryString, String _connectionString = null)
        {
            // An empty or whitespace-only connection string falls back to the tr4l setting, so
            // callers can pass null or "" to use the default database.
            if (String.IsNullOrWhiteSpace(_connectionString))
                _connectionString = Properties.Settings.Default.tr4lConnectionString;

            using (SqlConnection Connection = new SqlConnection(_connectionString))
            {
                DataTable dt = new DataTable();
                Connection.Open();

                SqlCommand Command = new SqlCommand(_queryString, Connection);
                // CloseConnection makes closing the reader also close the connection. The
                // surrounding using disposes it again, which is harmless.
                SqlDataReader SqlReader = Command.ExecuteReader(CommandBehavior.CloseConnection);
                // Load reads the whole result set before the reader is closed. The returned table
                // is detached and stays usable after the connection is gone.
                dt.Load(SqlReader);
                SqlReader.Close();

                return dt;
            }
        }

        /// <summary>
        /// Returns the rows-affected-val. When no connection string is supplied the default tr4l property of the application settings will be used.
        /// </summary>
        /// <param name="_queryString"></param>
        /// <param name="_connectionString">When no connection string is supplied the default tr4l property of the application settings will be used.</param>
        /// <returns></returns>
        public static Int32 RunQuery(String _queryString, String _connectionString = null)
        {
            // Same fallback as ToDataTable: a blank connection string means the tr4l setting.
            if (String.IsNullOrWhiteSpace(_connectionString))
                _connectionString = Properties.Settings.Default.tr4lConnectionString;

            using (SqlConnection Connection = new SqlConnection(_connectionString))
            {
                Connection.Open();
                SqlCommand Command = new SqlCommand(_queryString, Connection);

                // The value is the rows-affected count from ExecuteNonQuery. For statements that
                // report no count, such as DDL, it is -1.
                return Command.ExecuteNonQuery();
            }
        }
    }
    /// <summary>
    /// Wrapper-class for the default arguments of a TelriNo table.
    /// </summary>
    public class TelriNoTable : JB.Data.SqlDataTable
    {
        #region Constructor(s)

        /// <summary>
        /// Constructs a new instance with user customized select query.
        /// </summary>
        /// <param name="tableName">The name of the local <see cref="DataTable"/>.</param>
        /// <param name="SqlSelectQuery"></param>
        /// <param name="_IsSavingEnabled">
        /// <para>IMPORTANT! If set to 'true', the <see cref="DataRow"/> of this <see cref="DataTable"/>
        /// can not be manually completed by the user.</para>
        /// <para>If <see cref="TelriNoTable.NewRow()"/> is called the primary value(ID) of the created row will be set to a negative value.</para>
        /// <para>If data will be stored in this instance, these entries will be stored in the database. The primary values will be ignored and the inserted primary value will be assigned to negative values. The corelations between the entries will be handled.</para>
        /// </param>
        /// <param name="_IDColumn">The name of the primary key column of the table.</param>
        public TelriNoTable(String tableName, String SqlSelectQuery, Boolean _IsSavingEnabled = true, String _IDColumn = "ID")
            : base(Properties.Settings.Default.tr4lConnectionString, tableName, SqlSelectQuery, _IsSavingEnabled, _IDColumn, "BIGINT")
        {
            // The handler is only attached when saving is enabled, so read-only tables keep
            // whatever ID the caller sets on new rows.
            if (_IsSavingEnabled)
            {
                TableNewRow += TelriNoTable_TableNewRow;
            }
        }

        /// <summary>
        /// Constructs a new instance with the default select statement.
        /// </summary>
        /// <param name="tableName">The name of the local <see cref="DataTable"/>. If not set, the table name will be extrated from the data source.</param>
        /// <param name="_IsSavingEnabled" >
        /// <para>IMPORTANT! If set to 'true', the <see cref="DataRow"/> of this <see cref="DataTable"/>
        /// can not be manually completed by the user.</para>
        /// <para>If <see cref="TelriNoTable.NewRow()"/> is called the primary value(ID) of the created row will be set to a negative value.</para>
        /// <para>If data will be stored in this instance, these entries will be stored in the database. The primary values will be ignored and the inserted primary value will be assigned to negative values. The corelations between the entries will be handled.</para>
        /// </param>
        /// <param name="_IDColumn">The name of the primary key column of the table.</param>
        public TelriNoTable(String tableName="", Boolean _IsSavingEnabled = true, String _IDColumn = "ID")
            : base(Properties.Settings.Default.tr4lConnectionString, tableName, _IsSavingEnabled, _IDColumn, "BIGINT")
        {
            if (_IsSavingEnabled)
            {
                TableNewRow += TelriNoTable_TableNewRow;
            }
        }
        #endregion

        #region Event-Handler
        void TelriNoTable_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            // Every new row gets a negative placeholder ID. This keeps it apart from stored rows,
            // whose positive IDs come from the database on Save.
            e.Row.SetField<Int64>(IdentityColumnName, GetInsertDummyID());
        }
        #endregion

        #region Public Methods
        public DataRow FindByID(Int64 ID)
        {
            return FindByIdentity<Int64>(ID);
        }

        /// <summary>
        /// Returns a new unused negative <see cref="Int64"/> number.
        /// </summary>
        /// <returns></returns>
        public Int64 GetInsertDummyID()
        {
            // Counts down from -1 until it finds an ID no row in the table uses. With rows -1 and
            // -2 present, the result is -3. Each call scans again, so the cost grows with the
            // number of negative rows.
            Int64 i = 0;

            do
            {
                // Same effect as --i: i is decremented once per pass.
                i = --i;
            } while (FindByID(i) != null);

            return i;
        }
        #endregion
    }
}
