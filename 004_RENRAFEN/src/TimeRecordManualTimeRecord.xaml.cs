/*
 * Runs a dialog for entering a manual time record for one project. Depending on the constructor
 * used, it saves the record directly for the checked users or adds entries to the owner's time
 * record manipulation list. On load, project data, users and statuses are fetched in the
 * background and bound to the controls. The start and end pickers and the hour and minute boxes
 * are kept in step through the shared duration field. Saving is enabled only while start comes
 * before end, every save first checks travel distance and cost, and "save & next" resets the
 * fields for another record.
 */
using TaldaRio.WPF.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JB.GUI.WPF.Controls;
using RENRAFEN.Modules.DefaultComments;
using RENRAFEN.Modules.TimeRecord.Manipulation;
using JB.Modules.WindowPositioning;
using JB.Threading;
using RENRAFEN.tr4lDataTableAdapters;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für TimeRecordManualTimeRecord.xaml
    /// </summary>
    public partial class TimeRecordManualTimeRecord:TR4LClientWindow
    {
        private long ProjectID;
        /// <summary>
        /// True when the window was opened from the main window; then save() writes records through
        /// RecordManager, otherwise it adds entries to the owning manipulation window.
        /// </summary>
        private bool IsOwnerMainWindow;
        /// <summary>
        /// If set before Loaded, clear() uses this instead of the current time as the initial start
        /// and end.
        /// </summary>
        public  DateTime? DesiredStartDate;

        public static RoutedCommand SaveCommand= new RoutedCommand();
        public static RoutedCommand SaveNextCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();

        /// <summary>
        /// The current length between start and end, shared by the picker and text box handlers so
        /// that moving the start keeps the same length.
        /// </summary>
        private TimeSpan dauer = new TimeSpan(0, 0, 0, 0, 0);
        private CurrencyConverter CC = new CurrencyConverter();
        

        public TimeRecordManualTimeRecord()
        {
            var MW = App.MainWindowInstance;
            InitializeComponent();
            Closed += TimeRecordManualTimeRecord_Closed;
            Loaded += TimeRecordManualTimeRecord_Loaded;
            Owner = MW;
          
            // Expects a project row to be selected in the main window list; without a selection
            // the cast yields null and reading Row throws.
            var MLV_selectetedItem = (System.Data.DataRowView)MW.lbChooseProject.SelectedItem;
            var row=MLV_selectetedItem.Row;
            ProjectID = row.Field<long>("ID");
            UpdateIconColor(row.Field<string>("Color"));
            
            IsOwnerMainWindow = true;
        }

        public TimeRecordManualTimeRecord(TimeRecordManipulationPage _ML)
        {
           
            InitializeComponent();
            Closed += TimeRecordManualTimeRecord_Closed;
            Loaded += TimeRecordManualTimeRecord_Loaded;
            // The owner must be a TimeRecordManipulationWindow, since save() casts Owner to that
            // type.
            Owner =System.Windows.Window.GetWindow(_ML);
            ProjectID = _ML.ProjektID;
            
            UpdateIconColor(_ML.color);
            IsOwnerMainWindow = false;
        }

        void TimeRecordManualTimeRecord_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so this setup runs only once, even if Loaded is raised again.
            this.Loaded -= this.TimeRecordManualTimeRecord_Loaded;

            saveText2.Text = IsOwnerMainWindow ? "Speichern & nächste erfassen" : "Hinzufügen & nächste erfassen";

            UserSecurity.SetUIAccess(ExpanderRight, UserSecurity.UIAccessMode.DisabledAndCollapsed, "AllowAddUsersInManualTimeRecords");
                
            ExpanderRight.IsExpanded = WindowPositionStorage.Current[this].GetWindowProperty<bool>("ExpanderRightIsExpanded", false);

            ManualRecordTextBox.FlushHistoryList(ProjectID);
            
            this.clear();

            // The first delegate receives ProjectID as its argument and packs its results into a
            // string-keyed list; the second reads the same keys back, so the keys must match on
            // both sides.
            Async.RunAsyncWait((ss, ee) =>
            {
                long ProjektID = (long)ee.Argument;
                SortedList<string, object> ret = new SortedList<string, object>();
                ret.Add("Akte.Text", RecordManager.GetProjektReference(ProjektID));
                ret.Add("Projekt.Text", RecordManager.GetProjektName(ProjektID));
                ret.Add("TBCurrency.Text", Currency.GetSymbol());
                
                ret.Add("UserTable", new tbl_userTableAdapter().GetDataWithoutNULL());
                ret.Add("StatusTable", new tbl_statusTableAdapter().GetData());
                ee.Result = ret;
            }, (sss, eee) =>
            {
                SortedList<string, object> ret = (SortedList<string, object>)eee.Result;

                tr4lData.tbl_userDataTable UserTable = (tr4lData.tbl_userDataTable)ret["UserTable"];
                tr4lData.tbl_statusDataTable StatusTable= (tr4lData.tbl_statusDataTable)ret["StatusTable"];
                userList.BindData(UserTable,"Caption");
             
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        CBStatus.DataContext = StatusTable;
                    }));
                
                //Title setex
                Title = this.Title + ": " + (String)ret["Projekt.Text"];
                // The reference is appended in parentheses only when it is not empty, e.g. "Title:
                // Project (Ref)".
                if (((String)ret["Akte.Text"]).Length > 0)
                {
                    Title = this.Title + " (" + (String)ret["Akte.Text"] + ")"; 
                };

                 
                //Waehrung fetchen
                TBCurrency.Text = (String)ret["TBCurrency.Text"];
                     
             
            // Only the current user starts checked, so by default a record is made for that user
            // alone.
            foreach (var x in userList.AllItems)
                x.IsChecked = ((tr4lData.tbl_userRow)x.Data).ID == RecordManager.CurrentRecordManager.UserID;
            }, ProjectID, waitControl: waitControl);

           
        }

        void TimeRecordManualTimeRecord_Closed(object sender, EventArgs e)
        {
            // Clears the main window's flag so that another manual entry window can be tracked as
            // open.
            MainWindow.isManualTimeRecordOpen = false;
        }


        private void CancelCommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SaveCommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (StartTime == null || EndTime == null) { e.CanExecute = false; return; }

            DateTime? d1 = StartTime.SelectedDate;
            DateTime? d2 = EndTime.SelectedDate;

            // Requires start strictly before end. Right after clear() both are equal, so saving
            // stays disabled until a duration is entered. The red borders mark the rejected range.
            if (d1.HasValue && d2.HasValue && d1.Value < d2.Value)
            {
                StartTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                EndTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                e.CanExecute = true;
            }
            else {
                StartTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                EndTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                e.CanExecute = false;
            }

        }

        private void SaveNextCommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Same rule and border marking as SaveCommandBinding_CanExecute.
            if (StartTime == null || EndTime == null) { e.CanExecute = false; return; }

            DateTime? d1 = StartTime.SelectedDate;
            DateTime? d2 = EndTime.SelectedDate;

            if (d1.HasValue && d2.HasValue && d1.Value < d2.Value)
            {
                this.StartTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                this.EndTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                e.CanExecute = true;
            }
            else
            {
                this.StartTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                this.EndTimeBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                e.CanExecute = false;
            }
        }


        #region CommandBinding

        private void CancelCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void SaveCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!IsDataValid()) return;
            this.save();
            this.Close();
        }

        private void SaveNextCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!IsDataValid()) return;
            this.save();
            // Keeps the window open; clear() resets the times and texts but leaves the checked
            // users and the status as they are.
            this.clear();
        }
        #endregion

        /// <summary>
        /// Zurücksetzten
        /// </summary>
        private void clear()
        {
            // Seconds and below are dropped: 14:37:52 gives 14:37:00 for both start and end, so
            // the duration starts at zero.
            DateTime d = DesiredStartDate.HasValue ? DesiredStartDate.Value : DateTime.Now;
            StartTime.SelectedDate = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0);
            EndTime.SelectedDate = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0);
            ManualRecordTextBox.Text = string.Empty;
            TBReiseKm.Text = "0";
            TBTravelCosts.Text = "0,00";
        }

        /// <summary>
        /// Speichern
        /// </summary>
        private void save()
        {
            if (!IsDataValid()) return; // Error-Popups gehen da mit

            if (IsOwnerMainWindow)//wenn von Zeiterfassung aufgerufen
            {
                // If no user is checked nothing is stored, yet SaveCommand still closes the window
                // afterwards.
                if (userList.SelectedItems.Count > 0)
                {
                    foreach (var v in userList.SelectedItems)
                    {
                        // One record per checked user, each with the same times, text, status and
                        // travel values; CBStatus needs a selection, or the cast of SelectedValue
                        // throws.
                        RecordManager.CurrentRecordManager.SaveManualRecord(
                            (long)((System.Data.DataRow)v.Data)["ID"],
                                 ProjectID, StartTime.SelectedDate.Value,
                           EndTime.SelectedDate.Value, ManualRecordTextBox.Text, (long)CBStatus.SelectedValue, getTravelCosts(), getTravelDistance());
                    }
                }
            }
            else
            {
                Modules.TimeRecord.Manipulation.TimeRecordManipulationWindow timeRecordManipulationWindow = (Modules.TimeRecord.Manipulation.TimeRecordManipulationWindow)this.Owner;

                if (userList.SelectedItems.Count > 0)
                {
                    foreach (var v in userList.SelectedItems)
                    {

                        // Entries are only added to the owner's list here, not stored directly.
                        timeRecordManipulationWindow.Page.TRCList.AddItem(
                            (long)((System.Data.DataRow)v.Data)["ID"],
                                                StartTime.SelectedDate.Value, EndTime.SelectedDate.Value,
                            ManualRecordTextBox.Text, (long)CBStatus.SelectedValue, getTravelCosts(), getTravelDistance());
                    }
                }
            }
        }

        #region Events

        /// <summary>
        /// Handlers are detached while one of them writes to the other controls, so that setting
        /// EndTime or the text boxes does not re-enter the handlers and ping-pong between them.
        /// </summary>
        private void addAllEvents()
        {
            TBMinuten.TextChanged += this.TBMinuten_TextChanged;
            TBStunden.TextChanged += this.TBStunden_TextChanged;
            EndTime.SelectedDateChanged += this.EndTime_SelectedDateChanged;
            StartTime.SelectedDateChanged += this.StartTime_SelectedDateChanged;
        }

        private void removeAllEvents()
        {
            TBMinuten.TextChanged -= this.TBMinuten_TextChanged;
            TBStunden.TextChanged -= this.TBStunden_TextChanged;
            EndTime.SelectedDateChanged -= this.EndTime_SelectedDateChanged;
            StartTime.SelectedDateChanged -= this.StartTime_SelectedDateChanged;
        }

        private void EndTime_SelectedDateChanged(object sender)
        {
            this.removeAllEvents();

            // E.g. start 08:00 and end at 10:30 the next day give 26:30. Floored TotalHours shows
            // "26", while below 24 hours the Hours component alone is enough.
            dauer = EndTime.SelectedDate.Value - StartTime.SelectedDate.Value;
            if (dauer.TotalHours >= 24) TBStunden.Text = Math.Floor(dauer.TotalHours).ToString();
            else TBStunden.Text = dauer.Hours.ToString();
            TBMinuten.Text = dauer.Minutes.ToString();

            this.addAllEvents();
        }

        private void StartTime_SelectedDateChanged(object sender)
        {
            this.removeAllEvents();
            // Keeps the duration fixed: moving the start to 09:00 with a duration of 1:30 sets the
            // end to 10:30.
            if ((EndTime.SelectedDate != StartTime.SelectedDate + dauer))
                EndTime.SelectedDate = StartTime.SelectedDate + dauer;
            this.addAllEvents();
        }

        private void TBStunden_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.removeAllEvents();
            // Recomputes the duration from both boxes and moves only the end; the start stays put.
            dauer = this.getDuration();

            if ((EndTime.SelectedDate != StartTime.SelectedDate + dauer))
              EndTime.SelectedDate = StartTime.SelectedDate + dauer;
            this.addAllEvents();
        }

        private void TBMinuten_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.removeAllEvents();
            dauer = this.getDuration();
            if ((EndTime.SelectedDate != StartTime.SelectedDate + dauer))
               EndTime.SelectedDate = StartTime.SelectedDate + dauer;
            this.addAllEvents();
        }

        #endregion

        #region helpers

        private TimeSpan getDuration()
        {
            int min = 0, h = 0;
            // Text that does not parse leaves the value at 0.
            Int32.TryParse(TBMinuten.Text, out min);
            Int32.TryParse(TBStunden.Text, out h);
            
            // A negative value in either box gives a zero duration.
            if (min < 0 || h < 0) return new TimeSpan(0, 0, 0, 0, 0);

            // Minutes above 59 are used alone and the hours box is ignored: 2 hours and 90 minutes
            // give 1:30.
            if (min > 59) return new TimeSpan(0, min, 0);

            return new TimeSpan(h, min, 0);
        }

        private double getTravelDistance()
        {
            int options = 0;
            // Only whole kilometres parse; any other text gives 0.
            Int32.TryParse(TBReiseKm.Text, out options);

            return options;
        }

        private decimal getTravelCosts()
        {
            CurrencyConverter cc = new CurrencyConverter();
            // Converts the displayed currency text back to a decimal using the current culture.
            return System.Convert.ToDecimal(cc.ConvertBack(TBTravelCosts.Text, typeof(System.Decimal), null, System.Globalization.CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Gibt true wenn die eingaben gültig sind, sonst false und police.
        /// </summary>
        private bool IsDataValid()
        {
            if (!this.TBReiseKm.IsValid)
            {
                System.Windows.MessageBox.Show("Reise-Distanz besitzt einen ungültigen Wert.", "Reise-Distanz");
                return false;
            }

            double rKosten = 0;
            // Parsed with the current culture; the parsed value is not used, only whether parsing
            // succeeds.
            if (!Double.TryParse(this.TBTravelCosts.Text, out rKosten))
            {
                System.Windows.MessageBox.Show("Reise-Kosten besitzt einen ungültigen Wert.", "Reise-Kosten");
                return false;
            }

            return true;
        }

        private void ExpanderRight_Expanded(object sender, RoutedEventArgs e)
        {
            // Stored under the same key that Loaded reads to restore the expander state.
            WindowPositionStorage.Current[this].SetWindowProperty("ExpanderRightIsExpanded", this.ExpanderRight.IsExpanded);
        }


        private void CBStatus_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // Each time a new status table is bound, the first status is selected, so
                    // save() finds a SelectedValue whenever the table has rows.
                    this.CBStatus.SelectedIndex = 0;
                }));
            
        }


        #endregion

     
    }
}
