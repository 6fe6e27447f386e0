using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace RALDAVEL.Library.Modules.AccessManager
{
    /// <summary>
    /// A class to encapsulate whether a user has a right or not. Supports Groups, and imports all user access
    /// needed in a thread ,sothe GUI work will not have to wait for the trip to the database. Initialize, and subscribe to IsLoadedEvent
    /// to see when the class is ready.
    /// </summary>
    public class HasUserAccess
    {
        #region Properties

        /// <summary>
        /// A valid User ID number so the access can be checked for this user. Can be negative.
        /// </summary>
        private long userID;
        /// <summary>
        /// The ID number for the user whose group access you wish to examine.
        /// </summary>
        public long UserID
        {
            get { return userID; }
            set 
            {
                // Negative IDs are valid and are stored as passed in.
                userID = value;

                // Every assignment reloads everything, including the admin check against the
                // database, so the constructor's own call makes it run twice.
                initialisizeHasUserAccess();
            }
        }

        /// <summary>
        /// The connectionstring the blackground worker will use to retrieve information from the Database.
        /// It is important this class is set with the correct connection string before callign InitializeHasUserAccess();
        /// </summary>          
        private string ConnectionString;

        /// <summary>
        /// Whether the core information is loaded yet or not. Can also run way ahead of hand if the database
        /// Can not be opened or the wrong connectionstring or id is put in.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Whether the core information is loaded yet or not. Can also run way ahead of hand if the database
        /// Can not be opened or the wrong connectionstring or id is put in.
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            set 
            {
                // The event fires only on a false-to-true transition; setting true twice raises it
                // once.
                if(value == this.isLoaded)
                {
                    return;
                }

                isLoaded = value;
                if (value)
                {
                    this.OnIsLoaded();
                }
            }
        }

        /// <summary>
        /// A list of all the groups that are allowed logic in this class. Blank lists have
        /// no access allowed. Null lists enter GODMODE where the user has every right possible
        /// to everything.
        /// </summary>
        private List<Group> Groups = new List<Group>();

        /// <summary>
        /// whether the user is an administrator, returns Null if unknown.
        /// </summary>
        private bool? isUserAdmin = false;


        
        #endregion
        #region Constructor
        /// <summary>
        /// A class to encapsulate whether a user has a right or not. Supports Groups, and imports all user access
        /// needed in a thread ,sothe GUI work will not have to wait for the trip to the database. Initialize, and subscribe to IsLoadedEvent
        /// to see when the class is ready.
        /// </summary>
        /// <param name="_UserID">A valid User ID number so the access can be checked for this user. Can be negative.</param>
        /// <param name="_ConnectionString">The connectionstring the blackground worker will use to retrieve information from the Database</param>
        public HasUserAccess(long _UserID,string _ConnectionString)
        {
            this.ConnectionString = _ConnectionString;
            UserID = _UserID;
            // Because the UserID setter has already started a load, this second call clears Groups
            // and starts another background worker; whichever worker completes last decides the
            // Groups that remain.
            initialisizeHasUserAccess();
      
        }
        #endregion

        #region IsLoadedEventAndVirtual
        /// <summary>
        /// Delegate used for the HasUserAccess Class.
        /// </summary>
        /// <param name="sender"></param>
        public delegate void IsLoadedDelegate(object sender);

        /// <summary>
        /// This event is fired when the Worker Thread has successfully finished loading the database into memory. 
        /// Use the MessageBox.Show(HasUserAccess["SomeRight"]); to access the loaded information.
        /// </summary>
        public event IsLoadedDelegate IsLoadedEvent;
        /// <summary>
        /// This function is called when the Worker Thread has successfully finished loading the database into memory.
        /// Use the MessageBox.Show(HasUserAccess["SomeRight"]); to access the loaded information.
        /// </summary>
        public virtual void OnIsLoaded()
        {
            if (IsLoadedEvent != null)
                IsLoadedEvent(this);
        }
        #endregion

        /// <summary>
        /// Refreshs and reloads all the information about the users group access to the database.
        /// </summary>
        public void Refresh()
        {
            initialisizeHasUserAccess();
        }

        /// <summary>
        /// Use this indexer to check whether this user has the specified right or not. Always returns False if database access is still in progress or
        /// was terminated in an unexpected fashion.
        /// </summary>
        /// <param name="_Right"></param>
        /// <returns></returns>
        public bool this[string _Right]  //we don't care about case
        {
            get
            {
                // A null _Right throws here. ToLower uses the current culture, as the stored names
                // do, so both sides are folded alike.
                _Right = _Right.ToLower();

                //handle GODMODE
                if (isUserAdmin.HasValue && isUserAdmin == true)
                {
                    return true;
                }

                //check if the user is in a group that allows it
                if(isUserInGroup(_Right))
                {
                    return true;
                }

                //check if the user has been added to the individual user right list that allows it.
                if (hasUserModuleAccess(_Right))
                {
                    return true;
                }

                return false;

            }
        }

        /// <summary>
        /// Resets the thread so all arrays are cleared. IsLoaded is set to false and IsLoadedEvent is fired when done.
        /// </summary>
        private void initialisizeHasUserAccess()
        {
            // Clearing before the reload means the indexer answers false for non-admin rights
            // until the worker completes.
            IsLoaded = false;

            // Groups becomes null after a failed load; it is recreated so Clear does not throw.
            if (Groups == null)
            {
                Groups = new List<Group>();
            }

            Groups.Clear();

            loadGroups();
        }
        /// <summary>
        /// Loads the permissions groups from the DB into memory.
        /// </summary>
        private void loadGroups()
        {
            //Lets see if the user is a world admin
            using (SqlConnection sqlConnection = new SqlConnection(this.ConnectionString))
            {
                sqlConnection.Open();

                // This query runs synchronously on the calling thread; only the group tables are
                // read in the background.
                SqlCommand cmd = new SqlCommand("SELECT IsGodModeEnabled FROM tbl_user WHERE ID = @ID;", sqlConnection);
                cmd.Parameters.AddWithValue("@ID", this.UserID);

                // CloseConnection closes the connection when the reader is closed; the using block
                // disposes it in any case.
                SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                bool hasRow = reader.Read();

                // A NULL IsGodModeEnabled, or an ID that matches no row, leaves the admin
                // status unknown (null).
                isUserAdmin = (hasRow && !reader.IsDBNull(0)) ? (bool?)reader[0] : null;

                reader.Close();
            }

            //if they are, we are fully loaded; this is reported through a worker as well, so that
            //IsLoadedEvent reaches those who subscribe after the constructor.
            if (isUserAdmin.HasValue && isUserAdmin == true)
            {
                System.ComponentModel.BackgroundWorker loaded = new System.ComponentModel.BackgroundWorker();
                loaded.RunWorkerCompleted += (sender, e) => this.IsLoaded = true;
                loaded.RunWorkerAsync();
                return;
            }

            //if not, fire off a thread to figure it out.
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();

            // Specify the method to run in the background thread.
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // Start executing BackgroundWorker.
            bw.RunWorkerAsync(ConnectionString);
        }



        /// <summary>
        /// Thread task to retrieve database information as a DataTable in a backtround thread.
        /// </summary>
        /// <param name="sender">Automatically provided by the called.</param>
        /// <param name="e">automatically provided by thc caller. The ConnectionString for the database as a string should be in the Event Argument.</param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The connection string travels as the worker argument, read once when the work
                // starts.
                string connectionString = (string)e.Argument;

                DataTable dt_Groups = getDataTable("Select * FROM tbl_userGroups;",connectionString);

                //tbl_groupAccess is superkey: primary key.
                DataTable dt_GroupAccess = getDataTable("Select * FROM tbl_groupAccess;", connectionString);

                DataTable dt_Modules = getDataTable("Select * FROM tbl_module;",connectionString);
                
                //tbl_userAccess is superkey: primary key.
                DataTable dt_UserAccess = getDataTable( "Select * FROM tbl_userAccess;",connectionString);

                //Build the Groups Array
                List<Group> result_Groups = new List<Group>();

                // This is a nested loop over every row of each table, roughly groups ×
                // (groupAccess × modules + userAccess) row visits. All users are loaded, not just
                // UserID.
                foreach(DataRow groupRow in dt_Groups.Rows)
                {
                    Group newGroup = new Group();

                    // Names and internal names are lower-cased here so the lower-cased right in
                    // the indexer can match them with ordinal Equals and Contains.
                    newGroup.Name = groupRow["Caption"].ToString().ToLower();

                    //Get the List of Modules
                    foreach (DataRow moduleAccessRow in dt_GroupAccess.Rows)
                    {
                        // The IDs are unboxed as Int64, so these columns have to be bigint. An int
                        // column throws InvalidCastException here, and that cancels the whole
                        // load.
                        if (object.Equals((Int64)moduleAccessRow["Group_ID"], (Int64)groupRow["ID"]))
                        {
                           
                            foreach (DataRow moduleRow in dt_Modules.Rows)
                            {
                                if (object.Equals((Int64)moduleRow["ID"],(Int64)moduleAccessRow["Module_ID"]))
                                {
                                    newGroup.Modules.Add(moduleRow["InternalName"].ToString().ToLower());
                                    // Only the first module row with a matching ID is used. If
                                    // several share an ID, the later ones are ignored.
                                    break; //we already found it, may as well skip to the next entry.
                                }

                            }
                        }

                    }

                    //Get the List of Users
                    foreach (DataRow userAccessRow in dt_UserAccess.Rows)
                    {

                        if (object.Equals((Int64)userAccessRow["Group_ID"], (Int64)groupRow["ID"]))
                        {
                            newGroup.Users.Add((Int64)userAccessRow["User_ID"]);
                        }
                    }

                    //Add the Group to the Resultant Array.

                    result_Groups.Add(newGroup);
                       
                }

                //Pass the finished object to the caller/backgroundworker_Finished

                e.Result = result_Groups;

            }
            catch
            {
                // Any exception, whether from a connection problem, a missing column or a DBNull
                // in an Int64 cast, only marks the work cancelled. Because of this, e.Result is
                // never read in the completed handler, where reading it would throw.
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Method that is fired when the background worker has completed or quit or been cancelled.
        /// </summary>
        /// <param name="sender">Automatcially provided by the caller.</param>
        /// <param name="e">AUtomatcially provided by the caller.</param>
        private void bw_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e)
        {
            //All the data has been handled in the background worker, just update the smaller permissions list to reference the new information.

            if(!e.Cancelled)
            {
                // This runs on the thread that started the worker when that thread has a
                // synchronization context, such as a UI thread; otherwise it runs on a pool thread
                // while the indexer may be reading Groups.
                Groups = (List<Group>)e.Result;
            }
            else
            {
                // A null Groups makes both lookups answer false, so a failed load denies every
                // right to a user who is not an administrator.
                Groups = null;
            }

           // IsLoaded is set even after a cancelled load, so the event fires on failure too.
           // Listeners cannot tell success from failure except by what the indexer answers
           // afterwards.
           IsLoaded = true;
        }

        /// <summary>
        /// Runs the query against the database and returns the result as a DataTable.
        /// </summary>
        /// <param name="_queryString">The query to run.</param>
        /// <param name="_connectionString">The connectionstring for the database.</param>
        /// <returns></returns>
        private static DataTable getDataTable(string _queryString, string _connectionString)
        {
            using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
            {
                // Load consumes the reader fully before it is closed, so the table stays usable
                // after the connection ends.
                DataTable table = new DataTable();

                sqlConnection.Open();

                SqlCommand cmd = new SqlCommand(_queryString, sqlConnection);

                SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                table.Load(reader);

                reader.Close();

                return table;
            }
        }


        #region access logic

        /// <summary>
        /// Determines if this user is a member of the specified group. Requires that Groups is valid, but will not
        /// check if the group is male, not empty, valulable.
        /// </summary>
        /// <param name="_Group"></param>
        /// <returns></returns>
        private bool isUserInGroup(string _GroupName)
        {
            if (Groups == null)
            {
                return false;
            }
                

            foreach (Group group in Groups)
            {
                if (group.Name.Equals(_GroupName) && group.Users.Contains(UserID))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Determines whether the user has  been added to an access list that adds this right
        /// specified.
        /// </summary>
        /// <param name="_Module"></param>
        /// <returns></returns>
        private bool hasUserModuleAccess(string _ModuleName)
        {
            if (Groups == null)
            {
                return false;
            }


            foreach (Group group in Groups)
            {
                if (group.Modules.Contains(_ModuleName) && group.Users.Contains(UserID))
                {
                    return true;
                }
            }

            return false;
        }


        #endregion

        /// <summary>
        /// Class to organize a security modules access.
        /// </summary>
        public class Group
        {
            /// <summary>
            /// The name of the group. "Public Servant" would be a Group Name.
            /// </summary>
            public string Name = string.Empty;

            /// <summary>
            /// Gets whether the user ID is in this group in the database or not. Cheaper than looping throught he array whenever the class is queried.
            /// </summary>
            /// <param name="_UserID"></param>
            /// <returns></returns>
            public bool HasUser(Int64 _UserID)
            {
                if (Users.Contains(_UserID))
                {
                    return true;
                }
                
                return false;
            }
            /// <summary>
            /// An array of User ID's that are assigned this group.
            /// </summary>
            public List<Int64> Users = new List<Int64>();


            /// <summary>
            /// Gets whether the module internal name is in this group in the cached Memory copy or not. Cheaper than looping throught he array whenever the class is queried.
            /// </summary>
            /// <param name="_internalName"></param>
            /// <returns></returns>
            public bool HasModule(string _internalName)
            {
                if (this.Modules.Contains(_internalName))
                {
                    return true;
                }

                return false;
            }
            /// <summary>
            /// An array of the Module internal names that a member of this group could access. Quicker than PropertyName["TRV_Permsissio..."] form Property grid. Also , does not handle the actual LOCK LOCK_ACCESS string, only the property name internal field.
            /// </summary>
            public List<string> Modules = new List<string>();

            

        }

    }



    
}
