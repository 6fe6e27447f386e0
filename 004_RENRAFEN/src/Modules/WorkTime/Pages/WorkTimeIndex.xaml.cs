/*
 * Work-time start page that routes to the report or to the worker settings in its frame. The
 * constructor ties each button to its permission. When report access is granted, it opens the
 * report at once by calling the click handler with null arguments, which that handler never reads.
 * Each handler checks its permission again and shows a denial instead of navigating.
 */
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.WorkTime.Helper;
using JB.Threading;
using JB.Interfaces;
using JB.Modules.WindowPositioning;

namespace RENRAFEN.Modules.WorkTime.Pages
{
    /// <summary>
    /// Interaction logic for WorkTimeIndex.xaml
    /// </summary>
    public partial class WorkTimeIndex : Page
    {
        public WorkTimeIndex()
        {
            InitializeComponent();
            UserSecurity.SetUIAccess(this.btnManageWorkers, "AllowWorkTimeProperties");
            UserSecurity.SetUIAccess(this.btnReportWorkersTime, "AllowWorkTimeReport");
            if (UserSecurity.HasAccess("AllowWorkTimeReport"))
            {
                btnReportWorkersTime_Click(null, null);
            }
        }

        private void btnReportWorkersTime_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessOrShoutDenied("AllowWorkTimeReport"))
            {
                return;
            }
            frame.Navigate(new WorkTimeReport());
        }

        private void btnManageWorkers_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessOrShoutDenied("AllowWorkTimeProperties"))
            {
                return;
            }
            frame.Navigate(new WorkTimeSettingsUserList());
        }
    }
}
