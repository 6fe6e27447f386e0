
/*
 * Edits a user's bookmark for a client, which is its caption and colour. ClientID and UserID are
 * dependency properties that default to -1 for "not set". Once the window has loaded, a change to
 * either reloads the form. It first tries an existing row in tbl_user_clients for that user and
 * client, and otherwise uses the client's own caption and colour. ClientUserID holds the found
 * bookmark row's ID, or -1, and decides whether saving updates that row or inserts a new one. Both
 * tables are filled into the shared tr4ldata dataset, and the save writes back through the same
 * adapter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Data;

namespace RENRAFEN
{
    /// <summary>
    /// Interaction logic for ClientBookmarkData.xaml
    /// </summary>
    public partial class ClientBookmarkData : TR4LWindow
    {
        /// <summary>
        /// Bookmark row ID; -1 means no existing bookmark was found, so saving inserts a new row.
        /// </summary>
        public static DependencyProperty ClientUserIDProperty = DependencyProperty.Register("ClientUserID", typeof(long), typeof(ClientBookmarkData), new FrameworkPropertyMetadata((long)-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static DependencyProperty ClientIDProperty = DependencyProperty.Register("ClientID", typeof(long), typeof(ClientBookmarkData), new FrameworkPropertyMetadata((long)-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static DependencyProperty UserIDProperty = DependencyProperty.Register("UserID", typeof(long), typeof(ClientBookmarkData), new FrameworkPropertyMetadata((long)-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public long ClientUserID { get { return (long)GetValue(ClientUserIDProperty); } set { SetValue(ClientUserIDProperty, value); } }
        public long ClientID { get { return (long)GetValue(ClientIDProperty); } set { SetValue(ClientIDProperty, value); } }
        public long UserID { get { return (long)GetValue(UserIDProperty); } set { SetValue(UserIDProperty, value); } }

        /// <summary>
        /// Dataset shared by loading and saving: the bookmark row edited on save is looked up in
        /// the same table that TryFetchBookmarkData filled.
        /// </summary>
        tr4lData tr4ldata = new tr4lData();
        private RENRAFEN.tr4lDataTableAdapters.tbl_user_clientsTableAdapter user_clientsTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_user_clientsTableAdapter();
        private RENRAFEN.tr4lDataTableAdapters.tbl_clientsTableAdapter clientsTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_clientsTableAdapter();
        DependencyPropertyDescriptor ClientIDDescriptor;
        DependencyPropertyDescriptor UserIDDescriptor;

        /// <summary>
        /// The passed brush only sets the initial swatch; it is replaced when a bookmark with its
        /// own colour is found.
        /// </summary>
        public ClientBookmarkData(SolidColorBrush _StartColor)
        {
            InitializeComponent();
            Farbe.Background = _StartColor;
        }

        private void Bezeichnung_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Bezeichnung.SelectAll();
        }

        void ClientorUserIDChanged(object sender, EventArgs e)
        {
            // Without a client there is nothing to show.
            if ((long)ClientID == (long)-1) return;

            // Falls back to the client's own caption and colour when the user has no single
            // bookmark for it; the form stays unchanged if the client ID is not found either.
            if (!TryFetchBookmarkData())
            {
                clientsTableAdapter.Fill(tr4ldata.tbl_clients);
                tr4lData.tbl_clientsRow _clientRow = tr4ldata.tbl_clients.FindByID(ClientID);
                if(_clientRow!=null)
                {
                    Bezeichnung.Text = _clientRow.Caption;
                    ColorSelection.SelectedColor = TaldaRio.WPF.UI.General.ConvertColorHtmlString(_clientRow.Color);
                }
            }

        }

        bool TryFetchBookmarkData()
        {
            if ((long)UserID == (long)-1) return false;

            user_clientsTableAdapter.Fill(tr4ldata.tbl_user_clients);
            // Both IDs are longs, so formatting them into the filter yields a plain numeric
            // comparison.
            DataRow[] existingBookmarks = tr4ldata.tbl_user_clients.Select(String.Format("User_ID = {0} AND Client_ID = {1}", UserID, ClientID));

            // Only exactly one match counts as a bookmark; zero or several leave ClientUserID at
            // -1.
            if (existingBookmarks.Length == 1)
            {
                Bezeichnung.Text = (string)existingBookmarks[0]["ClientUserCaption"];
                // A NULL colour is passed as the picker's "no colour" (transparent) because the cast to
                // string would throw on DBNull.
                ColorSelection.SelectedColorAsString = (existingBookmarks[0]["Color"] is DBNull) ? "#00FFFFFF" : (string)existingBookmarks[0]["Color"];
                Farbe.Background = new SolidColorBrush(ColorSelection.SelectedColor);
                ClientUserID = (long)existingBookmarks[0]["ID"];
            }
            else
            {
                ClientUserID = -1;
            }

            return (existingBookmarks.Length == 1);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Value-change handlers are attached only after loading, so IDs set before the window
            // is shown are picked up by the direct call below instead.
            ClientIDDescriptor = DependencyPropertyDescriptor.FromProperty(ClientIDProperty, typeof(ClientBookmarkData));
            ClientIDDescriptor.AddValueChanged(this, ClientorUserIDChanged);

            UserIDDescriptor = DependencyPropertyDescriptor.FromProperty(UserIDProperty, typeof(ClientBookmarkData));
            UserIDDescriptor.AddValueChanged(this, ClientorUserIDChanged);

            // Detached on close, because a handler added through a property descriptor otherwise
            // keeps the window referenced.
            Closed += (s, args) =>
            {
                ClientIDDescriptor.RemoveValueChanged(this, ClientorUserIDChanged);
                UserIDDescriptor.RemoveValueChanged(this, ClientorUserIDChanged);
            };

            ClientorUserIDChanged(sender, e);

            Bezeichnung.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(Bezeichnung_GotKeyboardFocus);
            Bezeichnung.Focus();
        }

        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Bezeichnung == null) return;

            // Saving needs a non-empty caption and both IDs set.
            e.CanExecute = !(String.IsNullOrEmpty(Bezeichnung.Text) || (long)ClientID == (long)-1 || (long)UserID == (long)-1);
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            tr4lData.tbl_user_clientsRow _datarow = null;
            
            // -1 means TryFetchBookmarkData found no bookmark, so a new row is added; otherwise
            // the existing row is edited in place.
            if ((long)ClientUserID == (long)-1)
            {
                _datarow = tr4ldata.tbl_user_clients.Newtbl_user_clientsRow();
                _datarow.Client_ID = ClientID;
                _datarow.User_ID = UserID;
                _datarow.Color = ColorSelection.SelectedColorAsString;
                _datarow.ClientUserCaption = Bezeichnung.Text;

                tr4ldata.tbl_user_clients.Addtbl_user_clientsRow(_datarow);
            }
            else
            {
                _datarow = tr4ldata.tbl_user_clients.FindByID(ClientUserID);
                _datarow.Client_ID = ClientID;
                _datarow.User_ID = UserID;
                _datarow.Color = ColorSelection.SelectedColorAsString;
                _datarow.ClientUserCaption = Bezeichnung.Text;
            }

            // Writes the pending insert or change to the database before closing.
            user_clientsTableAdapter.Update(tr4ldata.tbl_user_clients);
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the swatch from the colour picker's current choice.
            Farbe.Background = new SolidColorBrush(ColorSelection.SelectedColor);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }




    }
}
