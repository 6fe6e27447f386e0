/*
 * Reads one row of the internal project status table, found by ID when the object is built, and
 * exposes its ID and Caption columns as typed values.
 */
namespace RENRAFEN.Modules.Billing.Internal
{
    using System.Data;
    using RENRAFEN.Modules.Data;

    internal class InternalProjectStatus
    {
        public DataRow Row { get; internal set; }

        public long ID
        {
            get
            {
                // A null ID column yields -1.
                return Row.Field<long?>("ID") ?? -1;
            }
        }
        public string Caption
        {
            get
            {
                return Row.Field<string>("Caption");
            }
        }

        public InternalProjectStatus(tbl_internalProjectStatus Table, long ID)
        {
            Row = Table.FindByID(ID);
        }
    }
}
