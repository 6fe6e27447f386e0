/*
 * Builds an in-memory report tree of clients, their projects and each project's users from
 * time-record rows, taking names from the client, project and user tables passed in. Each
 * AddRecord call finds or creates the matching client, project and user nodes. It then adds the
 * record's duration to the user, rounded up to the rounding step of the contract found in
 * ContractsRated. GetPrintData sums user minutes and costs up into projects and clients and
 * returns the tree. The header text shared by every client is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport
{
    public class PrintWrapper
    {
        #region " Properties "
        private DataTable ClientTable;
        private DataTable ProjectTable;
        private DataTable UserTable;
        /// <summary>
        /// Contract lookups run against the rows this table holds.
        /// </summary>
        private ContractsRated ContractsRatedTable;
        #endregion

        #region " Constructors "
        /// <summary>
        /// Root of the report tree. GetPrintData returns this same list, so callers and later
        /// AddRecord calls share it.
        /// </summary>
        List<PrintClient> PrintData = new List<PrintClient>();
        string DateString = String.Empty;

        public PrintWrapper(DataTable _ClientTable, DataTable _ProjectTable, DataTable _UserTable, DateTime _From, DateTime _To, bool _AllRecords, string _ConnectionString)
        {
 
            ClientTable = _ClientTable;
            ProjectTable = _ProjectTable;
            UserTable = _UserTable;
            ContractsRatedTable = new ContractsRated(_ConnectionString);

            // With _AllRecords, _From and _To are ignored. Otherwise both dates are written with
            // the current culture's short date and time patterns.
            if (_AllRecords)
            {
                DateString = "Bericht: gesamter Zeitraum";
            }
            else 
            {
                DateString = "Bericht: von " + _From.ToShortDateString() + " " + _From.ToShortTimeString() + " Uhr bis "
                + _To.ToShortDateString() + " " + _To.ToShortTimeString() + " Uhr";
            }
        }
        #endregion

        #region " Methods "
        /// <summary>
        /// Expects Project_ID and User_ID as long and StartTime and EndTime as DateTime; a missing
        /// column or another type makes the casts throw. Each node is found by a linear search of
        /// what has already been added.
        /// </summary>
        public void AddRecord(DataRow _Row) 
        {
            #region " Findet zu aktualisierenden Kunden "
            PrintClient client = null;
            // A project missing from ProjectTable gives client ID -1. Such records gather under
            // one client with that ID, and its caption stays empty unless ClientTable has a row
            // with ID -1.
            long ClientIDTemp = getClientID((long)_Row["Project_ID"]);

            foreach (PrintClient c in PrintData)
            {
                if (c.ClientID == ClientIDTemp)
                {
                    client = c;
                    break;
                }
            }

            if (client == null)
            {
                client = new PrintClient();
                client.ClientID = ClientIDTemp;

                foreach (DataRow c in ClientTable.Rows)
                {
                    if ((long)c["ID"] == ClientIDTemp)
                    {
                        if (c["Caption"] != DBNull.Value)
                        {
                            client.Caption = c["Caption"].ToString();
                        }
                        if (c["ClientIdentifier"] != DBNull.Value)
                        {
                            client.ClientNumber = c["ClientIdentifier"].ToString();
                        }
                        break;
                    }
                }
                // Every client carries the same header text built in the constructor.
                client.DateString = DateString;

                PrintData.Add(client);
            }
            #endregion

            #region " Findet zu aktualisierendes Projekt "
            PrintProject project = null;
            foreach (PrintProject p in client.Projects)
            {
                if (p.ProjectID == (long)_Row["Project_ID"])
                {
                    project = p;
                    project.Rounding = getRoundingMinutes(client.ClientID, project.ProjectID, (DateTime)_Row["StartTime"]);
                    break;
                }
            }
            if (project == null)
            {
                project = new PrintProject();
                project.ProjectID = (long)_Row["Project_ID"];
                foreach (DataRow p in ProjectTable.Rows)
                {
                    if ((long)p["ID"] == project.ProjectID)
                    {
                        if (p["Caption"] != DBNull.Value)
                        {
                            project.Caption = p["Caption"].ToString();
                        }
                        if (p["Reference"] != DBNull.Value)
                        {
                            project.Reference = p["Reference"].ToString();
                        }
                        if (p["Description"] != DBNull.Value)
                        {
                            project.Description = p["Description"].ToString();
                        }
                        break;
                    }
                }
                client.Projects.Add(project);
            }
            #endregion

            #region " Findet zu aktualisierenden Nutzer "
            PrintUser user = null;
            foreach (PrintUser u in project.Users)
            {
                if (u.UserID == (long)_Row["User_ID"])
                {
                    user = u;
                    break;
                }
            }
            if (user == null)
            {
                user = new PrintUser();
                user.UserID = (long)_Row["User_ID"];

                foreach (DataRow u in UserTable.Rows)
                {
                    if ((long)u["ID"] == user.UserID)
                    {
                        // A female user titled "Dr." gets "Frau Dr. " followed by forename and
                        // surname. A NULL or empty Title adds nothing, so a male user without a
                        // title reads "Herr " plus the names.
                        user.Caption = (((bool)u["GenderIsFemale"]) ? "Frau" : "Herr") + " " +
                            ((u["Title"] != DBNull.Value && !String.IsNullOrEmpty(u["Title"].ToString())) ? u["Title"].ToString() + " " : String.Empty) +
                            u["Forename"].ToString() + " " + u["Surname"].ToString();
                        break;
                    }
                }

                project.Users.Add(user);
            }
            #endregion

            #region " Aktualisiert Daten "
            // The step comes from the contract valid at this record's start time. Records of one
            // project can therefore be rounded differently when their contracts differ over the
            // period.
            int RoundingMinutes = getRoundingMinutes(client.ClientID, project.ProjectID, (DateTime)_Row["StartTime"]);
            user.Minutes += getDuration((DateTime)_Row["StartTime"], (DateTime)_Row["EndTime"], RoundingMinutes);
            #endregion
        }

        /// <summary>
        /// Falls back to 1 minute when no contract matches, so getDuration then only rounds
        /// leftover seconds up to a whole minute.
        /// </summary>
        private int getRoundingMinutes(long _ClientID, long _ProjectID, DateTime _From)
        {
            DataRow Contract = ContractsRatedTable.Find(_From, _ClientID, _ProjectID);
            if (Contract != null)
            {
                return (int)Contract["cRounding"];
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Sums bottom-up: each project gets the total of its users, then each client the total of
        /// its projects.
        /// </summary>
        public List<PrintClient> GetPrintData()
        {
            foreach (PrintClient c in PrintData)
            {
                // The totals are summed afresh, so every call gives the same result.
                c.Minutes = 0;
                c.Costs = 0;
                foreach (PrintProject p in c.Projects)
                {
                    p.Minutes = 0;
                    p.Costs = 0;
                    foreach (PrintUser u in p.Users)
                    {
                        p.Minutes += u.Minutes;
                        p.Costs += u.Costs;
                    }
                    c.Minutes += p.Minutes;
                    c.Costs += p.Costs;
                }
            }
            return PrintData;
        }

        /// <summary>
        /// A span of 1 h 7 min 30 s gives 60 + 7 + 1 = 68 minutes, because leftover seconds count
        /// as a full minute. With a 15-minute step the result then rises to 75. Milliseconds alone
        /// are not counted, and a step of 0 or less yields 0.
        /// </summary>
        private static int getDuration(DateTime _StartTime, DateTime _EndTime, int _RoundToMinute)
        { // Alle Zeiten werden aufgerundet
            if (_RoundToMinute <= 0)
            {
                return 0;
            }
            TimeSpan span = _EndTime - _StartTime;
            int result = span.Days * 1440 + span.Hours * 60 + span.Minutes + (span.Seconds > 0 ? 1 : 0);
            // Steps up one minute at a time, at most step minus one times, until the result is a
            // multiple of the step.
            while (result % _RoundToMinute != 0)
            {
                result += 1;
            }

            return result;
        }

        /// <summary>
        /// Linear scan of ProjectTable; -1 means no project has that ID.
        /// </summary>
        private long getClientID(long _ProjectID)
        {
            foreach (DataRow project in ProjectTable.Rows)
            {
                if ((long)project["ID"] == _ProjectID)
                {
                    return (long)project["Client_ID"];
                }
            }
            return -1;
        }
        #endregion

        #region " Inner Classes "
        /// <summary>
        /// One user's rounded minutes within one project; the cost fields start at -1.
        /// </summary>
        public class PrintUser
        {
            public long UserID = -1;
            public string Caption = String.Empty;
            public int Minutes = 0;
            public double HourlyCosts = -1;
            public double Costs = -1;
        }

        /// <summary>
        /// Minutes and Costs hold totals only after GetPrintData has run.
        /// </summary>
        public class PrintProject
        {
            public long ProjectID = -1;
            public string Caption = String.Empty;
            public string Description = String.Empty;
            public string Reference = String.Empty;
            public int Rounding = 1;
            public int Minutes = 0;
            public double Costs = 0;
            public List<PrintUser> Users = new List<PrintUser>();
        }

        /// <summary>
        /// Minutes stays 0 and Costs -1 until GetPrintData sums the projects.
        /// </summary>
        public class PrintClient
        {
            public long ClientID = -1;
            public string Caption = String.Empty;
            public string ClientNumber = String.Empty;
            public string DateString = String.Empty;
            public int Minutes = 0;
            public double Costs = -1;
            public List<PrintProject> Projects = new List<PrintProject>();
        }
        #endregion
    }
}
