/*
 * Holds a license code together with its content: the application id and the license, update and
 * upgrade status values.
 */
using System;

namespace DALVALIA.Licensing
{
    public class DALVALIALicense
    {
        private string licenseCode;

        public string LicenseCode
        {
            get { return licenseCode; }
            set { licenseCode = value; }
        }

        /// <summary>
        /// Content is not created by the class and stays null until assigned.
        /// </summary>
        public DALVALIALicenseContent Content { get; set; }
    }

    public class DALVALIALicenseContent
    {
        public string ApplicationId { get; set; }
        public DALVALIALicenseStatus LicenseStatus { get; set; }
        public DALVALIAUpdateStatus UpdateStatus { get; set; }
        public DALVALIAUpgradeStatus UpgradeStatus { get; set; }
    }
}
