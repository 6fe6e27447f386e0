/*
 * Time-record status settings page built like the category page: on first load it fills tbl_status
 * of the shared tr4lData resource, a dialog supplies new statuses with a caption, a description
 * and four flags, and the save button writes pending changes through the adapter's Update.
 * StatiSettings is disabled for users without AllowStatusManagement.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RENRAFEN.Dialogs;

namespace RENRAFEN.Modules.Settings.Central.Pages
{
    public partial class TimeRecordStatusPage : Page
    {
        tr4lData tr4lData;
        RENRAFEN.tr4lDataTableAdapters.tbl_statusTableAdapter tr4lDatatbl_statusTableAdapter;

        public TimeRecordStatusPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(TimeRecordStatusPage_Loaded);

            UserSecurity.SetUIAccess(this.StatiSettings, UserSecurity.UIAccessMode.Disabled, new string[] { "AllowStatusManagement" });
        }

        private void TimeRecordStatusPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler keeps a repeated Loaded event from filling the table a second
            // time.
            Loaded -= new RoutedEventHandler(TimeRecordStatusPage_Loaded);
            try
            {
                tr4lData = (tr4lData)FindResource("tr4lData");
                tr4lDatatbl_statusTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_statusTableAdapter();
                tr4lDatatbl_statusTableAdapter.Fill(tr4lData.tbl_status);
                ((CollectionViewSource)FindResource("tbl_statusViewSource")).View.MoveCurrentToFirst();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        private void btnNewStatus_Click(object sender, RoutedEventArgs e)
        {
            MasterData_StatusProperties td = new MasterData_StatusProperties();
            // Making the page's window the owner keeps the modal dialog above that window while it
            // is shown.
            td.Owner = Window.GetWindow(this);
            if (!(td.ShowDialog() ?? false))
                return;
            tr4lData.tbl_statusRow newStatus = tr4lData.tbl_status.Newtbl_statusRow();
            newStatus.Caption = td.Caption.Text;
            newStatus.Description = td.Description.Text;
            // Each flag checkbox can be indeterminate; a null IsChecked is stored as a database
            // null through the matching SetIsUnchangedNull-style method rather than as false, e.g.
            // an indeterminate IsPrinted box leaves IsPrinted null.
            if (td.IsUnchanged.IsChecked == null)
                newStatus.SetIsUnchangedNull();
            else
                newStatus.IsUnchanged = td.IsUnchanged.IsChecked.Value;
            if (td.IsRelevantToPayroll.IsChecked == null)
                newStatus.SetIsRelevantToPayrollNull();
            else
                newStatus.IsRelevantToPayroll = td.IsRelevantToPayroll.IsChecked.Value;
            if (td.IsPayrolled.IsChecked == null)
                newStatus.SetIsPayrolledNull();
            else
                newStatus.IsPayrolled = td.IsPayrolled.IsChecked.Value;
            if (td.IsPrinted.IsChecked == null)
                newStatus.SetIsPrintedNull();
            else
                newStatus.IsPrinted = td.IsPrinted.IsChecked.Value;
            // The status exists only in memory until btnSaveStati_Click sends it with Update.
            tr4lData.tbl_status.Addtbl_statusRow(newStatus);
        }

        private void btnSaveStati_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus first lets the grid commit an unfinished cell edit, so Update also
            // writes that value.
            tbl_statusDataGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            tr4lDatatbl_statusTableAdapter.Update(tr4lData.tbl_status);
        }
    }
}
