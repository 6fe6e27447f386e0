/*
 * Checks one user's time records for two kinds of conflict and lets the user settle each one in a
 * dialog. Every constructor starts the check. A first background pass finds records whose start
 * lies after their end and shows each in ConflictManagerDialog. OverLapCheck then reloads the
 * records round after round, showing the first overlapping pair in ConflictManagerOverlapDialog,
 * until no pair is found, the user declines or a pass is cancelled. Results are left in
 * AreThereAnyConflicts and IsCancelled, and the optional callback receives the manager when the
 * run ends, unless the first pass fails and its error is rethrown.
 */
using System;
using System.Collections.Generic;
using RENRAFEN.tr4lDataTableAdapters;
using System.ComponentModel;
using JB.Interfaces;

namespace RENRAFEN
{
    public class ConflictManager
    {
        /// <summary>
        /// Receives the finished manager, so the caller can read AreThereAnyConflicts and
        /// IsCancelled.
        /// </summary>
        public delegate void IllBeBack(ConflictManager sender);

        /// <summary>
        /// Set once any conflict dialog has been shown; stays false when both passes find nothing.
        /// </summary>
        public bool AreThereAnyConflicts = false;
        /// <summary>
        /// True when a background pass was cancelled, a dialog was answered with false, or the
        /// overlap pass failed.
        /// </summary>
        public bool IsCancelled = false;
        /// <summary>
        /// Passed to each background worker as its argument and cast back to long there.
        /// </summary>
        private long userid = 0;

        private IllBeBack callBack = null;

        /// <summary>
        /// Does nothing when no callback was given, as with the first two constructors.
        /// </summary>
        private void RunCallback()
        {
            if (this.callBack != null)
            {
                this.callBack(this);
            }
        }

        /// <summary>
        /// Handed to RunAsyncWait for both passes; the second constructor leaves it null.
        /// </summary>
        IRunAsync WD { get; set; } = null;

        RENRAFEN.tr4lDataTableAdapters.tbl_timerecordsTableAdapter RecordAdapter
                            = new tbl_timerecordsTableAdapter() { ClearBeforeFill = true };

        /// <summary>
        /// Read when the manager is created and may be null, hence the checks in the constructors.
        /// </summary>
        private MainWindow MW = App.MainWindowInstance;

        public ConflictManager(long _UserID, IRunAsync _WD)
        {
            userid = _UserID;

            RecordAdapter.Adapter.ContinueUpdateOnError = true;
            if (MW != null)
            {
                MW.Closing += MW_Closing;
            }
            WD = _WD;

            checkRecords();
        }

        public ConflictManager(long _UserID)
        {
            userid = _UserID;

            RecordAdapter.Adapter.ContinueUpdateOnError = true;
            if (MW != null)
            {
                MW.Closing += MW_Closing;
            }
            checkRecords();
        }

        public ConflictManager(long _UserID, IllBeBack _Callback, IRunAsync _WD = null)
        {
            this.callBack = _Callback;
            userid = _UserID;

            RecordAdapter.Adapter.ContinueUpdateOnError = true;
            if (MW != null)
            {
                MW.Closing += MW_Closing;
            }
            this.WD = _WD;
            checkRecords();
        }

        void MW_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Restarts the whole check from the start-and-end pass.
        /// </summary>
        public void checkRecords()
        {
            Validierung();
        }

        private void Validierung()
        {
            // The worker loads the user's records with a new adapter and collects reversed rows.
            // Cancel mirrors CancellationPending, so a cancelled run is reported as Cancelled and
            // not as a result.
            JB.Threading.Async.RunAsyncWait(new DoWorkEventHandler((s, e) =>
            {
                e.Result = checkStartAndEndTime(new tbl_timerecordsTableAdapter().GetDataByUserWithoutBillingRecords((long)e.Argument), (BackgroundWorker)s); e.Cancel = ((BackgroundWorker)s).CancellationPending;
            })
                                , new RunWorkerCompletedEventHandler((ss, ee) =>
                                {
                                    if (ee.Cancelled)
                                    {
                                        this.IsCancelled = true;
                                        this.RunCallback();
                                        return;
                                    }
                                    // An error from this pass is rethrown in the completion
                                    // handler, so IsCancelled stays unchanged and the callback
                                    // does not run.
                                    if (ee.Error != null) { throw ee.Error; }
                                    if (ee.Result == null)
                                    {
                                        this.RunCallback();
                                        return;
                                    }

                                    List<tr4lData.tbl_timerecordsRow> dRowCol = (List<tr4lData.tbl_timerecordsRow>)ee.Result;

                                    // Each reversed row gets its own dialog; a false answer ends
                                    // the run at once, while true or no answer moves on to the
                                    // next row.
                                    foreach (tr4lData.tbl_timerecordsRow dRow in dRowCol)
                                    {
                                        bool? r = new ConflictManagerDialog(dRow).ShowDialog();
                                        this.AreThereAnyConflicts = true;
                                        if (r.HasValue && !r.Value)
                                        {
                                            this.IsCancelled = true;
                                            this.RunCallback();
                                            return;
                                        }
                                    }
                                    // Overlap detection starts only after every reversed row has
                                    // been shown without a false answer.
                                    OverLapCheck(false);
                                }), userid
                        , "Validiere Zeiterfassungen...", null, this.WD, true);
        }

        /// <summary>
        /// Runs one round of overlap detection per call. After the user handles a pair, it calls
        /// itself and passes true when the dialog answered false, which ends the run as cancelled.
        /// Records are reloaded each round, so each round sees the table as it then stands in the
        /// database.
        /// </summary>
        private void OverLapCheck(bool Cancel = false)
        {
            if (Cancel)
            {
                this.IsCancelled = true;
                this.RunCallback();
                return;
            }
            JB.Threading.Async.RunAsyncWait(new DoWorkEventHandler((s, e) => { e.Result = checkOverlaps(new tbl_timerecordsTableAdapter().GetDataByUserWithoutBillingRecords((long)e.Argument), (BackgroundWorker)s); e.Cancel = ((BackgroundWorker)s).CancellationPending; })
                                    , new RunWorkerCompletedEventHandler((ss, ee) =>
                                    {
                                        if (ee.Cancelled) 
                                        { 
                                            this.IsCancelled = true;
                                            this.RunCallback();
                                            return; 
                                        }
                                        // One-minute span handed to the overlap dialog.
                                        TimeSpan TS = new TimeSpan(0, 1, 0);
                                        if (ee.Error != null)
                                        {
                                            System.Windows.MessageBox.Show(ee.Error.Message);
                                            this.IsCancelled = true;
                                            this.RunCallback();
                                            return;
                                        }
                                        // A null result means no overlapping pair was found, so
                                        // the run ends normally.
                                        if (ee.Result == null)
                                        {
                                            this.RunCallback();
                                            return;
                                        }

                                        OverlapGroup? Ovl = ((OverlapGroup?)ee.Result);

                                        if (Ovl.HasValue == false)
                                        {
                                            this.RunCallback();
                                            return;
                                        }

                                        bool? r = new ConflictManagerOverlapDialog(Ovl.Value, TS).ShowDialog();
                                        this.AreThereAnyConflicts = true;
                                        // A null dialog result does not count as declining, so
                                        // another round runs.
                                        OverLapCheck(r.HasValue && !r.Value);
                                    }), userid
                            , "Konflikterkennung läuft...", null, this.WD, true);
        }

        /// <summary>
        /// Rows where either time is DBNull are skipped, and equal times are not reported; on
        /// cancellation an empty list is returned.
        /// </summary>
        private static List<tr4lData.tbl_timerecordsRow> checkStartAndEndTime(tr4lData.tbl_timerecordsDataTable DT, BackgroundWorker bw)
        {

            List<tr4lData.tbl_timerecordsRow> RowCol = new List<tr4lData.tbl_timerecordsRow>();

            foreach (tr4lData.tbl_timerecordsRow row in DT)
            {
                if (bw.CancellationPending) { return new List<tr4lData.tbl_timerecordsRow>(); }
                if (row["StartTime"] != DBNull.Value && row["EndTime"] != DBNull.Value)
                {
                    if (row.StartTime > row.EndTime)
                    {
                        RowCol.Add(row);
                    }
                }
            }
            return RowCol;
        }

        /// <summary>
        /// Row1 is the row that comes earlier in the table.
        /// </summary>
        public struct OverlapGroup
        {
            public tr4lData.tbl_timerecordsRow Row1;
            public tr4lData.tbl_timerecordsRow Row2;
        }

        /// <summary>
        /// Compares each pair i &lt; i2 once and returns the first overlapping pair, or null when
        /// none is found or cancellation is pending. Rows missing a start or end are skipped, and
        /// all times are cut to the minute. Back-to-back entries such as 9:00-10:00 and 10:00-11:00
        /// fail all four tests; 9:00-10:30 and 10:00-11:00 match Fall 4, since 9:00 &lt; 10:00 and
        /// 10:30 &gt; 10:00.
        /// </summary>
        private OverlapGroup? checkOverlaps(tr4lData.tbl_timerecordsDataTable DT, BackgroundWorker e)
        {
            tr4lData.tbl_timerecordsDataTable DTTimeMarker = DT;

            for (int i = 0; i < (DTTimeMarker.Count - 1); i++)
            {
                for (int i2 = i + 1; i2 < DTTimeMarker.Count; i2++)
                {
                    if (e.CancellationPending) { return null; }

                    if (DTTimeMarker[i]["StartTime"] != DBNull.Value && DTTimeMarker[i]["EndTime"] != DBNull.Value
                        && DTTimeMarker[i2]["StartTime"] != DBNull.Value && DTTimeMarker[i2]["EndTime"] != DBNull.Value)
                    {
                        // Fall 1, 3, 6 and 7 skip a pair when one entry has zero length at minute
                        // precision and shares the other's start or end minute; without them,
                        // 10:00-10:00 and 10:00-11:00 would match Fall 5.
                        if (ToMinuteDate(DTTimeMarker[i].StartTime) == ToMinuteDate(DTTimeMarker[i].EndTime)
                            && ToMinuteDate(DTTimeMarker[i].StartTime) == ToMinuteDate(DTTimeMarker[i2].StartTime)) { continue; } //Fall 1

                        if (ToMinuteDate(DTTimeMarker[i2].StartTime) == ToMinuteDate(DTTimeMarker[i2].EndTime)
                            && ToMinuteDate(DTTimeMarker[i].StartTime) == ToMinuteDate(DTTimeMarker[i2].StartTime)) { continue; }   // Fall 3

                        if (ToMinuteDate(DTTimeMarker[i].StartTime) == ToMinuteDate(DTTimeMarker[i].EndTime)
                            && ToMinuteDate(DTTimeMarker[i].EndTime) == ToMinuteDate(DTTimeMarker[i2].EndTime)) { continue; } // Fall 6

                        if (ToMinuteDate(DTTimeMarker[i2].StartTime) == ToMinuteDate(DTTimeMarker[i2].EndTime) //Fall 7
                            && ToMinuteDate(DTTimeMarker[i].EndTime) == ToMinuteDate(DTTimeMarker[i2].EndTime)) { continue; }

                        // Fall 2: row i starts before row i2 ends and ends after it.
                        if ((ToMinuteDate(DTTimeMarker[i].StartTime) < ToMinuteDate(DTTimeMarker[i2].EndTime))
                            && (ToMinuteDate(DTTimeMarker[i].EndTime) > ToMinuteDate(DTTimeMarker[i2].EndTime))) //Fall 2
                        {
                            return new OverlapGroup() { Row1 = DTTimeMarker[i], Row2 = DTTimeMarker[i2] };
                        }

                        // Fall 4: row i starts before row i2 starts and ends after that start.
                        if ((ToMinuteDate(DTTimeMarker[i].StartTime) < ToMinuteDate(DTTimeMarker[i2].StartTime))
                            && (ToMinuteDate(DTTimeMarker[i].EndTime) > ToMinuteDate(DTTimeMarker[i2].StartTime))) //Fall 4
                        {
                            return new OverlapGroup() { Row1 = DTTimeMarker[i], Row2 = DTTimeMarker[i2] };
                        }

                        // Fall 5: row i lies inside i2 with the ends included, so identical spans
                        // match here.
                        if ((ToMinuteDate(DTTimeMarker[i].StartTime) >= ToMinuteDate(DTTimeMarker[i2].StartTime))
                            && (ToMinuteDate(DTTimeMarker[i].EndTime) <= ToMinuteDate(DTTimeMarker[i2].EndTime)))    //Fall 5
                        {
                            return new OverlapGroup() { Row1 = DTTimeMarker[i], Row2 = DTTimeMarker[i2] };
                        }

                        // Fall 8: row i contains i2, ends included.
                        if ((ToMinuteDate(DTTimeMarker[i].StartTime) <= ToMinuteDate(DTTimeMarker[i2].StartTime))
                            && (ToMinuteDate(DTTimeMarker[i].EndTime) >= ToMinuteDate(DTTimeMarker[i2].EndTime)))    //Fall 8
                        {
                            return new OverlapGroup() { Row1 = DTTimeMarker[i], Row2 = DTTimeMarker[i2] };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Drops seconds and milliseconds, e.g. 10:15:59.900 becomes 10:15:00, so times within the
        /// same minute compare equal; the result's Kind is Unspecified.
        /// </summary>
        private DateTime ToMinuteDate(DateTime Date)
        {
            return new DateTime(Date.Year, Date.Month, Date.Day, Date.Hour, Date.Minute, 0, 0);
        }
    }
}
