/*
 * Tests the shared library against real local resources: command-line parsing, the update checker
 * against an HttpListener on a free loopback port, and an Excel export read back by the import.
 * The update test serves an XML feed and an installer body from a background thread. It checks and
 * downloads through Update's completion events, which each helper waits for for up to ten seconds.
 * It then repeats a failing check with a counting SynchronizationContext installed on the test
 * thread, to see how the completion is delivered. FreePort and the CheckUpdate overloads are the
 * shared helpers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JB.IO;
using JB.Modules.CommandLine;
using Xunit;

namespace telriNo.Tests
{
    public class JBLibraryTests
    {
        /// <summary>
        /// Keys are expected to match with or without the leading slash and regardless of case, so
        /// "/V" is found as "v". The word after a switch is its value.
        /// </summary>
        [Fact]
        public void Arguments_SwitchWithOrWithoutSlash_ValueIsNextWord()
        {
            // The line 004 hands to the updater: /url /p /e /v plus "/yes /skipselfupdate".
            var args = new Arguments(new[] { "/url", "https://updates.example/client/xml.php", "/p", "telriNo", "/V", "1.2.3.4", "/yes", "/skipselfupdate" });
            Assert.True(args.IsSet("url"));
            Assert.True(args.IsSet("/url"));
            Assert.True(args.IsSet("v"));
            Assert.Equal("https://updates.example/client/xml.php", args["url"]);
            Assert.Equal("1.2.3.4", args["/v"]);
            Assert.True(args.IsSet("skipselfupdate"));
            // The last switch has no word after it, so it is set with an empty value rather than
            // missing.
            Assert.Equal("", args["skipselfupdate"]);
            // "/e" never appears in the arguments, so it is not set.
            Assert.False(args.IsSet("e"));
            // A word taken as a switch's value never becomes a key of its own.
            Assert.False(args.IsSet("telriNo"));
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused loopback port. The listener
        /// is stopped at once, so the caller can bind the port, or rely on nothing listening there.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// For callers that only need the result and not the Update instance.
        /// </summary>
        static JB.Modules.Update.Update.UpdateCheckCompletedEventArgs CheckUpdate(string url, Version current)
        {
            JB.Modules.Update.Update update;
            return CheckUpdate(url, current, out update);
        }

        /// <summary>
        /// Subscribes before calling Check, so a completion raised quickly on another thread is not
        /// missed. The wait fails the test after ten seconds without a completion. Setting the
        /// event after storing result makes result visible to this thread once Wait returns.
        /// </summary>
        static JB.Modules.Update.Update.UpdateCheckCompletedEventArgs CheckUpdate(string url, Version current, out JB.Modules.Update.Update update)
        {
            update = new JB.Modules.Update.Update("telriNo", "Client", new Uri(url), current, 60);
            JB.Modules.Update.Update.UpdateCheckCompletedEventArgs result = null;
            var done = new ManualResetEventSlim();
            update.UpdateCheckCompleted += (s, e) => { result = e; done.Set(); };
            update.Check();
            Assert.True(done.Wait(10000));
            return result;
        }

        [Fact]
        public void Update_CheckComparesFeedWithCurrentVersion_DownloadsNewer()
        {
            const string feed =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Updates>" +
                "<Update><ProductName>telriNo</ProductName><Edition>Server</Edition><Version>9.0</Version>" +
                "<ReleaseDate>2026-12-01</ReleaseDate><DownloadUrl>http://127.0.0.1/server.msi</DownloadUrl></Update>" +
                "<Update><ProductName>telriNo</ProductName><Edition>Client</Edition><Version>2.1.0.0</Version>" +
                "<ReleaseDate>2026-11-30</ReleaseDate><DownloadUrl>{0}telriNo-2.1.msi</DownloadUrl></Update>" +
                "<Update><ProductName>telriNo</ProductName><Edition>Client</Edition><Version>2.0.0.0</Version>" +
                "<ReleaseDate>2026-10-01</ReleaseDate><DownloadUrl>http://127.0.0.1/telriNo-2.0.msi</DownloadUrl></Update>" +
                "</Updates>";
            // HttpListener prefixes must end with "/", and the same string is the check URL and
            // the base of the download URL.
            string url = "http://127.0.0.1:" + FreePort() + "/client/";
            byte[] installer = new byte[100000];
            // A fixed seed gives a repeatable 100000-byte body, which is compared byte for byte
            // after the download.
            new Random(1).NextBytes(installer);
            var http = new HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            var serving = new Thread(() =>
            {
                try
                {
                    // GetContext throws once http.Stop is called, which is the only way this loop
                    // ends. Being a background thread, it cannot keep the test process alive.
                    while (true)
                    {
                        var ctx = http.GetContext();
                        // A path ending in ".msi" gets the installer bytes. Any other request gets
                        // the feed, with its placeholder filled in.
                        byte[] body = ctx.Request.Url.AbsolutePath.EndsWith(".msi") ? installer : Encoding.UTF8.GetBytes(string.Format(feed, url));
                        ctx.Response.ContentType = "text/xml";
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { } // listener stopped
            }) { IsBackground = true };
            serving.Start();
            try
            {
                JB.Modules.Update.Update update;
                // Current 1.5 is lower than the feed's newest Client version 2.1, so an update is
                // expected.
                var newer = CheckUpdate(url, new Version(1, 5), out update);
                Assert.Null(newer.Error);
                Assert.True(newer.IsUpdateAvailable);
                Assert.Equal(new Version(2, 1, 0, 0), newer.UpdateInfo.Version);
                Assert.Equal("telriNo", newer.UpdateInfo.ProductName);
                Assert.Equal(new DateTime(2026, 11, 30), newer.UpdateInfo.ReleaseDate);
                // The download URL is expected with the placeholder already replaced by the
                // listener prefix.
                Assert.Equal(new Uri(url + "telriNo-2.1.msi"), newer.UpdateInfo.DownloadUrl);

                System.ComponentModel.AsyncCompletedEventArgs downloaded = null;
                var done = new ManualResetEventSlim();
                // Subscribed before Download for the same reason as in the check helper.
                update.UpdateDownloadCompleted += (s, e) => { downloaded = e; done.Set(); };
                update.Download();
                Assert.True(done.Wait(10000));
                Assert.Null(downloaded.Error);
                // The file is expected in UpdateDownloadStoragePath, named after the last segment
                // of the download URL.
                Assert.Equal(Path.Combine(update.UpdateDownloadStoragePath, "telriNo-2.1.msi"), update.DownloadedFileName);
                Assert.Equal(installer, System.IO.File.ReadAllBytes(update.DownloadedFileName));
                // Removes the download folder and the installer in it.
                Directory.Delete(update.UpdateDownloadStoragePath, true);

                // Equal versions must not count as an update, so only a strictly newer version is
                // offered.
                var same = CheckUpdate(url, new Version(2, 1, 0, 0));
                Assert.Null(same.Error);
                Assert.False(same.IsUpdateAvailable);
            }
            finally
            {
                // Stopping the listener also ends the serving thread's loop.
                http.Stop();
            }

            // The result comes through the context of the thread that created the Update (the UI thread in the programs).
            var uiContext = new PostCountingContext();
            // Installed before CheckUpdate constructs the Update, so the Update is created while
            // this context is current.
            SynchronizationContext.SetSynchronizationContext(uiContext);
            JB.Modules.Update.Update.UpdateCheckCompletedEventArgs unreachable;
            // A fresh free port has no listener, so the check fails with an error. The finally
            // clears the context, so later code on this thread does not use it.
            try { unreachable = CheckUpdate("http://127.0.0.1:" + FreePort() + "/client/", new Version(1, 5)); }
            finally { SynchronizationContext.SetSynchronizationContext(null); }
            Assert.NotNull(unreachable.Error);
            Assert.False(unreachable.IsUpdateAvailable);
            // Exactly one Post is expected: the completion goes once through the captured context.
            // Base Post queues the callback to the thread pool, so it still runs while this thread
            // is blocked in done.Wait.
            Assert.Equal(1, uiContext.Posts);
        }

        class PostCountingContext : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback d, object state)
            {
                // Post can be called from a worker thread, so the count is incremented atomically.
                Interlocked.Increment(ref Posts);
                base.Post(d, state);
            }
        }

        [Fact]
        public void Excel_StatisticsExportReadsBackByTheImport()
        {
            // As StatisticsWizard exports (sheet name with the time, which holds ':') and ExcelImport reads.
            var table = new System.Data.DataTable("Statistik 14.12.2026 01:43:13");
            table.Columns.Add("Resort", typeof(string));
            table.Columns.Add("Stunden", typeof(decimal));
            table.Columns.Add("Datum", typeof(DateTime));
            table.Rows.Add("Vertrieb", 12.5m, new DateTime(2026, 12, 1));
            // A null decimal is expected to come back as an empty cell.
            table.Rows.Add("Entwicklung", DBNull.Value, new DateTime(2026, 12, 2));
            // A unique temp name, so runs never share a file. The finally deletes it.
            string path = Path.Combine(Path.GetTempPath(), "jbxlsx-" + Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                JB.External.File.Writer.Excel.DataTableToXLSXWithType(table, path, table.TableName, true);
                var read = JB.Data.Excel.ExcelToDataTable(path, 0);
                // Three rows come back: the column names as the first row, then the two data rows.
                Assert.Equal(3, read.Rows.Count);
                Assert.Equal("Resort", read.Rows[0][0]);
                Assert.Equal("Vertrieb", read.Rows[1][0]);
                // Numbers come back as strings and are parsed with the invariant culture, so the
                // check does not depend on the machine's decimal separator.
                Assert.Equal(12.5, double.Parse((string)read.Rows[1][1], System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal("Entwicklung", read.Rows[2][0]);
                Assert.True(read.Rows[2].IsNull(1));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
