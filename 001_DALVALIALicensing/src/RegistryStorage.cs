using Microsoft.Win32;

namespace DALVALIA.Licensing
{
    public class RegistryStorage
    {
        public enum RegistryTarget
        {
            User,
            Machine
        }

        private const string _defaultSalt = "<REGISTRY-SALT>";

        private RegistryKey regKey;

        private Crypt Crypt;

        /// <summary>
        /// KeyPath of the Registry Store
        /// </summary>
        public string KeyPath { get; internal set; }
        /// <summary>
        /// Randome Salt for encryption
        /// </summary>
        public string Salt { get; internal set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="_Target"></param>
        /// <param name="_KeyPath"></param>
        public RegistryStorage(RegistryTarget _Target = RegistryTarget.Machine, string _KeyPath = @"SOFTWARE\DALVALIA\Storage",string _Salt = _defaultSalt)
        {
            KeyPath = _KeyPath;
            // The encryption salt hashes the given salt together with the key path. A value copied
            // to another path cannot be decrypted with this instance's salt.
            Salt = DALVALIALicenseFingerprintHelper.GetSHA512Hash(_Salt + KeyPath);
            // CreateSubKey opens or creates the key for writing. Under LocalMachine this throws
            // without sufficient rights.
            regKey = _Target == RegistryTarget.Machine ?
                Registry.LocalMachine.CreateSubKey(KeyPath) : Registry.CurrentUser.CreateSubKey(KeyPath);

            Crypt = new Crypt(Salt);
        }

        /// <summary>
        /// The key is closed only by the finalizer, so the handle stays open until garbage
        /// collection.
        /// </summary>
        ~RegistryStorage()
        {
            regKey.Close();
        }

        /// <summary>
        /// returns the value from the registry - or null of the key is not set.
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string this[string Key]
        {
            get
            {
                var val = regKey.GetValue(Key);
                // A missing value returns null. A value that is not a string, or fails to decrypt,
                // returns an empty string.
                if (val == null) return null;
                var str = val as string;
                Crypt.DeCrypt(ref str);
                return str;
            }

            set
            {
                string str = value;
                // A null value fails encryption, so an empty string is stored rather than the
                // value being removed.
                Crypt.EnCrypt(ref str);
                regKey.SetValue(Key, str);
            }
        }
    }
}
