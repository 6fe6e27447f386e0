/*
 * Lets the user pick a status and assigns it to a given set of time records. On load, the status
 * table is fetched in the background through Async.RunAsyncWait and bound to StatusListe, and the
 * row flagged IsPrinted is preselected. OK then writes the selected status ID into every listed
 * record in a second background run, reporting progress, and closes the dialog. Both runs are
 * given waitControl while they work.
 */
using JB.Threading;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENRAFEN
{
    /// <summary>
    /// Interaction logic for ChangeStatusDialog.xaml
    /// </summary>
    public partial class ChangeStatusDialog : Window
    {
        /// <summary>
        /// Routed command from the XAML; OKCommandBinding_CanExecute decides when it is enabled and
        /// OKCommandBinding_Executed carries it out.
        /// </summary>
        public static RoutedCommand OKCommand = new RoutedCommand();

        public List<long> RecordIDs { get; internal set; }

        public ChangeStatusDialog(List<long> _RecordIDs)
        {
            this.InitializeComponent();
            RecordIDs = _RecordIDs;
            Loaded += ChangeStatusDialog_Loaded;
        }

        private void ChangeStatusDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the status list is loaded only once, even if Loaded is raised
            // again.
            Loaded -= ChangeStatusDialog_Loaded;

            Async.RunAsyncWait((ss, ee) =>
                {
                    RENRAFEN.tr4lDataTableAdapters.tbl_statusTableAdapter statusTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_statusTableAdapter();
                    tr4lData.tbl_statusDataTable _statusTable = statusTableAdapter.GetData();
                    ee.Result = _statusTable;
                },
                (sss, eee) =>
                {
                    // Any load error or unexpected result closes the dialog without showing a
                    // list.
                    if (eee.Error != null || !(eee.Result is tr4lData.tbl_statusDataTable) || eee.Result == null) 
                    {
                        Close(); 
                        return;
                    }

                    tr4lData.tbl_statusDataTable _statusTable = eee.Result as tr4lData.tbl_statusDataTable;
                    
                    this.StatusListe.DataContext = _statusTable;

                    // Each flagged row overwrites SelectedValue, so when several are flagged the
                    // last one in table order stays selected.
                    foreach (tr4lData.tbl_statusRow _statusRow in _statusTable.Rows)
                    {                        
                        if (!_statusRow.IsNull("IsPrinted") && _statusRow.IsPrinted)
                        {
                            this.Dispatcher.Invoke(new Action<long>((id) => { this.StatusListe.SelectedValue = id; }), _statusRow.ID);
                        }
                    }
                },
                null, null, null, this.waitControl);
        }
        
        private void OKCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Returning early leaves CanExecute at its default false, so OK stays disabled until a
            // status is selected.
            if (this.StatusListe == null || this.StatusListe.SelectedItems == null || this.StatusListe.SelectedItems.Count <= 0) return;

            e.CanExecute = this.StatusListe.SelectedItems.Count > 0;
        }

        private void OKCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // With no records to change there is nothing to save, so the dialog just closes.
            if (RecordIDs == null || RecordIDs.Count <= 0) { Close(); return; }
            
            SortedList<string, object> _arg = new SortedList<string, object>();
            _arg.Add("Status_ID", this.StatusListe.SelectedValue);
            _arg.Add("RecordIds", RecordIDs);

            JB.Threading.Async.RunAsyncWait((ss, ee) =>
            {
                BackgroundWorker _w = ss as BackgroundWorker;
                SortedList<string, object> _e = ee.Argument as SortedList<string, object>;
                RENRAFEN.Modules.Data.TelriNoTable _table = new Modules.Data.TelriNoTable("tbl_timerecords", true, "ID");

                // Loads only the timerecord rows whose ID is in RecordIDs.
                DataRow[] _rows = _table.FindAllByColumn(_table.IdentityColumnName, (_e["RecordIds"] as List<long>).ToArray());

                int i = 0; foreach (var _row in _rows)
                {
                    // SelectedValue is unboxed to long here, so it must hold the status ID as a
                    // long.
                    _row.SetField("Status_ID", (long)_e["Status_ID"]);
                    _table.Save(_row);
                    // Progress is the floored share of rows saved so far; with 3 rows it reports
                    // 33, 66, then 100.
                    _w.ReportProgress(Convert.ToInt32(Math.Floor((double)((i += 1) / (double)_rows.Length * 100))));
                }
            },
            (sss, eee) => { Close(); }, _arg, null, null, this.waitControl);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
