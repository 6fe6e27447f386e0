/*
 * Billing table classes that load their data through the TelriNoTable base and look up the
 * contract and price rules valid for a given date, client, project and user. ContractsRated and
 * MultiContractDetailScales score each contract with a rating: 100 for a project, 10 for a client
 * and, for price details, 1 for a user reference. They filter in memory with DataView expressions
 * and take the highest-rated match. ReferenceTypesTable inserts its product and user rows on
 * request, Product wraps one product row, and Settings reads the stored field configuration from
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.Billing.Internal
{
    #region Tabellen

    /// <summary>
    /// Dient nur dazu, dass sämtliche IDs bekannt sind.
    /// </summary>
    public class BillNumberSettings : TelriNoTable
    {
        #region Properties

        private const string tableName = "tbl_billNumberSettings";

        #endregion

        public BillNumberSettings()
            : base(tableName, true, "ID")
        {
        }
    }
    /// <summary>
    /// Diese Klasse ist nur die Tabelle, um die Klausel im aktuellen Kontingent für jedes Produkt extra behandeln zu können. Bei keiner bestehenden Klausel "kostenpflichtig" dienen die Werte aus dieser Tabelle.
    /// </summary>
    public class ContractMapper : DataTable
    {
        #region Properties

        private const string tableName = "ContractMapperTable";

        #endregion

        /// <summary>
        /// Only names the in-memory DataTable; it adds no columns and loads nothing.
        /// </summary>
        public ContractMapper()
            : base(tableName)
        {
        }


    }
    /// <summary>
    /// A contract for client 5 and project 7 rates 110, one for client 5 alone rates 10, and a base
    /// contract rates 0. Sorting by Rating descending therefore brings the most specific contract
    /// first.
    /// </summary>
    public class ContractsRated : TelriNoTable
    {
        public ContractsRated()
            : base("ContractsRated",

            @"SELECT bam.*
FROM
(SELECT 
	c.ID                  AS 'cID' ,
	c.Caption             AS 'cCaption' ,
	c.[Description]       AS 'cDescription' ,
	c.Client_ID           AS 'cClient_ID' ,
	c.Project_ID          AS 'cProject_ID' ,
	c.Rounding            AS 'cRounding' ,
	c.ValidTo             AS 'cValidTo' ,
	c.ValidFrom           AS 'cValidFrom' ,
	c.CashDiscountValue   AS 'cCashDiscountValue' ,
	c.CashDiscountInDays  AS 'cCashDiscountInDays' ,
	c.TermOfCreditInDays  AS 'cTermOfCreditInDays' ,

	(CASE WHEN (c.Client_ID IS NOT NULL) THEN 1 ELSE 0 END)*10 + 
    (CASE WHEN (c.Project_ID IS NOT NULL) THEN 1 ELSE 0 END)*100 AS 'Rating'
FROM
	tbl_contract c) bam
ORDER BY bam.Rating DESC"
            , false)
        {
        }

        /// <summary>
        /// Gibt das Abgerechnete Produkt Rating-Sortiert aus.
        /// </summary>
        /// <param name="Client_ID"></param>
        /// <param name="Project_ID"></param>
        public DataRow Find(DateTime Date, long Client_ID, long? Project_ID = null, bool Skonto = false)
        {
            // Date is written as an invariant-culture #...# literal for the DataView expression. A
            // null validity bound counts as open, and contracts for no client or for this client
            // both pass.
            string bFilter = string.Format("({0} >= cValidFrom OR cValidFrom IS NULL) AND (cValidTo >= {0} OR cValidTo IS NULL) AND (cClient_ID IS NULL OR cClient_ID={1})",
                string.Format(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, "#{0}#", Date),
                Client_ID);

            // With Skonto set and no project, only contracts without a project are allowed.
            // Without Skonto and with no project, no project filter is added. For client 5, a
            // contract for client 5 and project 7 (rating 110) then outranks one for client 5
            // alone (rating 10).
            if (Skonto)
            {
                if (!Project_ID.HasValue)
                {
                    bFilter += "AND cProject_ID IS NULL";
                }
                else
                {
                    bFilter += string.Format(" AND (cProject_ID IS NULL OR cProject_ID = {0})", Project_ID.Value);
                }
            }
            else
            {
                if (Project_ID.HasValue)
                {
                    bFilter += string.Format(" AND (cProject_ID IS NULL OR cProject_ID = {0})", Project_ID.Value);
                }
            }
            DataView tR = new DataView(this, bFilter, "Rating DESC", DataViewRowState.CurrentRows);

            // Returns the highest-rated matching row, or null when no contract is valid on that
            // date.
            if (tR.Count > 0)
            {
                return tR[0].Row;
            }
            else
            {
                return null;
            }
        }
    }
    /// <summary>
    /// Dies ist eine virtuelle Tabelle. die auch die Daten der untergeordneten Produkt-Preise enthält.
    /// </summary>
    public class MultiContractDetailScales : TelriNoTable
    {
        /// <summary>
        /// Supplies the time-record product ID that Find checks.
        /// </summary>
        Products ProductTable = new Products(false, false);
        /// <summary>
        /// Each row joins a contract, one detail, one scale step and the product, so a detail
        /// appears once per scale step, always with the same rating. A user-priced detail on a
        /// contract for a client and a project rates 111.
        /// </summary>
        public MultiContractDetailScales()
            : base("mulitContractDetailScales"
            ,
            @"SELECT bam.*
FROM
(SELECT 
	c.ID                  AS 'cID' ,
	c.Caption             AS 'cCaption' ,
	c.[Description]         AS 'cDescription' ,
	c.Client_ID           AS 'cClient_ID' ,
	c.Project_ID          AS 'cProject_ID' ,
	c.Rounding            AS 'cRounding' ,
	c.ValidTo             AS 'cValidTo' ,
	c.ValidFrom           AS 'cValidFrom' ,
	c.CashDiscountValue   AS 'cCashDiscountValue' ,
	c.CashDiscountInDays  AS 'cCashDiscountInDays' ,
	c.TermOfCreditInDays  AS 'cTermOfCreditInDays' ,
	cd.ID                 AS 'cdID',
	cd.Contract_ID        AS 'cdContract_ID',
	cd.ReferenceType_ID   AS 'cdReferenceType_ID',
	cd.Reference_ID       AS 'cdReference_ID',
	cd.Currency_ID        AS 'cdCurrency_ID',
	cd.IsCumulative       AS 'cdIsCumulative',
	cd.Product_ID         AS 'cdProduct_ID',
	cds.ID                AS 'cdsID',
	cds.ContractDetail_ID AS 'cdsContractDetail_ID' ,
	cds.QuantityTo        AS 'cdsQuantityTo' ,
	cds.Amount            AS 'cdsAmount',
    p.Caption             AS 'pCaption',
    p.[Description]         AS 'pDescription',
    p.ProductPackage_ID   AS 'pProductPackage_ID',
    p.VAT_ID              AS 'pVAT_ID',
	(CASE WHEN (c.Client_ID IS NOT NULL) THEN 1 ELSE 0 END)*10 + 
    (CASE WHEN (c.Project_ID IS NOT NULL) THEN 1 ELSE 0 END)*100 + 
    (CASE WHEN (cd.Reference_ID IS NOT NULL AND cd.ReferenceType_ID = 2 /*falls Benutzerpreis*/) THEN 1 ELSE 0 END)*1 AS 'Rating'
FROM 
	tbl_contract c INNER JOIN tbl_contractDetail cd ON c.ID=CD.Contract_ID INNER JOIN tbl_contractDetailScale cds ON cds.ContractDetail_ID=cd.ID INNER JOIN tbl_product p ON p.ID = cd.Product_ID) bam
ORDER BY bam.Rating DESC", false)
        {
        }
        /// <summary>
        /// Gibt für ein ermitteltes Budget die Preis-Staffel zurück. Target = Projekt, Client = Kunde, Person = Person
        /// </summary>
        /// <param name="_TypUser">Ist _Person auch der Benutzer (Default = True)</param>
        public List<DataRow> Find(long Product_ID, DateTime Date, long Client_ID, bool _TypUser, long? Project_ID = null, long? User_ID = null)
        {
            List<DataRow> tR = new List<DataRow>();
            // Uses the same date and client rules as ContractsRated.Find, narrowed to the product.
            // The project condition is added only when a project is given.
            string bFilter = string.Format("cdProduct_ID = {0} AND ({1} >= cValidFrom OR cValidFrom IS NULL) AND (cValidTo >= {1} OR cValidTo IS NULL) AND (cClient_ID IS NULL OR cClient_ID={2})",
                Product_ID,
                string.Format(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, "#{0}#", Date),
                Client_ID);


            if (Project_ID.HasValue)
            {
                bFilter += string.Format(" AND (cProject_ID IS NULL OR cProject_ID = {0})", Project_ID.Value);
            }

            // For the time-record product with a user, three kinds of detail pass: those with no
            // reference, those with a user reference for this user, and those with a product
            // reference for this product. Without a user, no reference filter is added.
            if (Product_ID == ProductTable.TimeRecord.ID)    //Die Zeit ist ein Sonderfak und wird Person/Produkt-bezogen abgerechnet!
            {
                if (User_ID.HasValue)
                {
                    bFilter += string.Format(" AND (cdReferenceType_ID IS NULL OR ((cdReferenceType_ID = {0} AND cdReference_ID = {1}) OR (cdReferenceType_ID = {2} AND cdReference_ID={3})))",
                        StaticTables.ReferenceTypes.TypeUser.ID,
                        User_ID.Value,
                        StaticTables.ReferenceTypes.TypeProduct.ID,
                        Product_ID
                        );
                }
            }
            else
            {
                if (User_ID.HasValue)
                {
                    // _TypUser decides whether User_ID is compared as a user reference or as a
                    // product reference. Either way, unreferenced details still pass.
                    bFilter += string.Format(" AND (cdReferenceType_ID IS NULL OR (cdReferenceType_ID = {0} AND cdReference_ID={1}))", 
                        (_TypUser ? StaticTables.ReferenceTypes.TypeUser.ID : StaticTables.ReferenceTypes.TypeProduct.ID),
                        User_ID.Value);
                }
            }



            DataView bTemp = new DataView(this, bFilter, "Rating DESC", DataViewRowState.CurrentRows);

            // An empty list, not null, means that no price applies.
            if (bTemp.Count <= 0)
            {
                return tR;
            }
            else
            {
                // Only the top-rated row's detail ID is kept. All scale rows of that detail are
                // then read again without the date, client or reference filters and returned by
                // QuantityTo; for example, steps 100, 10 and 50 come back as 10, 50, 100.
                long bRatingID = bTemp[0].Row.Field<long>("cdID");

                foreach (DataRowView tTemp in new DataView(this, string.Format("cdID={0}", bRatingID), "cdsQuantityTo ASC", DataViewRowState.CurrentRows))
                {
                    tR.Add(tTemp.Row);
                }
                return tR;
            }
        }
    }

    /// <summary>
    /// Dient nur dazu, dass sämtliche IDs bekannt sind.
    /// </summary>
    public class Product
    {
        #region Properties

        private const string ID_Column = "ID";
        private const string Caption_Column = "Caption";
        private const string Description_Column = "Description";
        private const string ProductPackage_ID_Column = "ProductPackage_ID";
        private const string VAT_ID_Column = "VAT_ID";

        public long ID
        {
            get
            {
                // A missing ID reads as -1, the same value that NewContractProductDetail writes
                // into Product_ID.
                var v = Row.Field<long?>(ID_Column);
                if (!v.HasValue)
                {
                    return -1;
                }
                return v.Value;
            }
        }
        public string Caption
        {
            get
            {
                return this.Row.Field<string>(Caption_Column);
            }
        }
        public string Description
        {
            get
            {
                return this.Row.Field<string>(Description_Column);
            }
        }
        /// <summary>
        /// Field&lt;long&gt; throws on a null column, so ProductPackage_ID and VAT_ID assume the
        /// row has both values set.
        /// </summary>
        public long ProductPackage_ID
        {
            get
            {
                return this.Row.Field<long>(ProductPackage_ID_Column);
            }
        }
        public long VAT_ID
        {
            get
            {
                return this.Row.Field<long>(VAT_ID_Column);
            }
        }

        /// <summary>
        /// Repräsentiert Produkt in der Programmoberfläche.
        /// </summary>
        public DataRow Row { get; internal set; }
        #endregion

        /// <summary>
        /// Initialisiert ein neues Produkt.
        /// </summary>
        /// <param name="Table">Tabelle, die die Daten dieses Produktes enthält. Diese sind nur Lesend verfügbar für einen eigenen Einsatz bestimmt.</param>
        /// <param name="ID">Identifikationsnummer</param>
        public Product(Products Table, long ID)
        {
            // The row is whatever the product table's FindByID returns for this ID, and every
            // property reads from it on each access.
            this.Row = Table.FindByID(ID);
        }
    }
    /// <summary>
    /// Verwaltet die verschiedenen Möglichkeiten mit Preisen umzugehen.
    /// </summary>
    public class ReferenceTypesTable : TelriNoTable
    {
        #region const

        private const string tableName = "tbl_referenceTyp";

        private const string IDColumn = "ID";
        private const string CaptionColumn = "Caption";

        public const string productCaption = "product";
        public const string userCaption = "user";

        #endregion const

        /// <summary>
        /// Without IsInsertingDefaults, the table is only loaded.
        /// </summary>
        public ReferenceTypesTable(bool IsInsertingDefaults = false)
            : base(tableName, true, IDColumn)
        {
            if (!IsInsertingDefaults)
            {
                return;
            }
            bool HasProjectset = false;    //Hat die Tabelle schon einen "Projekt"-Nachweis?
            bool HasUserset = false;    //Hat die Tabelle schon einen "User"-Nachweis?

            // Rows are matched on the exact lower-case captions, and blank captions are skipped.
            // The loop stops as soon as both captions are found.
            foreach (DataRow tTemp in Rows)
            {
                string tCaption = tTemp.Field<string>(CaptionColumn);
                if (!(string.IsNullOrWhiteSpace(tCaption)))
                {
                    if (tCaption == productCaption)
                    {
                        HasProjectset = true;
                    }
                    if (tCaption == userCaption)
                    {
                        HasUserset = true;
                    }
                    if (HasUserset && HasProjectset)
                    {
                        break;
                    }
                }
            }
            // Each missing row is added and saved on its own, so an existing product row is not
            // duplicated when only the user row is missing.
            if (!HasProjectset) //Falls nein, muss die Tabelle angelegt werden
            {
                AddReferenceTableRow(productCaption);
            }
            if (!HasUserset)    //Falls nein, muss auch diese Tabelle angelegt werden
            {
                AddReferenceTableRow(userCaption);
            }
        }

        /// <summary>
        /// Only the caption is set before the row is added and saved.
        /// </summary>
        public DataRow AddReferenceTableRow(string Caption)
        {
            DataRow tR = NewRow();
            tR[CaptionColumn] = Caption;
            Rows.Add(tR);
            Save(tR);
            return tR;
        }
    }
    /// <summary>
    /// Manage table "tbl_sentence".
    /// </summary>
    public class Sentences : TelriNoTable
    {
        #region Properties

        private const string tableName = "tbl_sentence";

        #endregion Properties

        public Sentences()
            : base(tableName, true, "ID")
        {

        }
    }
}

namespace RENRAFEN.Modules.Billing
{
    internal class Settings : TelriNoTable
    {
        private const string tableName = "tbl_settings";

        public Settings()
            : base(tableName, true, "ID")
        {
        }

        /// <summary>
        /// Creates a new Settings table on each call and uses the first row whose Caption is
        /// "fields". If there is no such row, or its Content is empty or null (DBNull converts to
        /// an empty string), a newly constructed FieldRecords is returned; otherwise Content is
        /// deserialized from XML.
        /// </summary>
        public static FieldRecords GetFieldRecords()
        {
            DataRow[] bTemp = new Settings().FindByColumn<string>("Caption", "fields");
            if (bTemp.Length == 0 || string.IsNullOrEmpty(bTemp[0]["Content"].ToString()))
            {
                return new FieldRecords();
            }
            else
            {
                return DALVALIA.Licensing.Xml.SerializeFromString<FieldRecords>((string)bTemp[0]["Content"]);
            }
        }
    }
    #endregion
}
