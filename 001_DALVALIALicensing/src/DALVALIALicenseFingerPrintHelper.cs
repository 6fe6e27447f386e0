using System.Management;

namespace DALVALIA.Licensing
{
    /// <summary>
    /// Machine Id Helper Class
    /// </summary>
    public class DALVALIALicenseFingerprintHelper
    {
        /// <summary>
        /// Reads a wmi information by using the arguments
        /// </summary>
        /// <param name="wmiClass"></param>
        /// <param name="wmiProperty"></param>
        /// <returns></returns>
        private static string getIdentifier(string wmiClass, string wmiProperty)
        {
            // Only the first instance whose property can be read is used. Further processors or
            // boards are ignored.
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                try {
                    // A missing property or a null value throws here, and the next instance is
                    // tried instead.
                    return mo[wmiProperty].ToString();
                }
                catch { /* its necessary to just ignore not existing wmi information. */ }
            }
            // An empty result adds nothing to the concatenated identifiers built by the callers.
            return string.Empty;
        }

        /// <summary>
        /// Shortcut
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetSHA512Hash(string s) { return Crypt.GetSHA512Hash(s); }

        /// <summary>
        /// fetches the identifier of a cpu
        /// </summary>
        /// <returns></returns>
        public static string GetCPUId()
        {
            string CpuIdent = getIdentifier("Win32_Processor", "UniqueId");
            // UniqueId is preferred, with ProcessorId as the second choice.
            if (string.IsNullOrEmpty(CpuIdent)) CpuIdent = getIdentifier("Win32_Processor", "ProcessorId");

            // If neither is available, the name, or else the manufacturer, is joined with the
            // clock speed.
            if (string.IsNullOrEmpty(CpuIdent))
            {
                CpuIdent = getIdentifier("Win32_Processor", "Name");
                if (string.IsNullOrEmpty(CpuIdent)) CpuIdent = getIdentifier("Win32_Processor", "Manufacturer");
                CpuIdent += getIdentifier("Win32_Processor", "MaxClockSpeed");
            }

            return CpuIdent;
        }

        /// <summary>
        /// laods the Identifier of a bios
        /// </summary>
        /// <returns></returns>
        public static string GetBIOSId()
        {
            // Fields are joined without separators. A change in any one of them, such as a new
            // BIOS version, changes the BIOS ident.
            return getIdentifier("Win32_BIOS", "Manufacturer")
            + getIdentifier("Win32_BIOS", "SMBIOSBIOSVersion")
            + getIdentifier("Win32_BIOS", "IdentificationCode")
            + getIdentifier("Win32_BIOS", "SerialNumber")
            + getIdentifier("Win32_BIOS", "ReleaseDate")
            + getIdentifier("Win32_BIOS", "Version");
        }

        /// <summary>
        /// gives move the Mainboard Identifier
        /// </summary>
        /// <returns></returns>
        public static string GetMainboardId()
        {
            // Fields are joined without separators, and an unreadable field contributes nothing.
            return getIdentifier("Win32_BaseBoard", "Model")
                + getIdentifier("Win32_BaseBoard", "Manufacturer")
                + getIdentifier("Win32_BaseBoard", "Name")
                + getIdentifier("Win32_BaseBoard", "SerialNumber");
        }
    }
}
