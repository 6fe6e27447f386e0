/*
 * Reads the currency symbol to display from the database, falling back to the euro sign when no
 * currency is marked active.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RENRAFEN
{
    public static class Currency
    {
        private static DataTable getDataTable(string _queryString, string _connectionString)
        {
            using (SqlConnection _connection = new SqlConnection(_connectionString))
            {
                DataTable _table = new DataTable();
                _connection.Open();
                SqlCommand _command = new SqlCommand(_queryString, _connection);
                // CloseConnection makes closing the reader also close the connection once the
                // table has loaded.
                SqlDataReader _reader = _command.ExecuteReader(CommandBehavior.CloseConnection);
                _table.Load(_reader);
                _reader.Close();
                return _table;
            }
        }

        public static string GetSymbol()
        {
            string _symbol = "€";
            DataTable _table = getDataTable("SELECT * FROM tbl_currency WHERE IsActive = 'true';", RENRAFEN.Properties.Settings.Default.tr4lConnectionString);
            if (_table.Rows.Count > 0)
            {
                // Takes the first active row only, with all spaces removed from its symbol.
                _symbol = _table.Rows[0]["Symbol"].ToString().Replace(" ", string.Empty);
            }
            return _symbol;
        }
    }
}
