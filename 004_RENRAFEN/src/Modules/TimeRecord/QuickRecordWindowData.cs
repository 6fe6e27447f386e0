/*
 * Loads the quick record list for one user as a DataTable. Every project is joined to its client
 * with a null User_ID, and this is unioned with that user's bookmarked projects and clients, which
 * carry the user's ID.
 */
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.TimeRecord
{
    public class QuickRecordWindowData
    {
        public static System.Data.DataTable GetListContent(long UserID)
        {
            // Each row also gets SearchText (list caption, a space, then client caption), which
            // UpdateFilter matches with LIKE. UserID is a long, so formatting it inserts only
            // digits and an optional minus sign.
            string Query =
            string.Format(@"SELECT 
	vw_ui_project_all.ID, 
	vw_ui_project_all.Reference, 
	vw_ui_project_all.Caption, 
	vw_ui_project_all.ListCaption, 
	vw_ui_project_all.Client_ID, 
	vw_ui_project_all.Color, 
	null as 'User_ID',
	vw_ui_client_all.Caption AS Client,
	vw_ui_project_all.ListCaption+' '+vw_ui_client_all.Caption AS SearchText
FROM 
	vw_ui_project_all
	INNER JOIN 
	vw_ui_client_all 
	ON vw_ui_client_all.ID = vw_ui_project_all.Client_ID
UNION 
SELECT 
	vw_ui_project_bookmarks.ID, 
	vw_ui_project_bookmarks.Reference, 
	vw_ui_project_bookmarks.Caption, 
	vw_ui_project_bookmarks.ListCaption, 
	vw_ui_project_bookmarks.Client_ID, 
	vw_ui_project_bookmarks.Color, 
	vw_ui_project_bookmarks.User_ID, 
	vw_ui_client_bookmarks.Caption AS Client,
    vw_ui_project_bookmarks.ListCaption+' '+vw_ui_client_bookmarks.Caption AS SearchText
FROM 
	vw_ui_project_bookmarks 
	INNER JOIN 
	vw_ui_client_bookmarks 
	ON vw_ui_client_bookmarks.ID = vw_ui_project_bookmarks.Client_ID 
	AND vw_ui_client_bookmarks.User_ID = vw_ui_project_bookmarks.User_ID
WHERE
	vw_ui_client_bookmarks.User_ID = {0}", UserID);

            return RENRAFEN.Modules.Data.Query.ToDataTable(Query);
        }
    }
}
