/*
 * Supplies a report query to the TelriNoTable base that compares each user's worked hours per
 * calendar month with a monthly hour limit and flags how close the user is to that limit. The
 * query is passed under the name vw_userWorkTimeReport, together with a false flag and the column
 * name ID.
 */
using System.Data.SqlClient;
using RENRAFEN.Modules.Data;
using System.Windows;

namespace RENRAFEN.Modules.WorkTime.Helper
{
    /// <summary>
    /// Limits come from tbl_userWorktime, where a Year or Month of 0 acts as a wildcard. For each
    /// month that has time records, a limit row is rated 3 for an exact year and month, 2.5 for its
    /// year with month 0, 2 for its month with year 0, and 1 when both are 0. The highest rating
    /// wins per user and month, and MIN picks among ties. For example, rows (Y, 0, 150) and (0, 0,
    /// 160) give a limit of 150 for each month of Y.
    /// </summary>
    public class vw_userWorkTimeReport : TelriNoTable
    {
        /// <summary>
        /// Worked minutes are summed per user and month, and open records count up to GETDATE().
        /// Minutes / 60 is integer division, so 9,630 minutes give 160 hours. A missing limit
        /// becomes 0, and HoursLeft is the limit minus the hours. IsTooMuch is 2 below 0, 1 from 0
        /// up to under 5, and 0 from 5 upward, so a limit of 160 with 160 hours gives 1. The RIGHT
        /// JOIN keeps every user month, even one without a limit. Caption joins Frau or Herr, the
        /// title and the names.
        /// </summary>
        public vw_userWorkTimeReport() : base("vw_userWorkTimeReport", @"SELECT 
	*
	,CASE
		 WHEN ( res.HoursLeft < 0 ) THEN 2
		 WHEN ( res.HoursLeft < 5 ) AND ( res.HoursLeft >= 0 ) THEN 1
		 WHEN ( res.HoursLeft >=5) THEN 0 END AS IsTooMuch
FROM
(
SELECT
	UT.UserID
	,UT.Caption
	,UT.Year
	,UT.Month
	,UT.Forename
	,UT.Surname
	,UT.Minutes / 60 AS Hours
	,CASE WHEN (WH.WorkHours IS NULL) THEN 0 ELSE WH.WorkHours END AS HoursAllowed
	,CASE WHEN (WH.WorkHours IS NULL) THEN 0 ELSE WH.WorkHours END-(UT.Minutes / 60) AS HoursLeft
FROM
(SELECT
	uwtData.UserID,
	uwtData.Year,
	uwtData.Month,
	MIN(uwtData.MaxWorkHours) AS WorkHours
FROM
(SELECT 
	uwt.ID
	,uwt.UserID
	,uwt.Year
	,uwt.Month
	,uwt.MaxWorkHours
	,3 AS Rating
FROM
	tbl_userWorktime as uwt 
	INNER JOIN
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
	ON uwt.Year = tList.Year AND uwt.Month = tList.Month
UNION
SELECT 
	uwt.ID
	,uwt.UserID
	,tList.Year
	,tList.Month
	,uwt.MaxWorkHours
	,2.5 AS Rating
FROM
	tbl_userWorktime as uwt, 
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
WHERE uwt.Month = 0 AND uwt.Year = tList.Year
UNION
SELECT 
	uwt.ID
	,uwt.UserID
	,tList.Year
	,tList.Month
	,uwt.MaxWorkHours
	,2 AS Rating
FROM
	tbl_userWorktime as uwt, 
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
WHERE uwt.Month = tList.Month AND uwt.Year = 0
UNION
SELECT 
	uwt.ID
	,uwt.UserID
	,tList.Year
	,tList.Month
	,uwt.MaxWorkHours
	,1 AS Rating
FROM
	tbl_userWorktime as uwt,
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
WHERE uwt.Month = 0 AND uwt.Year = 0) AS uwtData
INNER JOIN 
(SELECT
   uwtSearch.UserID,
   uwtSearch.Year,
   uwtSearch.Month,
   MAX(uwtSearch.Rating) AS MaxRating
FROM 
(
SELECT 
	uwt.ID
	,uwt.UserID
	,uwt.Year
	,uwt.Month
	,uwt.MaxWorkHours
	,3 AS Rating
FROM
	tbl_userWorktime as uwt 
	INNER JOIN
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
	ON uwt.Year = tList.Year AND uwt.Month = tList.Month
UNION
SELECT 
	uwt.ID
	,uwt.UserID
	,tList.Year
	,tList.Month
	,uwt.MaxWorkHours
	,2.5 AS Rating
FROM
	tbl_userWorktime as uwt, 
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
WHERE uwt.Month = 0 AND uwt.Year = tList.Year
UNION
SELECT 
	uwt.ID
	,uwt.UserID
	,tList.Year
	,tList.Month
	,uwt.MaxWorkHours
	,2 AS Rating
FROM
	tbl_userWorktime as uwt, 
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
WHERE uwt.Month = tList.Month AND uwt.Year = 0
UNION
SELECT 
	uwt.ID
	,uwt.UserID
	,tList.Year
	,tList.Month
	,uwt.MaxWorkHours
	,1 AS Rating
FROM
	tbl_userWorktime as uwt,
	(SELECT YEAR(startTime) AS Year, MONTH(StartTime) AS Month FROM tbl_timerecords GROUP BY Year(StartTime), Month(StartTime)) as tList
WHERE uwt.Month = 0 AND uwt.Year = 0) uwtSearch
GROUP BY
	uwtSearch.UserID,
   uwtSearch.Year,
   uwtSearch.Month) AS uwtFilter
ON uwtData.Rating = uwtFilter.MaxRating AND uwtData.UserID = uwtFilter.UserID AND uwtData.Year = uwtFilter.Year AND uwtData.Month = uwtFilter.Month
GROUP BY
	uwtData.UserID,
	uwtData.Year,
	uwtData.Month) AS WH
RIGHT JOIN
(SELECT 
	usr.ID as UserID
	,usr.Title
	,usr.Forename
	,usr.Surname
	,usr.GenderIsFemale
	 , CAST(CASE WHEN usr.GenderIsFemale = 1 THEN 'Frau ' ELSE 'Herr ' END AS VARCHAR) + 
	  CAST(CASE WHEN LEN(usr.Title) = 0 OR usr.Title IS NULL THEN '' ELSE usr.Title END AS VARCHAR) + 
	 ' ' + usr.Forename + ' ' + usr.Surname AS Caption
	--,tr.StartTime
	--,CASE WHEN tr.EndTime IS NULL THEN GETDATE() ELSE tr.EndTime END as EndTime
	,SUM(DATEDIFF(minute, tr.StartTime,CASE WHEN tr.EndTime IS NULL THEN GETDATE() ELSE tr.EndTime END)) AS Minutes
	,MONTH(tr.StartTime) AS Month
	,YEAR(tr.StartTime) AS Year
FROM 
	tbl_user as usr 
	RIGHT JOIN tbl_timerecords as tr 
		ON tr.User_ID=usr.ID
GROUP BY
	usr.ID
	,usr.Title
	,usr.Forename
	,usr.Surname
	,usr.GenderIsFemale
	,MONTH(tr.StartTime)
	,YEAR(tr.StartTime)) AS UT
ON UT.Year = WH.Year AND UT.Month = WH.Month AND UT.UserID = WH.UserID) res
ORDER BY
	res.Surname,
	res.Forename ASC,
	res.Year DESC,
	res.Month ASC", false, "ID")
        {
            
        }

        
    }
}
