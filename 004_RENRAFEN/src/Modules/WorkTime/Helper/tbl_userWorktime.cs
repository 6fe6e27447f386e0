/*
 * Loads one user's rows from tbl_userWorktime, ordered by year then month. UserID is set as that
 * column's default, so rows added to the table belong to the same user.
 */
using System;
using RENRAFEN.Modules.Data;
using System.Windows.Controls;

namespace RENRAFEN.Modules.WorkTime.Helper
{
    public class tbl_userWorktime
        : TelriNoTable
    {
        public const string tableName = "tbl_userWorktime";

        public tbl_userWorktime(long _UserId)
            : base(
            tbl_userWorktime.tableName,
            String.Format("SELECT * FROM {0} WHERE UserID = {1} ORDER BY Year, Month ASC", 
            tbl_userWorktime.tableName, _UserId), true, "ID")
        {
            this.UserId = _UserId;
            this.Columns["UserID"].DefaultValue = this.UserId;
        }

        public long UserId{get;internal set;}
    }
}
