/*
 * Loads user groups and users into one table, sorted by caption, through the query below.
 */
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
    public class UserGroupsData:TelriNoTable
    {
        /// <summary>
        /// Group IDs are negated to keep them apart from user IDs, and RealID keeps the unnegated
        /// value: group 5 becomes ID -5, RealID 5. Users count as enabled only when Salt is not
        /// null.
        /// </summary>
        private const string Query = @"SELECT
	the_union.ID,
	the_union.Caption,
	the_union.Description,
	the_union.RealID,
	the_union.Model,
	the_union.IsEnabled,
	the_union.IsAdmin	
FROM
(
SELECT 
	-ID AS 'ID', 
	Caption, 
	CAST(tbl_userGroups.Description AS VARCHAR) AS 'Description', 
	ID AS 'RealID',
	'Group' AS 'Model',
    1 AS 'IsEnabled',
    0 AS 'IsAdmin'
FROM 
	tbl_userGroups
	
UNION

SELECT 
	ID,
	Caption,
	LTRIM(RTRIM(ISNULL(Title, '') + ' ' + ISNULL(Forename, '') + ' ' + ISNULL(Surname,'' ))) AS 'Description',
	ID AS 'RealID',
	'User' AS 'Model',
    CASE WHEN (Salt IS NULL) THEN 0 ELSE 1 END AS 'IsEnabled',
    IsGodModeEnabled AS 'IsAdmin'
FROM
	tbl_user) the_union
ORDER BY
	the_union.Caption ASC";
        public UserGroupsData()
            : base("UserGroupsData", UserGroupsData.Query) { }
    }
}
