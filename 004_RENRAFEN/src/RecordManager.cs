/*
 * Records a user's working time against projects in a SQL Server database through typed table
 * adapters, and exposes one shared instance to the UI. Initialize creates the dataset and adapters
 * and subscribes to authentication changes. When a user signs in, that user's open record is
 * reloaded and announced as restored. Starting a record stops any running one, inserts a row
 * stamped with the server clock and raises RecordStarted. Stopping lets a subscriber supply the
 * comment, stamps the end time, saves it and raises RecordStopped. Handlers wired in the
 * constructor keep IsRecordActive and the recent-project list in step with these events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media;
using RENRAFEN.tr4lDataTableAdapters;
using System.Data.SqlClient;

namespace RENRAFEN
{
    /// <summary>
    /// Our Time Record Logic
    /// </summary>
    public class RecordManager : DependencyObject
    {
        #region External Proprties
        /// <summary>
        /// Creates the instance on first read and returns that same instance afterwards; Initialize
        /// must still be called on it before the record methods can use the adapters.
        /// </summary>
        public static RecordManager CurrentRecordManager
        {
            get
            {
                if (currentRecordManager == null)
                {
                    currentRecordManager = new RecordManager();
                }
                return currentRecordManager;
            }
        }

        /// <summary>
        /// Describes an Event Handler for avoiding the need of external ListViews
        /// </summary>
        public event CommentUpdateRequiredHandler CommentUpdateRequired;
        /// <summary>
        /// StopTimeRecord passes its own Comment and IsRelevantToPayroll parameters as the out
        /// arguments, so a subscriber's values replace whatever the caller passed in.
        /// </summary>
        public delegate void CommentUpdateRequiredHandler(out string Comment, out bool IsRelevantToPayroll);

        /// <summary>
        /// Set from the authenticated user in Users_AuthenticatedUserChanged; it is the user key
        /// for new records and for the record queries.
        /// </summary>
        public long UserID;
        #endregion

        #region Properties
        /// <summary>
        /// Description: List of all User Records since last timebreak
        /// </summary>
        internal static readonly DependencyPropertyKey LastUserRecordsPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "LastUserRecords",
            typeof(ObservableCollection<tr4lData.tbl_timerecordsRow>),
            typeof(RecordManager),
            new FrameworkPropertyMetadata(new ObservableCollection<tr4lData.tbl_timerecordsRow>(),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                )
            );
        /// <summary>
        /// Description: List of all User Records since last timebreak
        /// </summary>
        public static readonly DependencyProperty LastUserRecordsProperty = LastUserRecordsPropertyKey.DependencyProperty;
        /// <summary>
        /// Description: List of all User Records since last timebreak
        /// </summary>
        public ObservableCollection<tr4lData.tbl_timerecordsRow> LastUserRecords
        {
            // Unless a value has been set through the internal key, this returns the default
            // collection from the metadata, which is one instance shared by every RecordManager
            // object.
            get { return (ObservableCollection<tr4lData.tbl_timerecordsRow>)GetValue(LastUserRecordsProperty); }
        }


        /// <summary>
        /// Description: The current record state
        /// Changes: 
        ///     - Start
        ///     - Stop
        ///     - Manual Stop (time break)
        /// </summary>
        internal static readonly DependencyPropertyKey IsRecordActivePropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "IsRecordActive",
            typeof(bool?),
            typeof(RecordManager),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                )
            );
        /// <summary>
        /// Description: The current record state
        /// Changes: 
        ///     - Start
        ///     - Stop
        ///     - Manual Stop (time break)
        /// </summary>
        public static readonly DependencyProperty IsRecordActiveProperty = IsRecordActivePropertyKey.DependencyProperty;
        /// <summary>
        /// Description: The current record state
        /// Changes: 
        ///     - Start
        ///     - Stop
        ///     - Manual Stop (time break)
        /// </summary>
        public bool? IsRecordActive
        {
            // Stays null until the first start, stop or restore event; callers compare it with
            // true, so null behaves like inactive.
            get { return (bool?)GetValue(IsRecordActiveProperty); }
            internal set { SetValue(IsRecordActivePropertyKey, value); }
        }

        /// <summary>
        /// Changes: 
        ///     1) StartTimeRecord(long)   with a new record
        ///     2) StopTimeRecord()        with null in all variants
        /// </summary>
        tr4lData.tbl_timerecordsRow _activeRecord;
        /// <summary>
        /// Changes: 
        ///     1) StartTimeRecord(long)   with a new record
        ///     2) StopTimeRecord()        with null in all variants
        /// </summary>
        public tr4lData.tbl_timerecordsRow ActiveRecord
        {
            get
            {
                // Null while no record runs; StopTimeRecord clears it after saving, and a restore
                // after sign-in fills it again.
                return _activeRecord;
            }
        }
        #endregion

        #region Privates
        /// <summary>
        /// The static project lookups use this table only when it holds exactly one row whose ID
        /// matches the requested project; otherwise they query the database.
        /// </summary>
        static tr4lData.tbl_projectsDataTable ProjectCache;

        /// <summary>
        /// Holds the in-memory tbl_timerecords table that new rows are added to and that each
        /// Update writes back.
        /// </summary>
        private tr4lData tr4lDataSet;
        private tbl_timerecordsTableAdapter tbl_timerecordsTableAdapter;
        private tbl_projectsTableAdapter tbl_projectsTableAdapter;
        private tbl_clientsTableAdapter tbl_clientsTableAdapter;
        private tbl_statusTableAdapter tbl_statusTableAdapter;
        #endregion

        /// <summary>
        /// Checks the timeline for unfilled records
        /// </summary>
        /// <returns>-1 if no open record found, otherwise the found ID</returns>
        private long AreThereUnfinishedRecords()
        {
            // Uses its own adapter and returns a separate table, so tr4lDataSet is left as it was.
            var adapter = new tbl_timerecordsTableAdapter();
            adapter.Adapter.ContinueUpdateOnError = true;
            tr4lData.tbl_timerecordsDataTable unfinishedRecords = adapter.GetDataByFillByUnfinishedRecords(UserID);

            if (unfinishedRecords.Rows.Count == 0)
            {
                return -1;
            }
            else if (unfinishedRecords.Rows.Count > 1)
            {
                // More than one open record for the user counts as inconsistent data; the
                // exception, with code T4RM003, propagates out of the authentication handler.
                throw new Exception("Die Datenbank wurde manipuliert. Der ordnungsgemäße Betrieb des Programmes ist nicht sichergestellt.\r\nBitte kontaktieren Sie Ihren Administrator.\r\n\r\nFehlercode: T4RM003");
            }

            return (long)unfinishedRecords.Rows[0]["ID"];
        }
        /// <summary>
        /// Presenter Method for filling the user's time records
        /// </summary>
        /// <param name="ForceID">(Optional) If set, the adapter will use the new overload (including Unfinished records)</param>
        private void FillLastUserRecords(long ForceID = -1)
        {
            // -1 means no open record. Passing an ID switches to the query that also returns that
            // unfinished record, so FindByID can locate it afterwards. Both queries cover midnight
            // today up to now and replace the table's contents.
            if (ForceID != -1)
            {
                tbl_timerecordsTableAdapter.FillByEndTimeBetweenUserAndUnfinished(
                    tr4lDataSet.tbl_timerecords,
                    UserID,
                    DateTime.Today,
                    DateTime.Now,
                    ForceID
                    );
            }
            else
            {
                tbl_timerecordsTableAdapter.FillByEndTimeBetweenAndUser(
                    tr4lDataSet.tbl_timerecords,
                    DateTime.Today,
                    DateTime.Now,
                    UserID
                    );
            }
        }

        /// <summary>
        /// Distinct project IDs ordered by last use, most recent at the end; the
        /// LastActiveProjectID setter moves an existing ID to the end instead of adding a
        /// duplicate.
        /// </summary>
        List<long> FinishedProjects = new List<long>();

        /// <summary>
        /// Default constructor for setting up the class
        /// </summary>
        public RecordManager()
        {
            // Order of subscription is order of execution: on start IsRecordActive is set before
            // the project moves to the end of FinishedProjects, and on stop the flag is cleared
            // before the history update is raised.
            this.RecordStarted          += new RecordChangedEventHandler(RecordManager_UpdateIsActiveProperty);
            this.RecordStarted          += new RecordChangedEventHandler(RecordManager_UpdateLastActiveProjectID);
            this.RecordStopped          += new RecordChangedEventHandler(RecordManager_UpdateIsActiveProperty);
            this.LastActiveRecordRestored += new RecordChangedEventHandler(RecordManager_UpdateIsActiveProperty);
            this.RecordStopped          += new RecordChangedEventHandler(RecordManager_RecordStopped);
            this.LastActiveRecordRestored += new RecordChangedEventHandler(RecordManager_UpdateLastActiveProjectID);
        }

        private void RecordManager_UpdateLastActiveProjectID(object sender, RecordChangedEventArgs e)
        {
            this.LastActiveProjectID = e.ProjectID;
        }

        #region Event Handlers and their handles
        /// <summary>
        /// Presenter Method for change the dependency property when an event fires
        /// </summary>
        /// <param name="e">The Event Handlers event args</param>
        private void RecordManager_UpdateIsActiveProperty(object sender, RecordChangedEventArgs e)
        {
            // Start and Restored both give true; only Stop gives false.
            this.SetValue(IsRecordActivePropertyKey, !(e.CurrentStatus == RecordChangedEventArgs.RecordStatus.Stop));
        }
        #endregion

        /// <summary>
        /// Gets control over the current instance
        /// </summary>
        private static RecordManager currentRecordManager = null;

        /// <summary>
        /// Must run before StartTimeRecord, UpdateTimeRecord or GetLastProjectRecordComment, which
        /// all use the adapters or dataset created here.
        /// </summary>
        public void Initialize()
        {
            UserSecurity.Users.AuthenticatedUserChanged += Users_AuthenticatedUserChanged;
            #region Table Adapter Initialisations
            this.tr4lDataSet = new tr4lData();

            this.tbl_timerecordsTableAdapter = new tbl_timerecordsTableAdapter();
            // Each fill replaces the table contents instead of appending to rows from an earlier
            // fill.
            this.tbl_timerecordsTableAdapter.ClearBeforeFill = true;
            // A failed row update throws instead of being recorded as an error on the row.
            this.tbl_timerecordsTableAdapter.Adapter.ContinueUpdateOnError = false;

            this.tbl_projectsTableAdapter = new tbl_projectsTableAdapter();
            this.tbl_projectsTableAdapter.Adapter.ContinueUpdateOnError = true;

            this.tbl_clientsTableAdapter = new tbl_clientsTableAdapter();
            this.tbl_clientsTableAdapter.Adapter.ContinueUpdateOnError = true;

            this.tbl_statusTableAdapter = new tbl_statusTableAdapter();
            this.tbl_statusTableAdapter.Adapter.ContinueUpdateOnError = true;
            #endregion
        }

        /// <summary>
        /// Event Handler for updating the history when a record was stopped
        /// </summary>
        private void RecordManager_RecordStopped(object sender, RecordChangedEventArgs e)
        {
            // Lets history views reload after each stop.
            this.UpdateTimeRecordHistoryRecords();
        }
        public void StartPreviousTimeRecord()
        {
            // Example: FinishedProjects [5, 9] with 9 running. The previous ID is 5; starting it
            // stops 9 and moves 5 to the end, giving [9, 5], so a second call switches back to 9.
            // With fewer than two entries null is passed, and StartTimeRecord falls back to the
            // last project.
            this.StartTimeRecord(PreviousActiveProjectID);
        }
        public void StartTimeRecord(long? Project_ID = null)
        {
            if (IsRecordActive != null && IsRecordActive.Value == true)
            {
                // Invoke is synchronous, so the running record is fully stopped on the UI thread
                // before the new row is created.
                if (App.MainWindowInstance != null)
                {
                    // Invoke to GUI Thread!!
                    App.MainWindowInstance.Dispatcher.Invoke(
                    new Action(() => { this.StopTimeRecord(); }));
                }
                else
                {
                    this.StopTimeRecord();
                }
            }
            // Without an explicit project the most recently used one is restarted. If there is
            // none, the method returns, and a record stopped above stays stopped.
            if (!Project_ID.HasValue)
                if (LastActiveProjectID.HasValue) Project_ID = LastActiveProjectID;
            if (!Project_ID.HasValue) return;
            _activeRecord = this.tr4lDataSet.tbl_timerecords.Newtbl_timerecordsRow();
            // If the server time cannot be read, GetServerTime returns null and this cast throws,
            // after any running record has already been stopped.
            _activeRecord.StartTime = (DateTime)GetServerTime();
            _activeRecord.User_ID = UserID;
            _activeRecord.Project_ID = Project_ID.Value;
            // Every record starts with status 1; UpdateTimeRecord or StopTimeRecord can replace it
            // with the non-payroll status.
            _activeRecord.Status_ID = 1;
            _activeRecord.Comment = string.Empty;
            this.tr4lDataSet.tbl_timerecords.Addtbl_timerecordsRow(_activeRecord);
            // Adding the row and then calling Update inserts it into the database.
            tbl_timerecordsTableAdapter.Update(this.tr4lDataSet.tbl_timerecords);

            // Through the constructor's handlers this sets IsRecordActive to true and moves the
            // project to the end of FinishedProjects.
            OnRecordStarted(Project_ID.Value);
        }
        public void UpdateTimeRecord(string Comment, bool IsRelevantToPayroll)
        {
            // Only a running record can be changed; both false and null leave this method doing
            // nothing.
            if (IsRecordActive != true) return;
            if (Comment != null)
            {
                _activeRecord.Comment = Comment;
            }
            // Only a non-payroll flag changes the status, using the first row of the status query.
            // Passing true never resets a status that was already set.
            if (IsRelevantToPayroll == false)
            {
                tr4lData.tbl_statusDataTable Status = tbl_statusTableAdapter.GetDataByIsRelevantToPayrollFalse();
                if (Status != null && Status.Rows.Count > 0)
                {
                    _activeRecord.Status_ID = Status[0].ID;
                }
            }
            // Writes back every pending change in the table, not just the active row.
            tbl_timerecordsTableAdapter.Update(this.tr4lDataSet.tbl_timerecords);
        }

        public void StopTimeRecord(string Comment = null, bool IsRelevantToPayroll = true)
        {
            if (this.IsRecordActive != true || this.tbl_timerecordsTableAdapter == null)
            {
                return;
            }
            
            // With several subscribers, the values written by the last one are the ones used.
            if (this.CommentUpdateRequired != null)
            {
                this.CommentUpdateRequired(out Comment, out IsRelevantToPayroll);
            }

            if (Comment != null)
            {
                _activeRecord.Comment = Comment;
            }

            if (IsRelevantToPayroll == false)
            {
                tr4lData.tbl_statusDataTable Status = tbl_statusTableAdapter.GetDataByIsRelevantToPayrollFalse();
                if (Status != null && Status.Rows.Count > 0)
                {
                    _activeRecord.Status_ID = Status[0].ID;
                }
            }

            DateTime? endTime = this.GetServerTime();
            // Without a server time the method returns with the record still active. The new
            // comment and status stay in memory and are saved by the next successful Update.
            if (!endTime.HasValue) return;
            _activeRecord.EndTime = endTime.Value;
       
            tbl_timerecordsTableAdapter.Update(this.tr4lDataSet.tbl_timerecords);
            // Cleared only after the save succeeds; with ContinueUpdateOnError off, a failed save
            // throws and leaves the record active.
            _activeRecord = null;

            // Starting or restoring a record sets LastActiveProjectID, so this is the project of
            // the record just stopped. Its handlers clear IsRecordActive and raise HistoryUpdate.
            OnRecordStopped(LastActiveProjectID.Value);

            if (App.MainWindowInstance != null)
                App.MainWindowInstance.UpdateClientAndProjectList();
        }
        /// <summary>
        /// Inserts a finished record directly through a new adapter, bypassing tr4lDataSet and the
        /// active record. Insert takes project before user and status last, so the argument order
        /// differs from this method's parameter order.
        /// </summary>
        public void SaveManualRecord(long _userID, long _ProjectID, DateTime _StartTime, DateTime _EndTime, string _Comment, long _StatusID, decimal _TravelCosts, double _TravelDistance)
        {
            tr4lDataTableAdapters.tbl_timerecordsTableAdapter newAdapter = new tbl_timerecordsTableAdapter();
            newAdapter.Insert(_ProjectID, _userID, _StartTime, _EndTime, _Comment, _TravelCosts, _TravelDistance, _StatusID);
            UpdateTimeRecordHistoryRecords();
            if (App.MainWindowInstance != null)
                App.MainWindowInstance.UpdateClientAndProjectList();
        }

        /// <summary>
        /// Example: FinishedProjects [3, 7, 5] gives 7 here and 5 for LastActiveProjectID.
        /// </summary>
        public long? PreviousActiveProjectID
        {
            get
            {
                if (this.FinishedProjects.Count < 2)
                    return null;
                return FinishedProjects[this.FinishedProjects.Count - 2];
            }
        }

        public long? LastActiveProjectID
        {
            get
            {
                if (this.FinishedProjects.Count < 1)
                    return null;
                return FinishedProjects[this.FinishedProjects.Count - 1];
            }
            set
            {
                // Null is ignored. Otherwise the ID moves to the end: with [3, 7, 5], setting 7
                // gives [3, 5, 7].
                if (value == null) return;
                if (this.FinishedProjects.Contains(value.Value))
                {
                    this.FinishedProjects.Remove(value.Value);
                }
                this.FinishedProjects.Add(value.Value);
            }
        }

        #region Event Methods
        public delegate void RecordChangedEventHandler(object sender, RecordChangedEventArgs e);
        public event RecordChangedEventHandler RecordStarted;
        public event RecordChangedEventHandler RecordStopped;

        /// <summary>
        /// Raising this directly also runs the constructor's handlers, which change IsRecordActive
        /// and FinishedProjects even when no row was created.
        /// </summary>
        public void OnRecordStarted(long ProjectID)
        {
            if (RecordStarted != null)
            {
                RecordStarted(this, new RecordChangedEventArgs(ProjectID, RecordChangedEventArgs.RecordStatus.Start));
            }
        }

        public void OnRecordStopped(long ProjectID)
        {
            if (RecordStopped != null)
            {
                RecordStopped(this, new RecordChangedEventArgs(ProjectID, RecordChangedEventArgs.RecordStatus.Stop));
            }
        }
        public class RecordChangedEventArgs : EventArgs
        {
            public enum RecordStatus
            {
                Start,
                Stop,
                /// <summary>
                /// A restored record counts as active in RecordManager_UpdateIsActiveProperty.
                /// </summary>
                Restored
            };

            public RecordChangedEventArgs(long _ProjectID, RecordStatus _CurrentStatus)
            {
                this.ProjectID = _ProjectID;
                this.CurrentStatus = _CurrentStatus;
            }

            public long ProjectID { get; internal set; }
            public RecordStatus CurrentStatus { get; internal set; }
        }
        #endregion

        /// <summary>
        /// Gets the Servertime from SQL-Server
        /// </summary>
        /// <returns>DateTime Object of Server Time, null if it could not be read</returns>
        public DateTime? GetServerTime()
        {
            // GETDATE returns the database server's local clock, so start, end and duration all
            // come from one clock rather than from each client machine.
            string sql = "SELECT GETDATE() AS now;";
            // MinValue acts as the not-read marker that is turned into null at the end.
            DateTime retVal = DateTime.MinValue;
            var conn = new SqlConnection(Properties.Settings.Default.tr4lConnectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            // Any failure to connect or read is swallowed, which leaves retVal at MinValue and
            // makes the method return null.
            try
            {
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                // The return value of Read is ignored; if no row came back, GetDateTime throws and
                // the catch handles it.
                reader.Read();
                retVal = reader.GetDateTime(0);
                reader.Dispose();
            }
            catch { }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return retVal == DateTime.MinValue ? (DateTime?)null : retVal;
        }
        void Users_AuthenticatedUserChanged(bool IsAUserAuthenticated)
        {
            if (!IsAUserAuthenticated)
                return;
            // UserID must be set before the unfinished-records query, which filters by it.
            UserID = UserSecurity.Users.AuthenticatedUser.ID;
            // Can throw when more than one open record exists; see AreThereUnfinishedRecords.
            long ID = AreThereUnfinishedRecords();
            if (ID == -1)
            {
                // No Open Record found, Bypass
            }
            else
            {
                // Open Record found - activate / fill stuff!
                this.FillLastUserRecords(ID);
                // FindByID succeeds because the fill above included the open record.
                this._activeRecord = this.tr4lDataSet.tbl_timerecords.FindByID(ID);
                if (this._activeRecord == null) return;
                // Its handlers set IsRecordActive to true and make the restored project the last
                // active one.
                OnLastActiveRecordRestored(this._activeRecord.Project_ID);
            }
        }

        public event RecordChangedEventHandler LastActiveRecordRestored;

        void OnLastActiveRecordRestored(long ProjectID)
        {
            if (LastActiveRecordRestored != null)
            {
                LastActiveRecordRestored(this, new RecordChangedEventArgs(ProjectID, RecordChangedEventArgs.RecordStatus.Restored));
            }
        }
        /// <summary>
        /// Returns an empty string unless exactly one project row matches; a null Caption also
        /// becomes an empty string through ToString.
        /// </summary>
        public static string GetProjektName(long _ProjektID)
        {
            tr4lData.tbl_projectsDataTable ProjectList = null;
            if (ProjectCache != null && ProjectCache.Rows.Count == 1 && ProjectCache.Rows[0].Field<long>("ID") == _ProjektID)
            {
                ProjectList = ProjectCache;
            }
            else
            {
                tbl_projectsTableAdapter query = new tbl_projectsTableAdapter();
                ProjectList = query.GetDataByID(_ProjektID);
            }
            if (ProjectList.Rows.Count != 1)
                return string.Empty;
            string n = ProjectList.Rows[0]["Caption"].ToString();
            return n;
        }
        /// <summary>
        /// Same lookup as GetProjektName, but it reads the Reference column.
        /// </summary>
        public static string GetProjektReference(long _ProjektID)
        {
            tr4lData.tbl_projectsDataTable ProjectList = null;
            if (ProjectCache != null && ProjectCache.Rows.Count == 1 && ProjectCache.Rows[0].Field<long>("ID") == _ProjektID)
            {
                ProjectList = ProjectCache;
            }
            else
            {
                tbl_projectsTableAdapter query = new tbl_projectsTableAdapter();
                ProjectList = query.GetDataByID(_ProjektID);
            }
            if (ProjectList.Rows.Count != 1)
                return string.Empty;
            string n = ProjectList.Rows[0]["Reference"].ToString();
            return n;
        }
        /// <summary>
        /// Goes from project to client and converts the client's Color text to a brush. White is
        /// returned when either row is missing; a Color string BrushConverter cannot parse throws.
        /// </summary>
        public static SolidColorBrush GetProjektColor(long _ProjektID)
        {
            tr4lData.tbl_projectsDataTable ProjectList = null;
            if (ProjectCache != null && ProjectCache.Rows.Count == 1 && ProjectCache.Rows[0].Field<long>("ID") == _ProjektID)
            {
                ProjectList = ProjectCache;
            }
            else
            {
                tbl_projectsTableAdapter query = new tbl_projectsTableAdapter();
                ProjectList = query.GetDataByID(_ProjektID);
            }
            if (ProjectList.Rows.Count != 1)
                return new SolidColorBrush(Colors.White);

            long clientID = (long)ProjectList.Rows[0]["Client_ID"];

            tr4lDataTableAdapters.tbl_clientsTableAdapter clientAdapter = new tbl_clientsTableAdapter();
            tr4lData.tbl_clientsDataTable clientTable = clientAdapter.GetDataByID(clientID);
            if (clientTable.Rows.Count == 1)
            {
                BrushConverter brushConverter = new BrushConverter();
                SolidColorBrush brush = (SolidColorBrush)brushConverter.ConvertFromString(clientTable.Rows[0]["Color"].ToString());
                return brush;
            }
            else
                return new SolidColorBrush(Colors.White);
        }

        public TimeSpan GetDuration()
        {
            TimeSpan Duration = new TimeSpan();
            try
            {
                // Example: start 09:00 and server time 10:30 give 01:30. With no active record, or
                // no server time, the exception is caught and TimeSpan.MinValue is returned as the
                // marker.
                Duration = this.GetServerTime().Value - _activeRecord.StartTime;
            }
            catch
            {
                Duration = TimeSpan.MinValue;
            }
            return Duration;
        }

        public string GetLastProjectRecordComment(long _ProjectID)
        {
            // Reads the user from the active record, so it needs a running record.
            tr4lData.tbl_timerecordsDataTable LastProjectdata = this.tbl_timerecordsTableAdapter.GetDataByProjectUser(this._activeRecord.User_ID, _ProjectID);
            // One row gives an empty string and no rows give null. With more rows it returns the
            // comment of the second-to-last row in the query's order; for example, three rows give
            // index 1.
            if (LastProjectdata.Rows.Count == 1)
            {
                return string.Empty;
            }
            else if (LastProjectdata.Rows.Count > 0)
            {
                return LastProjectdata.Rows[LastProjectdata.Rows.Count - 2]["Comment"].ToString();
            }
            else
            {
                return null;
            }
        }

        #region History
        public DateTime? HistoryFilterCache { get; set; }

        public event EventHandler HistoryUpdate;
        public event EventHandler HistoryInvalidated;
        public event EventHandler HistoryLocked;
        public event EventHandler HistoryUnlocked;
        public event EventHandler HistoryShow;

        /// <summary>
        /// Each of these history methods only raises its event with empty EventArgs; the history
        /// itself is kept by the subscribers.
        /// </summary>
        public void InvalidateTimeRecordHistoryRecords()
        {
            if (HistoryInvalidated != null)
            {
                HistoryInvalidated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raised after each stop and each manual save so subscribers reload their history.
        /// </summary>
        public void UpdateTimeRecordHistoryRecords()
        {
            if (HistoryUpdate != null)
            {
                HistoryUpdate(this, new EventArgs());
            }
        }

        public void LockTimeRecordHistory()
        {
            if (HistoryLocked != null)
            {
                HistoryLocked(this, new EventArgs());
            }
        }

        public void UnlockTimeRecordHistory()
        {
            if (HistoryUnlocked != null)
            {
                HistoryUnlocked(this, new EventArgs());
            }
        }

        public void ShowHistoryDemanded()
        {
            if (HistoryShow != null)
            {
                HistoryShow(this, new EventArgs());
            }
        }
        #endregion
    }
}
