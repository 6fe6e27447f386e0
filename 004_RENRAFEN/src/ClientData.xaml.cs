/*
 * Edits an existing client record or creates a new one in a window. ClientID picks the row in
 * tbl_clients, and the default -1 means a new client. When the window's source is initialized, the
 * clients table is filled and the row is bound to grid1, and it is bound again whenever ClientID
 * changes. The same step loads the palette from Colors.ini and the colors clients already use. The
 * save command either adds a new row or sets the archive flag on the bound row, then writes the
 * table back and closes the window; a random-color button prefers palette colors that no client
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RALDAVEL.Library;
using RENRAFEN;
using System.Security.Cryptography;
using RENRAFEN.Modules.Billing.Overview;
using RENRAFEN.Modules.Billing.Pages;
using JB.Threading;

namespace RENRAFEN
{
    /// <summary>
    /// Interaction logic for ClientData.xaml
    /// </summary>
    public partial class ClientData : TR4LClientWindow
    {
        public static RoutedCommand ueberCommand = new RoutedCommand(); //überschreiben
        public static RoutedCommand dropCommand = new RoutedCommand(); //löschen
        /// <summary>
        /// Taken from the window's resources in ClientData_SourceInitialized; it stays null until
        /// the source is initialized.
        /// </summary>
        private tr4lData tr4lData;
        private RENRAFEN.tr4lDataTableAdapters.tbl_clientsTableAdapter tr4lDatatbl_clientsTableAdapter;
        /// <summary>
        /// Palette colors from Colors.ini, with "#" replaced by "#FF", so a code "#1A2B3C" becomes
        /// "#FF1A2B3C", the same eight-digit form that SelectTotalyRandom builds.
        /// </summary>
        private List<string> ColorList;
        /// <summary>
        /// Color of every client row in the database when the window opened, the edited client
        /// included; SelectSpecialRandom removes these from the palette.
        /// </summary>
        private List<string> UsedColors;
        /// <summary>
        /// Cached pages for the frame; each is null until its button is first clicked and is reset
        /// to null when that button hides it again.
        /// </summary>
        private RENRAFEN.Modules.Billing.Overview.BillListingPage RechnungPage;
        private RENRAFEN.Modules.Billing.Pages.ContractsOverViewSublist ContractPage;

        /// <summary>
        /// -1, the default, means a new client; any other value is looked up with FindByID.
        /// </summary>
        public long ClientID
        {
            get { return (long)GetValue(ClientIDProperty); }
            set { SetValue(ClientIDProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ClientID.  This enables animation, styling, binding, etc...
        public static DependencyProperty ClientIDProperty =
            DependencyProperty.Register("ClientID", typeof(long), typeof(ClientData),
            new FrameworkPropertyMetadata((long)-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Watches ClientID for changes; the handler added in ClientData_SourceInitialized is
        /// removed again when the window closes.
        /// </summary>
        private DependencyPropertyDescriptor ClientIDPropertyDescriptor =
            DependencyPropertyDescriptor.FromProperty(ClientIDProperty, typeof(ClientData));

        public ClientData()
        {
            InitializeComponent();

            // Data loading waits for SourceInitialized, so a ClientID assigned after construction
            // is already set when the row is looked up.
            this.SourceInitialized += new EventHandler(ClientData_SourceInitialized);
        }

        void ClientData_SourceInitialized(object sender, EventArgs e)
        {
            tr4lData = ((tr4lData)(this.FindResource("tr4lData")));
            // Load data into the table tbl_clients. You can modify this code as needed.
            tr4lDatatbl_clientsTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_clientsTableAdapter();
            tr4lDatatbl_clientsTableAdapter.Fill(tr4lData.tbl_clients);

            // Binds the form again whenever ClientID changes later; the direct call below handles
            // the current value, which AddValueChanged does not report.
            ClientIDPropertyDescriptor.AddValueChanged(this, new EventHandler(ClientIDChanged));
            // The new delegate names the same method and target, so it compares equal to the one
            // added and removal works.
            this.Closed += (s, args) => ClientIDPropertyDescriptor.RemoveValueChanged(this, new EventHandler(ClientIDChanged));
            ClientIDChanged(sender, e);


            // The archive box and the delete button each depend on one permission; the contracts
            // button depends on the UserSecurity check over the listed permissions.
            UserSecurity.SetUIAccess(CBArchiv, UserSecurity.UIAccessMode.Disabled, "AllowArchieveClient");
            UserSecurity.SetUIAccess(btnDropClient, UserSecurity.UIAccessMode.DisabledAndCollapsed, "AllowDeleteClient");
            UserSecurity.SetUIAccess(btnVertraege, UserSecurity.UIAccessMode.Disabled,
                                     "AllowBillNumberManagement",
                                     "AllowContractCreateModify",
                                     "AllowContractDelete",
                                     "AllowContractView",
                                     "AllowCurrencyManagement",
                                     "AllowProductManagement",
                                     "AllowProductPackageManagement",
                                     "AllowSentenceManagement",
                                     "AllowVATManagement");

            // An existing client starts with its stored color in the picker and icon; the archive
            // box is checked when the row's IsVisible is false.
            if (ClientID != -1)
            {
                string t = tr4lData.tbl_clients.FindByID(ClientID).Color;

                ColorSelection.SelectedColorAsString = t;
                UpdateIconColor(t);
                CBArchiv.IsChecked = !tr4lData.tbl_clients.FindByID(ClientID).IsVisible;
            }
            else
            {
                CBArchiv.IsChecked = false;
            }


            // Colors.ini is read from the process's current working directory.
            string Dir = System.IO.Directory.GetCurrentDirectory() + @"\Colors.ini";

            RALDAVELColorReader CR = new RALDAVELColorReader(Dir);

            ObservableCollection<RALDAVELColorReader.ColorGroup> Col = CR.getCollection();

            // GetData queries the clients again into a separate table, so used colors come from
            // the database and not from tr4lData.
            tr4lData.tbl_clientsDataTable DT = tr4lDatatbl_clientsTableAdapter.GetData();

            ColorList = new List<string>();
            UsedColors = new List<string>();

            foreach (RALDAVELColorReader.ColorGroup c in Col)
            {
                ColorList.Add(c.ColorCode.Replace("#", "#FF"));
            }

            foreach (tr4lData.tbl_clientsRow r in DT.Rows)
            {
                UsedColors.Add(r.Field<string>("Color"));
            }

            captionTextBox.Focus();
        }

        /// <summary>
        /// A null ClientIdentifier is set to an empty string on the row, because the typed property
        /// getter throws on a null column. For -1 or less the form is unbound and the center items
        /// and frame collapse.
        /// </summary>
        void ClientIDChanged(object sender, EventArgs e)
        {
            if (ClientID > -1)
            {
                tr4lData.tbl_clientsRow r =
                    tr4lData.tbl_clients.FindByID(ClientID);
                if (r.IsClientIdentifierNull())
                    r.ClientIdentifier = string.Empty;
                grid1.DataContext = r;
                centerItems.Visibility = System.Windows.Visibility.Visible;
                frame.Visibility = Visibility.Visible;
            }
            else
            {
                grid1.DataContext = null;
                centerItems.Visibility = System.Windows.Visibility.Collapsed;
                frame.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies the picker's choice to the ClientColor swatch and the icon; nothing is saved
        /// until the save command runs.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ClientColor.Background = new SolidColorBrush(ColorSelection.SelectedColor);
            UpdateIconColor(ColorSelection.SelectedColorAsString);
        }

        /// <summary>
        /// Each time the color menu opens for an existing client, the picker is reset to the stored
        /// color.
        /// </summary>
        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (ClientID != -1)
                ColorSelection.SelectedColorAsString = tr4lData.tbl_clients.FindByID(ClientID).Color;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Save is allowed only once the window is loaded, a color other than "#00FFFFFF" is
        /// selected and the caption is not empty; before loading, CanExecute keeps its default
        /// false.
        /// </summary>
        private void ueberCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsLoaded)
                e.CanExecute = ((ColorSelection.SelectedColorAsString != "#00FFFFFF") && (captionTextBox.Text.Length > 0));
        }

        private void ueberCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // New client: the row is built from the text boxes and the chosen color, and the last
            // argument is IsVisible, so a checked archive box stores false.
            if (ClientID == -1)
            {
                tr4lData.tbl_clientsDataTable DT = tr4lData.tbl_clients;

                DT.Addtbl_clientsRow(captionTextBox.Text,
                    clientIdentifierTextBox.Text,
                    name1TextBox.Text,
                    name2TextBox.Text,
                    name3TextBox.Text,
                    additionalAddressInformationTextBox.Text,
                    adressTextBox.Text,
                    zIP_CodeTextBox.Text,
                    locationTextBox.Text,
                    countryTextBox.Text,
                    uStIDTextBox.Text,
                    telephoneNumberTextBox.Text,
                    faxNumberTextBox.Text,
                    eMailAdressTextBox.Text,
                    ColorSelection.SelectedColorAsString,
                    CBArchiv.IsChecked == true ? false : true);
            }
            else
            {
                // Existing client: only IsVisible is set here; Update then saves the row that
                // ClientIDChanged bound to grid1.
                if (CBArchiv.IsChecked == true)
                {
                    tr4lData.tbl_clients.FindByID(ClientID).IsVisible = false;
                }
                else
                {
                    tr4lData.tbl_clients.FindByID(ClientID).IsVisible = true;
                }
            }
            // Update tbl_clients.
            tr4lDatatbl_clientsTableAdapter.Update(tr4lData.tbl_clients);

            RecordManager.CurrentRecordManager.UpdateTimeRecordHistoryRecords();

            Close();
        }

        private void deleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs a stored client; the new-client value -1 and the value 0 both disable
            // deletion.
            e.CanExecute = ClientID > 0;
        }

        private void deleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Möchten Sie den Mandant wirklich löschen? Der Vorgang kann nicht rückgängig gemacht werden.", "Löschbestätigung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // The window stays open if DeleteClient returns false.
            if (RENRAFEN.Modules.EraseManager.DeleteClient(ClientID))
                Close();
        }

        private void ButtonRandomColor_Click(object sender, RoutedEventArgs e)
        {
            // The lists are null until SourceInitialized has run.
            if (ColorList == null || UsedColors == null) { SelectTotalyRandom(); return; }

            SelectSpecialRandom();
        }

        /// <summary>
        /// Remove drops one copy for each used color, so a palette color listed twice can survive.
        /// </summary>
        private void SelectSpecialRandom()
        {
            List<string> TmpCol = new List<string>(ColorList);

            foreach (string s in UsedColors)
            {
                if (TmpCol.Contains(s))
                    TmpCol.Remove(s);
            }
            // Needs more than one unused candidate; with one or none left, a fully random color is
            // used.
            if (TmpCol.Count > 1)
                SelectColor(TmpCol[RealRandom(0, TmpCol.Count - 1)]);
            else
                SelectTotalyRandom();
        }

        /// <summary>
        /// Builds "#FF" plus three random two-digit hex pairs, e.g. "#FF3A07C4", and calls itself
        /// again if that exact string is already a client's color.
        /// </summary>
        private void SelectTotalyRandom()
        {
            string col = "#FF";
            for (int i = 0; i < 3; i++)
            {
                col += GetRnd00ToFF();
            }
            if (UsedColors.Contains(col))
            {
                SelectTotalyRandom();
                return;
            }
            SelectColor(col);
        }

        /// <summary>
        /// Both characters are picked independently from the hex digit string through RealRandom.
        /// </summary>
        private string GetRnd00ToFF()
        {
            string zahl = string.Empty;
            string Zeichen = "0123456789ABCDEF";

            zahl = Zeichen[RealRandom(0, Zeichen.Length - 1)].ToString() +
                 Zeichen[RealRandom(0, Zeichen.Length - 1)].ToString();

            return zahl;
        }

        private int RealRandom(int _minValue, int _maxValue)
        {
            return cr.Next(_minValue, _maxValue);
        }

        /// <summary>
        /// The swatch brush comes from the picker's parsed SelectedColor, not from the string.
        /// </summary>
        private void SelectColor(string _ColorCode)
        {
            ColorSelection.SelectedColorAsString = _ColorCode;
            ClientColor.Background = new SolidColorBrush(ColorSelection.SelectedColor);
            UpdateIconColor(_ColorCode);
        }

        /// <summary>
        /// Toggles the bills page: a click while it is shown clears the frame and drops the page,
        /// so the next click builds a new page for the current ClientID.
        /// </summary>
        private void btnRechnungen_Click(object sender, RoutedEventArgs e)
        {
            if (RechnungPage == null) { RechnungPage = new BillListingPage(ClientID); }

            if (frame.Content != null && frame.Content.Equals(RechnungPage))
            {
                frame.Navigate(null);
                RechnungPage = null;
                return;
            }

            frame.Navigate(RechnungPage);
        }

        /// <summary>
        /// Same toggle as btnRechnungen_Click, for the contracts page.
        /// </summary>
        private void btnVertraege_Click(object sender, RoutedEventArgs e)
        {
            if (ContractPage == null)
            { ContractPage = new ContractsOverViewSublist(ClientID); }

            if (frame.Content != null && frame.Content.Equals(ContractPage))
            {
                frame.Navigate(null);
                ContractPage = null;
                return;
            }

            frame.Navigate(ContractPage);
        }

        /// <summary>
        /// Wraps a system RandomNumberGenerator and adds Next methods on top of it. The wrapped
        /// generator is a static field that each new instance replaces, so every instance draws
        /// from the one created last.
        /// </summary>
        private class CryptoRandom : RandomNumberGenerator
        {
            private static RandomNumberGenerator r;

            public CryptoRandom()
            {
                r = RandomNumberGenerator.Create();
            }

            public override void GetBytes(byte[] buffer)
            {
                r.GetBytes(buffer);
            }

            public double NextDouble()
            {
                byte[] b = new byte[4];
                r.GetBytes(b);
                // Divides a random 32-bit value by UInt32.MaxValue, giving a value from 0 to 1
                // with both ends possible.
                return (double)BitConverter.ToUInt32(b, 0) / UInt32.MaxValue;
            }

            public int Next(int minValue, int maxValue)
            {
                // Scales to maxValue - minValue - 1 and rounds, so results run from minValue to
                // maxValue - 1; e.g. Next(0, 16) gives round(d * 15), which is 0 to 15.
                return (int)Math.Round(NextDouble() * (maxValue - minValue - 1)) + minValue;
            }

            public int Next()
            {
                return Next(0, Int32.MaxValue);
            }

            public int Next(int maxValue)
            {
                return Next(0, maxValue);
            }

            public override void GetNonZeroBytes(byte[] data)
            {
                r.GetNonZeroBytes(data);
            }
        }

        /// <summary>
        /// Each window creates one, which also replaces the static generator inside CryptoRandom.
        /// </summary>
        private CryptoRandom cr = new CryptoRandom();
    }
}
