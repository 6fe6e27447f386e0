/*
 * Edits company and bank details that are stored as one XML string under the "fields" key of
 * CentralSettings. On load, the string is deserialized into a FieldRecords object whose properties
 * fill the text boxes. The save button builds a FieldRecords from the boxes and writes its
 * serialized XML back under the same key.
 */
using System.Windows.Controls;
using System.Windows;
using DALVALIA.Licensing;
using RENRAFEN.Modules.Settings.Central;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for TagPage.xaml
    /// </summary>
    public partial class TagPage : Page
    {
        /// <summary>
        /// Created with the page, so loading and saving within one page instance use the same
        /// settings object.
        /// </summary>
        CentralSettings cs = new CentralSettings();

        public TagPage()
        {
            InitializeComponent();
            this.Loaded += TagPage_Loaded;
        }


        void TagPage_Loaded(object sender, RoutedEventArgs e)
        {
            loadData();
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            saveData();
        }

        private void loadData()
        {
            string xmlString = (string)cs["fields"];
            // With no stored string nothing is parsed, and the text boxes keep their XAML content.
            if (string.IsNullOrEmpty(xmlString))
                return;

            FieldRecords fr = Xml.SerializeFromString<FieldRecords>(xmlString);

            TBAdresse.Text = fr.Adresse;
            TBFirmenname.Text = fr.Firma;
            TBSteuerNr.Text = fr.SteuerNr;
            TBUStIDNr.Text = fr.UStIDNr;

            TBBankname.Text = fr.BankName;
            TBKontoinhaber.Text = fr.Kontoinhaber;
            TBKontonummer.Text = fr.KontoNr;
            TBBLZ.Text = fr.BLZ;
            TBIBAN.Text = fr.IBAN;
            TBBIC.Text = fr.BIC;

        }

        private void saveData()
        {
            FieldRecords fr = new FieldRecords();

            fr.Adresse = TBAdresse.Text;
            fr.Firma = TBFirmenname.Text;
            fr.SteuerNr = TBSteuerNr.Text;
            fr.UStIDNr = TBUStIDNr.Text;
            fr.BankName = TBBankname.Text;
            fr.Kontoinhaber = TBKontoinhaber.Text;
            fr.KontoNr = TBKontonummer.Text;
            fr.BLZ = TBBLZ.Text;
            fr.IBAN = TBIBAN.Text;
            fr.BIC = TBBIC.Text;

            // The key must match the one read in loadData, otherwise the saved values are not
            // found on the next load.
            cs["fields"] = Xml.SerializeObject(fr, null);
        }

    }
}
