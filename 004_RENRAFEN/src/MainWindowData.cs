/*
 * Builds the client and project lists for the main window as DataTables, each from one SQL query
 * run through Query.ToDataTable. Every row carries a ListType of 'Global', 'Hidden' or 'Bookmarks'
 * and an IsBookmark flag for the given user. Before the query runs, the literal text UserID in it
 * is replaced by that user's number.
 */
using System;
using System.Data;

namespace RENRAFEN
{
    public class MainWindowData
    {
        public static DataTable GetClientList(long UserID)
        {
            // Three selects joined by UNION; because ListType differs per branch, a client present
            // in several views appears once per list rather than being merged. IsBookmark is 1
            // when the user has a tbl_user_clients row for the client, else 0. The Bookmarks
            // branch keeps only the given user's rows.
            string _query =
                "SELECT \r\n" +
                "\tva.ID, \r\n" +
                "\tva.Caption, \r\n" +
                "\tva.Color, \r\n" +
                "\tCASE WHEN ua.ID IS NULL THEN 0 ELSE 1 END AS 'IsBookmark',\r\n" +
                "\t'Global' AS 'ListType'\r\n" +
                "FROM \r\n" +
                "\tvw_ui_client_all va \r\n" +
                "\tLEFT JOIN tbl_user_clients ua \r\n" +
                "\tON ua.Client_ID=va.ID AND ua.User_ID=UserID\r\n" +
                "UNION\r\n" +
                "SELECT \r\n" +
                "\tvh.ID,\r\n" +
                "\tvh.Caption,\r\n" +
                "\tvh.Color,\r\n" +
                "\tCASE WHEN uh.ID IS NULL THEN 0 ELSE 1 END AS 'IsBookmark',\r\n" +
                "\t'Hidden' AS 'ListType'\r\n" +
                "FROM \r\n" +
                "\tvw_ui_client_hidden vh \r\n" +
                "\tLEFT JOIN tbl_user_clients uh \r\n" +
                "\tON uh.Client_ID=vh.ID AND uh.User_ID=UserID\r\n" +
                "UNION\r\n" +
                "SELECT \r\n" +
                "\tvb.ID,\r\n" +
                "\tvb.Caption,\r\n" +
                "\tvb.Color,\r\n" +
                "\tCASE WHEN ub.ID IS NULL THEN 0 ELSE 1 END AS 'IsBookmark',\r\n" +
                "\t'Bookmarks' AS 'ListType'\r\n" +
                "FROM \r\n" +
                "\tvw_ui_client_bookmarks vb \r\n" +
                "\tLEFT JOIN tbl_user_clients ub \r\n" +
                "\tON ub.Client_ID=vb.ID AND ub.User_ID = UserID\r\n" +
                "WHERE \r\n" +
                "\tvb.User_ID = UserID";

            // Every occurrence of the word UserID is replaced, so with UserID 42 the join reads
            // ua.User_ID=42; columns named User_ID are untouched because of the underscore.
            return RENRAFEN.Modules.Data.Query.ToDataTable(_query.Replace("UserID", UserID.ToString()), null);
        }

        public static DataTable GetProjectList(long UserID)
        {
            // The inner list mirrors GetClientList for projects and adds Reference and a
            // SearchText made of the project caption, a space and the client caption. Its inner
            // joins drop projects whose client is missing from the matching client view. The
            // budget part totals time records that have both start and end per project, in minutes
            // to one decimal: records of 90 and 60 seconds give 2.5. The right join plus the T.ID
            // IS NULL test keep projects with no such records, and those get 0. IsActive is true
            // only when the internal status caption is 'Aktiv' and the plan value is above 1.
            string _query =
                "SELECT sqllist.*, sqlbudget.CurrentValue, sqlbudget.PlanValue, sqlbudget.IsActive\r\n" +
                "FROM\r\n" +
                "(SELECT \r\n" +
                "\tva.ID, \r\n" +
                "\tva.Client_ID, \r\n" +
                "\tva.Color, \r\n" +
                "\tva.ListCaption AS 'Caption',\r\n" +
                "    va.Reference,\r\n" +
                "\tva.ListCaption + ' ' + vac.Caption AS 'SearchText',\r\n" +
                "\tCASE WHEN ua.ID IS NULL THEN 0 ELSE 1 END AS 'IsBookmark',\r\n" +
                "\t'Global' AS 'ListType'\r\n" +
                "FROM \r\n" +
                "\tvw_ui_project_all va \r\n" +
                "\tLEFT JOIN tbl_user_projects ua ON ua.User_ID=UserID AND ua.Project_ID=va.ID\r\n" +
                "\tINNER JOIN vw_ui_client_all vac ON vac.ID=va.Client_ID\r\n" +
                "UNION\r\n" +
                "SELECT \r\n" +
                "\tvh.ID, \r\n" +
                "\tvh.Client_ID, \r\n" +
                "\tvh.Color, \r\n" +
                "\tvh.ListCaption AS 'Caption',\r\n" +
                "    vh.Reference,\r\n" +
                "\tvh.ListCaption + ' ' + vhc.Caption AS 'SearchText',\r\n" +
                "\tCASE WHEN uh.ID IS NULL THEN 0 ELSE 1 END AS 'IsBookmark',\r\n" +
                "\t'Hidden' AS 'ListType'\r\n" +
                "FROM \r\n" +
                "\tvw_ui_project_hidden vh \r\n" +
                "\tLEFT JOIN tbl_user_projects uh ON uh.User_ID=UserID AND uh.Project_ID=vh.ID\r\n" +
                "\tINNER JOIN vw_ui_client_hidden vhc ON vhc.ID=vh.Client_ID\r\n" +
                "UNION\r\n" +
                "SELECT \r\n" +
                "\tvb.ID, \r\n" +
                "\tvb.Client_ID, \r\n" +
                "\tvb.Color, \r\n" +
                "\tvb.ListCaption AS 'Caption',\r\n" +
                "    vb.Reference,\r\n" +
                "\tvb.ListCaption + ' ' + vbc.Caption AS 'SearchText',\r\n" +
                "\tCASE WHEN ub.ID IS NULL THEN 0 ELSE 1 END AS 'IsBookmark',\r\n" +
                "\t'Bookmarks' AS 'ListType'\r\n" +
                "FROM \r\n" +
                "\tvw_ui_project_bookmarks vb \r\n" +
                "\tLEFT JOIN tbl_user_projects ub ON ub.User_ID=UserID AND ub.Project_ID=vb.ID\r\n" +
                "\tINNER JOIN vw_ui_client_bookmarks vbc ON vbc.ID=vb.Client_ID AND vbc.User_ID=UserID\r\n" +
                "WHERE\r\n" +
                "\tvb.User_ID=UserID) sqllist\r\n" +
                "LEFT JOIN\r\n" +
                "(SELECT \r\n" +
                "    P.ID, \r\n" +
                "    CASE WHEN ROUND(SUM(CAST(DATEDIFF(second, T.StartTime, T.EndTime) AS FLOAT)) / 60, 1) IS NULL THEN 0 ELSE ROUND(SUM(CAST(DATEDIFF(second, T.StartTime, T.EndTime) AS FLOAT)) / 60, 1) END AS CurrentValue,\r\n" +
                "    PE.Value AS PlanValue,\r\n" +
                "    CASE WHEN IPS.Caption = 'Aktiv' AND PE.Value IS NOT NULL AND PE.Value > 1 THEN CAST('True' AS BIT)ELSE CAST('False' AS BIT)END AS IsActive\r\n" +
                "FROM         \r\n" +
                "    dbo.tbl_timerecords AS T RIGHT JOIN\r\n" +
                "    dbo.tbl_projects AS P ON T.Project_ID = P.ID AND T.EndTime IS NOT NULL AND T.StartTime IS NOT NULL LEFT JOIN\r\n" +
                "    dbo.tbl_projectsExtension AS PE ON P.ID = PE.Project_ID LEFT JOIN\r\n" +
                "    dbo.tbl_projectStatus AS PS ON PE.Status_ID = PS.ID LEFT JOIN\r\n" +
                "    dbo.tbl_internalProjectStatus AS IPS ON PS.InternalStatus_ID = IPS.ID\r\n" +
                "WHERE (T.EndTime IS NOT NULL AND T.StartTime IS NOT NULL) OR T.ID IS NULL\r\n" +
                "GROUP BY P.ID, PE.Value,IPS.Caption) sqlbudget\r\n" +
                "ON sqlbudget.ID=sqllist.ID";

            // The same textual substitution of UserID applies to every occurrence in both the list
            // and the budget part of the query.
            return RENRAFEN.Modules.Data.Query.ToDataTable(_query.Replace("UserID", UserID.ToString()), null);
        }
    }
}
