using System;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
    public class Modules : TelriNoTable
    {
        private const string tableName = "tbl_module";

        /// <summary>
        /// DEFAULT CTOR
        /// </summary>
        public Modules() : base(Modules.tableName, true) { }

        /// <summary>
        /// Liste der Module abhäning von der Gruppen ID
        /// </summary>
        /// <param name="GroupId"></param>
        /// <returns></returns>
        public static TelriNoTable GetByGroupId(long GroupId)
        {
            // Modules whose ID appears in tbl_groupAccess for this group, keyed by "ID"; a group
            // with no access rows gives an empty table.
            return new TelriNoTable(Modules.tableName,
                String.Format("SELECT * FROM {0} WHERE ID IN (SELECT Module_ID FROM tbl_groupAccess WHERE Group_ID = {1})",
                Modules.tableName, GroupId), true, "ID");
        }
    }
}
