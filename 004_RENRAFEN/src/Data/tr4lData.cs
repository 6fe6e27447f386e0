/*
 * Holds the tr4l tables in memory as one DataSet of eleven strongly typed tables. Each table is a
 * TypedTable subclass that declares its columns as name/type pairs, and each one overrides
 * NewRowFromBuilder so that the rows it creates are its matching TypedRow subclass. Row properties
 * read through Get<T> and write through the string indexer. The constructor creates every table
 * once and keeps it in a read-only property, so code reaches rows as
 * data.tbl_projects.FindByID(id) rather than by table name. Only tbl_timerecords raises typed row
 * events, and the two view tables have no typed row properties at all.
 */
using System;
using System.Data;

namespace RENRAFEN
{
    /// <summary>
    /// Typed DataSet of the tr4l database (Visual Studio shape, written by hand): only the tables, columns and
    /// members the program uses. The adapters that fill and save it are in <see cref="tr4lDataTableAdapters"/>.
    /// </summary>
    public partial class tr4lData : DataSet
    {
        /// <summary>
        /// Each table is added to Tables and also kept in its property, so the property and Tables
        /// by name are the same object. Adding a second table with a name already in the set would
        /// throw DuplicateNameException; the names used here are all distinct.
        /// </summary>
        public tr4lData()
        {
            // DataSetName is the root element name used when the set is written as XML.
            DataSetName = "tr4lData";
            Tables.Add(tbl_timerecords = new tbl_timerecordsDataTable());
            Tables.Add(tbl_projects = new tbl_projectsDataTable());
            Tables.Add(tbl_clients = new tbl_clientsDataTable());
            Tables.Add(tbl_status = new tbl_statusDataTable());
            Tables.Add(tbl_user = new tbl_userDataTable());
            Tables.Add(tbl_category = new tbl_categoryDataTable());
            Tables.Add(tbl_user_clients = new tbl_user_clientsDataTable());
            Tables.Add(tbl_user_projects = new tbl_user_projectsDataTable());
            Tables.Add(tbl_password_security = new tbl_password_securityDataTable());
            Tables.Add(vw_ui_client_all = new vw_ui_client_allDataTable());
            Tables.Add(vw_ui_project_all = new vw_ui_project_allDataTable());
        }

        /// <summary>
        /// The setters are private and only the constructor assigns them, so each property stays on
        /// the table held in Tables for the life of the set.
        /// </summary>
        public tbl_timerecordsDataTable tbl_timerecords { get; private set; }
        public tbl_projectsDataTable tbl_projects { get; private set; }
        public tbl_clientsDataTable tbl_clients { get; private set; }
        public tbl_statusDataTable tbl_status { get; private set; }
        public tbl_userDataTable tbl_user { get; private set; }
        public tbl_categoryDataTable tbl_category { get; private set; }
        public tbl_user_clientsDataTable tbl_user_clients { get; private set; }
        public tbl_user_projectsDataTable tbl_user_projects { get; private set; }
        public tbl_password_securityDataTable tbl_password_security { get; private set; }
        public vw_ui_client_allDataTable vw_ui_client_all { get; private set; }
        public vw_ui_project_allDataTable vw_ui_project_all { get; private set; }

        #region Bases
        /// <summary>
        /// A typed table: columns given by name and type; "ID" (bigint identity) is the primary key and new rows
        /// get negative IDs until the database assigns theirs.
        /// </summary>
        public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            /// <summary>
            /// Example: base("tbl_category", "ID", typeof(long), "Caption", typeof(string)) loops
            /// with i = 0 and i = 2 and adds ID as long, then Caption as string. That order is also
            /// the positional order that ItemArray uses.
            /// </summary>
            protected TypedTable(string tableName, params object[] columns)
            {
                TableName = tableName;
                // The columns array must alternate name and Type and have an even length. An odd
                // count makes columns[i + 1] run past the end and throw IndexOutOfRangeException,
                // and an element of the wrong type throws InvalidCastException.
                for (int i = 0; i < columns.Length; i += 2)
                {
                    Columns.Add((string)columns[i], (Type)columns[i + 1]);
                }
                // Every table must declare a column named ID. Otherwise Columns["ID"] returns null
                // and the next line throws NullReferenceException.
                DataColumn id = Columns["ID"];
                id.AutoIncrement = true;
                // A seed and step of -1 give new rows -1, -2, -3 and so on. The adapter's insert
                // command later replaces the value with the ID the database assigns.
                id.AutoIncrementSeed = -1;
                id.AutoIncrementStep = -1;
                id.AllowDBNull = false;
                // FindByID searches through this primary key. Adding a second row with the same ID
                // throws ConstraintException while constraints are enforced.
                PrimaryKey = new[] { id };
            }

            /// <summary>
            /// Count and the indexer let callers treat the table as a list of typed rows: table[0]
            /// casts Rows[0] to TRow, and an index outside 0 to Count - 1 throws from Rows.
            /// </summary>
            public int Count { get { return Rows.Count; } }

            public TRow this[int index] { get { return (TRow)Rows[index]; } }

            /// <summary>
            /// Rows.Find searches by the primary key and returns null when no row has the ID, so
            /// callers must check the result before using it.
            /// </summary>
            public TRow FindByID(long ID) { return (TRow)Rows.Find(ID); }

            /// <summary>
            /// Tells DataTable which row type it holds; this matches the type that each subclass's
            /// NewRowFromBuilder creates.
            /// </summary>
            protected override Type GetRowType() { return typeof(TRow); }

            /// <summary>
            /// Adds the row and returns the same instance, so a caller can build, add and return a
            /// row in one statement, as Addtbl_clientsRow does.
            /// </summary>
            protected TRow AddRow(TRow row) { Rows.Add(row); return row; }
        }

        /// <summary>
        /// A typed row: reading a column that holds DBNull throws <see cref="StrongTypingException"/>, as generated rows do.
        /// </summary>
        public abstract class TypedRow : DataRow
        {
            /// <summary>
            /// Only their own table builds these rows. Each subclass constructor is internal and is
            /// called from that table's NewRowFromBuilder with the builder that NewRow supplies.
            /// </summary>
            protected TypedRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// The cast is an unbox, so T must be exactly the column's declared type. TravelCosts
            /// is declared decimal and read with Get&lt;decimal&gt;; Get&lt;double&gt; on that
            /// column would throw InvalidCastException. If a column type changes in a table
            /// constructor, the matching row property must change with it.
            /// </summary>
            protected T Get<T>(string column)
            {
                object value = this[column];
                // A row fresh from NewRow holds DBNull in every column except ID. Reading any
                // other typed property before it is assigned therefore throws.
                if (value == DBNull.Value)
                {
                    throw new StrongTypingException("The value for column '" + column + "' in table '" + Table.TableName + "' is DBNull.", null);
                }
                return (T)value;
            }
        }
        #endregion

        #region tbl_timerecords
        /// <summary>
        /// Only tbl_timerecords has typed change events. The other tables raise only the untyped
        /// RowChanged and RowDeleted events of DataTable.
        /// </summary>
        public delegate void tbl_timerecordsRowChangeEventHandler(object sender, tbl_timerecordsRowChangeEvent e);

        /// <summary>
        /// Carries the changed row already cast to tbl_timerecordsRow, together with the
        /// DataRowAction (Add, Change, Delete and so on) of the underlying event.
        /// </summary>
        public class tbl_timerecordsRowChangeEvent : EventArgs
        {
            public tbl_timerecordsRowChangeEvent(tbl_timerecordsRow row, DataRowAction action) { Row = row; Action = action; }
            public tbl_timerecordsRow Row { get; private set; }
            public DataRowAction Action { get; private set; }
        }

        public class tbl_timerecordsDataTable : TypedTable<tbl_timerecordsRow>
        {
            /// <summary>
            /// These names and types must match the properties of tbl_timerecordsRow. The names
            /// also match the SELECT list and write columns of tbl_timerecordsTableAdapter, because
            /// Fill and Update map values by column name.
            /// </summary>
            public tbl_timerecordsDataTable() : base("tbl_timerecords",
                "ID", typeof(long), "Project_ID", typeof(long), "User_ID", typeof(long), "StartTime", typeof(DateTime),
                "EndTime", typeof(DateTime), "Comment", typeof(string), "TravelCosts", typeof(decimal),
                "TravelDisctance", typeof(double), "Status_ID", typeof(long)) { }

            /// <summary>
            /// tbl_timerecordsRowChanged follows every RowChanged, which includes adds, commits and
            /// rollbacks, not only edits. tbl_timerecordsRowDeleted follows RowDeleted, once the
            /// row has been deleted.
            /// </summary>
            public event tbl_timerecordsRowChangeEventHandler tbl_timerecordsRowChanged;
            public event tbl_timerecordsRowChangeEventHandler tbl_timerecordsRowDeleted;

            /// <summary>
            /// The new row already has its negative ID and DBNull everywhere else. It joins the
            /// table only through Addtbl_timerecordsRow.
            /// </summary>
            public tbl_timerecordsRow Newtbl_timerecordsRow() { return (tbl_timerecordsRow)NewRow(); }
            public void Addtbl_timerecordsRow(tbl_timerecordsRow row) { Rows.Add(row); }
            /// <summary>
            /// NewRow calls this override, which is why the casts in Newtbl_timerecordsRow and in
            /// TypedTable's indexer succeed.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_timerecordsRow(builder); }

            /// <summary>
            /// The base call comes first, so untyped RowChanged handlers run before the typed
            /// event. The cast holds because this table only ever creates tbl_timerecordsRow.
            /// </summary>
            protected override void OnRowChanged(DataRowChangeEventArgs e)
            {
                base.OnRowChanged(e);
                if (tbl_timerecordsRowChanged != null) tbl_timerecordsRowChanged(this, new tbl_timerecordsRowChangeEvent((tbl_timerecordsRow)e.Row, e.Action));
            }

            /// <summary>
            /// By the time this runs, the row has been deleted, so handlers of the typed event can
            /// no longer read its current values through the typed properties.
            /// </summary>
            protected override void OnRowDeleted(DataRowChangeEventArgs e)
            {
                base.OnRowDeleted(e);
                if (tbl_timerecordsRowDeleted != null) tbl_timerecordsRowDeleted(this, new tbl_timerecordsRowChangeEvent((tbl_timerecordsRow)e.Row, e.Action));
            }
        }

        public class tbl_timerecordsRow : TypedRow
        {
            internal tbl_timerecordsRow(DataRowBuilder rb) : base(rb) { }
            /// <summary>
            /// Setting ID on a row that is already in the table changes its primary key, so the new
            /// value must not equal another row's ID.
            /// </summary>
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public long Project_ID { get { return Get<long>("Project_ID"); } set { this["Project_ID"] = value; } }
            public long User_ID { get { return Get<long>("User_ID"); } set { this["User_ID"] = value; } }
            public DateTime StartTime { get { return Get<DateTime>("StartTime"); } set { this["StartTime"] = value; } }
            public DateTime EndTime { get { return Get<DateTime>("EndTime"); } set { this["EndTime"] = value; } }
            public string Comment { get { return Get<string>("Comment"); } set { this["Comment"] = value; } }
            public decimal TravelCosts { get { return Get<decimal>("TravelCosts"); } set { this["TravelCosts"] = value; } }
            public double TravelDisctance { get { return Get<double>("TravelDisctance"); } set { this["TravelDisctance"] = value; } }
            public long Status_ID { get { return Get<long>("Status_ID"); } set { this["Status_ID"] = value; } }
        }
        #endregion

        #region tbl_projects
        /// <summary>
        /// Like tbl_timerecords but without typed events. A project is added by calling
        /// Newtbl_projectsRow, setting its properties, then calling Addtbl_projectsRow.
        /// </summary>
        public class tbl_projectsDataTable : TypedTable<tbl_projectsRow>
        {
            public tbl_projectsDataTable() : base("tbl_projects",
                "ID", typeof(long), "Client_ID", typeof(long), "Category_ID", typeof(long), "Reference", typeof(string),
                "Caption", typeof(string), "Description", typeof(string)) { }

            public tbl_projectsRow Newtbl_projectsRow() { return (tbl_projectsRow)NewRow(); }
            public void Addtbl_projectsRow(tbl_projectsRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_projectsRow(builder); }
        }

        /// <summary>
        /// Client_ID matches tbl_clients.ID, as the join in
        /// tbl_projectsTableAdapter.GetClientNameByProjectID shows. No DataRelation or foreign key
        /// constraint is declared, so the set does not check that the client row exists.
        /// </summary>
        public class tbl_projectsRow : TypedRow
        {
            internal tbl_projectsRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public long Client_ID { get { return Get<long>("Client_ID"); } set { this["Client_ID"] = value; } }
            public long Category_ID { get { return Get<long>("Category_ID"); } set { this["Category_ID"] = value; } }
            public string Reference { get { return Get<string>("Reference"); } set { this["Reference"] = value; } }
            public string Caption { get { return Get<string>("Caption"); } set { this["Caption"] = value; } }
            public string Description { get { return Get<string>("Description"); } set { this["Description"] = value; } }
        }
        #endregion

        #region tbl_clients
        /// <summary>
        /// The table declares seventeen columns, but its row class exposes only five of them as
        /// properties. The address and contact columns are read and written through the string
        /// indexer.
        /// </summary>
        public class tbl_clientsDataTable : TypedTable<tbl_clientsRow>
        {
            public tbl_clientsDataTable() : base("tbl_clients",
                "ID", typeof(long), "Caption", typeof(string), "ClientIdentifier", typeof(string), "Name1", typeof(string),
                "Name2", typeof(string), "Name3", typeof(string), "AdditionalAddressInformation", typeof(string),
                "Adress", typeof(string), "ZIP_Code", typeof(string), "Location", typeof(string), "Country", typeof(string),
                "UStID", typeof(string), "TelephoneNumber", typeof(string), "FaxNumber", typeof(string),
                "EMailAdress", typeof(string), "Color", typeof(string), "IsVisible", typeof(bool)) { }

            /// <summary>
            /// The parameters follow the constructor's column order after ID. The row is added
            /// before it is returned, so the caller receives a row that is already in the table.
            /// </summary>
            public tbl_clientsRow Addtbl_clientsRow(string Caption, string ClientIdentifier, string Name1, string Name2, string Name3,
                string AdditionalAddressInformation, string Adress, string ZIP_Code, string Location, string Country, string UStID,
                string TelephoneNumber, string FaxNumber, string EMailAdress, string Color, bool IsVisible)
            {
                tbl_clientsRow row = (tbl_clientsRow)NewRow();
                // ItemArray is positional, so this array must list the values in exactly the
                // constructor's column order. The null in position 0 leaves ID at its
                // auto-increment value, and any other null argument leaves that column DBNull, so
                // for example a null Caption makes row.Caption throw later.
                row.ItemArray = new object[] { null, Caption, ClientIdentifier, Name1, Name2, Name3, AdditionalAddressInformation, Adress,
                    ZIP_Code, Location, Country, UStID, TelephoneNumber, FaxNumber, EMailAdress, Color, IsVisible };
                return AddRow(row);
            }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_clientsRow(builder); }
        }

        /// <summary>
        /// IsClientIdentifierNull is the only null test offered. For other columns, IsNull with the
        /// column name tells whether reading the property will throw.
        /// </summary>
        public class tbl_clientsRow : TypedRow
        {
            internal tbl_clientsRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public string Caption { get { return Get<string>("Caption"); } set { this["Caption"] = value; } }
            public string ClientIdentifier { get { return Get<string>("ClientIdentifier"); } set { this["ClientIdentifier"] = value; } }
            public string Color { get { return Get<string>("Color"); } set { this["Color"] = value; } }
            public bool IsVisible { get { return Get<bool>("IsVisible"); } set { this["IsVisible"] = value; } }
            public bool IsClientIdentifierNull() { return IsNull("ClientIdentifier"); }
        }
        #endregion

        #region tbl_status
        public class tbl_statusDataTable : TypedTable<tbl_statusRow>
        {
            public tbl_statusDataTable() : base("tbl_status",
                "ID", typeof(long), "Caption", typeof(string), "Description", typeof(string), "IsUnchanged", typeof(bool),
                "IsRelevantToPayroll", typeof(bool), "IsPayrolled", typeof(bool), "IsPrinted", typeof(bool)) { }

            public tbl_statusRow Newtbl_statusRow() { return (tbl_statusRow)NewRow(); }
            public void Addtbl_statusRow(tbl_statusRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_statusRow(builder); }
        }

        /// <summary>
        /// The four flags are read as bool. A flag set to DBNull by the methods below makes its
        /// property throw until a value is written again.
        /// </summary>
        public class tbl_statusRow : TypedRow
        {
            internal tbl_statusRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public string Caption { get { return Get<string>("Caption"); } set { this["Caption"] = value; } }
            public string Description { get { return Get<string>("Description"); } set { this["Description"] = value; } }
            public bool IsUnchanged { get { return Get<bool>("IsUnchanged"); } set { this["IsUnchanged"] = value; } }
            public bool IsRelevantToPayroll { get { return Get<bool>("IsRelevantToPayroll"); } set { this["IsRelevantToPayroll"] = value; } }
            public bool IsPayrolled { get { return Get<bool>("IsPayrolled"); } set { this["IsPayrolled"] = value; } }
            public bool IsPrinted { get { return Get<bool>("IsPrinted"); } set { this["IsPrinted"] = value; } }
            /// <summary>
            /// These write DBNull straight through the indexer. There are no matching IsXNull
            /// methods, so IsNull("IsUnchanged") and the like is the test before reading.
            /// </summary>
            public void SetIsUnchangedNull() { this["IsUnchanged"] = DBNull.Value; }
            public void SetIsRelevantToPayrollNull() { this["IsRelevantToPayroll"] = DBNull.Value; }
            public void SetIsPayrolledNull() { this["IsPayrolled"] = DBNull.Value; }
            public void SetIsPrintedNull() { this["IsPrinted"] = DBNull.Value; }
        }
        #endregion

        #region tbl_user
        /// <summary>
        /// Has no New or Add helpers; its rows come from tbl_userTableAdapter, whose select list
        /// holds these same six columns.
        /// </summary>
        public class tbl_userDataTable : TypedTable<tbl_userRow>
        {
            public tbl_userDataTable() : base("tbl_user",
                "ID", typeof(long), "Caption", typeof(string), "Title", typeof(string), "Forename", typeof(string),
                "Surname", typeof(string), "GenderIsFemale", typeof(bool)) { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_userRow(builder); }
        }

        public class tbl_userRow : TypedRow
        {
            internal tbl_userRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public string Caption { get { return Get<string>("Caption"); } set { this["Caption"] = value; } }
            public string Title { get { return Get<string>("Title"); } set { this["Title"] = value; } }
            public string Forename { get { return Get<string>("Forename"); } set { this["Forename"] = value; } }
            public string Surname { get { return Get<string>("Surname"); } set { this["Surname"] = value; } }
            public bool GenderIsFemale { get { return Get<bool>("GenderIsFemale"); } set { this["GenderIsFemale"] = value; } }
        }
        #endregion

        #region tbl_category
        /// <summary>
        /// The smallest table: just the ID key and a Caption.
        /// </summary>
        public class tbl_categoryDataTable : TypedTable<tbl_categoryRow>
        {
            public tbl_categoryDataTable() : base("tbl_category", "ID", typeof(long), "Caption", typeof(string)) { }

            public tbl_categoryRow Newtbl_categoryRow() { return (tbl_categoryRow)NewRow(); }
            public void Addtbl_categoryRow(tbl_categoryRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_categoryRow(builder); }
        }

        public class tbl_categoryRow : TypedRow
        {
            internal tbl_categoryRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public string Caption { get { return Get<string>("Caption"); } set { this["Caption"] = value; } }
        }
        #endregion

        #region tbl_user_clients
        /// <summary>
        /// Each row links a User_ID to a Client_ID and carries a ClientUserCaption and a Color for
        /// that pair.
        /// </summary>
        public class tbl_user_clientsDataTable : TypedTable<tbl_user_clientsRow>
        {
            public tbl_user_clientsDataTable() : base("tbl_user_clients",
                "ID", typeof(long), "User_ID", typeof(long), "Client_ID", typeof(long), "ClientUserCaption", typeof(string),
                "Color", typeof(string)) { }

            public tbl_user_clientsRow Newtbl_user_clientsRow() { return (tbl_user_clientsRow)NewRow(); }
            public void Addtbl_user_clientsRow(tbl_user_clientsRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_user_clientsRow(builder); }
        }

        public class tbl_user_clientsRow : TypedRow
        {
            internal tbl_user_clientsRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public long User_ID { get { return Get<long>("User_ID"); } set { this["User_ID"] = value; } }
            public long Client_ID { get { return Get<long>("Client_ID"); } set { this["Client_ID"] = value; } }
            public string ClientUserCaption { get { return Get<string>("ClientUserCaption"); } set { this["ClientUserCaption"] = value; } }
            public string Color { get { return Get<string>("Color"); } set { this["Color"] = value; } }
        }
        #endregion

        #region tbl_user_projects
        /// <summary>
        /// Each row links a User_ID to a Project_ID and carries a ProjectUserCaption for that pair.
        /// </summary>
        public class tbl_user_projectsDataTable : TypedTable<tbl_user_projectsRow>
        {
            public tbl_user_projectsDataTable() : base("tbl_user_projects",
                "ID", typeof(long), "User_ID", typeof(long), "Project_ID", typeof(long), "ProjectUserCaption", typeof(string)) { }

            public tbl_user_projectsRow Newtbl_user_projectsRow() { return (tbl_user_projectsRow)NewRow(); }
            public void Addtbl_user_projectsRow(tbl_user_projectsRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_user_projectsRow(builder); }
        }

        public class tbl_user_projectsRow : TypedRow
        {
            internal tbl_user_projectsRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public long User_ID { get { return Get<long>("User_ID"); } set { this["User_ID"] = value; } }
            public long Project_ID { get { return Get<long>("Project_ID"); } set { this["Project_ID"] = value; } }
            public string ProjectUserCaption { get { return Get<string>("ProjectUserCaption"); } set { this["ProjectUserCaption"] = value; } }
        }
        #endregion

        #region tbl_password_security
        /// <summary>
        /// Has no New or Add helpers. Rows arrive through tbl_password_securityTableAdapter's Fill
        /// or GetData, and changed rows go back through its Update.
        /// </summary>
        public class tbl_password_securityDataTable : TypedTable<tbl_password_securityRow>
        {
            public tbl_password_securityDataTable() : base("tbl_password_security",
                "ID", typeof(long), "LowerChars", typeof(int), "UpperChars", typeof(int), "Digits", typeof(int),
                "SpecialChars", typeof(int), "MinChars", typeof(int), "MaxChars", typeof(int)) { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tbl_password_securityRow(builder); }
        }

        public class tbl_password_securityRow : TypedRow
        {
            internal tbl_password_securityRow(DataRowBuilder rb) : base(rb) { }
            public long ID { get { return Get<long>("ID"); } set { this["ID"] = value; } }
            public int LowerChars { get { return Get<int>("LowerChars"); } set { this["LowerChars"] = value; } }
            public int UpperChars { get { return Get<int>("UpperChars"); } set { this["UpperChars"] = value; } }
            public int Digits { get { return Get<int>("Digits"); } set { this["Digits"] = value; } }
            public int SpecialChars { get { return Get<int>("SpecialChars"); } set { this["SpecialChars"] = value; } }
            public int MinChars { get { return Get<int>("MinChars"); } set { this["MinChars"] = value; } }
            public int MaxChars { get { return Get<int>("MaxChars"); } set { this["MaxChars"] = value; } }
        }
        #endregion

        #region vw_ui_client_all / vw_ui_project_all (read only)
        /// <summary>
        /// The view tables still get the ID primary key and the negative auto-increment from
        /// TypedTable, so FindByID works on them. Their rows have no typed properties, so values
        /// are read with the string indexer, for example row["Caption"].
        /// </summary>
        public class vw_ui_client_allDataTable : TypedTable<vw_ui_client_allRow>
        {
            public vw_ui_client_allDataTable() : base("vw_ui_client_all", "ID", typeof(long), "Caption", typeof(string), "Color", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new vw_ui_client_allRow(builder); }
        }

        public class vw_ui_client_allRow : TypedRow
        {
            internal vw_ui_client_allRow(DataRowBuilder rb) : base(rb) { }
        }

        /// <summary>
        /// Holds ListCaption and Reference next to Caption, with Client_ID and the Color of the
        /// row.
        /// </summary>
        public class vw_ui_project_allDataTable : TypedTable<vw_ui_project_allRow>
        {
            public vw_ui_project_allDataTable() : base("vw_ui_project_all",
                "ID", typeof(long), "Client_ID", typeof(long), "Caption", typeof(string), "ListCaption", typeof(string),
                "Reference", typeof(string), "Color", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new vw_ui_project_allRow(builder); }
        }

        public class vw_ui_project_allRow : TypedRow
        {
            internal vw_ui_project_allRow(DataRowBuilder rb) : base(rb) { }
        }
        #endregion
    }
}
