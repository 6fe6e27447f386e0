using System.Windows;
using System.Windows.Controls;

using RALDAVEL.Library.Modules.PrintingApi.ClientReport;

namespace RENRAFEN.Dialogs
{
    /// <summary>
    /// Interaction logic for PrintingApiWindow.xaml
    /// </summary>
    public partial class PrintingApiWindow : TR4LWindow
    {
        public PrintingApiWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Styles the print control from the selected layout, then fills it from the wrapper's
        /// print data and builds the table.
        /// </summary>
        public void setData(RALDAVEL.Library.Modules.PrintingApi.ClientReport.PrintWrapper _PrintWrapper)
        {
            RENRAFEN.TR4LControls.PrintLayoutRecord oPrintLayout = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;

            PrintControl.Raender = oPrintLayout.DefaultBorder;
            PrintControl.FM = oPrintLayout.Font;
            PrintControl.PrintData = _PrintWrapper.GetPrintData();
            // printTable runs after Raender, FM and PrintData are assigned, so the table is built
            // with this layout's border and font.
            PrintControl.printTable();
        }

        /// <summary>
        /// On each resize, asks the print control to size its document again.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PrintControl.SizeDocument();
        }
    }
}
