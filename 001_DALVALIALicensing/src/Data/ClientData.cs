using System;

namespace DALVALIA.Licensing.Data
{
    /// <summary>
    /// Some User-Interface Sided Data Infos
    /// </summary>
    public class ClientData
    {
        /// <summary>
        /// Client / Clientgroup name
        /// </summary>
        public string ClientName;

        public string ClientIdentifier;
        /// <summary>
        /// formated address
        /// </summary>
        public string Address;
        /// <summary>
        /// date of buy
        /// </summary>
        public DateTime BuyDate;

        /// <summary>
        /// These are plain fields with no validation. BuyDate stays DateTime.MinValue when unset.
        /// </summary>
        public string SubscriptionRenwInterval;
    }
}
