/*
 * Gives access to the tbl_user table through TelriNoTable, names its columns as constants and
 * builds per-group user lists.
 */
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
    public class Users : TelriNoTable
    {
        // TABLE NAME
        public const string tableName = "tbl_user";
        // COLUMN

        public const string columnID = "ID";
        public const string columnCaption = "Caption";
        
        public const string columnGenderIsFemale = "GenderIsFemale";
        public const string columnTitle = "Title";
        public const string columnForename = "Forename";
        public const string columnSurname = "Surname";
        
        /// <summary>
        /// A null Salt marks a user as disabled in the IsEnabled column of UserGroupsData's query.
        /// </summary>
        public const string columnSalt = "Salt";
        public const string columnIsGodModeEnabled = "IsGodModeEnabled";

        /// <summary>
        /// DEFAULT CTOR
        /// </summary>
        public Users() : base(Users.tableName, true) { }

        /// <summary>
        /// Liste der Benutzer abhäning von der Gruppen ID
        /// </summary>
        /// <param name="GroupID"></param>
        /// <returns></returns>
        public static TelriNoTable GetByGroupId(long GroupID)
        {
            // The group ID is formatted straight into the SQL text: GroupID 3 yields the users
            // whose ID appears as User_ID in tbl_userAccess rows with Group_ID=3, keyed on the ID
            // column.
            return new TelriNoTable("GetByGroupId", 
                string.Format("SELECT * FROM {0} WHERE ID IN (SELECT User_ID FROM tbl_userAccess WHERE Group_ID={1})", Users.tableName, GroupID), true, Users.columnID);   
        }
    }
}
