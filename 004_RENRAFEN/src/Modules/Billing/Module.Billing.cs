/*
 * Saves finished invoices to the database and defines small value holders for invoice data. One
 * Store overload takes a single invoice form, checks every input, turns its fixed document into a
 * serialized XPS string, writes the bill row, then its position rows and finally its record links.
 * The other overload does the same for a list of bills prepared by the multi-billing print
 * control. Both write bills first and positions afterwards, because positions and records are
 * keyed by the ID the bill row holds after saving. Both report progress by raising
 * WaitDialog.CurrentValue step by step up to 99.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using RENRAFEN.Modules.Billing.Print;
using RENRAFEN.Modules.Billing.Print.Processing;
using RENRAFEN.Modules.Data;


namespace RENRAFEN.Modules.Billing
{
    /// <summary>
    /// Static entry points for persisting invoices. Every failed check throws a plain Exception
    /// with a German message, and nothing is written until all checks in a Store call have passed.
    /// </summary>
    public static class BillingStoreManager
    {

        /// <summary>
        /// Validates in a fixed order and throws on the first failure: total, XPS document, bill
        /// number, bill date, payment term, discount, phrase, client, currency, then a unique bill
        /// number. After that it saves tbl_bill, then tbl_billPosition, then tbl_recordTable.
        /// </summary>
        public static void Store(PrintControl _PrintControl, WaitDialog _Dialog)
        {
            String TempSerializedXpsDocument        = String.Empty,
                   TempRechnungsNr                  = String.Empty;

            DateTime temp_DateCreated               = DateTime.Now,
                     temp_DateBill          = DateTime.MinValue,
                     TempDateCashDiscount           = DateTime.MinValue,
                     temp_TermOfCredit               = DateTime.MinValue;

            // These starting values are only placeholders. The discount values reach the row only
            // when both discount fields are filled (see the check further down).
            Double TempCashDiscountValue            = Double.MinValue;

            Int64 TempFloskelID                     = -1,
                  TempClientID                      = -1,
                  TempCurrencyID                    = -1;

            _Dialog.CurrentValue = 1;

            DocumentCreator Data = _PrintControl.Data;

   
            Double RechnungsBetrag = 0;

            // The total from the product creator is only used for this check, so a bill whose
            // total reads as zero is rejected.
            Money.GetMoney(Data.ProductCreator.TBGesamtBetrag.Text, Data.Waehrung, out RechnungsBetrag);

            if (RechnungsBetrag == 0)
                throw new Exception("Eine Rechnung benötigt einen Rechnungsbetrag.");



            // The serialized document goes into the bill row's Data column.
            TempSerializedXpsDocument = ConvertFixedDocumentToSerializedXpsDocument(_PrintControl.FD);

            if (String.IsNullOrEmpty(TempSerializedXpsDocument))
                throw new Exception("Fehler beim Erstellen des Xps-Documents.");


            TempRechnungsNr = Data.RechnungsNr;

            if (String.IsNullOrEmpty(TempRechnungsNr))
                throw new Exception("Es wurde keine Rechnungsnummer angegeben.");


            String tempDateF = String.Empty;

            // Only digits, '.', '/' and '-' are kept from the date text, so labels, letters and
            // spaces around the date are dropped before parsing.
            String allowedData = "0123456789./-";

            foreach (Char c in Data.Datum)
                if (allowedData.Contains(c.ToString()))
                    tempDateF += c;

            // DateTime.TryParse uses the current culture, so how the filtered text is read depends
            // on the machine's regional settings.
            if (!DateTime.TryParse(tempDateF, out temp_DateBill))
                throw new Exception("Das Rechnungsdatum kann nicht gelesen werden.");



            if (!DateTime.TryParse(Data.TBZahlungsziel.Text, out temp_TermOfCredit))
                throw new Exception("Das Zahlungsziel besitzt kein gültiges Datumformat.");

            // Entered if either discount field has text. If only one is filled, the empty one
            // fails its parse here and an exception is thrown, so in practice both or neither must
            // be given.
            if (!String.IsNullOrEmpty(Data.TBScontoDatum.Text) || !String.IsNullOrEmpty(Data.TBSkonto.Text))
            {
                if (!DateTime.TryParse(Data.TBScontoDatum.Text, out TempDateCashDiscount))
                    throw new Exception("Das Skonto-Datum besitzt kein gültiges Datumformat.");

                if (!Money.GetMoney(Data.TBSkonto.Text, "%", out TempCashDiscountValue))
                    throw new Exception("Ungültiger Skonto-Wert.");
            }

            // Requires the phrase combo box selection to be a DataRowView with an Int64 ID column.
            TempFloskelID = (Int64)((System.Data.DataRowView)Data.CBFloskel.SelectedItem).Row["ID"];

            if (TempFloskelID < 0)
                throw new Exception("Die Floskel wurde nicht erkannt.");

            // The assignment inside the condition both stores and checks the ID. Any negative
            // value is rejected.
            if ((TempClientID = Data.Client_ID) < 0)
                throw new Exception("Die Mandantenzuordnung schlug fehl.");

            if ((TempCurrencyID = Data.Currency_ID) < 0)
                throw new Exception("Ungültiges Währungs-ID.");



            //Billtable-schreiben


            TelriNoTable Table_Bill = new TelriNoTable("tbl_bill");


            // Scans every loaded bill. Only a non-cancelled bill with the same number blocks
            // saving, so a number used by a cancelled bill can be given out again.
            foreach (System.Data.DataRow Row in Table_Bill.Rows)
                if (Row["BillNr"] != System.DBNull.Value)
                {
                    Boolean isCanceled = (Boolean)Row["IsCanceled"];

                    if (isCanceled == false && ((String)Row["BillNr"] == TempRechnungsNr))
                            throw new Exception("Die Rechnungsnummer existiert bereits.");
                }


            

            _Dialog.CurrentValue = 2;


            // Because TelriNoTable is built with saving enabled, NewRow fires its handler, which
            // gives the row an unused negative placeholder ID.
            System.Data.DataRow newRow = Table_Bill.NewRow();
            newRow["BillNr"] = TempRechnungsNr;
            newRow["Data"] = TempSerializedXpsDocument;
            newRow["DateCreated"] = temp_DateCreated;
            newRow["DateBill"] = temp_DateBill;

            // Needs both fields filled. Otherwise the discount columns keep the new row's default
            // values.
            if (!String.IsNullOrEmpty(Data.TBScontoDatum.Text) && !String.IsNullOrEmpty(Data.TBSkonto.Text))
            {
                newRow["DateCashDiscount"] = TempDateCashDiscount;
                newRow["CashDiscountValue"] = (Single)TempCashDiscountValue;
            }

            newRow["TermOfCredit"] = temp_TermOfCredit;
            newRow["IsCanceled"] = false;

            newRow["Sentences_ID"] = TempFloskelID;
            newRow["Client_ID"] = TempClientID;
            newRow["Currency_ID"] = TempCurrencyID;

            Table_Bill.Rows.Add(newRow);


            //Billtable-storing
            Table_Bill.Save();
           


            _Dialog.CurrentValue = 40;

            // Positions are collected for every source and then written by a single Save call.
            TelriNoTable Table_Positions = new TelriNoTable("tbl_billPosition");

            _Dialog.CurrentValue = 50;

            // Project time entries: each user row becomes one position tied to its project.
            if (Data.ProductCreator.TimeControl.ProjectRows.Children.Count > 0)
            {
                foreach (BillingProject bp in Data.ProductCreator.TimeControl.ProjectRows.Children)
                {
                    foreach (BillingUser bu in bp.UserRows.Children)
                    {
                        System.Data.DataRow row = Table_Positions.NewRow();
                        // Read after the bill was saved, so every position takes whatever ID the
                        // bill row holds at that point rather than its negative placeholder.
                        row["Bill_ID"] = (Int64)newRow["ID"];

                        Double tempUnit = 0;

                        // Amount is stored in hundredths, for example 45.5 becomes 4550 because
                        // Convert.ToInt64 rounds. If the rate text does not parse, Amount is left
                        // unset.
                        if (Money.GetMoney(bu.TBStundensatz.Text, Data.Waehrung, out tempUnit))
                            row["Amount"] = Convert.ToInt64(tempUnit * 100);

                        Int32 tempQuantity = 0;

                        // Minutes are turned into hours, for example 90 minutes gives a quantity
                        // of 1.5.
                        if (Int32.TryParse(bu.TBMinuten.Text, out tempQuantity))
                            row["Quantity"] = (Double)(tempQuantity / 60d);

                        row["VAT_ID"] = (Int64)((System.Data.DataRowView)bu.CBSteuer.SelectedItem).Row["ID"];

                        row["Product_ID"] = bu.ProductID;
                        row["Project_ID"] = bp.ProjectID;

                        Table_Positions.Rows.Add(row);
                    }

                    // Product rows inside a project read the same minutes field but store the
                    // whole number as the quantity, without dividing by 60.
                    foreach (BillingUser bu in bp.ProductRows.Children)
                    {
                        System.Data.DataRow row = Table_Positions.NewRow();
                        row["Bill_ID"] = (Int64)newRow["ID"];

                        Double tempUnit = 0;

                        if (Money.GetMoney(bu.TBStundensatz.Text, Data.Waehrung, out tempUnit))
                            row["Amount"] = Convert.ToInt64(tempUnit * 100);

                        Int32 tempQuantity = 0;

                        if (Int32.TryParse(bu.TBMinuten.Text, out tempQuantity))
                            row["Quantity"] = tempQuantity;

                        row["VAT_ID"] = (Int64)((System.Data.DataRowView)bu.CBSteuer.SelectedItem).Row["ID"];

                        row["Product_ID"] = bu.ProductID;
                        row["Project_ID"] = bp.ProjectID;

                        Table_Positions.Rows.Add(row);
                    }                    
                }
            }

            _Dialog.CurrentValue = 60;


            // Standalone products carry no Project_ID. A product without sub-items becomes one
            // position, and a product with sub-items becomes one position per sub-item.
            if (Data.ProductCreator.ProductControl.Produkts.Children.Count > 0)
            {
                foreach (BillingProductItem bp in Data.ProductCreator.ProductControl.Produkts.Children)
                {
                    if (bp.KumItems.Children.Count < 1)
                    {
                        System.Data.DataRow row = Table_Positions.NewRow();
                        row["Bill_ID"] = (Int64)newRow["ID"];

                        Double amount = 0;

                        if (Money.GetMoney(bp.TBPreis.Text, Data.Waehrung, out amount))
                            row["Amount"] = (Int64)(amount * 100);

                        Int32 quantity = 0;

                        if (Int32.TryParse(((System.Windows.Controls.TextBox)bp.ITBMenge).Text, out quantity))
                            row["Quantity"] = quantity;

                        row["VAT_ID"] = (Int64)((System.Data.DataRowView)bp.CBMwSt.SelectedItem).Row["ID"];                        

                        row["Product_ID"] = (Int64)((System.Data.DataRow)bp.ssisPTyp.SelectedItem.Data)["ID"];

                        Table_Positions.Rows.Add(row);
                    }
                    else
                    {
                        // Each sub-item supplies its own price, quantity and VAT ID, while the
                        // product ID comes from the parent item's type selection.
                        foreach (ProductKumItem pKum in bp.KumItems.Children)
                        {
                            System.Data.DataRow row = Table_Positions.NewRow();
                            row["Bill_ID"] = (Int64)newRow["ID"];

                            Double amount = 0;

                            if (Money.GetMoney(pKum.TBPreis.Text, Data.Waehrung, out amount))
                                row["Amount"] = (Int64)(amount * 100);

                            row["Quantity"] = pKum.Menge;

                            row["VAT_ID"] = pKum.VAT_ID;
                            row["Product_ID"] = (Int64)((System.Data.DataRow)bp.ssisPTyp.SelectedItem.Data)["ID"];

                            Table_Positions.Rows.Add(row);
                        }
                    }
                }
            }

            _Dialog.CurrentValue = 70;


            //Positions-DataTable speichern
            Table_Positions.Save();

            _Dialog.CurrentValue = 80;

            // Links each selected record ID to the new bill. The table is only opened and saved
            // when there is at least one ID.
            if (Data.RecordIDs.Count > 0)
            {
                TelriNoTable Table_Records = new TelriNoTable("tbl_recordTable");

                foreach (Int64 id in Data.RecordIDs)
                {
                    System.Data.DataRow row = Table_Records.NewRow();
                    row["Bill_ID"] = (Int64)newRow["ID"];
                    row["Record_ID"] = id;

                    Table_Records.Rows.Add(row);
                }

                _Dialog.CurrentValue = 90;

                Table_Records.Save();
            }

            _Dialog.CurrentValue = 99;
        }

        /// <summary>
        /// Multi-bill variant. It rejects an empty bill list, or any bill whose number is empty or
        /// starts with "WARNUNG!", before anything is serialized or written.
        /// </summary>
        public static void Store(RENRAFEN.Modules.MultiBilling.Print.PrintControl _PrintControl, WaitDialog _Dialog)
        {
            #region MultiBilling Impl
            if (_PrintControl.BillManager.Bills.Count < 1)
                throw new Exception("Keine Rechnung vorhanden");

            foreach (RENRAFEN.Modules.MultiBilling.Print.Bill b in _PrintControl.BillManager.Bills)
            {
                if (String.IsNullOrEmpty(b.RechnungsNr) || b.RechnungsNr.StartsWith("WARNUNG!"))
                    throw new Exception("Speichern abgebrochen.\r\nNicht alle Rechnungen enthalten eine Rechnungsnummer.");
            }

            _Dialog.CurrentValue = 1;

            //Serialisieren                      

            List<String> serializedData = null;

            // Fills one serialized document per bill. The list is read by index, so entry i must
            // belong to bills[i].
            _PrintControl.paintTableMultipleStore(out serializedData);

            if (serializedData == null)
                throw new Exception("Allgemeiner Fehler!");

            _Dialog.CurrentValue = 55;

            //Bills auflisten

            List<RENRAFEN.Modules.MultiBilling.Print.Bill> bills = _PrintControl.BillManager.Bills;

            //Bills speichern

            TelriNoTable Table_Bill = new TelriNoTable("tbl_bill");

            _Dialog.CurrentValue = 60;

            // Saves after each added row, so every bill's ID can be copied into bills[i].BillID
            // before positions are built from it.
            for (int i = 0; i < _PrintControl.BillManager.Bills.Count; i++)
            {
                System.Data.DataRow row = Table_Bill.NewRow();

                row["BillNr"] = bills[i].RechnungsNr;
                row["Data"] = serializedData[i];
                row["DateCreated"] = DateTime.Now;
                row["DateBill"] = bills[i].BillDate;

                // Discount columns are only filled when the bill has a non-zero discount value.
                if (bills[i].CashDiscountValue != 0)
                {
                    row["DateCashDiscount"] = bills[i].DateCashDiscount;
                    row["CashDiscountValue"] = (Single)bills[i].CashDiscountValue;
                }

                row["TermOfCredit"] = bills[i].Zahlungsziel;
                row["IsCanceled"] = false;
                row["Sentences_ID"] = bills[i].FloskelID;
                row["Client_ID"] = bills[i].ClientID;
                row["Currency_ID"] = bills[i].CurrencyID;

                Table_Bill.Rows.Add(row);

                Table_Bill.Save();

                //BillIDs müssen für tbl_positions rekompiliert und assoziiert werden
                bills[i].BillID = (Int64)row["ID"];
            }

            _Dialog.CurrentValue = 90;
          
            //Bill-Table_bill gespeichert

            //Positionen klassifizieren

            TelriNoTable Table_Positions = new TelriNoTable("tbl_billPosition");

            _Dialog.CurrentValue = 92;
            //Jede Row aller Bills auflisten, und als Positions speichern

            //Projectzeiten
            foreach (RENRAFEN.Modules.MultiBilling.Print.Bill bill in bills)
            {

                //Bearbeitungszeiten

                foreach (RENRAFEN.Modules.MultiBilling.Print.Bill.BillProject project in bill.Projects)
                {
                    // Minute items work as in the single-bill case: the rate is rounded to
                    // hundredths and the minutes are divided by 60 to give hours.
                    foreach (MultiBilling.Print.Bill.BillProjectItem row in project.MinuteItems)
                    {
                        System.Data.DataRow newRow = Table_Positions.NewRow();

                        newRow["Bill_ID"] = bill.BillID;
                        newRow["Amount"] = Convert.ToInt64(row.Stundensatz * 100);
                        newRow["Quantity"] = (Double)(row.Value / 60d);
                        newRow["VAT_ID"] = row.USt.USTID;

                        newRow["Product_ID"] = row.ProductID;
                        newRow["Project_ID"] = project.ID;

                        Table_Positions.Rows.Add(newRow);
                    }

                    //Produktzeiten

                    foreach (MultiBilling.Print.Bill.BillProjectItem row in project.ProductItems)
                    {
                        // Product items store their value as the quantity without converting it.
                        System.Data.DataRow newRow = Table_Positions.NewRow();

                        newRow["Bill_ID"] = bill.BillID;
                        newRow["Amount"] = Convert.ToInt64(row.Stundensatz * 100);
                        newRow["Quantity"] = (Double)row.Value;
                        newRow["VAT_ID"] = row.USt.USTID;

                        newRow["Product_ID"] = row.ProductID;
                        newRow["Project_ID"] = project.ID;

                        Table_Positions.Rows.Add(newRow);
                    }
                }
            }
            

            Table_Positions.Save();

            _Dialog.CurrentValue = 96;

            //Records speichern
            if (_PrintControl.Data.Records.Count > 0)
            {
                // Each record is assigned to a bill by matching its Project_ID against the
                // projects of every bill. If several bills contain that project, the last match in
                // iteration order wins. If none match, Bill_ID stays unset.
                TelriNoTable Table_Records = new TelriNoTable("tbl_recordTable");

                foreach (System.Data.DataRow row in _PrintControl.Data.Records)
                {
                    System.Data.DataRow newRow = Table_Records.NewRow();

                    newRow["Record_ID"] = (Int64)row["ID"];
                  
                    foreach (MultiBilling.Print.Bill bill in bills)                   
                        foreach (MultiBilling.Print.Bill.BillProject project in bill.Projects)
                            if ((Int64)row["Project_ID"] == project.ID)
                                newRow["Bill_ID"] = bill.BillID;
                        
                   Table_Records.Rows.Add(newRow);
                }

                Table_Records.Save();
            }
            #endregion

            _Dialog.CurrentValue = 99;
        }

        /// <summary>
        /// Writes the document as a maximally compressed XPS package into a new temp folder named
        /// after the current file time. It closes the package so the file is complete, reads the
        /// bytes back, serializes them with Xml.SerializeObject, deletes the folder and returns the
        /// string.
        /// </summary>
        public static String ConvertFixedDocumentToSerializedXpsDocument(FixedDocument _Document)
        {
            String tempFolder = Path.GetTempPath() + "\\tmptelrino-" + DateTime.Now.ToFileTime().ToString();

            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            XpsDocument tempXpsDocument = new XpsDocument(tempFolder + "\\tmp.xps", FileAccess.ReadWrite, System.IO.Packaging.CompressionOption.Maximum);

            XpsDocument.CreateXpsDocumentWriter(tempXpsDocument).Write(_Document);

            // The package must be closed before the file is opened for reading below.
            tempXpsDocument.Close();
            
            
            FileStream tempFrs = File.OpenRead(tempFolder + "\\tmp.xps");
            BinaryReader tempBr = new BinaryReader(tempFrs);

            // The length is cast to Int32, so only files under 2 GB can be read in one call.
            Byte[] tempByt = tempBr.ReadBytes((Int32)tempFrs.Length);

            tempBr.Close();
            tempFrs.Close();


            String serialisiert = String.Empty;

            serialisiert = DALVALIA.Licensing.Xml.SerializeObject(tempByt, null);

            if (Directory.Exists(tempFolder))
                Directory.Delete(tempFolder, true);

            return serialisiert;
        }
    }

    /// <summary>
    /// Plain holder for company address, tax and bank details, with every field starting as an
    /// empty string.
    /// </summary>
    public class FieldRecords
    {
        public const String QueryValue = "fields";

        public String Adresse = String.Empty;
        public String Firma = String.Empty;
        public String SteuerNr = String.Empty;
        public String UStIDNr = String.Empty;

        public String BankName = String.Empty;
        public String Kontoinhaber = String.Empty;
        public String KontoNr = String.Empty;
        public String BLZ = String.Empty;
        public String IBAN = String.Empty;
        public String BIC = String.Empty;
    }

    public class LetterHeadSettings
    {
        public Double Left, Right, Top, Bottom;
        public Boolean IsLandscape;
        public Byte[] LetterHead;
        public Size PaperSize = new Size(794, 1123);
    }

    /// <summary>
    /// One VAT line whose amount is kept rounded to two decimals.
    /// </summary>
    public class UStItem
    {
        public Double sortValue = 0;

        private Double _value = 0;
        public Double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Math.Round rounds to even by default, so 7.125 is stored as 7.12.
                _value = Math.Round(value, 2);
            }
        }
        public String Percentige = String.Empty;

        /// <summary>
        /// Starts at -1 until an ID is assigned.
        /// </summary>
        public Int64 USTID = -1;
    }
}
