/*
 * Provides XPS files of stored bills through a temp directory owned by each instance. The
 * constructor creates the directory. GetBillUri returns the URI of a file already written there at
 * once; otherwise it writes the file from tbl_bill's Data column in Async.RunAsyncWait and then
 * passes the URI, or null on failure, to the callback. The finalizer deletes the directory with
 * its files.
 */
using System;
using System.ComponentModel;
using System.Windows;

using JB.Threading;
using JB.Interfaces;
using DALVALIA.Licensing;

using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.Billing.Overview
{
    /// <summary>
    /// Helfer-Klasse zum verwalten von Temp-Dateien für Rechnungen
    /// </summary>
    public class BillListingHelper
    {
        /// <summary>
        /// Erstellt eine neue Instanz
        /// </summary>
        public BillListingHelper()
        {
            // The folder name ends in the current file time, so each instance gets its own folder
            // under the user temp path.
            path = System.IO.Path.GetTempPath() + "tmptelrino-" + DateTime.Now.ToFileTime().ToString();

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
        }

        ~BillListingHelper()
        {
            try
            {
                // Runs during finalization; an IOException, such as one from a file still open
                // elsewhere, is swallowed and the folder is left behind.
                if (System.IO.Directory.Exists(path))
                    System.IO.Directory.Delete(path, true);
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Liefert den Pfad zu einer Rechnungsdatei
        /// </summary>
        private string GetBillPath(long BillID)
        {
            // This must build the same name that CreateTempBillFile writes, so that the existence
            // check in GetBillUri finds the written file.
            return path + @"\" + BillID.ToString() + ".xps";
        }

        /// <summary>
        /// Liefert den URI zu einer Rechnungsdatei
        /// </summary>
        private Uri GetBillUri(long BillID)
        {
            return new Uri("file:///" + path + "/" + BillID.ToString() + ".xps");
        }

        /// <summary>
        /// Prüft, ob eine Datei für eine Rechnung erstellt wurde. Wenn nicht, wird diese erstellt.
        /// </summary>
        /// <param name="BillID">Rechnung-ID</param>
        /// <param name="path">Zielverzeichnis</param>
        private static bool CreateTempBillFile(long BillID, string path)
        {
            // Fetches only the ID and Data columns of the requested bill; zero or several matching
            // rows count as failure.
            TelriNoTable dta = new TelriNoTable("DummyTable", string.Format("SELECT ID, Data FROM tbl_bill WHERE ID = {0}", BillID), false, "ID");

            if (dta.Rows.Count != 1)
                return false;

            byte[] Container;
            try
            {
                // Data holds the bytes serialized as a string; any failure while deserializing or
                // writing returns false and throws nothing.
                Container = Xml.SerializeFromString<byte[]>(dta.Rows[0]["Data"].ToString());
                System.IO.FileStream fs = System.IO.File.OpenWrite(path + @"\" + BillID.ToString() + ".xps");
                System.IO.BinaryWriter br = new System.IO.BinaryWriter(fs);

                br.Write(Container);
                br.Flush();
                br.Close();
                fs.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Liefert den Uri zu einer Rechnungsdatei
        /// </summary>
        /// <param name="BillID">Rechnung-ID</param>
        /// <param name="CallBack">Callback-Funktion oder Lambda-Ausdruck der/das aufgerufen wird wenn der Uri zur Verfügung steht</param>
        /// <param name="AsyncTarget">Übergeordnetes Fenster für AsyncDialog-Abfrage.</param>
        public void GetBillUri(long BillID, BillHandler CallBack, IRunAsync AsyncTarget = null)
        {
            // A file written by an earlier call of this instance is reused, and the callback then
            // runs at once on the caller's thread.
            if (System.IO.File.Exists(GetBillPath(BillID)))
            {
                CallBack(GetBillUri(BillID));
                return;
            }
            Async.RunAsyncWait(
                (sender, e) =>
                {
                    AsyncArgs args = e.Argument as AsyncArgs;

                    // BillID and the callback travel in the argument object and are copied into
                    // the result, where the completion lambda reads them.
                    e.Result = new AsyncResults(args)
                    {
                        WasSuccessfull = CreateTempBillFile(BillID, path)
                    };
                },
                (ss, ee) =>
                {
                    AsyncResults results = ee.Result as AsyncResults;
                    // A failed creation passes a null URI, so callbacks must handle null.
                    results.Callback(results.WasSuccessfull ? GetBillUri(results.BillID) : null);
                },
                new AsyncArgs()
                {
                    BillID = BillID,
                    Callback = CallBack
                },
                "Bitte warten Sie...",
                "... während die Rechnungsdaten geladen werden.",
                AsyncTarget,
                false);
        }

        /// <summary>
        /// Set once in the constructor; the path and URI builders and the finalizer all depend on
        /// it.
        /// </summary>
        private string path;

        protected class AsyncArgs
        {
            public long BillID { get; set; }
            public BillHandler Callback { get; set; }
        }

        /// <summary>
        /// Takes BillID and Callback from the arguments so that the completion step has them next
        /// to the success flag.
        /// </summary>
        protected class AsyncResults : AsyncArgs
        {
            public AsyncResults(AsyncArgs Args)
            {
                BillID = Args.BillID;
                Callback = Args.Callback;
            }
            public bool WasSuccessfull { get; set; }
        }

        public delegate void BillHandler(Uri Uri);
    }
}
