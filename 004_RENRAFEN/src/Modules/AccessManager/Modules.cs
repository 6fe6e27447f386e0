/*
 * Keeps a fixed list of module keys, each with a caption and description, and maps rows of
 * tbl_module through the base table class. The static constructor builds the list from getModules
 * once, sorted by key, before any instance exists. Constructing with IsWritingDefaults true copies
 * the list into the table: each key is looked up by InternalName, a missing key is added as a row
 * that is saved at once, an existing row gets its caption and description overwritten, and a final
 * Save follows the loop. Rows whose InternalName is not a key are left as they are.
 */
using System.Collections.Generic;
using System.Data;

namespace RENRAFEN.Modules.AccessManager
{
    /// <summary>
    /// Class which maps the table tbl_module and allows simple .NET handling of the table
    /// </summary>
    public class Modules : RENRAFEN.Modules.Data.TelriNoTable
    {
        /// <summary>
        /// The modules available in the programm, if you want to add a module you need to add it also here
        /// </summary>
        public static System.Collections.Generic.SortedList<string, ModuleProperties> ModulesAvailable { get; internal set; }

        /// <summary>
        /// Provides the name of the table
        /// </summary>
        public const string tableName = "tbl_module";

        /// <summary>
        /// Name of the column ID
        /// </summary>
        public const string ColumnID = "ID";

        /// <summary>
        /// Name of the column Caption
        /// </summary>
        public const string ColumnCaption = "Caption";

        /// <summary>
        /// Name of the column Description
        /// </summary>
        public const string ColumnDescription = "Description";

        /// <summary>
        /// Name of the column InternalName
        /// </summary>
        public const string ColumnInternalName = "InternalName";

        /// <summary>
        /// Runs once before Modules is first used, so ModulesAvailable is already filled when an
        /// instance constructor iterates it; a duplicate key in getModules would make it throw, and
        /// Modules would then fail with a TypeInitializationException.
        /// </summary>
        static Modules()
        {
            ModulesAvailable = getModules();
        }

        /// <summary>
        /// Standard constructor
        /// </summary>
        public Modules(bool IsWritingDefaults = false)
            : base(tableName, true, ColumnID)
        {
            // With the default false the constructor does nothing beyond the base constructor.
            if (IsWritingDefaults)
            {
                // Keys come in the list's sorted order, e.g. AllowAddClient before AllowViewBills,
                // not in the order they are written in getModules, so new rows are added in that
                // sorted order.
                foreach (var Module in ModulesAvailable.Keys)
                {
                    //try find the module in the database first, if found update it, if not add it
                    var found = FindByColumn<string>(Modules.ColumnInternalName, (object)Module);
                    // A missing key becomes a new row; if several rows share one InternalName,
                    // only the first match is updated and the others are not touched.
                    if (found.Length == 0)
                        AddModulesRow(Module, ModulesAvailable[Module]);
                    else
                    {
                        // The list wins: a caption or description changed in the table is replaced
                        // by the value from getModules on every such run.
                        found[0][Modules.ColumnCaption] = ModulesAvailable[Module].Caption;
                        found[0][Modules.ColumnDescription] = ModulesAvailable[Module].Description;
                    }
                }
                // The edits in the else branch are made only on the rows in memory, and this call
                // comes after all of them; added rows were already passed to Save one by one
                // inside AddModulesRow.
                Save();
            }
        }

        /// <summary>
        /// Lets the constructor pass a list entry directly: the list key becomes InternalName, and
        /// the arguments are reordered to match the public overload.
        /// </summary>
        protected DataRow AddModulesRow(string InternalName, ModuleProperties Properties)
        {
            return AddModulesRow(Properties.Caption, Properties.Description, InternalName);
        }

        /// <summary>
        /// Fills only caption, description and internal name, leaving ID unset here; the row is
        /// added to Rows, passed to Save and returned, so callers get that same row object.
        /// </summary>
        public DataRow AddModulesRow(string Caption, string Description, string InternalName)
        {
            // create a new row
            DataRow newRowModules = NewRow();

            // set values in the new row
            newRowModules[ColumnCaption] = Caption;
            newRowModules[ColumnDescription] = Description;
            newRowModules[ColumnInternalName] = InternalName;

            // add the new row
            Rows.Add(newRowModules);
            Save(newRowModules);

            return newRowModules;
        }

        /// <summary>
        /// Caption and description stored for each key in ModulesAvailable; the internal setters
        /// let only code in the same assembly change them after construction.
        /// </summary>
        public class ModuleProperties
        {
            public ModuleProperties(string _Caption, string _Description)
            {
                Caption = _Caption;
                Description = _Description;
            }
            public string Caption { get; internal set; }
            public string Description { get; internal set; }
        }

        /// <summary>
        /// Adding a module means adding an entry here; the next construction with IsWritingDefaults
        /// true then inserts its row. Every description is an empty string, so that is what the
        /// Description column receives, and the captions are German text.
        /// </summary>
        private static SortedList<string, ModuleProperties> getModules()
        {
            return new SortedList<string, ModuleProperties>()
            {
                {"AllowViewBills", new ModuleProperties("Beleg ansehen", "")},
                {"AllowSingleBill", new ModuleProperties("Beleg erstellen (Einzeln)", "")},
                {"AllowMassBill", new ModuleProperties("Belege erstellen (Masse)", "")},
                {"AllowCancelBills", new ModuleProperties("Beleg stornieren", "")},
                {"AllowBillNumberManagement", new ModuleProperties("Belegnummernverwaltung", "")},
                {"AllowContractView", new ModuleProperties("Verträge ansehen", "")},
                {"AllowContractCreateModify", new ModuleProperties("Vertragsverwaltung", "")},
                {"AllowContractDelete", new ModuleProperties("Vertrag löschen", "")},
                {"AllowProductManagement", new ModuleProperties("Produktverwaltung", "")},
                {"AllowProductPackageManagement", new ModuleProperties("Produktpackungsgrößenverwaltung", "")},
                {"AllowVATManagement", new ModuleProperties("Steuerverwaltung", "")},
                {"AllowCurrencyManagement", new ModuleProperties("Währungsverwaltung", "")},
                {"AllowBillLayoutManagement", new ModuleProperties("Layoutverwaltung", "")},
                {"AllowSentenceManagement", new ModuleProperties("Floskelverwaltung", "")},
                {"AllowStatusManagement", new ModuleProperties("Statusverwaltung (Erfassungs Stati)", "")},
                {"AllowEditProjectStati", new ModuleProperties("Statusverwaltung (Projekt-Stati)", "")},
                {"AllowCategoryManagement", new ModuleProperties("Ressortverwaltung", "")},
                {"AllowUserManagement", new ModuleProperties("Benutzerverwaltung", "")},
                {"AllowAddClient", new ModuleProperties("Mandant anlegen", "")},
                {"AllowChangeClient", new ModuleProperties("Mandant bearbeiten", "")},
                {"AllowDeleteClient", new ModuleProperties("Mandanten (& Projekte) löschen", "")},
                {"AllowArchieveClient", new ModuleProperties("Mandant archivieren", "")},
                {"AllowAddProject", new ModuleProperties("Projekt anlegen", "")},
                {"AllowChangeProject", new ModuleProperties("Projekt bearbeiten", "")},
                {"AllowMoveProject", new ModuleProperties("Projekt zu anderem Mandant verschieben", "")},
                {"AllowDeleteProject", new ModuleProperties("Projekte löschen", "")},
                {"AllowTimeRecordDelete", new ModuleProperties("Zeiterfassung löschen (alle)", "")},
                {"AllowOpenStatistics", new ModuleProperties("Statistik (intern) öffnen", "")},
                {"AllowChangeSecurity", new ModuleProperties("Passworteinstellungen öffnen", "")},
                {"AllowEditAllUsersTimeRecords", new ModuleProperties("Zeiterfassungen bearbeiten (alle)", "")},
                {"AllowEditOwnTimeRecords", new ModuleProperties("Zeiterfassungen bearbeiten (nur eigene)", "")},
                {"AllowMassPrint", new ModuleProperties("Massendruck/-Export gestatten", "")},
                {"AllowDeleteOwnRecords", new ModuleProperties("Zeiterfassungen löschen (nur eigene)", "")},
                {"AllowUseCommentHistory", new ModuleProperties("Letzte Kommentare aktiv", "")},
                {"AllowUseCommentTemplates", new ModuleProperties("Kommentarvorlagen aktiv", "")},
                {"AllowEditCommentTemplates", new ModuleProperties("Kommentarvorlagen bearbeiten", "")},
                {"AllowAddUsersInManualTimeRecords", new ModuleProperties("Zeit erfassen für andere Benutzer", "")},
                {"AllowShowProjectBudgetBar", new ModuleProperties("Projektfortschritt sichtbar", "")},
                {"AllowChangeProjectDataProjectStati", new ModuleProperties("Projekteigenschaften, Projektstatus ändern", "")},
                {"AllowChangeProjectDataLimits", new ModuleProperties("Projekteigenschaften, Limit ändern", "")},
                {"AllowWorkTimeReport", new ModuleProperties("Mindestlohn-Überwachung, Mitarbeiterbericht", "")},
                {"AllowWorkTimeProperties", new ModuleProperties("Mindestlohn-Überwachung, Mitarbeiter verwalten", "")},
                {"AllowMoveToArchivedClients", new ModuleProperties("Verschieben von Projekten in archivierte Mandanten zulassen", "")},
                {"AllowUserChangePassword", new ModuleProperties("Passwortänderung für Benutzer zulassen", "")},
                {"DisableManuaelTimerecords", new ModuleProperties("Deaktiviert manuelle Zeiterfassungen für den Benutzer", "")},
                {"IsRequiredProjectDataReference", new ModuleProperties("Projekteigenschaften, Pflichtfeld: Akte", "")},
                {"IsRequiredProjectDataDescription", new ModuleProperties("Projekteigenschaften, Pflichtfeld: Beschreibung", "")},
                {"IsRequiredProjectDataRessort", new ModuleProperties("Projekteigenschaften, Pflichtfeld: Ressort", "")},
                {"IsRequiredProjectDataLimit", new ModuleProperties("Projekteigenschaften, Pflichtfeld: Limit", "")}
            };
        }
    }
}
