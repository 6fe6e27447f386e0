/*
 * Shows a DataTable in a print control inside a plain window, giving the control the font of the
 * layout currently selected in the main window's print layout manager.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;

using RALDAVEL.Library.Modules.PrintingApi.ClientReport;

namespace RENRAFEN.Dialogs
{
    /// <summary>
    /// Interaction logic for PrintingApiGridWindow.xaml
    /// </summary>
    public partial class PrintingApiGridWindow : Window
    {
        public PrintingApiGridWindow()
        {
            InitializeComponent();
        }

        public void setData(DataTable _PrintData)
        {
            // The layout is read when setData is called, so selecting another layout later leaves
            // this window unchanged until setData runs again.
            RENRAFEN.TR4LControls.PrintLayoutRecord oPrintLayout = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;
            
            PrintControl.FM = oPrintLayout.Font;

            PrintControl.DataTable = _PrintData;
        }
    }
}
