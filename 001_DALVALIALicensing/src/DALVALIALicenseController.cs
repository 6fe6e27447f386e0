using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using DALVALIA.Licensing;


namespace DALVALIA.Licensing
{
    public class DALVALIALicenseController
    {
        #region Urls and Endpoints
        private const string UrlClientInitialize = "/service/initialize";
        private const string UrlClientLicenseDownloadAndUpdateCheck = "/service/update";

        /// <summary>
        /// The hash is placed into the path as given, so it must already be valid as a path
        /// segment.
        /// </summary>
        private static string UrlClientActAndDeactivation(string LicenseHash)
        {
            return $"/service/update/{LicenseHash}";
        }
        #endregion

        /// <summary>
        /// Handler for completed tasks
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void TaskCompletedEventHandler(object sender, TaskCompletedEventArgs e);

        /// <summary>
        /// Update-Event Wrapper
        /// </summary>
        public event TaskCompletedEventHandler IntializeCompleted;

        /// <summary>
        /// Returns a Webresult based on an TransferTicket field.
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        public DALVALIALicenseTransferTicketField UploadAndGetWebResult(string Url, DALVALIALicenseTransferTicketField Content = null)
        {
            // The string must be an absolute URL. The endpoint constants are only paths and need
            // RemoteServiceUri in front.
            return UploadAndGetWebResult(new Uri(Url), Content);
        }

        /// <summary>
        /// Returns a Webresult based on an TransferTicket field.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        public DALVALIALicenseTransferTicketField UploadAndGetWebResult(Uri uri, DALVALIALicenseTransferTicketField Content = null)
        {
            // The response body must be XML of a DALVALIALicenseTransferTicketField, or
            // SerializeFromString throws. A null Content posts only the pass phrase.
            DALVALIALicenseTransferTicketField Result = Xml.SerializeFromString<DALVALIALicenseTransferTicketField>(
                    UploadAndGetWebResultToString(uri, Content == null ? null : Xml.SerializeObject(Content))
                );
            return Result;
        }

        /// <summary>
        /// Returns a Webresult for a Webparamater (LicenseKey and some other Keys).
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string UploadAndGetWebResultToString(Uri uri, string Content = null)
        {
            // Content is escaped but the pass phrase is not. The pass phrase must hold no '&' or
            // '=', or the form fields split wrongly.
            return GetWebResult(uri, 
                Content == null ?
                    $"PassPhrase={PassPhrase}" : 
                    $"PassPhrase={PassPhrase}&Content=" + Uri.EscapeDataString(Content)
                );
        }

        /// <summary>
        /// Posts the form data to the given uri and returns the answer.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="PostData"></param>
        /// <returns></returns>
        protected static string GetWebResult(Uri uri, string PostData)
        {
            // Blocks until the server answers. Network failures and error status codes reach the
            // caller as WebException.
            using (WebClient client = new WebClient())
            {
                // This content type matches the name=value&name=value body built by
                // UploadAndGetWebResultToString.
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.Encoding = new UTF8Encoding();
                return client.UploadString(uri, PostData);
            }
        }

        /// <summary>
        /// error storage
        /// </summary>
        public List<string> Errors = new List<string>();
        /// <summary>
        /// WArning Storage
        /// </summary>
        public List<string> Warnings = new List<string>();

        /// <summary>
        /// The initializer runs before the constructor, so the key under LocalMachine is opened, or
        /// created, before Initialize reads it.
        /// </summary>
        private RegistryStorage Registry = 
            new RegistryStorage(RegistryStorage.RegistryTarget.Machine, "SOFTWARE\\DALVALIA\\Storage", "<REGISTRY-SALT>");

        public string RemoteServiceUri { get; internal set; }

        public string PassPhrase { get; internal set; }

        /// <summary>
        /// keys for the registry storage
        /// </summary>
        private const string RegKeyFingerprint  = "Fingerprint";
        private const string DefaultServiceUri = "https://licensing.example/timeweb/web";
        private const string DefaultPassPhrase = "<PASSPHRASE>";

        /// <summary>
        /// Errorresult to set an false as result and add an error message into the Errors Stack
        /// </summary>
        /// <param name="ErrorMessage"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool? ErrorResult(string ErrorMessage, params object[] args)
        {
            // Frame 1 is the method that called this helper, and it is logged as the message
            // source.
            string caller = new StackTrace().GetFrame(1).GetMethod().Name;
            // The message goes through string.Format, so literal braces in it must be doubled.
            Errors.Add($"{DateTime.Now} {caller}: {string.Format(ErrorMessage, args)}");
            // An error returns false and a warning returns null, so a bool? result can tell them
            // apart.
            return false;
        }
        /// <summary>
        /// Warning Result
        /// </summary>
        /// <param name="ErrorMessage"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool? WarningResult(string ErrorMessage, params object[] args)
        {
            string caller = new StackTrace().GetFrame(1).GetMethod().Name;
            Warnings.Add($"{DateTime.Now} {caller}: {string.Format(ErrorMessage, args)}");
            return null;
        }

        /// <summary>
        /// Basic Constructor
        /// </summary>
        public DALVALIALicenseController(string _RemoteServiceUri = DefaultServiceUri, string _PassPhrace = DefaultPassPhrase)
        {
            RemoteServiceUri = _RemoteServiceUri;
            PassPhrase = _PassPhrace;
            // Initialize runs inside the constructor, so handlers attached to IntializeCompleted
            // afterwards never receive this call's event.
            Initialize();
        }
        
       /// <summary>
       /// Intializes and prepares the Controller Server for work 
       /// </summary>
        private void Initialize( )
        {
            //checks for fingerprint
            string Finger = Registry[RegKeyFingerprint];
            var CurrentFingerprint = new DALVALIALicenseFingerprint(true);
            // Starts with the current machine values and is replaced only when the registry holds
            // a fingerprint.
            var StoredFingerprint = new DALVALIALicenseFingerprint(true);
            // A value that failed to decrypt comes back empty and is treated like a missing entry.
            // Malformed XML makes LoadFromXmlString throw out of the constructor.
            if (!string.IsNullOrWhiteSpace(Finger))
            {
                StoredFingerprint.LoadFromXmlString(Finger);
                // Rebuilds the combined hash from the loaded parts rather than keeping the stored
                // Fingerprint.
                StoredFingerprint.ComputeFingerprint();
            } else
            {
                Registry[RegKeyFingerprint] = CurrentFingerprint.Save();
                WarningResult($"{CurrentFingerprint.ToString()} was save to Registry.");
            }
            //compares is an check is needed at the server - fingerprint was changed due to hrdware updates
            if (!StoredFingerprint.Identic(CurrentFingerprint) && StoredFingerprint.Equals(CurrentFingerprint))
            {
                Registry[RegKeyFingerprint] = CurrentFingerprint.Save();
                WarningResult($"{CurrentFingerprint.ToString()} was updated in Webservice due to Hardware changes.");
            }
            // Also true on the first run, because StoredFingerprint was then built from the
            // current machine.
            if (StoredFingerprint.Identic(CurrentFingerprint))
            {
                WarningResult($"No Changes in Machinefingerprints dected.");
            }

            // Raised synchronously with no Error set, so TaskCompletedSuccessfull is always true
            // here.
            if (IntializeCompleted != null) IntializeCompleted(this, new TaskCompletedEventArgs());
        }
    }
}
