/*
 * Deletes a project or a client together with its dependent data, each behind a permission check.
 * DeleteProject removes the project's time records (asking first unless told not to), then its
 * user-project links, contracts, extension rows and finally the project row. DeleteClient refuses
 * while bills exist for the client and asks before removing projects. It then deletes each project
 * through DeleteProject without asking, followed by contracts, user-client links and the client
 * row. Dependent rows are always deleted before the row they refer to.
 */
using System;
using System.Windows;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Data;
using System.Data;

namespace RENRAFEN.Modules
{
    public class EraseManager
    {
        public static bool DeleteProject(long ProjectID, bool DeleteWithoutAsking = false)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied(new String[] { "AllowDeleteClient", "AllowDeleteProject" }))
                return false;

            /* Zuerst die Timerecords löschen */
            var Adapter = new tr4lDataTableAdapters.tbl_timerecordsTableAdapter();
            var Table = Adapter.GetDataByProject(ProjectID);
            // A project without time records skips the prompt entirely.
            if (Table.Count > 0)
            {
                // Answering No returns false before anything has been deleted.
                if (DeleteWithoutAsking || MessageBox.Show("Es liegen noch " + Table.Count +
                    " Aufzeichnungen zu dem Projekt vor, möchten Sie trotzdem löschen?",
                    "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.Yes)
                {
                    foreach (tr4lData.tbl_timerecordsRow item in Table.Rows)
                    {
                        item.Delete();
                    }
                    // Update writes all the marked deletions in a single call.
                    Adapter.Update(Table);
                }
                else
                    return false;
            }

            //Plugin Daten löschen: tbl_user_projects
            TelriNoTable table =
                new TelriNoTable("tbl_user_projects", true, "ID");
            System.Data.DataRow[] prow =
                table.FindByColumn<long>("Project_ID", ProjectID);

            foreach (System.Data.DataRow row in prow)
            {
                row.Delete();
            }

            // Save receives the same rows that were marked as deleted. It is still called when the
            // array is empty.
            table.Save(prow);

            // Verträge löschen.
            var datarows = new Contracts().FindByColumn<long>("Project_ID", ProjectID);

            // Each contract is removed through its own Delete method.
            foreach (var dr in datarows)
                new Contract(dr).Delete();
            
            // Die Projekterweiterung löschen.
            var extensionTable = new TelriNoTable("tbl_projectsExtension", true, "ID");

            System.Data.DataRow[] ext
                = extensionTable.FindByColumn<long>("Project_ID", ProjectID);
            if (ext != null)
            {
                // Die Zeile löschen.
                foreach (System.Data.DataRow r in ext)
                {
                    r.Delete();
                }
                extensionTable.Save(ext);
            }

            // Das Projekt selbst löschen.
            TelriNoTable ptable =
           new TelriNoTable("tbl_projects", true, "ID");
            // The result is true only when the project row exists. If it is missing, the dependent
            // rows above have already been removed, yet false is returned.
            System.Data.DataRow zeile = ptable.FindByID(ProjectID);
            if (zeile != null)
            {
                // Die Zeile löschen.

                zeile.Delete();
                ptable.Save(zeile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// This function deletes an client entirely.
        /// </summary>
        /// <param name="ClientID"></param>
        /// <returns></returns>
        public static bool DeleteClient(long ClientID)
        {
            // DeleteProject also accepts AllowDeleteClient, so its own check passes for every
            // project deleted below.
            if (!UserSecurity.HasAccessOrShoutDenied("AllowDeleteClient"))
                return false;


            // Zuerst prüfen ob es Rechnungen für diesen Client gibt, wenn ja: Feature abbruch!
            TelriNoTable table = new TelriNoTable("tbl_bill", true, "ID");
            System.Data.DataRow[] prow = table.FindByColumn<long>("Client_ID", ClientID);

            // Any bill for the client stops the whole operation before anything is deleted.
            if (prow.Length > 0)
            {
                MessageBox.Show("Dieser Mandant kann nicht gelöscht werden, es liegen Rechnungen für ihn vor.\r\n" +
                    "Der Vorgang wird abgebrochen.",
                    "Löschen nicht möglich", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Jetzt alle vorliegenden Projekte auslesen

            var projects = new TelriNoTable("tbl_projects", true, "ID");
            var rows = projects.FindByColumn<long>("Client_ID", ClientID);


            // The question is asked only when projects exist. Answering No returns false with
            // nothing deleted.
            if (rows.Length > 0 &&
                    MessageBox.Show("Es sind noch Projekte in diesem Mandanten und ggf. Aufzeichnungen, die auch entfernt werden müssen.\r\n" +
                    "Dieser Vorgang kann nicht rückgängig gemacht werden.\r\n" +
                    "\r\n" +
                    "Möchten Sie mit dem Löschen trotzdem fortfahren?",
                    "Löschbestätigung", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return false;


            // Jetzt jedes Projekt löschen
            foreach (var row in rows)
            {
                // Passing true skips each project's own prompt. The return value is ignored, so
                // the loop carries on even when a project row was not found.
                DeleteProject((long)row["ID"], true);
            }

            // Verträge löschen.
            var datarows = new Contracts().FindByColumn<long>("Client_ID", ClientID);

            foreach (var dr in datarows)
                new Contract(dr).Delete();

            // Plugin Daten löschen: tbl_user_clients
            table = new TelriNoTable("tbl_user_clients", true, "ID");
            prow = table.FindByColumn<long>("Client_ID", ClientID);

            foreach (System.Data.DataRow row in prow)
            {
                row.Delete();
            }

            table.Save(prow);

            // Jetzt noch den eigentlichen Client Löschen

            table = new TelriNoTable("tbl_clients", true, "ID");

            // The result is true only when the client row itself was found and deleted.
            DataRow zeile = table.FindByID(ClientID);
            if (zeile != null)
            {
                // Die Zeile löschen.

                zeile.Delete();
                table.Save(zeile);
                return true;
            }
            return false;
        }
    }
}
