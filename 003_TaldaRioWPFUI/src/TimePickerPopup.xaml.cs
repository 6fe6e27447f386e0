/*
 * Provides a drop-down hour-and-minute picker whose template supplies two list boxes of two-digit
 * strings, a popup and optional buttons that are wired up in OnApplyTemplate. Every change,
 * whether from a list selection, a step button or the "now" button, goes through the SelectedDate
 * setter. That setter stores TimeValue, moves both list selections to match and raises
 * SelectionChangeEvent. Owners open the popup through ToggleIsOpen, which AllowReopen blocks for
 * half a second after the popup last closed.
 */
using System;
using System.Collections.Generic;

using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Interaction logic for TimePickerPopup.xaml
    /// </summary>
    [TemplatePart(Name =  ElementListBox_Hours, Type = typeof(ListBox))]
    [TemplatePart(Name = ElementListBox_Minutes, Type = typeof(ListBox))]
    [TemplatePart(Name = ElementButton_Close, Type = typeof(Button))]
    [TemplatePart(Name = ElementButton_GoToNow, Type = typeof(Button))]
    [TemplatePart(Name = ElementButton_InCreaseHours, Type = typeof(Button))]
    [TemplatePart(Name = ElementButton_DeCreaseHours   , Type = typeof(Button))]
    [TemplatePart(Name = ElementButton_InCreaseMinutes, Type = typeof(Button))]
    [TemplatePart(Name = ElementButton_DeCreaseMinutes  , Type = typeof(Button))]
    [TemplatePart(Name = ElementPopup, Type = typeof(Popup))]
    public partial class TimePickerPopup : UserControl
    {
        /// <summary>
        /// Names of the template parts looked up by OnApplyTemplate; only PART_Popup is mandatory,
        /// and a missing button or list simply leaves that feature unwired.
        /// </summary>
        public const string ElementListBox_Hours = "PART_Hours";
        public const string ElementListBox_Minutes = "PART_Minutes";
        public const string ElementButton_Close = "PART_Close";
        public const string ElementButton_GoToNow = "PART_GoToNow";
        public const string ElementButton_InCreaseHours = "PART_InCreaseHours";
        public const string ElementButton_DeCreaseHours = "PART_DeCreaseHours";
        public const string ElementButton_InCreaseMinutes = "PART_InCreaseMinutes";
        public const string ElementButton_DeCreaseMinutes = "PART_DeCreaseMinutes";
        public const string ElementPopup = "PART_Popup";

        static TimePickerPopup()
        {
            // Makes WPF look up the default style keyed by this type rather than by UserControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePickerPopup), new FrameworkPropertyMetadata(typeof(TimePickerPopup)));
        }

        /// <summary>
        /// Backing value for SelectedDate, DateTime.MinValue until first set; assigning this field
        /// directly skips list syncing and SelectionChangeEvent.
        /// </summary>
        public DateTime TimeValue = DateTime.MinValue;


        public TimePickerPopup()
        {
            InitializeComponent();
        }

        ListBox listBox_Hours;
        ListBox listBox_Minutes;
        Popup popup;

        /// <summary>
        /// Time of the last popup close, null until the popup has closed once; only AllowReopen
        /// reads it.
        /// </summary>
        private DateTime? LastClose;

        /// <summary>
        /// Template.FindName only works once a template is applied, so parts and their handlers are
        /// bound here rather than in the constructor.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            listBox_Hours = Template.FindName(ElementListBox_Hours, this) as ListBox;
            if (listBox_Hours != null)
                listBox_Hours.SelectionChanged += new SelectionChangedEventHandler(h_SelectionChanged);
            listBox_Minutes = Template.FindName(ElementListBox_Minutes, this) as ListBox;
            if (listBox_Minutes != null)
                listBox_Minutes.SelectionChanged += new SelectionChangedEventHandler(m_SelectionChanged);
            popup = Template.FindName(ElementPopup, this) as Popup;
            if (popup == null)
            {
                throw new Exception("TimePickerPopup TemplatePart \"ElementPopup\" missing.");
            }
            // Mouse-downs inside the popup are marked handled so they stop there instead of
            // bubbling further up the route.
            popup.MouseDown += new MouseButtonEventHandler((s, e) => { e.Handled = true; });
            popup.Closed += Popup_Closed;

            var myButton_Close = Template.FindName(ElementButton_Close, this) as Button;
            if (myButton_Close != null)
            {
                myButton_Close.Click += new RoutedEventHandler(btnClosePopup_Click);
            }
            var myButton_GoToNow = Template.FindName(ElementButton_GoToNow, this) as Button;
            if (myButton_GoToNow != null)
            {
                myButton_GoToNow.Click += new RoutedEventHandler(btn_GotToNow_Click);
            }

            var myButton_InCreaseHours = Template.FindName(ElementButton_InCreaseHours, this) as Button;
            if (myButton_InCreaseHours != null)
            {
                myButton_InCreaseHours.Click += new RoutedEventHandler(Btn_HoursPlus_Click);
            }
            var myButton_DeCreaseHours = Template.FindName(ElementButton_DeCreaseHours, this) as Button;
            if (myButton_DeCreaseHours != null)
            {
                myButton_DeCreaseHours.Click += new RoutedEventHandler(Btn_HoursMinus_Click);
            }

            var myButton_InCreaseMinutes = Template.FindName(ElementButton_InCreaseMinutes, this) as Button;
            if (myButton_InCreaseMinutes != null)
            {
                myButton_InCreaseMinutes.Click += new RoutedEventHandler(Btn_MinutesPlus_Click);
            }
            var myButton_DeCreaseMinutes = Template.FindName(ElementButton_DeCreaseMinutes, this) as Button;
            if (myButton_DeCreaseMinutes != null)
            {
                myButton_DeCreaseMinutes.Click += new RoutedEventHandler(Btn_MinutesMinus_Click);
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            LastClose = DateTime.Now;
        }

        /// <summary>
        /// Builds a fresh list "00" to "23" on every read; these strings match the "HH" format so
        /// SetItem can find an hour by plain string equality.
        /// </summary>
        public static List<string> HourValidValues
        {
            get
            {
                var retVal = new List<string>();
                for (int i = 0; i <= 23; i++)
                {
                    retVal.Add(i.ToString().PadLeft(2, '0'));
                }
                return retVal;
            }
        }
        /// <summary>
        /// Same as HourValidValues but "00" to "59", matching the "mm" format.
        /// </summary>
        public static List<string> MinuteValidValues
        {
            get
            {
                var retVal = new List<string>();
                for (int i = 0; i <= 59; i++)
                {
                    retVal.Add(i.ToString().PadLeft(2, '0'));
                }
                return retVal;
            }
        }

        public delegate void SelectionChangeDelegate(object sender);
        /// <summary>
        /// Raised after every SelectedDate assignment, including the ones a list selection or a
        /// step button causes, with the popup as sender.
        /// </summary>
        public event SelectionChangeDelegate SelectionChangeEvent;


        public DateTime SelectedDate
        {
            get
            {
                return TimeValue;
            }
            // TimeValue is stored before the lists are synced, because selecting a list item
            // re-enters the setter through h_SelectionChanged or m_SelectionChanged, and those
            // handlers read the new value back.
            set
            {
                TimeValue = value;
                SetItem(listBox_Hours, String.Format("{0:HH}", value));
                SetItem(listBox_Minutes, String.Format("{0:mm}", value));
                if (SelectionChangeEvent != null)
                    SelectionChangeEvent(this);
            }
        }

        /// <summary>
        /// Returns false when the box is missing or already shows Caption, and that early exit ends
        /// the re-entry loop through the selection handlers; otherwise it selects the first equal
        /// string and returns true, even when none matched.
        /// </summary>
        private bool SetItem(ListBox Box, string Caption)
        {
            if (Box == null || (string)Box.SelectedItem == Caption) return false;
            foreach (string item in Box.Items)
            {
                if (item == Caption)
                {
                    Box.SelectedItem = item;
                    break;
                }
            }
            return true;
        }


        void h_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replaces only the hour and keeps date, minute and second; picking "07" at 2024-style
            // 13:45:10 gives 07:45:10 on the same day.
            SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, int.Parse((string)listBox_Hours.SelectedItem), SelectedDate.Minute, SelectedDate.Second);
        }

        void m_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, SelectedDate.Hour, int.Parse((string)listBox_Minutes.SelectedItem), SelectedDate.Second);
        }

        /// <summary>
        /// False while the popup is open or not templated, and for 500 ms after it closed, so a
        /// ToggleIsOpen arriving right after a close is ignored.
        /// </summary>
        public bool AllowReopen {
            get
            {
                if (popup == null || popup.IsOpen == true)
                    return false;

                // Closed at 12:00:00.300 and asked at 12:00:00.700 gives 400 ms, which is not over
                // the limit, so this yields false.
                return (!LastClose.HasValue || ((DateTime.Now - LastClose.Value) > new TimeSpan(0, 0, 0, 0, 500)));
            }
        }

        /// <summary>
        /// Despite the name this only opens the popup; the first owner passed becomes the placement
        /// target, and later owners are ignored.
        /// </summary>
        public void ToggleIsOpen(Control _Owner)
        {
            if (!AllowReopen)
                return;

            if (popup.PlacementTarget == null)
                popup.PlacementTarget = _Owner;
            popup.IsOpen = true;
        }

        private void btn_GotToNow_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Takes the full current date and time, seconds included, not only hour and minute.
            SelectedDate = DateTime.Now;
            popup.IsOpen = false;
        }

        private void btnClosePopup_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            popup.IsOpen = false;
        }

        /// <summary>
        /// The plus and minus buttons step the hour or the minute by one and wrap within it
        /// (23 + 1 gives 00, 00 - 1 gives 59); the date and the other part stay.
        /// </summary>
        private void StepTime(int Hours, int Minutes)
        {
            // Adding 24 or 60 before the modulo keeps the left side non-negative, since C# % keeps
            // the dividend's sign: hour 0 minus one gives (0 + 24 - 1) % 24 = 23.
            SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, (SelectedDate.Hour + 24 + Hours) % 24, (SelectedDate.Minute + 60 + Minutes) % 60, SelectedDate.Second);
        }

        /// <summary>
        /// Each step handler marks the click handled so it does not bubble out of the popup, then
        /// steps by one unit.
        /// </summary>
        private void Btn_HoursPlus_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            StepTime(1, 0);
        }

        private void Btn_HoursMinus_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            StepTime(-1, 0);
        }

        private void Btn_MinutesPlus_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            StepTime(0, 1);
        }

        private void Btn_MinutesMinus_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            StepTime(0, -1);
        }
    }
}
