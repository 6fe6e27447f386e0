/*
 * A user control that combines a DatePicker and a TimePicker from its template into one nullable
 * DateTime, SelectedDate. Picking a day keeps the current hour and minute, and picking a time
 * keeps the current day. A SelectedDate change is pushed into both pickers, refreshes the
 * read-only SelectedDateString and SelectedTimeString, and raises SelectedDateChanged. The
 * constructor calls ApplyTemplate so that OnApplyTemplate finds both parts before Loaded
 * subscribes to them. Unloaded removes those subscriptions.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TaldaRio.WPF.UI
{
    [TemplatePart(Name = ElementDatePicker, Type = typeof (System.Windows.Controls.DatePicker))]
    [TemplatePart(Name = ElementTimePicker, Type = typeof (TimePicker))]
    public partial class DateTimePicker : UserControl
    {
        /// <summary>
        /// The handler receives only the sender; the new value is read from SelectedDate.
        /// </summary>
        public delegate void OnSelectedDateChangedEventHandler(object sender);

        //Constant names for elements in the template
        private const string ElementDatePicker = "PART_DatePicker";
        /// <summary>
        /// The template must contain both named parts, because Loaded subscribes to them without a
        /// null check.
        /// </summary>
        private const string ElementTimePicker = "PART_TimePicker";

        /// <summary>
        /// Null means no date is chosen; the property binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate",
                                                                                                     typeof (DateTime?),
                                                                                                     typeof (DateTimePicker),
                                                                                                     new FrameworkPropertyMetadata
                                                                                                         (null,
                                                                                                          FrameworkPropertyMetadataOptions
                                                                                                              .BindsTwoWayByDefault));

        /// <summary>
        /// Read-only to bindings; only code that holds this key can set the value, as the internal
        /// setter below does.
        /// </summary>
        public static readonly DependencyPropertyKey SelectedTimeStringPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedTimeString", typeof (string), typeof (DateTimePicker),
                                                new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// The public identifier used by GetValue for the read-only property.
        /// </summary>
        private static DependencyProperty SelectedTimeStringProperty = SelectedTimeStringPropertyKey.DependencyProperty;


        public static readonly DependencyPropertyKey SelectedDateStringPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedDateString", typeof (string), typeof (DateTimePicker),
                                                new FrameworkPropertyMetadata(string.Empty));

        private static DependencyProperty SelectedDateStringProperty = SelectedDateStringPropertyKey.DependencyProperty;

        /// <summary>
        /// Makes the control use the default style keyed to DateTimePicker instead of the style of
        /// UserControl.
        /// </summary>
        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (DateTimePicker),
                                                     new FrameworkPropertyMetadata(typeof (DateTimePicker)));
        }

        private DatePicker dp;
        private TimePicker tp;
        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        public DateTime? SelectedDate
        {
            get { return (DateTime?) GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        /// SelectedTimeString describes, in a format, what is currently selected in the TimePicker
        /// </summary>
        public string SelectedTimeString
        {
            get { return (string) GetValue(SelectedTimeStringProperty); }
            internal set { SetValue(SelectedTimeStringPropertyKey, value); }
        }

        /// <summary>
        /// SelectedDateString describes, in a format, what is currently selected in the DatePicker
        /// </summary>
        public string SelectedDateString
        {
            get { return (string) GetValue(SelectedDateStringProperty); }
            internal set { SetValue(SelectedDateStringPropertyKey, value); }
        }

        public event OnSelectedDateChangedEventHandler SelectedDateChanged;

        /// <summary>
        /// Constructor
        /// PropertyChangedCallback will be Registered on SelectedDateProperty (Use of PropertyDescriptor)
        /// </summary>
        public DateTimePicker()
        {
            InitializeComponent();
            this.Loaded += DateTimePicker_Loaded;
            this.Unloaded += DateTimePicker_Unloaded;
            // Forces the template to apply now, so that dp and tp are assigned before Loaded uses
            // them.
            this.ApplyTemplate();
        }

        /// <summary>
        /// On Template apply of the user control
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-casts yield null if a part is missing or has another type.
            tp = Template.FindName(ElementTimePicker, this) as TimePicker;
            dp = Template.FindName(ElementDatePicker, this) as DatePicker;
        }

        /// <summary>
        /// Use of PropertyChanged Callback: Change Values if property changes
        /// </summary>
        DependencyPropertyDescriptor dpd;
        /// <summary>
        /// The last value handled by SelectedDateHasChanged; a repeat of it is skipped, which also
        /// stops the picker updates below from echoing back.
        /// </summary>
        private DateTime? LastSelectedDate;
        /// <summary>
        /// Subscribes to SelectedDate changes and to both pickers, then runs one initial sync.
        /// </summary>
        void DateTimePicker_Loaded(object sender, RoutedEventArgs e)
        {
            dpd = DependencyPropertyDescriptor.FromProperty(SelectedDateProperty, typeof (DateTimePicker));
            dpd.AddValueChanged(this, SelectedDateHasChanged);
            tp.PropertyChanged += tp_PropertyChanged;
            dp.SelectedDateChanged += dp_SelectedDateChanged;


            // If SelectedDate is still null here, it equals LastSelectedDate (also null), so this
            // call returns early and the pickers and strings keep their defaults.
            SelectedDateHasChanged(sender, e);
        }

        private void DateTimePicker_Unloaded(object sender, RoutedEventArgs e)
        {
            if (tp != null)
                tp.PropertyChanged -= tp_PropertyChanged;
            if (dp != null)
                dp.SelectedDateChanged -= dp_SelectedDateChanged;
            if (dpd != null)
                dpd.RemoveValueChanged(this, SelectedDateHasChanged);
        }


        private void SelectedDateHasChanged(object sender, EventArgs arg)
        {
            // Nullable comparison: two nulls are equal, and two values are equal only when both
            // are non-null and equal.
            if (SelectedDate == LastSelectedDate)
                return;
            // Writes only when the value differs, to avoid raising dp_SelectedDateChanged without
            // need.
            if (dp.SelectedDate != SelectedDate)
                dp.SelectedDate = SelectedDate;

            // Null maps to DateTime.MinValue, the value that tp_PropertyChanged treats as no time
            // chosen.
            DateTime selDate = SelectedDate.HasValue ? SelectedDate.Value : DateTime.MinValue;
            if (tp.SelectedDate != selDate)
                tp.SelectedDate = selDate;

            // Both strings are empty when no date is set; otherwise the time is shown as 24-hour
            // HH:mm and the date as dd.MM.yyyy.
            SelectedTimeString = SelectedDate.HasValue ? SelectedDate.Value.ToString("HH:mm") : string.Empty;
            SelectedDateString = SelectedDate.HasValue ? SelectedDate.Value.ToString("dd.MM.yyyy") : string.Empty;

            // Recorded before the event is raised, so a handler that sets the same value again
            // returns early.
            LastSelectedDate = SelectedDate;
            if (SelectedDateChanged != null)
                SelectedDateChanged(this);
        }

        private void tp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // MinValue from the time picker means no time is chosen and is ignored.
            if (tp.SelectedDate == DateTime.MinValue)
                return;
            // With no date yet, the day comes from MinValue; for example, choosing 14:30 with
            // SelectedDate null gives 0001-01-01 14:30:00. Seconds are kept from the current
            // value.
            DateTime referenceDate = !SelectedDate.HasValue ? DateTime.MinValue : SelectedDate.Value;
            SelectedDate = new DateTime(referenceDate.Year, referenceDate.Month, referenceDate.Day,
                                        tp.SelectedDate.Hour, tp.SelectedDate.Minute, referenceDate.Second);
        }

        private void dp_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the date picker leaves SelectedDate unchanged.
            if (!dp.SelectedDate.HasValue)
                return;
            // Takes the day from the picker and keeps the hour and minute of the current
            // SelectedDate (0:00 if it is null); for example, 08:15 on one day followed by picking
            // another day gives that day at 08:15.
            SelectedDate = new DateTime(dp.SelectedDate.Value.Year, dp.SelectedDate.Value.Month, dp.SelectedDate.Value.Day,
                                        SelectedDate.HasValue ? SelectedDate.Value.Hour : 0, SelectedDate.HasValue ? SelectedDate.Value.Minute : 0, dp.SelectedDate.Value.Second);
        }
    }
}
