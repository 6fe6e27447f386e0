/*
 * Tests three library parts without SQL Server or a real web service. PrintWrapper is built
 * without its constructor: `Wrapper` puts test tables into its private fields by reflection, and
 * the test feeds it records and checks the rounded minute totals. DBManager and SyncController get
 * a connection string to a port where nothing listens. A one-shot HttpListener receives
 * SyncController's post so the test can decode the form fields and the XML rows inside it. The
 * last test counts the errors and warnings that failed or empty transfers leave behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using RALDAVEL.Library.Modules;
using RALDAVEL.Library.Modules.DataBaseManager;
using RALDAVEL.Library.Modules.PrintingApi.ClientReport;
using RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing.Print;
using RALDAVEL.Library.Modules.TimeWebSync;
using RALDAVEL.Library.Modules.Web;
using Xunit;

namespace telriNo.Tests
{
    public class TR4LLibraryTests
    {
        // Nothing listens on port 1 of the loopback address, so every database call fails at once.
        const string NoDatabase = "Data Source=127.0.0.1,1;Initial Catalog=telriNo;User ID=x;Password=y;Connect Timeout=2";

        /// <summary>
        /// Builds an in-memory table from a spec such as "ID:Int64,Caption:String". Each type name
        /// gets "System." in front, so only types from the System namespace can be named. Rows are
        /// added by position and must follow the column order.
        /// </summary>
        static DataTable Table(string columns, params object[][] rows)
        {
            var t = new DataTable();
            foreach (string c in columns.Split(','))
            {
                string[] nt = c.Split(':');
                t.Columns.Add(nt[0], Type.GetType("System." + nt[1]));
            }
            foreach (var r in rows) t.Rows.Add(r);
            return t;
        }

        /// <summary>
        /// Writes a private instance field declared on PrintWrapper. If the name matches no field,
        /// GetField gives null and the test fails with an exception instead of leaving the field
        /// unset.
        /// </summary>
        static void SetField(object o, string name, object value)
        {
            typeof(PrintWrapper).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        /// <summary>
        /// No SQL Server here: the wrapper is set up as its constructor does it, but with the contracts table
        /// (ContractsRated's SELECT columns) filled by the test instead of by the database.
        /// </summary>
        static PrintWrapper Wrapper(DataTable clients, DataTable projects, DataTable users, DataTable contracts)
        {
            // The object is created without running the ContractsRated constructor, which would
            // read from the database. The next line then runs the parameterless DataTable
            // constructor on that same instance so its column and row collections exist before
            // Merge copies in the test's contracts.
            var contractsRated = (ContractsRated)FormatterServices.GetUninitializedObject(typeof(ContractsRated));
            typeof(DataTable).GetConstructor(Type.EmptyTypes).Invoke(contractsRated, null);
            contractsRated.Merge(contracts);
            // Only the six fields set below are filled; every other field of the wrapper keeps its
            // default value.
            var w = (PrintWrapper)FormatterServices.GetUninitializedObject(typeof(PrintWrapper));
            SetField(w, "ClientTable", clients);
            SetField(w, "ProjectTable", projects);
            SetField(w, "UserTable", users);
            SetField(w, "ContractsRatedTable", contractsRated);
            SetField(w, "PrintData", new List<PrintWrapper.PrintClient>());
            SetField(w, "DateString", "Bericht: gesamter Zeitraum");
            return w;
        }

        [Fact]
        public void PrintWrapper_SumsRoundedMinutesPerUserProjectAndClient_SameOnSecondCall()
        {
            var clients = Table("ID:Int64,Caption:String,ClientIdentifier:String", new object[] { 1L, "Kunde A", "K1" });
            var projects = Table("ID:Int64,Client_ID:Int64,Caption:String,Reference:String,Description:String",
                new object[] { 10L, 1L, "Beratung", "A-10", DBNull.Value }, new object[] { 11L, 1L, "Wartung", "", DBNull.Value });
            var users = Table("ID:Int64,GenderIsFemale:Boolean,Title:String,Forename:String,Surname:String",
                new object[] { 100L, false, DBNull.Value, "Max", "Muster" }, new object[] { 101L, true, "Dr.", "Erika", "Muster" });
            // Project 10 is billed in steps of 15 minutes; the client contract of 60 minutes ended before the records.
            var contracts = Table("cID:Int64,cClient_ID:Int64,cProject_ID:Int64,cRounding:Int32,cValidFrom:DateTime,cValidTo:DateTime,Rating:Int32",
                new object[] { 1L, 1L, 10L, 15, DBNull.Value, DBNull.Value, 110 },
                new object[] { 2L, 1L, DBNull.Value, 60, DBNull.Value, new DateTime(2020, 1, 1), 10 });
            var records = Table("ID:Int64,Project_ID:Int64,User_ID:Int64,StartTime:DateTime,EndTime:DateTime");
            var day = new DateTime(2024, 6, 3, 10, 0, 0);
            records.Rows.Add(1L, 10L, 100L, day, day.AddMinutes(20));                          // 20 -> 30
            records.Rows.Add(2L, 10L, 100L, day.AddHours(1), day.AddHours(1).AddSeconds(65));  // 2 -> 15
            records.Rows.Add(3L, 10L, 101L, day, day.AddMinutes(30));                          // 30
            records.Rows.Add(4L, 11L, 100L, day, day.AddMinutes(31));                          // no contract: 31

            var wrapper = Wrapper(clients, projects, users, contracts);
            foreach (DataRow r in records.Rows) wrapper.AddRecord(r);

            // The first result is discarded on purpose: the second call must return the same
            // totals, not doubled sums or a second client.
            wrapper.GetPrintData();
            var client = Assert.Single(wrapper.GetPrintData());
            Assert.Equal("Kunde A", client.Caption);
            Assert.Equal("K1", client.ClientNumber);
            // User 100 on project 10 gets 30 + 15 = 45 from the two rounded records; user 101 gets
            // 30.
            Assert.Equal(new[] { 45, 30 }, client.Projects[0].Users.ConvertAll(u => u.Minutes));
            // The salutation depends on GenderIsFemale. The title appears only for the user whose
            // Title is not DBNull.
            Assert.Equal(new[] { "Herr Max Muster", "Frau Dr. Erika Muster" }, client.Projects[0].Users.ConvertAll(u => u.Caption));
            Assert.Equal(75, client.Projects[0].Minutes);
            // Project 11 has no contract of its own, and the client contract ended in 2020, before
            // these 2024 records. So its 31 minutes stay unrounded, and the client total is 75 +
            // 31 = 106.
            Assert.Equal(31, client.Projects[1].Minutes);
            Assert.Equal(106, client.Minutes);
        }

        [Fact]
        public void DBManager_WithoutReachableDatabase_ReportsTablesMissing()
        {
            // An unreachable server must make these checks return false rather than throw.
            var db = new DBManager(NoDatabase);
            Assert.False(db.IsDBTableExisting("tbl_user"));
            Assert.False(db.AreAllDBTablesExisting());
        }

        [Fact]
        public async Task SyncController_PostsRowsAsWebTableRowXml()
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped at once so
            // HttpListener can take that port number.
            int port;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/timeweb/");
            listener.Start();
            try
            {
                // Serves exactly one request on a background thread and returns its raw body,
                // answering 200 so Post sees success.
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                    return body;
                });

                var table = new DataTable("tbl_clients");
                table.Columns.Add("ID", typeof(long));
                table.Columns.Add("Caption", typeof(string));
                table.Columns.Add("ClientIdentifier", typeof(string));
                // The ampersand and umlauts check that the value survives both form encoding and
                // XML. The null identifier checks how DBNull is sent.
                table.Rows.Add(5L, "Müller & Söhne", DBNull.Value);
                table.Rows.Add(DBNull.Value, "Neu", "K2");

                var sync = new SyncController(NoDatabase, "http://127.0.0.1:" + port + "/timeweb/", "chef", "pw", "basis01");
                Assert.True(sync.Post("tbl_clients", table));
                // The 10 second delay keeps the test from hanging if no request arrives;
                // Assert.Same fails unless the request came first.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));

                var form = new Dictionary<string, string>();
                // The body is read as form-urlencoded data: pairs split on '&' and '=', with each
                // value unescaped.
                foreach (string pair in (await received).Split('&'))
                {
                    string[] kv = pair.Split('=');
                    form[kv[0]] = Uri.UnescapeDataString(kv[1]);
                }
                Assert.Equal("chef", form["User"]);
                Assert.Equal("pw", form["Password"]);
                Assert.Equal("basis01", form["Base"]);
                Assert.Equal("tbl_clients", form["Table"]);

                // The Content field holds a serialized List of WebTableRow.
                var rows = (List<WebTableRow>)new XmlSerializer(typeof(List<WebTableRow>)).Deserialize(new StringReader(form["Content"]));
                Assert.Equal(2, rows.Count);
                Assert.Equal(5, rows[0].ID);
                Assert.Equal("Müller & Söhne", rows[0].GetValue("Caption"));
                // A DBNull cell arrives as an empty string, and below, a DBNull ID arrives as -1.
                Assert.Equal("", rows[0].GetValue("ClientIdentifier"));
                Assert.Equal(-1, rows[1].ID);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void SyncController_ReportsErrorsAndEmptyTables()
        {
            // Both the database and the web address point to unreachable ports, so TransferUsers
            // fails and records exactly one error.
            var sync = new SyncController(NoDatabase, "http://127.0.0.1:1/timeweb/", "chef", "pw", "basis01");
            Assert.False(sync.TransferUsers());
            Assert.Single(sync.Errors);

            // A table without rows or columns gives null rather than false and adds a warning
            // instead of an error.
            Assert.Null(sync.Post("tbl_projects", new DataTable()));
            Assert.Single(sync.Warnings);

            var table = new DataTable();
            table.Columns.Add("ID", typeof(long));
            table.Rows.Add(1L);
            // A table with one row does get sent, and the failed connection adds the second error.
            Assert.False(sync.Post("tbl_projects", table));
            Assert.Equal(2, sync.Errors.Count);
        }
    }
}
