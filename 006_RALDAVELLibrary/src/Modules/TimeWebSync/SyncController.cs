using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using RALDAVEL.Library.Modules.Web;

[assembly: InternalsVisibleTo("telriNo.Tests")]

namespace RALDAVEL.Library.Modules.TimeWebSync
{
    /// <summary>
    /// Sends users, clients, projects and finished time records of the telriNo database to the
    /// timeWeb service: each table as a list of WebTableRow in XML, posted as form data together
    /// with the access data. Each transfer gives true (sent), null (nothing to send, see Warnings)
    /// or false (failed, see Errors).
    /// </summary>
    public class SyncController
    {
        private string ConnectionString;
        private string ServiceUrl;
        private string User;
        private string Password;
        private string Base;

        /// <summary>
        /// error storage
        /// </summary>
        public List<string> Errors = new List<string>();
        /// <summary>
        /// warning storage
        /// </summary>
        public List<string> Warnings = new List<string>();

        public SyncController(string _ConnectionString, string _ServiceUrl, string _User, string _Password, string _Base)
        {
            ConnectionString = _ConnectionString;
            ServiceUrl = _ServiceUrl;
            User = _User;
            Password = _Password;
            Base = _Base;
        }

        /// <summary>
        /// Users go without their password hash and rights.
        /// </summary>
        public bool? TransferUsers()
        {
            return Transfer("tbl_user", "SELECT ID, Caption, Title, Forename, Surname, GenderIsFemale FROM tbl_user");
        }

        public bool? TransferClients()
        {
            return Transfer("tbl_clients", "SELECT * FROM tbl_clients");
        }

        public bool? TransferProjects()
        {
            return Transfer("tbl_projects", "SELECT * FROM tbl_projects");
        }

        /// <summary>
        /// Running records (no EndTime yet) are left for a later transfer.
        /// </summary>
        public bool? TransferTimeRecords()
        {
            return Transfer("tbl_timerecords", "SELECT * FROM tbl_timerecords WHERE EndTime IS NOT NULL");
        }

        private bool? Transfer(string _Table, string _Query)
        {
            DataTable data = new DataTable(_Table);
            try
            {
                new SqlDataAdapter(_Query, ConnectionString).Fill(data);
            }
            catch (Exception ex)
            {
                return ErrorResult("{0} konnte nicht gelesen werden: {1}", _Table, ex.Message);
            }
            return Post(_Table, data);
        }

        /// <summary>
        /// Posts the rows of the table to the service.
        /// </summary>
        internal bool? Post(string _Table, DataTable _Data)
        {
            if (_Data.Rows.Count == 0)
                return WarningResult("{0}: keine Datensätze zu übertragen.", _Table);

            List<WebTableRow> rows = new List<WebTableRow>();
            foreach (DataRow row in _Data.Rows)
                rows.Add(new WebTableRow(row));

            StringWriter content = new StringWriter();
            new XmlSerializer(typeof(List<WebTableRow>)).Serialize(content, rows);

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    client.Encoding = new UTF8Encoding();
                    client.UploadString(new Uri(ServiceUrl),
                        "User=" + Uri.EscapeDataString(User ?? "") +
                        "&Password=" + Uri.EscapeDataString(Password ?? "") +
                        "&Base=" + Uri.EscapeDataString(Base ?? "") +
                        "&Table=" + Uri.EscapeDataString(_Table) +
                        "&Content=" + Uri.EscapeDataString(content.ToString()));
                }
            }
            catch (Exception ex)
            {
                return ErrorResult("{0} konnte nicht übertragen werden: {1}", _Table, ex.Message);
            }
            return true;
        }

        private bool? ErrorResult(string ErrorMessage, params object[] args)
        {
            string caller = new StackTrace().GetFrame(1).GetMethod().Name;
            Errors.Add($"{DateTime.Now} {caller}: {string.Format(ErrorMessage, args)}");
            return false;
        }

        private bool? WarningResult(string ErrorMessage, params object[] args)
        {
            string caller = new StackTrace().GetFrame(1).GetMethod().Name;
            Warnings.Add($"{DateTime.Now} {caller}: {string.Format(ErrorMessage, args)}");
            return null;
        }
    }
}
