/*
 * Defines billing lookup tables and small row wrappers. Currencys, VATs, ProductPackages and
 * Products each map one database table through the TelriNoTable base. When asked, each seeds
 * default rows, saving every added row at once. Products builds the package and VAT tables first,
 * so its three built-in products (IDs 1–3) can refer to the hours, kilometre and count packages
 * and to the first VAT row. Projects fills a plain DataTable from a view, and ReferenceTypes loads
 * a reference table synchronously or in the background and resolves captions case-insensitively to
 * IDs. Currency, ScaleItem and ScaleType wrap single rows or values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;
using RENRAFEN.Modules.Data;
using RENRAFEN.Modules.Billing.Dialogs;

namespace RENRAFEN.Modules.Billing.Internal
{
    #region ContractTypes

    /// <summary>
    /// Holds all three contract kinds in the list itself. SelectableTypes leaves out BaseContract,
    /// so only client and project contracts are offered for choosing.
    /// </summary>
    public class ContractTypes : List<ContractType>
    {
        public ContractTypes()
        {
            BaseContract = new ContractType("Basisvertrag", false, false, int.MaxValue);
            ClientContract = new ContractType("Mandantenvertrag", true, false, int.MaxValue - 1);
            ProjectContract = new ContractType("Projektvertrag", true, true, int.MaxValue - 2);

            this.Add(BaseContract);
            this.Add(ClientContract);
            this.Add(ProjectContract);

            // Override the select options
            List<ContractType> types = new List<ContractType>();
            types.Add(ClientContract);
            types.Add(ProjectContract);
            this.SelectableTypes = types;
        }

        public ContractType BaseContract { get; internal set; }
        public ContractType ClientContract { get; internal set; }
        public ContractType ProjectContract { get; internal set; }

        public IList<ContractType> SelectableTypes { get; internal set; }
    }
    #endregion

    #region Currency, Product and VAT

    /// <summary>
    /// Currency table keyed by "ID"; the column-name constants are shared with callers that read
    /// its rows.
    /// </summary>
    public class Currencys : TelriNoTable
    {
        #region Fields

        private const string tableName = "tbl_currency";

        #region DataColumns Public

        public const string ColumnID = "ID";
        public const string ColumnCaption = "Caption";
        public const string ColumnSymbol = "Symbol";
        public const string ColumnIsActive = "IsActive";

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Seeds only when asked and only when the table is empty. Any existing row, even an
        /// inactive one, prevents seeding; an empty table gets a single active Euro row.
        /// </summary>
        public Currencys(bool IsInsertingDefaults = false) : base(tableName, true, "ID")
        {
            if (!IsInsertingDefaults) return;
            if (this.Rows.Count > 0) return;

            this.AddCurrencysRow("Euro", "€", true);
        }
        #endregion

        #region ADD operations

        /// <summary>
        /// ID is not set here. The row is added to the in-memory table and then saved immediately
        /// through the base Save.
        /// </summary>
        public DataRow AddCurrencysRow(string Caption, string Symbol, bool IsActive = false)
        {
            DataRow row = this.NewRow();

            row[ColumnCaption] = Caption;
            row[ColumnSymbol] = Symbol;
            row[ColumnIsActive] = IsActive;

            this.Rows.Add(row);
            this.Save(row);

            return row;
        }
        #endregion
    }
    /// <summary>
    /// Plain DataTable filled once from the project view at construction, with rows ordered by
    /// Caption.
    /// </summary>
    public class Projects : System.Data.DataTable
    {
        #region Fields

        private const string tableName = "vw_ui_project_all";
        #endregion

        #region Constructors

        public Projects() : base(tableName)
        {
            SqlDataAdapter adapter = new SqlDataAdapter(string.Format("SELECT * FROM {0} ORDER BY Caption ASC", tableName), RENRAFEN.Properties.Settings.Default.tr4lConnectionString);
            adapter.Fill(this);
        }

        /// <summary>
        /// Same load, restricted to the rows whose Client_ID equals ClientID.
        /// </summary>
        public Projects(long ClientID) : base(tableName)
        {
            SqlDataAdapter adapter = new SqlDataAdapter(string.Format("SELECT * FROM {0} WHERE Client_ID={1} ORDER BY Caption ASC", tableName, ClientID), RENRAFEN.Properties.Settings.Default.tr4lConnectionString);
            adapter.Fill(this);
        }

        #endregion

        #region Find operations

        /// <summary>
        /// Linear scan that skips rows whose ID is null or not a boxed long. Returns null when no
        /// row matches.
        /// </summary>
        public DataRow FindByID(long ID)
        {
            foreach (DataRow row in this.Rows)
            {
                if (row.IsNull("ID")) continue;
                if (!(row["ID"] is long)) continue;
                if ((long)row["ID"] == ID) return row;
            }

            return null;
        }


        #endregion

    }
        public class VATs : TelriNoTable
        {
            #region Fields

            private const string tableName = "tbl_vat";

            #region DataColumns Public

            public const string ColumnID = "ID";
            public const string ColumnCaption = "Caption";
            public const string ColumnValue = "Value";

            #endregion

            #endregion

            #region Constructors

            /// <summary>
            /// Reads the ID of the first row in table order. A null ID there gives -1, which
            /// Products then stores as the VAT reference.
            /// </summary>
            public long DefaultVAT_ID
            {
                get 
                {
                    Nullable<long> defaultVatID = this.Rows[0].Field<Nullable<long>>(ColumnID);
                    if (!defaultVatID.HasValue) return -1;
                    return defaultVatID.Value;
                }
            }

            /// <summary>
            /// With defaults requested and an empty table, adds a rate of 0 captioned "Keine USt.".
            /// That row becomes the first row, and so its ID becomes DefaultVAT_ID.
            /// </summary>
            public VATs(bool IsInsertingDefaults = false) : base(tableName, true, "ID")
            {
                if (!IsInsertingDefaults) return;
                if (this.Rows.Count > 0) return;

                this.AddVATsRow("Keine USt.", 0);
            }
            #endregion

            #region ADD operations

            /// <summary>
            /// Stores the rate as a float and saves the row at once.
            /// </summary>
            public DataRow AddVATsRow(string Caption, float Value)
            {
                DataRow row = this.NewRow();

                row[ColumnCaption] = Caption;
                row[ColumnValue] = Value;

                this.Rows.Add(row);
                this.Save(row);

                return row;
            }
            #endregion

        }

    #endregion

    #region ProductPackage & Product

        public class ProductPackages : TelriNoTable
        {
            #region Fields
            #region Fields (static)

            private const string tableName = "tbl_productPackage";

            #region DataColumns Public

            public const string ColumnID = "ID";
            public const string ColumnCaption = "Caption";
            public const string ColumnDescription = "Description";
            public const string ColumnSingularQuantity = "SingularQuantity";
            public const string ColumnPluralQuantity = "PluralQuantity";
            
            #endregion

            /// <summary>
            /// IDs of the three standard packages, checked by the constructor and looked up by
            /// HoursRow, KilometersRow and CountRow.
            /// </summary>
            private const long HoursId = 1;
            private const long KilometersId = 2;
            private const long CountId = 3;

            #endregion

            #endregion
            #region Constructors

            /// <summary>
            /// Unlike Currencys and VATs, seeding checks each of the three IDs separately, so it
            /// also fills gaps in a table that already has rows. The loop stops early once all
            /// three IDs have been seen.
            /// </summary>
            public ProductPackages(bool IsInsertingDefaults = false) : base(tableName, true, "ID")
            {
                if (!IsInsertingDefaults) return;

                bool isHoursExisting = false, isKilometersExisting = false, isCountExisting = false;
                foreach (DataRow row in Rows)
                {
                    Nullable<long> id = row.Field<Nullable<long>>(ColumnID);
                    if (!id.HasValue) continue;

                    if (HoursId == id.Value) isHoursExisting = true;
                    if (KilometersId == id.Value) isKilometersExisting = true;
                    if (CountId == id.Value) isCountExisting = true;

                    if (isKilometersExisting && isHoursExisting && isCountExisting) break;
                }

                if (!isHoursExisting) AddProductPackageRow("h", "Standard-Zeitangabe", "Stunde", "Stunden");
                if (!isKilometersExisting) AddProductPackageRow("km", "Standard-Entfernungsangabe", "Kilometer", "Kilometer");
                if (!isCountExisting) AddProductPackageRow("Stk", "Standard-Anzahlangabe", "Stück", "Stücke");
            }

            #endregion

            #region ADD operations

            public DataRow AddProductPackageRow(string Caption, string Description, string SingularQuantity, string PluralQuantity)
            {
                DataRow row = this.NewRow();

                row[ColumnCaption] = Caption;
                row[ColumnDescription] = Description;
                row[ColumnSingularQuantity] = SingularQuantity;
                row[ColumnPluralQuantity] = PluralQuantity;

                this.Rows.Add(row);
                this.Save(row);

                return row;
            }
            #endregion
            #region Helper properties
            /// <summary>
            /// These look up IDs 1, 2 and 3 through the base FindByID. A null result makes
            /// Products.AddProductsRow skip that product.
            /// </summary>
            public DataRow HoursRow { get { return FindByID(HoursId); } }
            public DataRow KilometersRow { get { return FindByID(KilometersId); } }
            public DataRow CountRow { get { return FindByID(CountId); } }
            #endregion
        }
        public class Products : TelriNoTable
        {
            #region Fields
            #region Fields (static)

            private const string tableName = "tbl_product";

            #region DataColumns Public

            public const string ColumnID = "ID";
            public const string ColumnCaption = "Caption";
            public const string ColumnDescription = "Description";
            public const string ColumnProductPackage_ID = "ProductPackage_ID";
            public const string ColumnVAT_ID = "VAT_ID";

            #endregion

            /// <summary>
            /// Fixed IDs of the built-in products; the constructor wraps each one as TimeRecord,
            /// TravelDistance and TravelCosts.
            /// </summary>
            public const long TimeRecord_ID = 1;
            public const long TravelDistance_ID = 2;
            public const long TravelCosts_ID = 3;
            
            #endregion

            #endregion
            #region Constructors

            /// <summary>
            /// Loads products ordered by Caption. If either flag is set, it first builds
            /// ProductPackages and VATs and passes IsInsertingDefaults to both, so packages and a
            /// VAT row exist before products refer to them.
            /// </summary>
            public Products(bool IsInsertingDefaults = false, bool IsUpdatingCorruptValues = false) : base(tableName, "SELECT * FROM tbl_product ORDER BY Caption ASC", true, "ID")
            {
                if (IsInsertingDefaults || IsUpdatingCorruptValues)
                {
                    ProductPackages packages = new ProductPackages(IsInsertingDefaults);
                    VATs vats = new VATs(IsInsertingDefaults);
                    // A built-in product is added only when its ID is not found. Each uses its
                    // matching package row and the first VAT row's ID.
                    if (IsInsertingDefaults)
                    {
                        DataRow timerecord = this.FindByID(TimeRecord_ID);
                        DataRow travelDist = this.FindByID(TravelDistance_ID);
                        DataRow travelCosts = this.FindByID(TravelCosts_ID);

                        if (timerecord == null)
                            AddProductsRow("Dienstleistung nach Zeit", "Abrechnung erfasster Zeiten", packages.HoursRow, vats.DefaultVAT_ID);

                        if (travelDist == null)
                            AddProductsRow("Reisedistanz", "Abrechnung erfasster Reisekilometer", packages.KilometersRow, vats.DefaultVAT_ID);

                        if (travelCosts == null)
                            AddProductsRow("Reisekosten", "Abrechnung protokollierer Reisekosten", packages.CountRow, vats.DefaultVAT_ID);
                    }

                    // The wrappers are created after any inserts; the repair step below works on
                    // their Row.
                    TimeRecord = new Product(this, TimeRecord_ID);
                    TravelDistance = new Product(this, TravelDistance_ID);
                    TravelCosts = new Product(this, TravelCosts_ID);

                    // Repair only fills in missing package or VAT references and keeps any values
                    // that are already set.
                    if (IsUpdatingCorruptValues)
                    {
                        SetIfNullValues(TimeRecord.Row, packages.HoursRow, vats.DefaultVAT_ID);
                        SetIfNullValues(TravelDistance.Row, packages.KilometersRow, vats.DefaultVAT_ID);
                        SetIfNullValues(TravelCosts.Row, packages.CountRow, vats.DefaultVAT_ID);
                    }
                }
                else
                {
                    TimeRecord = new Product(this, TimeRecord_ID);
                    TravelDistance = new Product( this, TravelDistance_ID);
                    TravelCosts = new Product(this, TravelCosts_ID);
                }

            }

            /// <summary>
            /// Does nothing for a null row. isUpdateRequired is worked out before the assignments,
            /// because afterwards both columns would be non-null. Example: package set and VAT null
            /// → VAT_ID is written and the row is saved once.
            /// </summary>
            private void SetIfNullValues(DataRow RowToSet, DataRow ProductPackage_Row, long VAT_ID)
            {
                if (RowToSet == null) return;

                Boolean isUpdateRequired = RowToSet.IsNull(ColumnProductPackage_ID) || RowToSet.IsNull(ColumnVAT_ID);
                if (RowToSet.IsNull(ColumnProductPackage_ID)) RowToSet[ColumnProductPackage_ID] = ProductPackage_Row[ColumnID];
                if (RowToSet.IsNull(ColumnVAT_ID)) RowToSet[ColumnVAT_ID] = VAT_ID;

                if (isUpdateRequired) this.Save(RowToSet);
            }

            #endregion

            #region ADD operations

            /// <summary>
            /// Returns null and adds nothing when the package row is missing, for example when
            /// HoursRow finds no ID 1. Otherwise it copies the package's ID into the foreign key
            /// and saves at once.
            /// </summary>
            public DataRow AddProductsRow(string Caption, string Description, DataRow ProductPackage_Row, long VAT_ID)
            {
                if (ProductPackage_Row == null) return null;

                DataRow row = this.NewRow();

                row[ColumnCaption] = Caption;
                row[ColumnDescription] = Description;
                row[ColumnProductPackage_ID] = ProductPackage_Row[ColumnID];
                row[ColumnVAT_ID] = VAT_ID;

                this.Rows.Add(row);
                this.Save(row);

                return row;
            }
            #endregion

            #region Properties

            public Product TimeRecord { get; internal set; }
            public Product TravelDistance { get; internal set; }
            public Product TravelCosts { get; internal set; }
            #endregion
        
        }
    #endregion

    #region ReferenceType

    /// <summary>
    /// Keeps only a caption and the table it came from. Both Caption and ID scan the table again on
    /// every read, comparing captions case-insensitively.
    /// </summary>
    public class ReferenceType
    {
        string caption;
        DataTable data;

        public ReferenceType(DataTable _data, string _caption)
        {
            caption = _caption;
            data = _data;
        }

        public string Caption
        {
            get
            { 
                // Returns the table's own spelling: caption "product" matching a row "Product"
                // returns "Product". The result is empty when there is no table or no match.
                if(data == null) return string.Empty;
                
                foreach (DataRow element in data.Rows)
                {
                    if (element["Caption"].ToString().ToLower() == caption.ToLower())
                        return (string)element["Caption"];
                }
                
                return string.Empty;
            }
        }

        public long ID
        {
            get
            {
                // Returns -1 when there is no table or no match. The matching row's ID must be a
                // boxed long for the cast to succeed.
                if (data == null) return -1;

                foreach (DataRow element in data.Rows)
                {
                    if (element["Caption"].ToString().ToLower() == caption.ToLower())
                        return (long)element["ID"];
                }

                return -1;
            }
        }
    }

    #endregion

    #region ScaleItem
    
    /// <summary>
    /// Live view over one DataRow: the setters write straight into the row and save nothing.
    /// </summary>
    public class ScaleItem
    {
        private DataRow ItemData;

        public const string IDColumn = "ID";
        public const string QuantityToColumn = "QuantityTo";
        public const string AmountColumn = "Amount";
        public const string ContractDetail_IDColumn = "ContractDetail_ID";

        public ScaleItem(DataRow _Row) 
        {
            ItemData = _Row;
        }

        public long ContractDetail_ID
        {
            get { return (long)ItemData[ContractDetail_IDColumn]; }
        }

        public Nullable<long> QuantityTo
        {
            get 
            {
                // A DBNull column comes back as null instead of failing the cast.
                if (!ItemData.IsNull(QuantityToColumn)) return (Nullable<long>)ItemData[QuantityToColumn];
                return null;
            }
            set { ItemData[QuantityToColumn] = value; }
        }

        public long Amount
        {
            get { return (long)ItemData[AmountColumn]; }
            set { ItemData[AmountColumn] = value; }
        }
        
    }
    #endregion

    #region Currency

    /// <summary>
    /// Row wrapper that uses the same column names as Currencys. Setters change only the in-memory
    /// row.
    /// </summary>
    public class Currency
    {
        private const string ColumnID = "ID";
        private const string ColumnCaption = "Caption";
        private const string ColumnSymbol = "Symbol";
        private const string ColumnIsActive = "IsActive";

        private DataRow itemRow;

        public Currency(DataRow _itemRow)
        {
            this.itemRow = _itemRow;
        }

        public string Caption
        {
            get { return (string)itemRow[ColumnCaption]; }
            set { itemRow[ColumnCaption] = value; }
        }

        public string Symbol
        {
            get { return (string)itemRow[ColumnSymbol]; }
            set { itemRow[ColumnSymbol] = value; }
        }

        public long ID
        {
            // Converts through the value's text, so any integer type stored in the column gives
            // the same long.
            get { return Convert.ToInt64(itemRow[ColumnID].ToString()); }
        }

        public bool IsActive
        {
            get { return Convert.ToBoolean( itemRow[ColumnIsActive]); }
            set { itemRow[ColumnIsActive] = value; }
        }
    }
    #endregion

    #region CurrencyList

    public class CurrencyList : List<Currency>
    {
        private const string tableName = "tbl_currency";
        private Currencys currencyTable;

        /// <summary>
        /// Each call builds a new Currencys with seeding on, so an empty currency table gets its
        /// Euro row.
        /// </summary>
        public static Currencys getCurrencyTable() 
        {
            return new Currencys(true);
        }

        /// <summary>
        /// Adds one wrapper per row of a freshly loaded table. A second call appends another full
        /// set of wrappers over a new table.
        /// </summary>
        public void Initialize()
        {
            currencyTable = getCurrencyTable();

            foreach (DataRow row in currencyTable.Rows)
            {
                this.Add(new Currency(row));
            }
        }
    }
    #endregion

    #region ReferenceTypes

    /// <summary>
    /// dataBehind stays null until Initialize runs or the background load completes. FindByID and
    /// the string indexer read it directly. TypeProduct and TypeUser cache a ReferenceType that
    /// holds whatever dataBehind was at first access, so read them only after loading.
    /// </summary>
    public class ReferenceTypes
    {
        DataTable dataBehind;

        ReferenceType typeProduct = null;
        ReferenceType typeUser = null;

        private static DataTable getReferenceTable()
        {
            return new ReferenceTypesTable(true);
        }

        /// <summary>
        /// To improve performance on slow connections (due to large Reference table).
        /// Loading all items is done in another thread and ends with setting table
        /// data when available.
        /// </summary>
        public void InitializeAsync()
        {
            // The work delegate builds the table, and only the completion delegate assigns
            // dataBehind. The table is therefore not ready yet when this method returns.
            JB.Threading.Async.Run(
                delegate(object s, System.ComponentModel.DoWorkEventArgs e)
                {
                    e.Result = getReferenceTable();
                },
                delegate(object ss, System.ComponentModel.RunWorkerCompletedEventArgs ee)
                {
                    dataBehind = (DataTable)ee.Result;
                    
                },
                null, false, null
                );
        }

        /// <summary>
        /// Synchronous loading of references. Due to slow connections this method is not
        /// recommended for upper layers.
        /// </summary>
        public void Initialize()
        { 
            dataBehind = getReferenceTable();
        }

        public ReferenceType FindByID(long _ID)
        {
            foreach (DataRow element in dataBehind.Rows)
            {
                // Compares ID text with _ID text, so ID 7 matches "7". The returned ReferenceType
                // resolves by caption, so if captions repeat it resolves to the first row with
                // that caption.
                if (element["ID"].ToString().ToLower() == _ID.ToString())
                    return new ReferenceType(dataBehind, element["Caption"].ToString());
            }

            return null;
        }

        /// <summary>
        /// Resolves through the ReferenceType's own table, not through this instance's dataBehind.
        /// </summary>
        public long this[ReferenceType type]
        {
            get
            {
                return type.ID;
            }
        }

        /// <summary>
        /// Case-insensitive caption lookup that returns -1 when no caption matches.
        /// </summary>
        public long this[string caption]
        {
            get
            {
                foreach (DataRow element in dataBehind.Rows)
                {
                    if (element["Caption"].ToString().ToLower() == caption.ToLower())
                        return (long)element["ID"];
                }

                return -1;
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards; it looks for a caption equal to "product"
        /// in any letter case.
        /// </summary>
        public ReferenceType TypeProduct
        {
            get 
            {
                if (typeProduct == null)
                    typeProduct = new ReferenceType(dataBehind, "product");
                
                return typeProduct; 
            }
        }

        public ReferenceType TypeUser
        {
            get
            {
                if (typeUser == null)
                    typeUser = new ReferenceType(dataBehind, "user");

                return typeUser;
            }
        }

    }
    #endregion

    #region ScaleType

    /// <summary>
    /// Plain holder of a caption and a cumulative flag. ToString returns the caption, which is the
    /// text an item control shows for the object.
    /// </summary>
    public class ScaleType
    {
        private bool isCumulative;
        private string caption;

        public bool IsCumulative
        {
            get
            {
                return isCumulative;
            }

            set
            {
                isCumulative = value;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }

            set
            {
                caption = value;
            }
        }



        public override string ToString()
        {
            return caption;
        }
    }
    #endregion
}
