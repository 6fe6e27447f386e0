/*
 * Sets up a mass-print window. setData copies the selected print layout's DefaultBorder and Font
 * onto PrintControl, along with the print data, an error text, the record IDs and the currency
 * symbol, and then calls printMassProjekts. When PrintControl raises statusDataEvent with at least
 * one record ID, a modal ChangeStatusDialog opens for those IDs.
 */
using System.Collections.Generic;
using TR4L.PRINT2;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für MassendruckPrintDialog.xaml
    /// </summary>
    public partial class MassendruckPrintDialog : TR4LWindow
    {

        public MassendruckPrintDialog()
        {
            this.InitializeComponent();
            // The handler is attached in the constructor, so every status event raised during this
            // window's lifetime reaches it.
            this.PrintControl.statusDataEvent += PrintControl_statusDataEvent;
        }

        private void PrintControl_statusDataEvent(System.Collections.Generic.List<long> _RecordIDs,TR4L.PRINT2.PrintManager _PM)
        {
            // With an empty ID list no dialog is shown, and _PM is not used.
            if (_RecordIDs.Count > 0)
            {
                ChangeStatusDialog mStatus = new ChangeStatusDialog(_RecordIDs);
                mStatus.ShowDialog();
            }
        }

        public void setData(List<PrintData> _Data, string _Error, List<long> _RecordIDs)
        {
            // Every value is assigned before printMassProjekts runs at the end, so that call sees
            // the complete set.
            TR4LControls.PrintLayoutRecord mPLR = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;

            PrintControl.Raender = mPLR.DefaultBorder;
            PrintControl.FM = mPLR.Font;
            PrintControl.MassData = _Data;
            PrintControl.ErrorMessage = _Error;
            PrintControl.RecordIDs = _RecordIDs;
            PrintControl.Waehrung = Currency.GetSymbol();
            PrintControl.printMassProjekts();
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            PrintControl.SizeDocument();
        }
    }

}
