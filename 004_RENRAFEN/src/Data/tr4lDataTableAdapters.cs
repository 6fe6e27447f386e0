/*
 * Loads and saves the tr4l tables over SQL Server. TableAdapterBase builds a SELECT of the table's
 * columns, and from the write columns it builds insert, update and delete commands, all on one
 * connection created at first use. Each subclass only names its table and columns and adds its own
 * query methods. Fill and the FillBy queries load into a caller's table, which is cleared first by
 * default; GetData and the GetDataBy queries return a new table; Update sends pending row changes
 * back. The adapters built without write columns (tbl_user and the two views) get no write
 * commands.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace RENRAFEN.tr4lDataTableAdapters
{
    /// <summary>
    /// Table adapter in the Visual Studio shape: one <see cref="SqlDataAdapter"/> whose SelectCommand is swapped per
    /// query, on the connection string of the settings. Tables with write columns get insert (with the new identity
    /// read back), update and delete commands keyed on ID.
    /// </summary>
    public abstract class TableAdapterBase<TTable> : Component where TTable : DataTable, new()
    {
        /// <summary>
        /// The table name and column names are joined into the SQL text as they are; only query
        /// values go through parameters.
        /// </summary>
        private readonly string tableName;
        /// <summary>
        /// The columns that insert and update write, in this order. ID is not among them because
        /// the database assigns it.
        /// </summary>
        private readonly string[] writeColumns;
        /// <summary>
        /// The adapter and the connection are both created on first use and reused by every command
        /// of this adapter; Dispose releases them.
        /// </summary>
        private SqlDataAdapter _adapter;
        private SqlConnection _connection;

        /// <summary>The SELECT of all columns every query starts with; queries add their WHERE and ORDER BY.</summary>
        protected readonly string SelectSql;

        /// <summary>
        /// Example for tbl_categoryTableAdapter: base("tbl_category", "ID, Caption", "Caption")
        /// gives SelectSql "SELECT ID, Caption FROM tbl_category" and writeColumns ["Caption"].
        /// </summary>
        protected TableAdapterBase(string tableName, string selectColumns, params string[] writeColumns)
        {
            this.tableName = tableName;
            this.writeColumns = writeColumns;
            SelectSql = "SELECT " + selectColumns + " FROM " + tableName;
            // With ClearBeforeFill set, FillBy empties the table first, so a refill replaces its
            // rows. Without it, Fill would merge the loaded rows into the existing ones by primary
            // key.
            ClearBeforeFill = true;
        }

        public bool ClearBeforeFill { get; set; }

        internal SqlConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    // The connection string is read from the settings only once, on first use. A
                    // later change to the setting does not reach an adapter that already holds its
                    // connection.
                    _connection = new SqlConnection(global::RENRAFEN.Properties.Settings.Default.tr4lConnectionString);
                }
                return _connection;
            }
        }

        public SqlDataAdapter Adapter
        {
            get
            {
                if (_adapter == null) { InitAdapter(); }
                return _adapter;
            }
        }

        private void InitAdapter()
        {
            _adapter = new SqlDataAdapter();
            // Without write columns the adapter has no insert, update or delete command, so Update
            // on it succeeds only when no row has pending changes.
            if (writeColumns.Length == 0) { return; }

            string columns = string.Join(", ", writeColumns);
            string values = "@" + string.Join(", @", writeColumns);
            string sets = string.Join(", ", Array.ConvertAll(writeColumns, c => c + " = @" + c));

            // The trailing SELECT returns the saved row. Under the command's default
            // UpdatedRowSource, the adapter copies that result into the DataRow, which replaces a
            // new row's negative ID with the identity the database assigned.
            _adapter.InsertCommand = WriteCommand("INSERT INTO " + tableName + " (" + columns + ") VALUES (" + values + "); "
                + SelectSql + " WHERE ID = SCOPE_IDENTITY()");
            _adapter.UpdateCommand = WriteCommand("UPDATE " + tableName + " SET " + sets + " WHERE ID = @Original_ID; "
                + SelectSql + " WHERE ID = @Original_ID");
            _adapter.DeleteCommand = WriteCommand("DELETE FROM " + tableName + " WHERE ID = @Original_ID");
        }

        private SqlCommand WriteCommand(string sql)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            foreach (string c in writeColumns)
            {
                // SourceColumn makes the adapter take each parameter's value from that column of
                // the row being saved.
                if (sql.Contains("@" + c)) { cmd.Parameters.Add(new SqlParameter { ParameterName = "@" + c, SourceColumn = c }); }
            }
            if (sql.Contains("@Original_ID"))
            {
                // Using the Original version means the WHERE clause targets the ID the row had
                // when it was loaded or last accepted, even if ID was changed since then.
                cmd.Parameters.Add(new SqlParameter { ParameterName = "@Original_ID", SourceColumn = "ID", SourceVersion = DataRowVersion.Original });
            }
            return cmd;
        }

        /// <summary>A command on the adapter's connection; parameters are given as name, value pairs (null is sent as NULL).</summary>
        protected SqlCommand Command(string sql, params object[] parameters)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            // Example: Command(sql, "@ID", 5L) adds @ID = 5. An odd number of arguments throws
            // IndexOutOfRangeException. AddWithValue takes the SQL type from the value's .NET
            // type, and an empty nullable arrives here as null and is sent as DBNull.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        protected int FillBy(TTable dataTable, string sql, params object[] parameters)
        {
            // Replacing SelectCommand means the adapter keeps the last query it ran. Fill opens
            // and closes the connection itself if it is closed, and it returns the number of rows
            // added or refreshed.
            Adapter.SelectCommand = Command(sql, parameters);
            if (ClearBeforeFill) { dataTable.Clear(); }
            return Adapter.Fill(dataTable);
        }

        protected TTable GetDataBy(string sql, params object[] parameters)
        {
            Adapter.SelectCommand = Command(sql, parameters);
            // The result is always a new table, so ClearBeforeFill does not apply here. Columns
            // that the query returns beyond the table's own columns are added to it, because the
            // adapter's MissingSchemaAction defaults to Add.
            TTable dataTable = new TTable();
            Adapter.Fill(dataTable);
            return dataTable;
        }

        /// <summary>
        /// This method is virtual so that the view adapters can add their ORDER BY.
        /// </summary>
        public virtual int Fill(TTable dataTable) { return FillBy(dataTable, SelectSql); }

        public virtual TTable GetData() { return GetDataBy(SelectSql); }

        /// <summary>
        /// Each Added, Modified and Deleted row goes through the matching command, and the return
        /// value counts the rows written. Each row that is saved successfully has its changes
        /// accepted.
        /// </summary>
        public int Update(TTable dataTable) { return Adapter.Update(dataTable); }

        public int Update(DataRow dataRow) { return Adapter.Update(new[] { dataRow }); }

        public int Update(DataRow[] dataRows) { return Adapter.Update(dataRows); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_adapter != null) { _adapter.Dispose(); }
                if (_connection != null) { _connection.Dispose(); }
            }
            base.Dispose(disposing);
        }
    }

    public class tbl_timerecordsTableAdapter : TableAdapterBase<tr4lData.tbl_timerecordsDataTable>
    {
        public tbl_timerecordsTableAdapter() : base("tbl_timerecords",
            "ID, Project_ID, User_ID, StartTime, EndTime, Comment, TravelCosts, TravelDisctance, Status_ID",
            "Project_ID", "User_ID", "StartTime", "EndTime", "Comment", "TravelCosts", "TravelDisctance", "Status_ID") { }

        /// <summary>
        /// Unlike Update, this writes straight to the database and puts no row into any DataTable.
        /// For example, an EndTime of null is sent as NULL, which gives an open record.
        /// </summary>
        public int Insert(long Project_ID, long User_ID, DateTime StartTime, DateTime? EndTime, string Comment, decimal? TravelCosts, double? TravelDisctance, long? Status_ID)
        {
            SqlCommand cmd = Command("INSERT INTO tbl_timerecords (Project_ID, User_ID, StartTime, EndTime, Comment, TravelCosts, TravelDisctance, Status_ID) "
                + "VALUES (@Project_ID, @User_ID, @StartTime, @EndTime, @Comment, @TravelCosts, @TravelDisctance, @Status_ID)",
                "@Project_ID", Project_ID, "@User_ID", User_ID, "@StartTime", StartTime, "@EndTime", EndTime, "@Comment", Comment,
                "@TravelCosts", TravelCosts, "@TravelDisctance", TravelDisctance, "@Status_ID", Status_ID);
            // ExecuteNonQuery needs an open connection, unlike Fill, so it is opened here. The
            // finally block closes it even when the insert throws.
            try
            {
                cmd.Connection.Open();
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>The user's open record (EndTime NULL); there is at most one.</summary>
        public tr4lData.tbl_timerecordsDataTable GetDataByFillByUnfinishedRecords(long User_ID)
        {
            return GetDataBy(SelectSql + " WHERE User_ID = @User_ID AND EndTime IS NULL", "@User_ID", User_ID);
        }

        public int FillByEndTimeBetweenAndUser(tr4lData.tbl_timerecordsDataTable dataTable, DateTime From, DateTime To, long User_ID)
        {
            // BETWEEN includes both ends, so a record ending exactly at To is loaded. A record
            // whose EndTime is NULL never matches.
            return FillBy(dataTable, SelectSql + " WHERE EndTime BETWEEN @From AND @To AND User_ID = @User_ID ORDER BY StartTime",
                "@From", From, "@To", To, "@User_ID", User_ID);
        }

        /// <summary>As <see cref="FillByEndTimeBetweenAndUser"/>, plus the open record with the given ID.</summary>
        public int FillByEndTimeBetweenUserAndUnfinished(tr4lData.tbl_timerecordsDataTable dataTable, long User_ID, DateTime From, DateTime To, long ID)
        {
            // Example: with ID = 42, the user's open record 42 is included even though its NULL
            // EndTime fails the BETWEEN test.
            return FillBy(dataTable, SelectSql + " WHERE User_ID = @User_ID AND (EndTime BETWEEN @From AND @To OR (ID = @ID AND EndTime IS NULL)) ORDER BY StartTime",
                "@User_ID", User_ID, "@From", From, "@To", To, "@ID", ID);
        }

        public int FillByUserAndStartTimeBetween(tr4lData.tbl_timerecordsDataTable dataTable, DateTime From, DateTime To, long User_ID)
        {
            return FillBy(dataTable, SelectSql + " WHERE User_ID = @User_ID AND StartTime BETWEEN @From AND @To ORDER BY StartTime",
                "@User_ID", User_ID, "@From", From, "@To", To);
        }

        /// <summary>The user's finished records of the range, with the client's Color and the project's caption (ProjectCaption).</summary>
        public tr4lData.tbl_timerecordsDataTable GetDataByEndTimeBetweenAndUserWithColorAndProject(DateTime From, DateTime To, long User_ID)
        {
            // Color and ProjectCaption are not columns of tbl_timerecordsDataTable. The Fill in
            // GetDataBy adds them to the returned table, where they are read with the string
            // indexer.
            return GetDataBy("SELECT tr.ID, tr.Project_ID, tr.User_ID, tr.StartTime, tr.EndTime, tr.Comment, tr.TravelCosts, tr.TravelDisctance, tr.Status_ID, "
                + "c.Color, p.Caption AS ProjectCaption FROM tbl_timerecords tr INNER JOIN tbl_projects p ON p.ID = tr.Project_ID "
                + "INNER JOIN tbl_clients c ON c.ID = p.Client_ID WHERE tr.EndTime BETWEEN @From AND @To AND tr.User_ID = @User_ID ORDER BY tr.StartTime",
                "@From", From, "@To", To, "@User_ID", User_ID);
        }

        public tr4lData.tbl_timerecordsDataTable GetDataByProject(long Project_ID)
        {
            return GetDataBy(SelectSql + " WHERE Project_ID = @Project_ID ORDER BY StartTime", "@Project_ID", Project_ID);
        }

        /// <summary>Finished records of the project that are on no bill yet.</summary>
        public tr4lData.tbl_timerecordsDataTable GetDataByProjectAndEndTimeNotNullAndNotFactured(long Project_ID)
        {
            // The NOT IN leaves out every record whose ID appears as a Record_ID in
            // tbl_recordTable.
            return GetDataBy(SelectSql + " WHERE Project_ID = @Project_ID AND EndTime IS NOT NULL AND ID NOT IN (SELECT Record_ID FROM tbl_recordTable) ORDER BY StartTime",
                "@Project_ID", Project_ID);
        }

        public tr4lData.tbl_timerecordsDataTable GetDataByProjectUser(long User_ID, long Project_ID)
        {
            return GetDataBy(SelectSql + " WHERE User_ID = @User_ID AND Project_ID = @Project_ID ORDER BY StartTime",
                "@User_ID", User_ID, "@Project_ID", Project_ID);
        }

        public tr4lData.tbl_timerecordsDataTable GetDataByUserWithoutBillingRecords(long User_ID)
        {
            // Same exclusion as above, but over all of the user's records, including open ones.
            return GetDataBy(SelectSql + " WHERE User_ID = @User_ID AND ID NOT IN (SELECT Record_ID FROM tbl_recordTable) ORDER BY StartTime",
                "@User_ID", User_ID);
        }
    }

    public class tbl_projectsTableAdapter : TableAdapterBase<tr4lData.tbl_projectsDataTable>
    {
        public tbl_projectsTableAdapter() : base("tbl_projects", "ID, Client_ID, Category_ID, Reference, Caption, Description",
            "Client_ID", "Category_ID", "Reference", "Caption", "Description") { }

        public tr4lData.tbl_projectsDataTable GetDataByID(long ID)
        {
            return GetDataBy(SelectSql + " WHERE ID = @ID", "@ID", ID);
        }

        /// <summary>One row whose Caption is the caption of the project's client.</summary>
        public tr4lData.tbl_projectsDataTable GetClientNameByProjectID(long ID)
        {
            // Only ID and Caption come back, and Caption holds the client's caption. The other
            // columns stay DBNull, so reading Reference on such a row throws
            // StrongTypingException.
            return GetDataBy("SELECT p.ID, c.Caption FROM tbl_projects p INNER JOIN tbl_clients c ON c.ID = p.Client_ID WHERE p.ID = @ID", "@ID", ID);
        }
    }

    public class tbl_clientsTableAdapter : TableAdapterBase<tr4lData.tbl_clientsDataTable>
    {
        public tbl_clientsTableAdapter() : base("tbl_clients",
            "ID, Caption, ClientIdentifier, Name1, Name2, Name3, AdditionalAddressInformation, Adress, ZIP_Code, Location, Country, UStID, TelephoneNumber, FaxNumber, EMailAdress, Color, IsVisible",
            "Caption", "ClientIdentifier", "Name1", "Name2", "Name3", "AdditionalAddressInformation", "Adress", "ZIP_Code", "Location",
            "Country", "UStID", "TelephoneNumber", "FaxNumber", "EMailAdress", "Color", "IsVisible") { }

        public tr4lData.tbl_clientsDataTable GetDataByID(long ID)
        {
            return GetDataBy(SelectSql + " WHERE ID = @ID", "@ID", ID);
        }
    }

    public class tbl_statusTableAdapter : TableAdapterBase<tr4lData.tbl_statusDataTable>
    {
        public tbl_statusTableAdapter() : base("tbl_status", "ID, Caption, Description, IsUnchanged, IsRelevantToPayroll, IsPayrolled, IsPrinted",
            "Caption", "Description", "IsUnchanged", "IsRelevantToPayroll", "IsPayrolled", "IsPrinted") { }

        public tr4lData.tbl_statusDataTable GetDataByIsRelevantToPayrollFalse()
        {
            // In SQL, NULL = 0 is not true, so statuses whose IsRelevantToPayroll is NULL are not
            // returned.
            return GetDataBy(SelectSql + " WHERE IsRelevantToPayroll = 0 ORDER BY ID");
        }
    }

    /// <summary>Users without their password hash (Salt); read only.</summary>
    public class tbl_userTableAdapter : TableAdapterBase<tr4lData.tbl_userDataTable>
    {
        /// <summary>
        /// No write columns are given, so this adapter only reads.
        /// </summary>
        public tbl_userTableAdapter() : base("tbl_user", "ID, Caption, Title, Forename, Surname, GenderIsFemale") { }

        public tr4lData.tbl_userDataTable GetDataWithoutNULL()
        {
            // Users with a NULL Caption are left out, and the rest are sorted by Caption.
            return GetDataBy(SelectSql + " WHERE Caption IS NOT NULL ORDER BY Caption");
        }
    }

    public class tbl_categoryTableAdapter : TableAdapterBase<tr4lData.tbl_categoryDataTable>
    {
        public tbl_categoryTableAdapter() : base("tbl_category", "ID, Caption", "Caption") { }
    }

    public class tbl_user_clientsTableAdapter : TableAdapterBase<tr4lData.tbl_user_clientsDataTable>
    {
        public tbl_user_clientsTableAdapter() : base("tbl_user_clients", "ID, User_ID, Client_ID, ClientUserCaption, Color",
            "User_ID", "Client_ID", "ClientUserCaption", "Color") { }
    }

    public class tbl_user_projectsTableAdapter : TableAdapterBase<tr4lData.tbl_user_projectsDataTable>
    {
        public tbl_user_projectsTableAdapter() : base("tbl_user_projects", "ID, User_ID, Project_ID, ProjectUserCaption",
            "User_ID", "Project_ID", "ProjectUserCaption") { }
    }

    public class tbl_password_securityTableAdapter : TableAdapterBase<tr4lData.tbl_password_securityDataTable>
    {
        public tbl_password_securityTableAdapter() : base("tbl_password_security", "ID, LowerChars, UpperChars, Digits, SpecialChars, MinChars, MaxChars",
            "LowerChars", "UpperChars", "Digits", "SpecialChars", "MinChars", "MaxChars") { }
    }

    public class vw_ui_client_allTableAdapter : TableAdapterBase<tr4lData.vw_ui_client_allDataTable>
    {
        public vw_ui_client_allTableAdapter() : base("vw_ui_client_all", "ID, Caption, Color") { }

        /// <summary>
        /// FillBy keeps the ClearBeforeFill behaviour and only adds the sort by Caption.
        /// </summary>
        public override int Fill(tr4lData.vw_ui_client_allDataTable dataTable) { return FillBy(dataTable, SelectSql + " ORDER BY Caption"); }
    }

    public class vw_ui_project_allTableAdapter : TableAdapterBase<tr4lData.vw_ui_project_allDataTable>
    {
        public vw_ui_project_allTableAdapter() : base("vw_ui_project_all", "ID, Client_ID, Caption, ListCaption, Reference, Color") { }

        public override int Fill(tr4lData.vw_ui_project_allDataTable dataTable) { return FillBy(dataTable, SelectSql + " ORDER BY Caption"); }
    }
}
