using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// Verknüpfungs-Tabelle Gruppen - Benutzer
    /// </summary>
    public class GroupUser : TelriNoTable
    {
        /// <summary>
        /// Link table between groups and users. The same table answers lookups by group and by
        /// user.
        /// </summary>
        private const string tableName = "tbl_userAccess";

        public GroupUser() : base(tableName, true, "ID") { }


        /// <summary>
        /// Gibt TelriNoTable mit allen Datensätzen einer Gruppe zurück.
        /// </summary>
        /// <param name="GroupId">ID der Gruppe, der Datensätze zugewiesen sind.</param>
        /// <returns>TelriNoTable mit Datensätzen.</returns>
        public static TelriNoTable GetByGroupId(long GroupId)
        {
            // GroupWindow adds and deletes memberships on this result and saves it back, so the
            // key column must stay "ID".
            return new TelriNoTable(tableName, 
                string.Format("SELECT * FROM tbl_userAccess WHERE Group_ID = {0}", GroupId), true, "ID");
        }

        /// <summary>
        /// Gibt TelriNoTable mit allen Datensätzen eines Benutzers zurück.
        /// </summary>
        /// <param name="UserId">ID des Benutzers, dem Datensätze zugewiesen sind.</param>
        /// <returns>TelriNoTable mit Datensätzen.</returns>
        public static TelriNoTable GetByUserId(long UserId)
        {
            // Returns the user's link rows, not user records. There is one row per group
            // membership.
            return new TelriNoTable(tableName,
                string.Format("SELECT * FROM tbl_userAccess WHERE User_ID = {0}", UserId), true, "ID");
        }
    }
}
