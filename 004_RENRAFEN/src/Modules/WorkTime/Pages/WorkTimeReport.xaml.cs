/*
 * Shows a work-time report grid filtered by year and month. The page hooks Loaded only when report
 * access is granted. On load it preselects the current year and month, builds the report table in
 * the async work step, binds it to the grid in the completion step and applies the initial filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.WorkTime.Helper;
using JB.Threading;
using JB.Interfaces;

namespace RENRAFEN.Modules.WorkTime.Pages
{
    /// <summary>
    /// Interaction logic for WorkTimeReport.xaml
    /// </summary>
    public partial class WorkTimeReport : Page
    {
        public WorkTimeReport()
        {
            InitializeComponent();
            if (!UserSecurity.HasAccessOrShoutDenied("AllowWorkTimeReport"))
            {
                return;
            }
            this.Loaded += new RoutedEventHandler(WorkTimeReport_Loaded);
        }

        private RENRAFEN.Modules.WorkTime.Helper.vw_userWorkTimeReport content;
        void WorkTimeReport_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so that a later Loaded, which WPF raises when the page re-enters the
            // tree, does not rebuild the table.
            this.Loaded -= new RoutedEventHandler(WorkTimeReport_Loaded);
            this.cbYear.SelectedValue = DateTime.Now.Year;
            this.cbMonth.SelectedValue = (byte)DateTime.Now.Month;
            
            Async.RunAsyncWait(
                (ss, ee) =>
                {
                    ee.Result = new Helper.vw_userWorkTimeReport();
                },
                (sss, eee) =>
                {
                    if (eee.Result == null)
                    {
                        return;
                    }
                    content = eee.Result as Helper.vw_userWorkTimeReport;
                    this.dGrid.DataContext = content;
                    btnUpdateFilter_Click(null, null);
                },
                null,null,null,this.waitControl);
        }

        private void btnUpdateFilter_Click(object sender, RoutedEventArgs e)
        {
            if (content == null)
            {
                return;
            }
            // Year 0 and month 0 mean no restriction. Trace: year 0 and month 3 give " AND Month =
            // 3", which Substring(4) cuts to " Month = 3". Both 0 give an empty filter, which
            // shows every row. The year is cast to int, so its SelectedValue must be a boxed int.
            // The month is compared as text, so its boxed type does not matter.
            string filter = "";
            if ((int)this.cbYear.SelectedValue != 0)
            {
                filter += String.Format("Year = {0}", (int)this.cbYear.SelectedValue);
            }
            if (!this.cbMonth.SelectedValue.ToString().Equals("0"))
            {
                filter += String.Format(" AND Month = {0}", this.cbMonth.SelectedValue.ToString());
            }
            if (filter.StartsWith(" AND "))
            {
                filter = filter.Substring(4, filter.Length - 4);
            }

            content.DefaultView.RowFilter = filter;
        }
    }
}
