/*
 * Wraps one DataRow of a contracts table, exposing its columns as typed properties that read
 * DBNull back as null, an empty string or zero and write straight into the row. A Contract either
 * adopts an existing row or adds a new row with default values. Either way it subscribes to the
 * table's RowChanged event so that edits to its own row raise PropertyChanged. Save and Delete
 * hand the row to the owning table, which must be a Contracts instance, through SaveContract.
 * Delete first removes dependent product details and their scales, and instances sort by ID.
 */
using System;
using System.ComponentModel;
using System.Data;


namespace RENRAFEN.Modules.Billing.Internal
{
    public class Contract : IComparable, INotifyPropertyChanged
    {


        public const string IDColumn = "ID";
	    public const string CaptionColumn = "Caption";
	    public const string DescriptionColumn = "Description";
	    public const string Client_IDColumn = "Client_ID";
	    public const string Project_IDColumn = "Project_ID";
	    public const string RoundingColumn = "Rounding";
	    public const string ValidToColumn = "ValidTo";
	    public const string ValidFromColumn = "ValidFrom";
	    public const string CashDiscountValueColumn = "CashDiscountValue";
	    public const string CashDiscountDaysColumn = "CashDiscountInDays";
	    public const string TermOfCreditInDaysColumn = "TermOfCreditInDays";

        /// <summary>
        /// Every property reads and writes this row directly, so edits show in the table at once
        /// but reach storage only through Save or Delete.
        /// </summary>
        private DataRow currentRow;


        
        /// <summary>
        /// Works bottom-up. For each product detail whose Contract_ID equals this ID, its scale
        /// rows (matched on ContractDetail_ID) are marked deleted and saved before the detail row
        /// is marked. The details are saved next, and this contract's row is deleted and saved
        /// last, so children are always saved before their parent.
        /// </summary>
        public void Delete()
        {
            ContractProductDetails prDetails = new ContractProductDetails();

            DataRow[] rre  = prDetails.FindByColumn<long>("Contract_ID", ID);

            ContractDetailScales cdScales = new ContractDetailScales();

            for (int n = 0; n < rre.Length; n++)
            {
                // The detail's ID is unboxed directly to long, so a DBNull or non-long value there
                // throws.
                DataRow[] qqe = cdScales.FindByColumn<long>("ContractDetail_ID", (long)rre[n][IDColumn]);
                for (int i = 0; i < qqe.Length; i++)
                {
                    qqe[i].Delete();
                }
                cdScales.Save(qqe);
                rre[n].Delete();
            }

            prDetails.Save(rre);
            this.Row.Delete();
            ((Contracts)this.currentRow.Table).SaveContract(this);
           
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default empty name is the common convention for telling listeners that all
        /// properties may have changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// RowChanged fires for every row in the table, so other rows are filtered out. Only a
        /// Change action raises a notification, and it names Caption whichever column changed.
        /// </summary>
        void Table_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (Row != e.Row)
                return;
            if (e.Action == DataRowAction.Change)
            {
                NotifyPropertyChanged(CaptionColumn);
            }
        }

        public System.Data.DataRow Row { get { return currentRow; } }

        /// <summary>
        /// Neither key set gives a base contract, and only Client_ID set gives a client contract.
        /// Every other case gives a project contract, including both keys set or only Project_ID
        /// set.
        /// </summary>
        public ContractType ContractType
        {
            get
            {
                if ((Project_ID == null && Client_ID == null))
                    return StaticTables.ContractTypes.BaseContract;
                else if (Client_ID != null && Project_ID == null)
                    return StaticTables.ContractTypes.ClientContract;
                else
                    return StaticTables.ContractTypes.ProjectContract;
            }
        }

        public long ID
		{
			get {
                // The as-cast gives null both for DBNull and for a value of another type, such as
                // an int, and either case returns -1.
                long? value = currentRow[IDColumn] as long?;
                return value == null ? -1 : (long)value;
			}
			set {
				currentRow[IDColumn] = value;
			}
		}

		public string Caption 
		{
			get {
                if (!currentRow.IsNull(CaptionColumn))
                    return (string)currentRow[CaptionColumn];
                return String.Empty;
			}
			set {
				currentRow[CaptionColumn] = value;
			}
		}

		public string Description 
		{
			get {
                if (!currentRow.IsNull(DescriptionColumn))
                    return (string)currentRow[DescriptionColumn];
                return String.Empty;
			}
			set {
				currentRow[DescriptionColumn] = value;
			}
		}


		/// <summary>
		/// The nullable setters map null to DBNull so that the getter reads it back as null.
		/// </summary>
		public long? Client_ID 
		{
			get {
                if (currentRow.IsNull(Client_IDColumn))
                    return null;
                return (long)currentRow[Client_IDColumn];
			}
			set {
                if (value == null)
                    currentRow[Client_IDColumn] = DBNull.Value;
                else
				    currentRow[Client_IDColumn] = value;
			}
		}

		public long? Project_ID 
		{
			get {
                if (currentRow.IsNull(Project_IDColumn))
                    return null;
                return (long)currentRow[Project_IDColumn];
			}
			set {
                if (value == null)
                    currentRow[Project_IDColumn] = DBNull.Value;
                else
				    currentRow[Project_IDColumn] = value;
			}
		}

		public int? Rounding 
		{
			get {
                if (currentRow.IsNull(RoundingColumn))
                    return null;
                return (int)currentRow[RoundingColumn];
			}
			set {
                if (value == null)
                    currentRow[RoundingColumn] = DBNull.Value;
                else
				    currentRow[RoundingColumn] = value;
			}
		}

		public DateTime? ValidTo 
		{
			get {
                if (currentRow.IsNull(ValidToColumn))
                    return null;
                return (DateTime)currentRow[ValidToColumn];
			}
			set {
                if (value == null)
                    currentRow[ValidToColumn] = DBNull.Value;
                else
				    currentRow[ValidToColumn] = value;
			}
		}

		public DateTime? ValidFrom 
		{
			get {
                if (currentRow.IsNull(ValidFromColumn))
                    return null;
                return (DateTime)currentRow[ValidFromColumn];
			}
			set {
                if (value == null)
                    currentRow[ValidFromColumn] = DBNull.Value;
                else
				    currentRow[ValidFromColumn] = value;
			}
		}


        /// <summary>
        /// The stored value goes through its string form to a float and is then widened. For
        /// example, 2.5 comes back exactly, but 0.1 comes back as about 0.10000000149.
        /// </summary>
        public double CashDiscountValue
        	{
			get {
                if (currentRow.IsNull(CashDiscountValueColumn))
                    return 0;
                return Convert.ToSingle(currentRow[CashDiscountValueColumn].ToString());
			}
			set {
				currentRow[CashDiscountValueColumn] = value;
			}
		}
        
        /// <summary>
        /// A DBNull column reads as 0, the same value the new-row constructor writes.
        /// </summary>
        public int CashDiscountDays 
		{
			get {
                if (currentRow.IsNull(CashDiscountDaysColumn))
                    return 0;
                return (int)currentRow[CashDiscountDaysColumn];
			}
			set {
				currentRow[CashDiscountDaysColumn] = value;
			}
		}

        public int TermOfCreditInDays 
		{
			get {
                if (currentRow.IsNull(TermOfCreditInDaysColumn))
                    return 0;
				return (int)currentRow[TermOfCreditInDaysColumn];
			}
			set {
				currentRow[TermOfCreditInDaysColumn] = value;
			}
		}




        /// <summary>
        /// Adopts the row unchanged; no defaults are applied.
        /// </summary>
        public Contract(DataRow _row)
        {
            this.currentRow = _row;
            _row.Table.RowChanged += new DataRowChangeEventHandler(Table_RowChanged); 
        }

        /// <summary>
        /// The new row joins the table immediately, so it stays there even if Save is never called.
        /// The handler is attached before the defaults are written.
        /// </summary>
        public Contract(DataTable _table)
        {
            this.currentRow = _table.NewRow();
            _table.Rows.Add(currentRow);

            _table.RowChanged += new DataRowChangeEventHandler(Table_RowChanged);

            // Defaults: Rounding is 1, and the cash discount and credit term are 0.
            this.Rounding = 1;
            this.CashDiscountDays = 0;
            this.CashDiscountValue = 0.0;
            this.TermOfCreditInDays = 0;
        }

        /// <summary>
        /// The cast throws if the row's table is not a Contracts instance.
        /// </summary>
        public void Save()
        {
            ((Contracts)currentRow.Table).SaveContract(this);            
        }

        /// <summary>
        /// Ordering is by ID only, so all rows whose ID reads as -1 compare equal.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is Contract)
            {
                Contract someElement = (Contract)obj;
                return this.ID.CompareTo(someElement.ID);
            }
            else
                throw new ArgumentException("object is not a Contract");
        }

    }
}
