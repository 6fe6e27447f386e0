using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// Gruppen
    /// </summary>
    public class Groups : TelriNoTable
    {
        private const string tableName = "tbl_userGroups";

        /// <summary>
        /// PrimaryKey Feld für <see cref="Groups"/>.
        /// </summary>
        public const string columnID = "ID";

        /// <summary>
        /// In Listen angezeigtes Feld für <see cref="Groups"/>.
        /// </summary>
        public const string columnCaption = "Caption";

        /// <summary>
        /// Beschreibung einer Gruppe für <see cref="Groups"/>.
        /// </summary>
        public const string columnDescription = "Description";

        /// <summary>
        /// columnID is the key column. GroupWindow looks rows up with FindByID against it.
        /// </summary>
        public Groups() : base(tableName, true, columnID) { }

        /// <summary>
        /// Gibt eine TelriNoTable mit allen Records für eine bestimmte Benutzer-ID zurück.
        /// </summary>
        /// <returns>TelriNoTable mit Records aus tbl_userGroups</returns>
        public static TelriNoTable GetByUserId(long UserID)
        {
            // The first argument is "GetByUserID", where the other classes pass the table name.
            // <<UserID>> is replaced by the number, so 42 gives "User_ID=42". Groups come out
            // sorted by Caption.
            TelriNoTable tb = new TelriNoTable("GetByUserID",

                    @"SELECT * FROM tbl_userGroups ua WHERE ua.ID IN (SELECT Group_ID FROM tbl_userAccess WHERE User_ID=<<UserID>>) ORDER BY Caption ASC".Replace("<<UserID>>", UserID.ToString())
                , true, columnID);

            return tb;
        }
    }
}
