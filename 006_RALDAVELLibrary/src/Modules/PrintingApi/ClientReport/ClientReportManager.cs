/*
 * Takes the per-client totals from a PrintWrapper once, when it is constructed, and exports them
 * to Excel. If the filter matched nothing, it shows a message box instead.
 */
using System.Collections.Generic;
using RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing;
using System.Windows;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport
{
    public class ClientReportManager
    {
        private List<PrintWrapper.PrintClient> PrintData;

        public ClientReportManager(PrintWrapper _PrintWrapper)
        {
            // GetPrintData sums the totals at this point. Records added to the wrapper later still
            // appear in the shared list, but their minutes are not in the client and project sums.
            PrintData = _PrintWrapper.GetPrintData();
        }
        
        public void ExportToExcel()
        {
            if (PrintData.Count > 0)
            {
                ExcelConverter excel = new ExcelConverter();
                excel.Export(PrintData);
            }
            else
            {
                MessageBox.Show("Keine Daten zum Exportieren gefunden,\r\nbitte ändern Sie die Filtereigenschaften.",
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        public void ExportToXML()
        {
        }
    }
}
