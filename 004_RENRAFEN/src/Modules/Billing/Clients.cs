/*
 * Loads every row of the client view vw_ui_client_all, sorted by Caption in ascending order.
 */
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.Billing.Internal
{
    public class Clients : TelriNoTable
    {
        #region Properties

        private const string tableName = "vw_ui_client_all";

        #endregion

        public Clients() : base(tableName, string.Format("SELECT * FROM {0} ORDER BY Caption ASC", tableName), false) { }
    }
}
