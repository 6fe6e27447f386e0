using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace JB.Data
{
    /// <summary>
    /// A <see cref="DataTable"/> bound to one table of a SQL Server database: it is filled by its SELECT
    /// when created, and <see cref="Save()"/> writes the added, changed and deleted rows back to the
    /// database table. Rows are identified by the identity column; an inserted row gets the identity the
    /// database gave it.
    /// </summary>
    public class SqlDataTable : DataTable
    {
        private List<string> writableColumns;
        private readonly string databaseTableName;

        /// <summary>
        /// Connection string of the database.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// False for a table that is only read.
        /// </summary>
        public bool IsSavingEnabled { get; private set; }

        /// <summary>
        /// Name of the identity (primary key) column.
        /// </summary>
        public string IdentityColumnName { get; private set; }

        /// <summary>
        /// SQL type of the identity column (e.g. "BIGINT").
        /// </summary>
        public string IdentitySqlType { get; private set; }

        /// <summary>
        /// Fills the table with the given SELECT; tableName is the name of this DataTable. Rows are saved to
        /// the database table the SELECT reads from (the table after its first FROM).
        /// </summary>
        public SqlDataTable(string connectionString, string tableName, string selectQuery, bool isSavingEnabled, string identityColumnName, string identitySqlType)
            : base(tableName)
        {
            Match from = Regex.Match(selectQuery, @"\bFROM\s+([^\s,;()]+)", RegexOptions.IgnoreCase);
            databaseTableName = from.Success ? from.Groups[1].Value : tableName;
            ConnectionString = connectionString;
            IsSavingEnabled = isSavingEnabled;
            IdentityColumnName = identityColumnName;
            IdentitySqlType = identitySqlType;

            using (SqlDataAdapter adapter = new SqlDataAdapter(selectQuery, connectionString))
                adapter.Fill(this);
        }

        /// <summary>
        /// Fills the table with all rows of the database table.
        /// </summary>
        public SqlDataTable(string connectionString, string tableName, bool isSavingEnabled, string identityColumnName, string identitySqlType)
            : this(connectionString, tableName, string.Format("SELECT * FROM {0}", tableName), isSavingEnabled, identityColumnName, identitySqlType)
        {
        }

        /// <summary>
        /// True while a row was added, changed or deleted and not yet saved.
        /// </summary>
        public bool UnsavedChanges
        {
            get { return Rows.Cast<DataRow>().Any(r => r.RowState != DataRowState.Unchanged); }
        }

        /// <summary>
        /// The row with the given identity, null if there is none.
        /// </summary>
        public DataRow FindByIdentity<T>(T identity)
        {
            return FindByColumn<T>(IdentityColumnName, identity).FirstOrDefault();
        }

        /// <summary>
        /// The rows whose column holds the value (read as T).
        /// </summary>
        public DataRow[] FindByColumn<T>(string columnName, object value)
        {
            return CurrentRows().Where(r => !r.IsNull(columnName) && Equals(r.Field<T>(columnName), (T)value)).ToArray();
        }

        /// <summary>
        /// The rows whose column holds the value; with ignoreCase, text is compared regardless of case.
        /// </summary>
        public DataRow[] FindByColumn(string columnName, object value, bool ignoreCase = false)
        {
            return CurrentRows().Where(r => !r.IsNull(columnName) && IsEqual(r[columnName], value, ignoreCase)).ToArray();
        }

        /// <summary>
        /// The rows whose column holds one of the values.
        /// </summary>
        public DataRow[] FindAllByColumn<T>(string columnName, T[] values)
        {
            HashSet<T> wanted = new HashSet<T>(values);
            return CurrentRows().Where(r => !r.IsNull(columnName) && wanted.Contains(r.Field<T>(columnName))).ToArray();
        }

        /// <summary>
        /// Writes all unsaved rows to the database.
        /// </summary>
        public void Save()
        {
            Save(Rows.Cast<DataRow>().ToArray());
        }

        /// <summary>
        /// Writes the row to the database.
        /// </summary>
        public void Save(DataRow row)
        {
            Save(new[] { row });
        }

        /// <summary>
        /// Writes the rows to the database in one transaction: added rows are inserted and get their new
        /// identity, changed rows are updated and deleted rows are deleted. Saved rows are then unchanged.
        /// </summary>
        public void Save(DataRow[] rows)
        {
            if (!IsSavingEnabled)
                throw new InvalidOperationException(string.Format("Saving is not enabled for the table {0}.", TableName));

            DataRow[] changed = rows.Where(r => r.Table == this
                && (r.RowState == DataRowState.Added || r.RowState == DataRowState.Modified || r.RowState == DataRowState.Deleted)).ToArray();
            if (changed.Length == 0)
                return;

            Dictionary<DataRow, object> newIdentities = new Dictionary<DataRow, object>();
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                List<string> columns = WritableColumns(connection);
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    foreach (DataRow row in changed)
                    {
                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            if (row.RowState == DataRowState.Added)
                            {
                                // Columns without a value are left out, so the database table's defaults apply.
                                List<string> given = columns.Where(c => !row.IsNull(c)).ToList();
                                command.CommandText = given.Count == 0
                                    ? string.Format("INSERT INTO {0} DEFAULT VALUES", databaseTableName)
                                    : string.Format("INSERT INTO {0} ({1}) VALUES ({2})", databaseTableName,
                                        string.Join(", ", given.Select(c => "[" + c + "]")),
                                        string.Join(", ", given.Select((c, i) => "@p" + i)));
                                command.CommandText += string.Format("; SELECT CAST(SCOPE_IDENTITY() AS {0})", IdentitySqlType);
                                AddValues(command, row, given);
                                newIdentities[row] = command.ExecuteScalar();
                            }
                            else if (row.RowState == DataRowState.Modified)
                            {
                                if (columns.Count == 0)
                                    continue;
                                command.CommandText = string.Format("UPDATE {0} SET {1} WHERE [{2}] = @id", databaseTableName,
                                    string.Join(", ", columns.Select((c, i) => "[" + c + "] = @p" + i)), IdentityColumnName);
                                AddValues(command, row, columns);
                                command.Parameters.AddWithValue("@id", row[IdentityColumnName, DataRowVersion.Original]);
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                command.CommandText = string.Format("DELETE FROM {0} WHERE [{1}] = @id", databaseTableName, IdentityColumnName);
                                command.Parameters.AddWithValue("@id", row[IdentityColumnName, DataRowVersion.Original]);
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    transaction.Commit();
                }
            }

            foreach (DataRow row in changed)
            {
                object identity;
                if (newIdentities.TryGetValue(row, out identity))
                    row[IdentityColumnName] = Convert.ChangeType(identity, Columns[IdentityColumnName].DataType);
                row.AcceptChanges();
            }
        }

        private IEnumerable<DataRow> CurrentRows()
        {
            return Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached);
        }

        private static bool IsEqual(object cell, object value, bool ignoreCase)
        {
            if (value == null)
                return false;
            if (cell is string)
                return string.Equals((string)cell, Convert.ToString(value), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            return Equals(cell, Convert.ChangeType(value, cell.GetType()));
        }

        /// <summary>
        /// The columns of this table that the database table can be written to: not the identity,
        /// computed, timestamp or read-only columns, nor columns the database table does not have.
        /// </summary>
        private List<string> WritableColumns(SqlConnection connection)
        {
            if (writableColumns != null)
                return writableColumns;

            DataTable schema;
            using (SqlCommand command = new SqlCommand(string.Format("SELECT * FROM {0}", databaseTableName), connection))
            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                schema = reader.GetSchemaTable();

            writableColumns = schema.Rows.Cast<DataRow>()
                .Where(c => !IsTrue(c, "IsAutoIncrement") && !IsTrue(c, "IsReadOnly") && !IsTrue(c, "IsRowVersion") && !IsTrue(c, "IsHidden"))
                .Select(c => (string)c["ColumnName"])
                .Where(c => Columns.Contains(c) && !string.Equals(c, IdentityColumnName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            return writableColumns;
        }

        private static bool IsTrue(DataRow schemaRow, string field)
        {
            return schemaRow.Table.Columns.Contains(field) && schemaRow[field] is bool && (bool)schemaRow[field];
        }

        private void AddValues(SqlCommand command, DataRow row, List<string> columns)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                SqlParameter parameter = command.Parameters.AddWithValue("@p" + i, row[columns[i]] ?? DBNull.Value);
                if (Columns[columns[i]].DataType == typeof(byte[]))
                    parameter.SqlDbType = SqlDbType.VarBinary;
            }
        }
    }
}
