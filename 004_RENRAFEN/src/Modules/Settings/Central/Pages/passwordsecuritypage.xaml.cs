/*
 * Password rule settings page: it fills tbl_password_security on first load, shows values from a
 * separate GetData table, and on save parses the text boxes into the dataset's first row and
 * updates it. Editing needs AllowChangeSecurity.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Settings.Central.Pages
{
    public partial class PassWordSecurityPage : Page
    {
        tr4lData tr4lData;
        RENRAFEN.tr4lDataTableAdapters.tbl_password_securityTableAdapter passwordAdapter;

        public PassWordSecurityPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(PassWordSecurityPage_Loaded);

            UserSecurity.SetUIAccess(this.PasswordSettings, UserSecurity.UIAccessMode.Disabled, new string[] { "AllowChangeSecurity" });
        }

        private void PassWordSecurityPage_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= new RoutedEventHandler(PassWordSecurityPage_Loaded);
            try
            {
                tr4lData = (tr4lData)FindResource("tr4lData");
                passwordAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_password_securityTableAdapter();
                passwordAdapter.Fill(tr4lData.tbl_password_security);
                // The bound table comes from a second GetData query, not from the filled dataset
                // table, so the saved row only changes through the parsing in savePWS_Click.
                PWGrid.DataContext = passwordAdapter.GetData();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        private void savePWS_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            var row = tr4lData.tbl_password_security[0];
            // Text that is not an integer falls back to a default: 0 for the character-class
            // counts, 3 for MinChars and 128 for MaxChars, e.g. an empty tbMinChars stores 3.
            // Negative numbers parse and are kept.
            row.LowerChars = int.TryParse(tbLowerChars.Text, out i) ? i : 0;
            row.UpperChars = int.TryParse(tbUpperChars.Text, out i) ? i : 0;
            row.Digits = int.TryParse(tbDigits.Text, out i) ? i : 0;
            row.SpecialChars = int.TryParse(tbSpecialChars.Text, out i) ? i : 0;
            row.MinChars = int.TryParse(tbMinChars.Text, out i) ? i : 3;
            row.MaxChars = int.TryParse(tbMaxChars.Text, out i) ? i : 128;
            passwordAdapter.Update((System.Data.DataRow)row);
        }
    }
}
