/*
 * Loads all contracts ordered by client, project and validity dates, and exposes a live view of
 * the base contracts, those with neither a client nor a project. A Contract wraps either this
 * table, for a new contract, or an existing row. Each GetContract call creates a new wrapper, and
 * SaveContract writes only that contract's row.
 */
using System.Collections.Generic;
using System.Linq;
using RENRAFEN.Modules.Data;
using System.Data;

namespace RENRAFEN.Modules.Billing.Internal
{
    public class Contracts : TelriNoTable
    {
        #region Properties

        private const string tableName = "tbl_contract";
        public DataView BaseContracts { get; internal set; }

        #endregion

        public Contracts() : base(tableName, string.Format("SELECT c.* FROM {0} c ORDER BY Client_ID, Project_ID, ValidFrom, ValidTo ASC", tableName), true)
        {
            BaseContracts = new DataView(this, "Project_ID IS NULL AND Client_ID IS NULL", "Caption, ValidFrom ASC", DataViewRowState.CurrentRows);
        }

        public Contract NewContract()
        {
            return new Contract(this);
        }
        public Contract GetContract(DataRow ContractRow)
        {
            return new Contract(ContractRow);
        }
        /// <summary>
        /// Speichert den aktuellen Contract
        /// </summary>
        /// <param name="_Contract">Instance of Contract</param>
        public void SaveContract(Contract _Contract)
        {
            List<DataRow> tTemp = new List<DataRow>();
            tTemp.Add(_Contract.Row);

            base.Save(tTemp.ToArray());
        }



    }
}
