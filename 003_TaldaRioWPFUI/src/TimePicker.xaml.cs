/*
 * A text-box time picker that keeps a DateTime and edits its time part as HH:mm text. While the
 * user types, cb_TextChanged runs CheckLetterValid, which reverts any text that breaks the length,
 * colon or character rules. When the box loses focus, Parse normalises the text into hours and
 * minutes and writes SelectedDate. Setting SelectedDate raises the SelectedDateChanged routed
 * event and PropertyChanged, and the control's own PropertyChanged handler rewrites the text box
 * from the new value. The button creates a TimePickerPopup on first use, and its selection is
 * copied back and parsed again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TaldaRio.WPF.UI
{

    [TemplatePart(Name = ElementButton, Type = typeof(Button))]
    [TemplatePart(Name = ElementTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementGrid, Type = typeof(Grid))]
    public partial class TimePicker : UserControl, INotifyPropertyChanged
    {
        private const string ElementButton = "PART_Button";
        private const string ElementTextBox = "PART_TextBox";
        private const string ElementGrid = "PART_Grid";

        private Button btn_ShowPopup;
        public TextBox tb_Time;
        private Grid grid;

        public static readonly RoutedEvent SelectedDateChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(TimePicker));

        /// <summary>
        /// Only digits and the colon pass validation and survive Parse.
        /// </summary>
        const string AllowedChars = "0123456789:";
        private TimePickerPopup TPP;
        /// <summary>
        /// Text restored when an edit breaks the rules; it is updated after every change that is
        /// accepted.
        /// </summary>
        string LastValidText = "00:00";

        public event RoutedEventHandler SelectedDateChanged
        {
            add
            {
                AddHandler(SelectedDateChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedDateChangedEvent, value);
            }
        }
        /// <summary>
        /// Public backing field for SelectedDate; writing it directly raises no events and leaves
        /// the text box unchanged.
        /// </summary>
        public DateTime TimeValue = DateTime.MinValue;
        private void OnSelectedDateChanged()
        {
            RoutedEventArgs args = new RoutedEventArgs(TimePicker.SelectedDateChangedEvent);
            RaiseEvent(args);
            NotifyPropertyChanged("SelectedDate");
        }
        /// <summary>
        /// Every set raises both notifications, even when the value is unchanged.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                return TimeValue;
            }
            set
            {
                TimeValue = value;
                OnSelectedDateChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        static TimePicker()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
        }
        public TimePicker()
        {
            InitializeComponent();
            // Applying the template in the constructor fills tb_Time before the PropertyChanged
            // handler below can write to it.
            ApplyTemplate();
            this.PropertyChanged += new PropertyChangedEventHandler(TimePicker_PropertyChanged);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts are found with Template.FindName and used without a check, so the template
            // must contain all three.
            tb_Time = this.Template.FindName(ElementTextBox, this) as TextBox;
            tb_Time.UndoLimit = 5;
            btn_ShowPopup = this.Template.FindName(ElementButton, this) as Button;
            grid = this.Template.FindName(ElementGrid, this) as Grid;

            tb_Time.TextChanged += cb_TextChanged;
            tb_Time.LostKeyboardFocus += cb_LostKeyboardFocus;
            tb_Time.GotFocus += cb_GotFocus;

            btn_ShowPopup.Click += button_Click;
        }
        private void TimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedDate")
            {
                // Only the time part is shown; 14:05 on any date renders as "14:05".
                tb_Time.Text = string.Format("{0:HH}:{0:mm}", SelectedDate);
            }

        }
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Returns false when Caption is already selected. Otherwise it returns true, even when no
        /// item matches and the selection stays as it was.
        /// </summary>
        private bool SetItem(System.Windows.Controls.ListBox Box, string Caption)
        {
            if ((string)Box.SelectedItem == Caption)
            {
                return false;
            }

            foreach (string i in Box.Items)
            {
                if (i == Caption)
                {
                    Box.SelectedItem = i;
                    break;
                }
            }

            return true;
        }
        /// <summary>
        /// Runs on every text change. Empty text is accepted but not saved. Text longer than five
        /// characters, text with two colons and text with any character outside AllowedChars are
        /// reverted. Assigning TB.Text raises TextChanged again, which checks the restored text.
        /// </summary>
        private void CheckLetterValid(TextBox TB)
        {
            if (TB.Text.Length == 0)
            {
                return;
            }

            if (TB.Text.Length > 5 || TB.Text.IndexOf(':') != TB.Text.LastIndexOf(':'))
            {
                TB.Text = LastValidText;
                return;
            }

            bool GoodString = true;
            foreach (char i in TB.Text)
            {
                if (!AllowedChars.Contains(i))
                {
                    GoodString = false;
                    break;
                }
            }

            if (!GoodString)
            {
                TB.Text = LastValidText;
            }

            LastValidText = TB.Text;
        }
        /// <summary>
        /// Turns free-form text into hours and minutes, keeps the date part of SelectedDate and
        /// assigns the result, which in turn rewrites the text box.
        /// </summary>
        public void Parse()
        {
            string temp = AllowedChars;
            string tbtext = tb_Time.Text; //Need to remove chars from a TB Text, but if we do it while in foreach it is not allowed because we are editing original data source

            foreach (char i in tb_Time.Text)
            {
                if (!temp.Contains(i))
                {
                    tbtext = tbtext.Replace(i.ToString(), "");
                }
            }
            tb_Time.Text = tbtext;

            string s = tb_Time.Text;
            string Returning = "";
            // Without a colon, up to four digits are read. One or two digits are minutes, three
            // are H then MM, and four are HH then MM. Examples: "7" becomes 00:07, "930" becomes
            // 09:30 and "1245" becomes 12:45.
            if (!s.Contains(':'))
            {
                if (s.Length > 4)
                {
                    s = s.Substring(0, 4);
                }

                int test;
                // After the stripping above, only empty text fails here, and it is then read as
                // 0000, which is midnight.
                if (!int.TryParse(s, out test))
                {
                    s = "0000";
                }

                TimeSpan time = new TimeSpan(0, 0, 0);
                switch (s.Length)
                {
                    case 0:
                        {
                            time = new TimeSpan(0, 0, 0);
                            break;
                        }
                    case 1:
                        {
                            time = new TimeSpan(0, int.Parse(s), 0);
                            break;
                        }
                    case 2:
                        {
                            // Values above 59 carry into hours through TimeSpan: "75" is 1 hour 15
                            // minutes and gives 01:15.
                            time = new TimeSpan(0, int.Parse(s), 0);
                            break;
                        }
                    case 3:
                        {
                            time = new TimeSpan(int.Parse(s.Substring(0, 1)), int.Parse(s.Substring(1, 2)), 0);
                            break;
                        }
                    case 4:
                        {
                            time = new TimeSpan(int.Parse(s.Substring(0, 2)), int.Parse(s.Substring(2, 2)), 0);
                            break;
                        }

                }
                // TimeSpan.Hours drops whole days, so "2530" (one day plus 01:30) ends up as
                // 01:30.
                Returning = string.Format("{0:HH}:{0:mm}", new DateTime(1, 1, 1, time.Hours, time.Minutes, 0));
            }
            else
            {
                // Extra colons are cut off together with everything after the last one: "12:3:4"
                // becomes "12:3", which gives 12:03.
                while (s.LastIndexOf(':') != s.IndexOf(':'))
                {
                    s = s.Remove(s.LastIndexOf(':'));
                }

                // An empty side reads as zero, so ":45" gives 00:45 and "12:" gives 12:00.
                string Hours_String = s.Substring(0, s.IndexOf(':'));
                if (Hours_String.Length == 0)
                {
                    Hours_String = "0";
                }

                string Minutes_String = s.Length < (s.IndexOf(':') + 1) ? ("0") : s.Substring(s.IndexOf(':') + 1, s.Length - s.IndexOf(':') - 1);
                if (Minutes_String.Length == 0)
                {
                    Minutes_String = "0";
                }

                TimeSpan time2 = new TimeSpan(int.Parse(Hours_String), int.Parse(Minutes_String), 0);
                Returning = string.Format("{0:HH}:{0:mm}", new DateTime(1, 1, 1, time2.Hours, time2.Minutes, 0));
            }

            // Returning is always HH:mm, so the hours sit at offset 0 and the minutes at offset 3;
            // year, month and day are carried over unchanged.
            SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, int.Parse(Returning.Substring(0, 2)), int.Parse(Returning.Substring(3, 2)), 0);
        }
        private void cb_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckLetterValid(this.tb_Time);
        }
        private void cb_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Parse();
        }
        private void cb_GotFocus(object sender, RoutedEventArgs e)
        {
            tb_Time.SelectAll();
        }
        private void button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            // The popup is created, added to the template grid and subscribed only on the first
            // click, then reused.
            if (TPP == null)
            {
                TPP = new TimePickerPopup();
                grid.Children.Add(TPP);
                TPP.ApplyTemplate();
                TPP.SelectionChangeEvent += TPP_SelectionChangeEvent;
            }

            // Setting Handled makes the check above skip any later delivery of this same click.
            e.Handled = true;
            TPP.ToggleIsOpen(this);
            TPP.SelectedDate = this.SelectedDate;

        }
        private void TPP_SelectionChangeEvent(object sender)
        {
            // Copies the popup's value, then Parse reads the text box again, which the
            // SelectedDate assignment has already rewritten.
            SelectedDate = ((TimePickerPopup)sender).SelectedDate;
            Parse();
        }
    }
}
