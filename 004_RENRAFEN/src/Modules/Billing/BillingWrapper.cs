/*
 * Builds a client → project → user tree of printable billing data from time-record rows. AddRecord
 * looks up the client through the project's Client_ID, finds or creates the client, project and
 * user nodes, and fills their captions from the lookup tables the first time each is created. Each
 * record then adds its rounded minutes, travel kilometres and travel costs to the running totals.
 * The hourly rate and the per-km rate are recalculated from those totals on every call, so the
 * last record added decides them. GetPrintData hands out the live list that AddRecord keeps
 * filling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing
{
    public class BillingWrapper
    {
        /// <summary>
        /// Time booked by one user on one project.
        /// </summary>
        public class PrintUser
        {
            public long UserID = -1;
            public string Caption = string.Empty;
            /// <summary>
            /// Sum of the per-record durations, each rounded up by the contract rounding.
            /// </summary>
            public int Minutes;
            /// <summary>
            /// Rate chosen from the tier that matches Minutes; it stays -1 only if the user is
            /// never reached by a record.
            /// </summary>
            public double HourlyCosts = -1;
            /// <summary>
            /// Set only for a cumulative scale with more than one tier.
            /// </summary>
            public List<DataRow> Staffel;
            public long CurrencyID = -1;
            public long VatID = -1;
        }
        public class PrintProject
        {
            public long ProjectID = -1;
            public string Caption = string.Empty;
            public string Description = string.Empty;
            public string Reference = string.Empty;
            /// <summary>
            /// Whole kilometres summed over all records of the project.
            /// </summary>
            public long TravelDistance;
            public double TravelCosts;
            /// <summary>
            /// Per-km rate chosen from the tier that matches TravelDistance.
            /// </summary>
            public double TravelDistanceCosts = -1;
            public List<DataRow> Staffel;
            public long CurrencyID = -1;
            public long VatIDReiseKosten = -1;
            public long VatIDReiseDistanz = -1;
            
            public List<PrintUser> Users = new List<PrintUser>();
        }

        public class PrintClient
        {
            public long ClientID = -1;
            public string Caption = string.Empty;
            public string ClientNumber = string.Empty;
            public string Name1 = string.Empty;
            public string Name2 = string.Empty;
            public string Name3 = string.Empty;
            public string AdditionalAddressInformation = string.Empty;
            public string Address = string.Empty;
            public string ZIP_Code = string.Empty;
            public string Location = string.Empty;
            public string Country = string.Empty;
            public string UStID = string.Empty;
            public string TelephoneNumber = string.Empty;
            public string FaxNumber = string.Empty;
            public string EMailAddress = string.Empty;

            
            public List<PrintProject> Projects = new List<PrintProject>();
        }

        /// <summary>
        /// Lookup tables need Int64 ID columns; ProjectTable also needs Client_ID.
        /// </summary>
        DataTable ClientTable;
        DataTable ProjectTable;
        DataTable UserTable;
        private MultiContractDetailScales MultiTable = new MultiContractDetailScales();
        private ContractsRated ContractsRatedTable = new ContractsRated();
        private Products ProductTable = new Products(false, false);
        
        private List<PrintClient> PrintData = new List<PrintClient>();
        
        public BillingWrapper(DataTable _ClientTable, DataTable _ProjectTable, DataTable _UserTable)
        {
            ClientTable = _ClientTable;
            ProjectTable = _ProjectTable;
            UserTable = _UserTable;
        }
        
        public List<PrintClient> GetPrintData() {return PrintData;}

        public void AddRecord(DataRow _Row)
        {
            PrintClient foundClient = null;
            PrintProject foundProject = null;
            PrintUser foundUser = null;
            
            // An unknown project yields client ID -1, which gets its own node with empty details.
            long clientID = getClientID((long)_Row["Project_ID"]);

            foreach (var row in PrintData)
            {
                if (row.ClientID == clientID)
                {
                    foundClient = row;
                    break;
                }
            }

            if (foundClient == null)
            {
                foundClient = new PrintClient();
                foundClient.ClientID = clientID;

                foreach (DataRow clientRow in ClientTable.Rows)
                {
                    if ((long)clientRow["ID"] == clientID)
                    {
                        if (clientRow["Caption"] != DBNull.Value){foundClient.Caption = clientRow["Caption"].ToString();}
                        if (clientRow["ClientIdentifier"] != DBNull.Value) { foundClient.ClientNumber = clientRow["ClientIdentifier"].ToString(); }
                        if (clientRow["Name1"] != DBNull.Value) { foundClient.Name1 = clientRow["Name1"].ToString(); }
                        if (clientRow["Name2"] != DBNull.Value) { foundClient.Name2 = clientRow["Name2"].ToString(); }
                        if (clientRow["Name3"] != DBNull.Value) { foundClient.Name3 = clientRow["Name3"].ToString(); }
                        if (clientRow["AdditionalAddressInformation"] != DBNull.Value) { foundClient.AdditionalAddressInformation = clientRow["AdditionalAddressInformation"].ToString(); }
                        if (clientRow["Adress"] != DBNull.Value) { foundClient.Address = clientRow["Adress"].ToString(); }
                        if (clientRow["ZIP_Code"] != DBNull.Value) { foundClient.ZIP_Code = clientRow["ZIP_Code"].ToString(); }
                        if (clientRow["Location"] != DBNull.Value) { foundClient.Location = clientRow["Location"].ToString(); }
                        if (clientRow["Country"] != DBNull.Value) { foundClient.Country = clientRow["Country"].ToString(); }
                        if (clientRow["UStID"] != DBNull.Value) { foundClient.UStID = clientRow["UStID"].ToString(); }
                        if (clientRow["TelephoneNumber"] != DBNull.Value) { foundClient.TelephoneNumber = clientRow["TelephoneNumber"].ToString(); }
                        if (clientRow["FaxNumber"] != DBNull.Value) { foundClient.FaxNumber = clientRow["FaxNumber"].ToString(); }
                        if (clientRow["EMailAdress"] != DBNull.Value) { foundClient.EMailAddress = clientRow["EMailAdress"].ToString(); }
                        break;
                    }
                }
                
                PrintData.Add(foundClient);
            }

            foreach (var row in foundClient.Projects)
            {
                if (row.ProjectID == (long)_Row["Project_ID"])
                {
                    foundProject = row;
                    break;
                }
            }

            if (foundProject == null)
            {
                foundProject = new PrintProject();
                foundProject.ProjectID = (long)_Row["Project_ID"];

                foreach (DataRow projectRow in ProjectTable.Rows)
                {
                    if ((long)projectRow["ID"] == foundProject.ProjectID)
                    {
                        if (projectRow["Caption"] != DBNull.Value) {foundProject.Caption = projectRow["Caption"].ToString();}
                        if (projectRow["Reference"] != DBNull.Value) {foundProject.Reference = projectRow["Reference"].ToString();}
                        if (projectRow["Description"] != DBNull.Value) {foundProject.Description = projectRow["Description"].ToString();}
                        // The travel VAT IDs come from the travel product definitions, not from
                        // the record.
                        foundProject.VatIDReiseKosten = ProductTable.TravelCosts.VAT_ID;
                        foundProject.VatIDReiseDistanz = ProductTable.TravelDistance.VAT_ID;

                        // The travel-distance scale is scoped to client and project, with no user.
                        // Currency comes from the first row.
                        List<DataRow> foundRows = MultiTable.Find(ProductTable.TravelDistance.ID, (DateTime)_Row["StartTime"], foundClient.ClientID, false, foundProject.ProjectID , null);
                        if (foundRows.Count > 0)
                        {
                            foundProject.CurrencyID = ((long)foundRows[0]["cdCurrency_ID"]);
                        }

                        // A single tier or a non-cumulative scale leaves Staffel null.
                        if (foundRows.Count > 1 && ((bool?)foundRows[0]["cdIsCumulative"] == true))
                        {
                            foundProject.Staffel = foundRows;
                        }
                        
                        break;
                    }
                }

                foundClient.Projects.Add(foundProject);
            }

            foreach (var row in foundProject.Users)
            {
                if (row.UserID == (long)_Row["User_ID"])
                {
                    foundUser = row;
                    break;
                }
            }

            if (foundUser == null)
            {
                foundUser = new PrintUser();
                foundUser.UserID = (long)_Row["User_ID"];

                foreach (DataRow userRow in UserTable.Rows)
                {
                    if ((long)userRow["ID"] == foundUser.UserID)
                    {
                        // Builds "Frau" or "Herr", then the title and a space if one is set, then
                        // forename and surname.
                        foundUser.Caption = ((bool)userRow["GenderIsFemale"] ? "Frau" : "Herr") + " " +
                                                            (userRow["Title"] != DBNull.Value && !string.IsNullOrEmpty(userRow["Title"].ToString()) ? userRow["Title"].ToString() + " " : string.Empty) +
                                                            userRow["Forename"].ToString() + " " + userRow["Surname"].ToString();
                        foundUser.VatID = ProductTable.TimeRecord.VAT_ID;
                        // The time scale is scoped down to the user, and the true flag is passed
                        // here where travel passes false.
                        List<DataRow> foundRows = MultiTable.Find(ProductTable.TimeRecord.ID, (DateTime)_Row["StartTime"], foundClient.ClientID, true, foundProject.ProjectID, foundUser.UserID);
                        if (foundRows.Count > 0)
                        {
                            foundUser.CurrencyID = ((long)foundRows[0]["cdCurrency_ID"]);
                        }

                        if (foundRows.Count > 1 && ((bool?)foundRows[0]["cdIsCumulative"] == true))
                        {
                            foundUser.Staffel = foundRows;
                        }
                        break;
                    }
                }

                foundProject.Users.Add(foundUser);
            }

            // Each record is rounded before it is added, so 7 min and 8 min with 15-minute
            // rounding give 30, not 15.
            foundUser.Minutes += getDuration((DateTime)_Row["StartTime"], (DateTime)_Row["EndTime"], getRoundingMinutes(foundClient.ClientID, foundProject.ProjectID, (DateTime)_Row["StartTime"]));

            // The rate tier follows the user's accumulated minutes, so later records can move the
            // whole total into another tier.
            foundUser.HourlyCosts = getHourlyCosts((DateTime)_Row["StartTime"], foundClient.ClientID, foundProject.ProjectID, foundUser.UserID, foundUser.Minutes);

            
            if (_Row["TravelDisctance"] != DBNull.Value)
            {
                // The distance is a double; it is billed in whole km.
                long travelDistance = (long)Math.Round(Convert.ToDouble(_Row["TravelDisctance"]), MidpointRounding.AwayFromZero);

                foundProject.TravelDistance += travelDistance;
            }

            if (_Row["TravelCosts"] != DBNull.Value)
            {
                double tmp = 0;

                // A TravelCosts value that can't be parsed adds 0.
                double.TryParse(_Row["TravelCosts"].ToString(), out tmp);
                
                foundProject.TravelCosts += tmp;
            }

            // The per-km rate is reselected from the accumulated kilometres, using this record's
            // StartTime for the scale lookup.
            foundProject.TravelDistanceCosts = getTravelDistanceCosts((DateTime)_Row["StartTime"], foundClient.ClientID, foundProject.ProjectID, foundProject.TravelDistance);
        }

        /// <summary>
        /// The rounding step comes from the rated contract valid at _From. It is 1 (whole minutes)
        /// when there is none. The cast needs cRounding to be Int32.
        /// </summary>
        private int getRoundingMinutes(long _ClientID, long _ProjectID, DateTime _From)
        {
            DataRow row = ContractsRatedTable.Find(_From, _ClientID, _ProjectID, false);

            if (row != null)
            {
                return (int)row["cRounding"];
            }

            return 1;
        }

        /// <summary>
        /// Returns the amount (converted from hundredths) of the first tier whose bound in hours is strictly
        /// above the given minutes in hours. Past the last bound, or with no rows, it returns 0.
        /// </summary>
        private double getHourlyCosts(DateTime _Date, long _ClientID, long _ProjectID, long _UserID, long _Minutes)
        {
            List<DataRow> foundRows = MultiTable.Find(ProductTable.TimeRecord.ID, _Date, _ClientID, true, _ProjectID, _UserID);
                        
            if (foundRows.Count > 0)
            {
                // For example, 90 minutes are 1.5 hours, so with bounds 1 and 2 the second tier is
                // used.
                foreach (var row in foundRows)
                {
                    // The tier limits of the time product are hours.
                    if ((long)row["cdsQuantityTo"] > _Minutes / 60.0)
                    {
                        return ((long)row["cdsAmount"] / 100.0);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the amount of the first tier whose bound is strictly above the kilometres. With
        /// bounds 100 and 500, exactly 100 km falls into the second tier, and more than 500 km
        /// returns 0.
        /// </summary>
        private double getTravelDistanceCosts(DateTime _Date, long _ClientID, long _ProjectID, long _ReiseKm)
        {
            List<DataRow> foundRows = MultiTable.Find(ProductTable.TravelDistance.ID, _Date, _ClientID, false, _ProjectID, null);

            if (foundRows.Count > 0)
            {
                foreach (var row in foundRows)
                {
                    if ((long)row["cdsQuantityTo"] > _ReiseKm)
                    {
                        return ((long)row["cdsAmount"] / 100.0);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Whole minutes of the span, with any leftover second counting as a full minute, rounded
        /// up to a multiple of _RoundToMinute. For example, 1 h 7 min 30 s with a step of 15 gives
        /// 68 and then 75. A step of zero or less returns 0.
        /// </summary>
        private static int getDuration(DateTime _StartTime, DateTime _EndTime, int _RoundToMinute)
        {
            if (_RoundToMinute <= 0)
            {
                return 0;
            }

            TimeSpan tmpSpan = _EndTime - _StartTime;

            int duration = tmpSpan.Days * 24 * 60 +
                                    tmpSpan.Hours * 60 +
                                    tmpSpan.Minutes +
                                    (tmpSpan.Seconds > 0 ? 1 : 0);

            while (duration % _RoundToMinute != 0)
            {
                duration++;
            }
            
            return duration;
        }

        /// <summary>
        /// Linear search of ProjectTable; an unknown project gives -1.
        /// </summary>
        private long getClientID(long _ProjectID)
        {
            foreach (DataRow row in ProjectTable.Rows)
            {
                if ((long)row["ID"] == _ProjectID)
                {
                    return (long)row["Client_ID"];
                }
            }

            return -1;
        }
    }
}
