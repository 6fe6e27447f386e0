using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Serialization;
using RALDAVEL.Library.Modules;
using RALDAVEL.Library.Modules.DataBaseManager;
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

        [Fact]
        public void ConnectionSettings_SaveAndLoad_RoundTrip()
        {
            var file = Path.GetTempFileName() + ".tsco";
            try
            {
                new ConnectionSettings { HostName = "server", InstanceName = "SQLEXPRESS", DataBaseName = "telriNo", UserName = "sa", Password = "geheim" }.Save(file);
                var loaded = new ConnectionSettings();
                Assert.True(loaded.Load(file));
                Assert.Equal(new[] { "server", "SQLEXPRESS", "telriNo", "sa", "geheim" },
                    new[] { loaded.HostName, loaded.InstanceName, loaded.DataBaseName, loaded.UserName, loaded.Password });

                File.WriteAllText(file, "[TelriNo Connections]\r\nConnectionString=x");
                Assert.False(new ConnectionSettings().Load(file));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void DINPage_A4_IsA4_AndLandscapeSwapsSides()
        {
            var a4 = new Page.DINPage(Page.PaperRow.A, 4);
            Assert.Equal(210, a4.Width.mm, 0);
            Assert.Equal(297, a4.Height.mm, 0);
            var landscape = a4.ToLandscape();
            Assert.Equal(a4.Height.mm, landscape.Width.mm, 6);
            Assert.Equal(a4.Width.mm, landscape.Height.mm, 6);
            Assert.Equal(1189, new Page.DINPage(Page.PaperRow.A, 0).Height.mm, 0);
        }

        [Fact]
        public void DBManager_WithoutReachableDatabase_ReportsTablesMissing()
        {
            var db = new DBManager(NoDatabase);
            Assert.False(db.IsDBTableExisting("tbl_user"));
            Assert.False(db.AreAllDBTablesExisting());
        }

        [Fact]
        public async Task SyncController_PostsRowsAsWebTableRowXml()
        {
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
                table.Rows.Add(5L, "Müller & Söhne", DBNull.Value);

                var sync = new SyncController(NoDatabase, "http://127.0.0.1:" + port + "/timeweb/", "chef", "pw", "basis01");
                Assert.True(sync.Post("tbl_clients", table));
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));

                var form = new Dictionary<string, string>();
                foreach (string pair in (await received).Split('&'))
                {
                    string[] kv = pair.Split('=');
                    form[kv[0]] = Uri.UnescapeDataString(kv[1]);
                }
                Assert.Equal("chef", form["User"]);
                Assert.Equal("pw", form["Password"]);
                Assert.Equal("basis01", form["Base"]);
                Assert.Equal("tbl_clients", form["Table"]);

                var rows = (List<WebTableRow>)new XmlSerializer(typeof(List<WebTableRow>)).Deserialize(new StringReader(form["Content"]));
                Assert.Single(rows);
                Assert.Equal(5, rows[0].ID);
                Assert.Equal("Müller & Söhne", rows[0].GetValue("Caption"));
                Assert.Equal("", rows[0].GetValue("ClientIdentifier"));
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void SyncController_ReportsErrorsAndEmptyTables()
        {
            var sync = new SyncController(NoDatabase, "http://127.0.0.1:1/timeweb/", "chef", "pw", "basis01");
            Assert.False(sync.TransferUsers());
            Assert.Single(sync.Errors);

            Assert.Null(sync.Post("tbl_projects", new DataTable()));
            Assert.Single(sync.Warnings);

            var table = new DataTable();
            table.Columns.Add("ID", typeof(long));
            table.Rows.Add(1L);
            Assert.False(sync.Post("tbl_projects", table));
            Assert.Equal(2, sync.Errors.Count);
        }
    }
}
