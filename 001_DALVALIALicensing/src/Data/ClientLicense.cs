namespace DALVALIA.Licensing.Data
{
    /// <summary>
    /// UI Sideded license information
    /// </summary>
    public class ClientLicense : ClientData
    {
        /// <summary>
        /// license key
        /// </summary>
        public string LicenseCode;
    }
}
