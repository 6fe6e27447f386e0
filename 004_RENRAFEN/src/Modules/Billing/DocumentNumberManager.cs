/*
 * Hands out document numbers for bills, credits and offers from a number chain stored in
 * BillNumberSettings. Both public methods take the first row whose DocumentTyp_ID matches the type
 * and whose validity window covers now, and read its prefix, suffix, digit count and value range.
 * They then walk the range upward, format each value with CreateDocNumber and skip numbers already
 * held by non-canceled documents. GetDocNumber returns the first free number, and GetDocNumbers
 * collects a requested count. Neither writes anything, so a number stays free until a document
 * using it is stored.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;

using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing
{
    public static class DocumentNumberManager
    {
        /// <summary>
        /// The numeric values are compared with DocumentTyp_ID and used as the Type column of
        /// tbl_document.
        /// </summary>
        public enum DocumentType
        {
            Bill = 1,
            Credit = 2,
            Offer = 3
        }

        /// <summary>
        /// Builds a list toward _Anzahl entries: free numbers in ascending value order, or, on
        /// error, empty strings or warning texts in their place.
        /// </summary>
        public static List<string> GetDocNumbers(int _Anzahl, DocumentType _DocumentType)
        {
            List<string> Bills = new List<string>();

            string Praefix = string.Empty;
            string Suffix = string.Empty;
            int CharCount = 0;
            long StartValue = 0;
            long EndValue = long.MaxValue;

            DataRow specificNumberChain = null;

            BillNumberSettings billNumberSettings = new BillNumberSettings();
            foreach (DataRow row in billNumberSettings.Rows)
            {
                // ValidTo is stretched to 23:59:59 of its day so the chain stays valid throughout
                // its last day. The first matching row wins, in the order BillNumberSettings
                // yields the rows.
                if ((long)row["DocumentTyp_ID"] == (int)_DocumentType && (DateTime)row["ValidFrom"] <= DateTime.Now
                    && new DateTime(row.Field<DateTime>("ValidTo").Year, row.Field<DateTime>("ValidTo").Month, row.Field<DateTime>("ValidTo").Day, 23, 59, 59) >= DateTime.Now)
                {
                    specificNumberChain = row;
                    break;
                }
            }

            // Without an active chain the caller gets _Anzahl empty strings rather than an empty
            // list.
            if (specificNumberChain == null)
            {
                for (int i = 0; i < _Anzahl; i++)
                {
                    Bills.Add(string.Empty);
                }
                return Bills;
            }

            // DBNull columns keep the defaults: no prefix or suffix, no padding, a start of 0 and
            // an end of long.MaxValue.
            if (specificNumberChain["Praefix"] != DBNull.Value)
                Praefix = specificNumberChain["Praefix"].ToString();

            if (specificNumberChain["Suffix"] != DBNull.Value)
                Suffix = specificNumberChain["Suffix"].ToString();

            if (specificNumberChain["CharCount"] != DBNull.Value)
                CharCount = (int)specificNumberChain["CharCount"];

            if (specificNumberChain["StartValue"] != DBNull.Value)
                StartValue = (long)specificNumberChain["StartValue"];

            if (specificNumberChain["EndValue"] != DBNull.Value)
                EndValue = (long)specificNumberChain["EndValue"];

            // A range must hold more than one value; StartValue equal to EndValue is rejected as
            // well.
            if (StartValue >= EndValue)
            {
                for (int i = 0; i < _Anzahl; i++)
                {
                    Bills.Add("WARNUNG! Die Belegnummer enthält eine ungültige Definition!");
                }

                System.Windows.MessageBox.Show("WARNUNG! Die Belegnummer enthält eine ungültige Definition!", "Warnung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return Bills;
            }

            // The limit of 18 matches the 18 zeros that CreateDocNumber pads with.
            if (CharCount > 18)
            {
                for (int i = 0; i < _Anzahl; i++)
                {
                    Bills.Add("WARNUNG! Die Ziffernlänge der Belegnummer darf 18 Stellen nicht überschreiten!");
                }

                System.Windows.MessageBox.Show("WARNUNG! Die Ziffernlänge der Belegnummer darf 18 Stellen nicht überschreiten!", "Warnung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return Bills;
            }

            string nextBill = string.Empty;
            // Collects the DocNr of each non-canceled document of this type, and for bills also
            // the non-canceled BillNr values. The comparison below is on exact text, so a number
            // formatted with another prefix or width does not count as used.
            DataTable billsInUse = getDataTable("SELECT DocNr FROM tbl_document WHERE IsCanceled = 'false' AND Type = " + ((int)_DocumentType).ToString() + (_DocumentType == DocumentType.Bill ? " UNION SELECT BillNr AS DocNr FROM tbl_bill WHERE IsCanceled = 'false'" : String.Empty), Properties.Settings.Default.tr4lConnectionString);
            for (long i = StartValue; i <= EndValue; i++)
            {
                nextBill = CreateDocNumber(Praefix, Suffix, CharCount, i);
                bool billExists = false;

                foreach (DataRow row in billsInUse.Rows)
                {
                    if ((string)row["DocNr"] == nextBill)
                    {
                        billExists = true;
                    }
                }

                // Also skips numbers already taken in this call. This matters when truncation maps
                // different values to the same text: with CharCount 3, the values 1345 and 2345
                // both format as "345".
                foreach (string bill in Bills)
                {
                    if (bill == nextBill)
                        billExists = true;
                }

                if (!billExists)
                    Bills.Add(nextBill);

                if (Bills.Count == _Anzahl)
                    return Bills;
            }

            // When the range runs out, warning texts are appended after the numbers found so far
            // until the list reaches _Anzahl.
            for (int i = 0; i < _Anzahl; i++)
            {
                Bills.Add("WARNUNG! Das Belegnummern-Depot ist ausgeschöpft!");

                if (Bills.Count == _Anzahl)
                    return Bills;
            }

            System.Windows.MessageBox.Show("WARNUNG! Das Belegnummern-Depot ist ausgeschöpft!", "Warnung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            return Bills;
        }

        /// <summary>
        /// Single-number form of GetDocNumbers. It returns an empty string without an active chain,
        /// a warning text for a bad definition or an exhausted range, and otherwise the lowest free
        /// number.
        /// </summary>
        public static string GetDocNumber(DocumentType _DocumentType)
        {
            string BillNumber = string.Empty;

            string Praefix = string.Empty;
            string Suffix = string.Empty;
            int CharCount = 0;
            long StartValue = 0;
            long EndValue = long.MaxValue;

            DataRow specificNumberChain = null;

            BillNumberSettings billNumberSettings = new BillNumberSettings();
            foreach (DataRow row in billNumberSettings.Rows)
            {
                if ((long)row["DocumentTyp_ID"] == (int)_DocumentType && (DateTime)row["ValidFrom"] <= DateTime.Now
                    && new DateTime(row.Field<DateTime>("ValidTo").Year, row.Field<DateTime>("ValidTo").Month, row.Field<DateTime>("ValidTo").Day, 23, 59, 59) >= DateTime.Now)
                {
                    specificNumberChain = row;
                    break;
                }
            }

            if (specificNumberChain == null)
                return string.Empty;

            if (specificNumberChain["Praefix"] != DBNull.Value)
                Praefix = specificNumberChain["Praefix"].ToString();

            if (specificNumberChain["Suffix"] != DBNull.Value)
                Suffix = specificNumberChain["Suffix"].ToString();

            if (specificNumberChain["CharCount"] != DBNull.Value)
                CharCount = (int)specificNumberChain["CharCount"];

            if (specificNumberChain["StartValue"] != DBNull.Value)
                StartValue = (long)specificNumberChain["StartValue"];

            if (specificNumberChain["EndValue"] != DBNull.Value)
                EndValue = (long)specificNumberChain["EndValue"];

            if (StartValue >= EndValue)
            {
                string err = "WARNUNG! Die Belegnummer enthält eine ungültige Definition!";
                System.Windows.MessageBox.Show(err, "Warnung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return err;
            }

            if (CharCount > 18)
            {
                string err = "WARNUNG! Die Ziffernlänge der Belegnummer darf 18 Stellen nicht überschreiten!";
                System.Windows.MessageBox.Show(err, "Warnung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return err;
            }

            string nextBill = string.Empty;
            DataTable billsInUse = getDataTable("SELECT DocNr FROM tbl_document WHERE IsCanceled = 'false' AND Type = " + ((int)_DocumentType).ToString() + (_DocumentType == DocumentType.Bill ? " UNION SELECT BillNr AS DocNr FROM tbl_bill WHERE IsCanceled = 'false'" : String.Empty), Properties.Settings.Default.tr4lConnectionString);
            for (long i = StartValue; i <= EndValue; i++)
            {
                nextBill = CreateDocNumber(Praefix, Suffix, CharCount, i);
                bool billExists = false;

                foreach (DataRow row in billsInUse.Rows)
                {
                    if ((string)row["DocNr"] == nextBill)
                    {
                        billExists = true;
                    }
                }

                if (!billExists)
                    return nextBill;
            }

            string err1 = "WARNUNG! Das Belegnummern-Depot ist ausgeschöpft!";
            System.Windows.MessageBox.Show(err1, "Warnung", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            return err1;
        }

        /// <summary>
        /// Without a positive CharCount the value is written as is. Otherwise it is left-padded
        /// with 18 zeros and cut to its last CharCount characters: prefix "G-", CharCount 5 and
        /// value 42 give "G-00042". A value with more digits than CharCount loses its leading
        /// digits.
        /// </summary>
        private static string CreateDocNumber(string _Praefix, string _Suffix, int _CharCount, long _Value)
        {
            if (_CharCount < 1)
            {
                return _Praefix + _Value.ToString() + _Suffix;
            }
            else
            {
                string val = "000000000000000000";
                val += _Value.ToString();
                val = val.Substring(val.Length - _CharCount);

                return _Praefix + val + _Suffix;
            }
        }

        /// <summary>
        /// Loads the query result into a DataTable. CloseConnection closes the connection together
        /// with the reader, and the using block disposes it on any exit.
        /// </summary>
        private static DataTable getDataTable(string _queryString, string _connectionString)
        {
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                DataTable dt = new DataTable();

                con.Open();
                SqlCommand cmd = new SqlCommand(_queryString, con);
                SqlDataReader drExperten = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                dt.Load(drExperten);
                drExperten.Close();

                return dt;
            }
        }
    }
}
