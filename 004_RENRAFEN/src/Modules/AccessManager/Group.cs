/*
 * Holds a named group with the user IDs and module names it covers. HasUser and HasModule test
 * membership with a plain Contains lookup over the lists, so duplicate entries are allowed and
 * change nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace RENRAFEN.Modules.AccessManager
{
    public class Group
    {
        public String Name = String.Empty;
        public List<Int64> Users = new List<long>();
        public List<String> Modules = new List<string>();

        public Boolean HasUser(Int64 _UserID)
        {
            if (Users.Contains(_UserID)) { return true; }

            return false;
        }

        public Boolean HasModule(String _internalName)
        {
            if (this.Modules.Contains(_internalName)) { return true; }

            return false;
        }
    }
}
