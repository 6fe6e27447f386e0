using RENRAFEN.Modules;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// Verknüpfungs-Tabelle Gruppen - Module
    /// </summary>
    public class GroupModule : TelriNoTable
    {
        /// <summary>
        /// Link table between groups and modules. Each row holds one Group_ID and Module_ID pair
        /// under its own key "ID".
        /// </summary>
        private const string tableName = "tbl_groupAccess";

        public GroupModule() : base(tableName, true, "ID") { }


        /// <summary>
        /// Gibt TelriNoTable mit allen Datensätzen einer Gruppe zurück.
        /// </summary>
        /// <param name="GroupId">ID der Gruppe, der Datensätze zugewiesen sind.</param>
        /// <returns>TelriNoTable mit Datensätzen.</returns>
        public static TelriNoTable GetByGroupId(long GroupId)
        {
            // GroupWindow saves rows of this result back through Save, so the key column passed
            // here must stay "ID".
            return new TelriNoTable(tableName, 
                string.Format("SELECT * FROM tbl_groupAccess WHERE Group_ID = {0}", GroupId), true, "ID");
        }
    }
}
