// Stand-in for LogicNP.CryptoLicensing (commercial licence library, not obtainable), with only the members telriNo
// (004 RENRAFEN.Licensing) calls. It stores and loads a licence code, reports the machine code, and verifies nothing:
// without the library's signature check no code is ever Valid, so telriNo stays at its licence prompt.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LogicNP.CryptoLicensing
{
    /// <summary>
    /// Status of a licence code. Valid is never the default value.
    /// </summary>
    public enum LicenseStatus
    {
        NotValidated,
        Valid,
        InValid
    }

    /// <summary>
    /// A licence code with its stored copy (one file per validation key in the user's local application data).
    /// </summary>
    public class CryptoLicense
    {
        public CryptoLicense(string licenseCode, string validationKey)
        {
            LicenseCode = licenseCode ?? string.Empty;
            ValidationKey = validationKey;
        }

        /// <summary>
        /// The public key the codes are checked against.
        /// </summary>
        private string ValidationKey { get; set; }

        public string LicenseCode { get; set; }

        /// <summary>
        /// NotValidated without a code. Any code fails: this stand-in has no signature check, so nothing passes it.
        /// </summary>
        public LicenseStatus Status
        {
            get { return string.IsNullOrWhiteSpace(LicenseCode) ? LicenseStatus.NotValidated : LicenseStatus.InValid; }
        }

        /// <summary>
        /// Licensed data travel inside a valid code only; an unverified code carries none.
        /// </summary>
        public string UserData
        {
            get { return string.Empty; }
        }

        public short NumberOfUsers
        {
            get { return 0; }
        }

        public bool HasMaxUsageDays
        {
            get { return false; }
        }

        public short MaxUsageDays
        {
            get { return 0; }
        }

        public short CurrentUsageDays
        {
            get { return 0; }
        }

        public bool HasMaxUniqueUsageDays
        {
            get { return false; }
        }

        public short MaxUniqueUsageDays
        {
            get { return 0; }
        }

        public short CurrentUniqueUsageDays
        {
            get { return 0; }
        }

        /// <summary>
        /// Code of this machine (machine name, user domain, OS and processor count), as the vendor asks for it.
        /// </summary>
        public string MachineCodeAsString
        {
            get
            {
                string source = Environment.MachineName + "|" + Environment.UserDomainName + "|" + Environment.OSVersion.Platform + "|" + Environment.ProcessorCount;
                using (SHA1 sha = SHA1.Create())
                {
                    return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(source)));
                }
            }
        }

        /// <summary>
        /// Reads the stored code; false when none is stored.
        /// </summary>
        public bool Load()
        {
            if (!File.Exists(StorageFileName))
                return false;

            LicenseCode = File.ReadAllText(StorageFileName, Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Stores the code, replacing the stored one.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorageFileName));
            File.WriteAllText(StorageFileName, LicenseCode ?? string.Empty, Encoding.UTF8);
        }

        /// <summary>
        /// Deletes the stored code.
        /// </summary>
        public void Remove()
        {
            if (File.Exists(StorageFileName))
                File.Delete(StorageFileName);
        }

        private string StorageFileName
        {
            get
            {
                string key;
                using (SHA1 sha = SHA1.Create())
                {
                    key = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(ValidationKey ?? string.Empty))).Replace("-", string.Empty);
                }
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CryptoLicensing"), key + ".lic");
            }
        }
    }
}
