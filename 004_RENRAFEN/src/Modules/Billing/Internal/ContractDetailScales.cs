/*
 * Wraps the tbl_contractDetailScale table through TelriNoTable, passing "ID" to the base
 * constructor and adding nothing else.
 */
namespace RENRAFEN.Modules.Billing.Internal
{
    using RENRAFEN.Modules.Data;

    public class ContractDetailScales : TelriNoTable
    {
        private const string tableName = "tbl_contractDetailScale";

        public ContractDetailScales() : base(tableName, true, "ID")
        {
        }
    }
}
