/*
 * Carries a user ID, a filter time and a list of changed time record rows together as one argument
 * object.
 */
using System;
using System.Collections.Generic;
using static RENRAFEN.tr4lData;

namespace RENRAFEN.Modules.TimeRecord.Manipulation
{
    public class TimeRecordHistoryAsyncArgs
    {
        public long UserID;
        public DateTime FilterTime;
        public List<tbl_timerecordsRow> ChangedRows ;
    }
}
