/*
 * Loads the contract detail table and hands out ContractProductDetail wrappers for its rows.
 * Wrappers looked up by ID are cached in a sorted list, so repeated lookups of one ID return the
 * same instance; rows without an ID get a fresh wrapper each time. Saving writes the detail row
 * through the base table first and then the detail's scale.
 */
using System.Collections.Generic;
using System.Linq;
using RENRAFEN.Modules.Data;
using System.Data;

namespace RENRAFEN.Modules.Billing.Internal
{
    public class ContractProductDetails : TelriNoTable
    {
        #region Properties

        private const string tableName = "tbl_contractDetail";

        public Products Products;
        public tr4lData.tbl_userDataTable Users;

        /// <summary>
        /// Cache holding one wrapper per record ID for the lifetime of this table object. Entries
        /// are never removed.
        /// </summary>
        private SortedList<long, ContractProductDetail> CPDList = new SortedList<long, ContractProductDetail>();

        #endregion Properties

        public ContractProductDetails()
            : base(tableName, string.Format("SELECT * FROM {0}", tableName), true)
        {
            Products = new Products(false, false);
            Users = new RENRAFEN.tr4lDataTableAdapters.tbl_userTableAdapter().GetData();
        }

        /// <summary>
        /// Find a record by its ID.
        /// </summary>
        /// <param name="_ID">ID of the record.</param>
        /// <returns>The found row, or null if no record was found.</returns>
        public DataRow FindByID(long _ID)
        {
            // Filters the current rows with a DataView expression such as "ID = 42", so deleted
            // rows are skipped. If several rows share the ID, the first one in view order is
            // returned.
            DataView TempView = new DataView(this, string.Format("ID = {0}", _ID), "", DataViewRowState.CurrentRows);
            if (TempView.Count > 0)
            {
                return TempView[0].Row;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Speichert das Item
        /// </summary>
        /// <param name="_ContractProductDetail"></param>
        public void Save(ContractProductDetail _ContractProductDetail)
        {
            List<DataRow> tTemp = new List<DataRow>();
            tTemp.Add(_ContractProductDetail.Row);

            base.Save(tTemp.ToArray());
            _ContractProductDetail.SaveScale();
        }

        /// <summary>
        /// //Erstellt neues Produkt
        /// </summary>
        /// <param name="_Contract"></param>
        public ContractProductDetail NewContractProductDetail(long _Contract)
        {
            // The new row gets currency 1, non-cumulative pricing and Product_ID -1. It is added
            // to Rows but is neither saved nor cached.
            DataRow tTemp = NewRow();
            tTemp["Contract_ID"] = _Contract;
            tTemp["Currency_ID"] = 1;
            tTemp["IsCumulative"] = false;
            tTemp["Product_ID"] = -1;

            Rows.Add(tTemp);

            return new ContractProductDetail(tTemp);
        }

        /// <summary>
        /// Returns ContractProductDetail, bound by DataRows of Contract Product Detail List type.
        /// </summary>
        /// <param name="_Row"></param>
        /// <returns></returns>
        public ContractProductDetail GetContractProductDetail(DataRow _Row)
        {
            // Rows with no ID yet, such as one just created by NewContractProductDetail, bypass
            // the cache and get a new wrapper on every call.
            if (_Row.Field<long?>("ID").HasValue)
            {
                return GetContractProductDetail(_Row.Field<long>("ID"));
            }
            else
            {
                return new ContractProductDetail(_Row);
            }
        }
        public ContractProductDetail GetContractProductDetail(long _ID)
        {
            if (!CPDList.ContainsKey(_ID))
            {
                CPDList.Add(_ID, new ContractProductDetail(this.FindByID(_ID)));
            }
            return CPDList[_ID];
        }
    }
}
