/*
 * Loads the internal names of the modules a user reaches through group membership, once per
 * construction, and answers access checks through its indexer. The constructor reads the admin
 * flag from UserSecurity.Users, checks that the access tables exist, and then runs a join query
 * whose rows fill Modules.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace RENRAFEN.Modules.AccessManager
{
    public class HasUserAccess
    {
        public Boolean IsUserAdmin { get; internal set; }
        public List<String> Modules { get; internal set; }
        public String ConnectionString { get; internal set; }

        public Boolean this[String _Module]
        {
            get
            {
                // Admins pass every check except names that start with "isrequired" in any letter
                // case, which are decided by the list as for other users. For example, an admin
                // asking for "IsRequiredX" gets false unless that exact name was loaded.
                if (IsUserAdmin && !_Module.ToLower().StartsWith("isrequired")) { return true; }
                return this.Modules.Contains(_Module);
            }
        }

        public Int64 UserID { get; internal set; }

        public HasUserAccess(Int64 _UserID)
        {
            this.UserID = _UserID;
            this.Modules = new List<string>();

            // A negative ID leaves Modules empty and IsUserAdmin false, so every indexer lookup
            // returns false.
            if (this.UserID < 0) { return; }

            this.IsUserAdmin = UserSecurity.Users[this.UserID].IsGodModeEnabled;

            RALDAVEL.Library.Modules.DataBaseManager.DBManager dbmanager = new RALDAVEL.Library.Modules.DataBaseManager.DBManager(RENRAFEN.Properties.Settings.Default.tr4lConnectionString);

            // If either table is missing, the constructor returns with an empty list, but the
            // admin flag has already been set.
            if (!dbmanager.IsDBTableExisting("tbl_userAccess") || !dbmanager.IsDBTableExisting("tbl_module"))
            {
                return;
            }

            const String query = @"SELECT tbl_module.InternalName, tbl_userAccess.User_ID
                                                    FROM tbl_groupAccess INNER JOIN
                                                         tbl_module ON tbl_groupAccess.Module_ID = tbl_module.ID INNER JOIN
                                                         tbl_userAccess ON tbl_groupAccess.Group_ID = tbl_userAccess.Group_ID
                                                    WHERE tbl_userAccess.User_ID=<<User_ID>>
                                                    GROUP BY tbl_module.InternalName, tbl_userAccess.User_ID
                                                    ORDER BY tbl_module.InternalName ASC";

            // The placeholder is replaced with the numeric ID as text. The GROUP BY yields each
            // module name once for the user, even when several groups grant it.
            foreach (System.Data.DataRow r in RENRAFEN.Modules.Data.Query.ToDataTable(query.Replace("<<User_ID>>", this.UserID.ToString()), null).Rows)
            {
                this.Modules.Add(r["InternalName"].ToString());
            }
        }
    }
}
