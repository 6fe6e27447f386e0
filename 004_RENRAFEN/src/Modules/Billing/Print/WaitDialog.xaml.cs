/*
 * A progress window shown during long-running work. The bar range is kept at a minimum of 0 or
 * more and a maximum of 1 or more. Values outside the range are ignored. Bar and percentage
 * updates are queued on the dispatcher. Closing sets the bar to the maximum and closes the window
 * after a short timer, so the full bar is visible briefly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RENRAFEN.Modules.Billing.Print
{
    using JB.Data;
    using JB.GUI.WPF;

    /// <summary>
    /// Interaction logic for WaitDialog.xaml
    /// </summary>
    public partial class WaitDialog : Window
    {
        public bool ShowPecentige
        {
            get { return tbPercentige.Visibility == Visibility.Visible; }
            set 
            {
                if (value) tbPercentige.Visibility = Visibility.Visible;
                else tbPercentige.Visibility = Visibility.Collapsed;
            }
        }

        int minValue;
        public int MinValue 
        { 
            get { return minValue; } 
            set 
            { 
                // Negative minimums become 0, and the bar's Minimum is set to match.
                minValue = (value < 0 ? 0 : value);
                pbBar.Minimum = minValue;
            } 
        }

        int maxValue = 100;
        public int MaxValue 
        { 
            get { return maxValue; } 
            set 
            { 
                // The maximum is raised to at least 1, so the percentage calculation never divides
                // by zero.
                maxValue = (value < 1 ? 1 : value);
                pbBar.Maximum = maxValue;
            }
        }

        int currentValue;
        public int CurrentValue 
        { 
            get { return currentValue; }
            set
            {
                // A value outside the range, or any value when the minimum is not below the
                // maximum, is ignored. The percentage is measured against MaxValue alone, so 25 of
                // 100 shows "25 %".
                if (value > MaxValue ||
                    value < MinValue ||
                    MinValue >= MaxValue) return;
                currentValue = value;

                double Percentige = ((double)value / (double)MaxValue) * 100;
                Dispatcher.BeginInvoke(new Action(() => 
                {
                    tbPercentige.Text = ((int)Percentige).ToString() + " %";

                }));
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    pbBar.Value = value;
                }));
                this.Refresh();
            }
        }
        public WaitDialog()
        {
            InitializeComponent();
            MinValue = 0;
            MaxValue = 100;

            Loaded += WaitDialog_Loaded;
        }
        
        void WaitDialog_Loaded(object sender, RoutedEventArgs e)
        {
            CurrentValue = 0;
        }
        
        public void ShowWaitDialog()
        {
            Show();
            this.Refresh();
        }
        
        public void CloseWaitDialog()
        {
            CurrentValue = MaxValue;
            // The timer fires once after 250 ms. Its handler stops the timer and removes itself
            // before closing the window.
            DispatcherTimer T = new DispatcherTimer();
            T.Interval = new TimeSpan(0, 0, 0, 0, 250);
            T.Tick += t_Tick;
            T.Start();
        }

        void t_Tick(object sender, EventArgs e)
        {
            DispatcherTimer t = (DispatcherTimer)sender;
            t.Stop();
            t.Tick -= t_Tick;
            Close();
        }
    }
}
