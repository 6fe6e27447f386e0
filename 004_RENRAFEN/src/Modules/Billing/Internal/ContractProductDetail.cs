/*
 * Wraps one row of a contract-detail table as a typed object and keeps a second table of scale
 * items (QuantityTo thresholds with an Amount) that belong to it. The constructor hooks the row's
 * table so edits to this row raise PropertyChanged for Caption, then loads the scale items: an
 * empty set when the row has no ID yet, or the rows whose ContractDetail_ID matches. AddScaleItem
 * edits that table in memory, and SaveScale writes it back after stamping each live row with the
 * current ID. Delete removes and saves the scale rows first, then the detail row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RENRAFEN.Modules.Data;
using System.Windows;
using System.ComponentModel;



namespace RENRAFEN.Modules.Billing.Internal
{
    public class ContractProductDetail : IComparable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region field
        private const string tableName = "tbl_contractDetailScale";
        public const string IDColumn = "ID";
        public const string Contract_IDColumn = "Contract_ID";
        public const string ReferenceType_IDColumn = "ReferenceType_ID";
        public const string Reference_IDColumn = "Reference_ID";
        public const string Currency_IDColumn = "Currency_ID";
        public const string IsCumulativeColumn = "IsCumulative";
        public const string Product_IDColumn = "Product_ID";
        /// <summary>
        /// Holds the scale items for this detail and is filled by the constructor; ScaleItemsView
        /// is its default view sorted by QuantityTo.
        /// </summary>
        public TelriNoTable ScaleItemsTable;
        public DataView ScaleItemsView;
        #endregion field

        #region property
        private void NotifyPropertyChanged(String propertyName = "")
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The handler is attached to the whole table, so it drops events for other rows. It reacts
        /// only to Change actions, because Caption depends on the reference columns.
        /// </summary>
        private void Table_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (e.Row != Row) return;
            if (e.Action == DataRowAction.Change)
            {
                this.NotifyPropertyChanged("Caption");
            }
        }
        public DataRow Row { get; internal set; }

        public ContractProductDetails Parent { get { return (Row.Table as ContractProductDetails); } }





        public long ID
        {
            get
            {
                // The "as long?" cast gives null for DBNull or for a value that is not a long, so
                // both cases give -1, which IsNew treats as unsaved.
                long? result = Row[IDColumn] as long?;
                if (!result.HasValue) return -1;
                return result.Value;
            }
        }
        public ContractNodeType NodeType
        {
            get
            {
                // A null ReferenceType_ID compares unequal, so a detail with no reference type
                // counts as UserExtension.
                if (ReferenceType_ID == StaticTables.ReferenceTypes.TypeProduct.ID)
                    return ContractNodeType.ProductExtension;
                else return ContractNodeType.UserExtension;
            }
        }
        public string Caption
        {
            get
            {
                if (!ReferenceType_ID.HasValue) return string.Empty;
                if (!Reference_ID.HasValue) return string.Empty;
                // Resolves the referenced ID through the parent table's Products or Users lookup,
                // depending on the reference type.
                if (ReferenceType_ID == StaticTables.ReferenceTypes.TypeProduct.ID)
                    return Parent.Products.FindByID(Reference_ID.Value)["Caption"].ToString();
                else
                    return Parent.Users.FindByID(Reference_ID.Value)["Caption"].ToString();
            }
        }
        public ReferenceType ReferenceType
        {
            get
            {
                if (!ReferenceType_ID.HasValue)
                    return null;
                return StaticTables.ReferenceTypes.FindByID(ReferenceType_ID.Value);
            }
        }
        public long ContractID
        {
            get
            {
                // A DBNull in this column makes the cast throw. CurrencyID returns -1 and
                // IsCumulative returns false for a null column instead.
                return (long)Row[Contract_IDColumn];
            }
            set
            {
                Row[Contract_IDColumn] = value;
            }
        }
        public long? ReferenceType_ID
        {
            get
            {
                if (Row.IsNull(ReferenceType_IDColumn)) return null;
                return (long)Row[ReferenceType_IDColumn];
            }
            set
            {
                if (!value.HasValue)
                    Row[ReferenceType_IDColumn] = DBNull.Value;
                else
                    Row[ReferenceType_IDColumn] = value;
            }
        }
        public long? Reference_ID
        {
            get
            {
                if (Row.IsNull(Reference_IDColumn)) return null;
                return (long)Row[Reference_IDColumn];
            }
            set
            {
                if (!value.HasValue)
                    Row[Reference_IDColumn] = DBNull.Value;
                else
                    Row[Reference_IDColumn] = value;
            }
        }
        public long Product_ID
        {
            get
            {
                return (long)Row[Product_IDColumn];
            }
            set
            {
                Row[Product_IDColumn] = value;
            }
        }
        public long CurrencyID
        {
            get
            {
                if (Row.IsNull(Currency_IDColumn)) return -1;
                return (long)Row[Currency_IDColumn];
            }
            set
            {
                Row[Currency_IDColumn] = value;
            }
        }
        public bool IsCumulative
        {
            get
            {
                if (Row.IsNull(IsCumulativeColumn)) return false;
                return Row.Field<bool>(IsCumulativeColumn);
            }
            set
            {
                Row[IsCumulativeColumn] = value;
            }

        }
        #endregion property

        #region method

        public bool IsNew()
        {
            return (ID < 0);
        }
        public bool IsMaxContained()
        {
            // Checks for an open-ended top tier, meaning an item whose QuantityTo equals
            // long.MaxValue.
            return GetRow(long.MaxValue) != null;
        }
        public ContractProductDetail(DataRow _Row)
        {
            Row = _Row;
            // This must run before the scale is loaded, because IsNew() reads ID from the row that
            // is just set.
            Row.Table.RowChanged += this.Table_RowChanged;
            if (IsNew())
                CreateNewScale();
            else
                FetchScale();
            GenerateView();
        }
        private DataRow GetRow(long _QuantityTo)
        {
            // Takes the first match, so at most one item per QuantityTo is expected.
            DataRow[] _rows = ScaleItemsTable.FindByColumn<long>("QuantityTo", _QuantityTo);
            if (_rows.Length == 0) return null;
            else return _rows[0];
        }
        /// <summary>
        /// Updates the item in place if its QuantityTo already exists, or adds a new one. For
        /// example, adding (100, 5) and then (100, 7) leaves a single item with Amount 7.
        /// </summary>
        public void AddScaleItem(long _QuantityTo, long _Amount)
        {
            DataRow _row = GetRow(_QuantityTo);
            bool IsNew = false;
            if (_row == null)
            {
                _row = ScaleItemsTable.NewRow();
                IsNew = true;
            }
            _row["QuantityTo"] = _QuantityTo;
            _row["Amount"] = _Amount;
            // For an unsaved detail this writes -1. SaveScale restamps each item with the ID the
            // row holds at save time.
            _row["ContractDetail_ID"] = ID;
            if (IsNew) ScaleItemsTable.Rows.Add(_row);
        }
        private void CreateNewScale()
        {
            // A new detail has no stored ID to match, so the query selects only rows whose ID is
            // NULL instead of filtering by ContractDetail_ID.
            ScaleItemsTable = new TelriNoTable(
                "tbl_scaleitems",
                string.Format("SELECT * FROM {0} WHERE ID IS NULL", tableName), true, IDColumn);
        }
        private void FetchScale()
        {
            ScaleItemsTable = new TelriNoTable(
                "tbl_scaleitems",
                string.Format("SELECT * FROM {0} WHERE {1}={2}", tableName, "ContractDetail_ID", ID), true, IDColumn);
        }
        public void Delete()
        {
            // The matching rows are collected before they are deleted, so the same array, now
            // marking deletions, can be handed to Save.
            DataRow[] _scalerows = ScaleItemsTable.FindByColumn<long>("ContractDetail_ID", ID);
            foreach (DataRow _r in _scalerows)
                _r.Delete();
            ScaleItemsTable.Save(_scalerows);
            Row.Delete();
            Parent.Save(Row);
        }
        /// <summary>
        /// Loads a fresh details table and finds the row by its ID. Building the object loads that
        /// detail's scale, so the instance Delete can remove the scale items along with the row.
        /// </summary>
        public static void Delete(long CPD_ID)
        {
            ContractProductDetails _cpds = new ContractProductDetails();
            new ContractProductDetail(_cpds.FindByID(CPD_ID)).Delete();
        }
        public void SaveScale()
        {
            List<DataRow> rowsToSave = new List<DataRow>();
            foreach (DataRow _row in ScaleItemsTable.Rows)
            {
                // A row marked Deleted rejects writes to its columns, so it is passed to Save
                // without being stamped.
                if (_row.RowState != DataRowState.Deleted)
                    _row["ContractDetail_ID"] = ID;
                rowsToSave.Add(_row);
            }
            ScaleItemsTable.Save(rowsToSave.ToArray());
        }
        private void GenerateView()
        {
            ScaleItemsView = ScaleItemsTable.DefaultView;
            // Ascending order lists the tiers from the lowest threshold up.
            ScaleItemsView.Sort = "QuantityTo ASC";
        }
        public int CompareTo(object obj)
        {
            if (obj is ContractProductDetail)
            {
                ContractProductDetail _obj = (ContractProductDetail)obj;
                // Orders details by ID. Unsaved details all report -1 and so compare as equal.
                return this.ID.CompareTo(_obj.ID);
            }
            else throw new ArgumentException("object is not a Contract");
        }
        #endregion method

    }
}
