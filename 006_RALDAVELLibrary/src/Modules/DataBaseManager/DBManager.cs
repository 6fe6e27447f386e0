using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace RALDAVEL.Library.Modules.DataBaseManager
{
    /// <summary>
    /// Checks and creates the tables and views of the telriNo database from the schema script
    /// TelriNoSchema.sql, which is embedded in this assembly.
    /// </summary>
    public class DBManager
    {
        private const string SchemaResource = "RALDAVEL.Library.Modules.DataBaseManager.TelriNoSchema.sql";

        private string ConnectionString;

        public DBManager(string _ConnectionString)
        {
            ConnectionString = _ConnectionString;
        }

        /// <summary>
        /// The schema script as embedded in the assembly.
        /// </summary>
        private static string GetSchemaScript()
        {
            using (Stream stream = typeof(DBManager).Assembly.GetManifestResourceStream(SchemaResource))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Names of every table and view the script creates.
        /// </summary>
        private static List<string> GetSchemaObjectNames()
        {
            List<string> names = new List<string>();
            foreach (Match m in Regex.Matches(GetSchemaScript(), @"^CREATE\s+(?:TABLE|VIEW)\s+dbo\.(\w+)", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                names.Add(m.Groups[1].Value);
            return names;
        }

        /// <summary>
        /// True when a table or view of that name exists; false also when the database cannot be
        /// read.
        /// </summary>
        public bool IsDBTableExisting(string _TableName)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TableName", conn);
                    cmd.Parameters.AddWithValue("@TableName", _TableName);
                    conn.Open();
                    return (int)cmd.ExecuteScalar() > 0;
                }
            }
            catch (SqlException)
            {
                return false;
            }
        }

        public bool AreAllDBTablesExisting()
        {
            foreach (string name in GetSchemaObjectNames())
            {
                if (!IsDBTableExisting(name))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the schema script: creates the missing tables, (re)creates the views and inserts
        /// the default rows into empty tables. Existing data stays.
        /// </summary>
        public void CreateDBTables()
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                foreach (string batch in Regex.Split(GetSchemaScript(), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(Regex.Replace(batch, @"^\s*--.*$", "", RegexOptions.Multiline)))
                        continue;
                    new SqlCommand(batch, conn).ExecuteNonQuery();
                }
            }
        }
    }
}
