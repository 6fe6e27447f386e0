/*
 * Provides a search bar that turns a text filter on and off and reports it to listeners.
 * OnApplyTemplate finds the template's search box and images and hooks TextChanged. Typing sets
 * FilterMode, and the FilterMode setter runs ApplyFilterMode. That method raises FilterChanged,
 * with the text while active or null while inactive, then raises FilterModeChanged. IsFilterActive
 * mirrors the mode as a bindable property, and nothing happens until the search box has been
 * found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Interaction logic for SelectionFilterBar.xaml
    /// </summary>
    [TemplatePart(Name = ElementTextBoxSearch, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementImageFilterActive, Type = typeof(System.Windows.Controls.Image))]
    [TemplatePart(Name = ElementImageFilterInactive, Type = typeof(System.Windows.Controls.Image))]
    public partial class SelectionFilterBar : UserControl
    {
        private const string ElementTextBoxSearch = "PART_TextBoxSearch";
        private const string ElementImageFilterActive = "PART_ImageFilterActive";
        private const string ElementImageFilterInactive = "PART_ImageFilterInactive";

        private Image FilterActive = null;
        private Image FilterInactive = null;
        private TextBox SearchTextBox = null;
        /// <summary>
        /// Starts as Active because that is the enum's first member, which is why the Loaded
        /// handler's switch to Inactive counts as a real change.
        /// </summary>
        private FilterModeTypes filterMode;

        /// <summary>
        /// Only the FilterMode setter writes this property; setting it from outside does not change
        /// the filter mode.
        /// </summary>
        public static readonly DependencyProperty IsFilterActiveProperty = DependencyProperty.Register("IsFilterActive", typeof(bool), typeof(SelectionFilterBar));
        public bool IsFilterActive
        {
            get
            {
                return (bool)GetValue(IsFilterActiveProperty);
            }
            set
            {
                SetValue(IsFilterActiveProperty, value);
            }
        }

        static SelectionFilterBar()
        {
            // Makes the theme style keyed on this type supply the template that holds the PART_
            // elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionFilterBar), new System.Windows.FrameworkPropertyMetadata(typeof(SelectionFilterBar)));
        }

        public SelectionFilterBar()
        {
            InitializeComponent();
            this.Loaded += SelectionFilterBar_Loaded;
        }

        void SelectionFilterBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Because the mode started as Active, this assignment clears the text, raises
            // FilterChanged(null) and FilterModeChanged, and sets IsFilterActive to false.
            this.FilterMode = FilterModeTypes.Inactive;
            ApplyFilterMode();
            // Detached after the first run, so a later Loaded event does not clear an entered
            // filter.
            this.Loaded -= SelectionFilterBar_Loaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.FilterActive = this.GetTemplateChild(ElementImageFilterActive) as Image;
            this.FilterInactive = this.GetTemplateChild(ElementImageFilterInactive) as Image;
            // Each part is looked up by name with a cast that yields null on mismatch; the search
            // box is used on the next line without a null check.
            this.SearchTextBox = this.GetTemplateChild(ElementTextBoxSearch) as TextBox;

            this.SearchTextBox.TextChanged += SearchTextBox_TextChanged;
        }

        void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-empty text requests Active, but the setter refuses it for whitespace-only
            // text such as "  ", so the mode stays as it was.
            this.FilterMode = SearchTextBox.Text.Length > 0 ? FilterModeTypes.Active : FilterModeTypes.Inactive;
            ApplyFilterMode();
        }


        public void OnFilterModeChanged()
        {
            if (FilterModeChanged != null)
            {
                FilterModeChanged(this);
            }
        }


        public delegate void FilterModeChangeDelegate(object sender);

        /// <summary>
        /// Receives the search text, or null when the filter is removed.
        /// </summary>
        public delegate void FilterEventHandler(String Filter);

        public event FilterModeChangeDelegate FilterModeChanged;

        public enum FilterModeTypes
        {
            Active,
            Inactive
        }

        public FilterModeTypes FilterMode
        {
            get
            {
                return filterMode;
            }
            set
            {

                if (filterMode == value)
                    return;

                // A blank box can never become an active filter, whatever the caller asks for.
                if (SearchTextBox != null && string.IsNullOrWhiteSpace(SearchTextBox.Text) && value == FilterModeTypes.Active)
                    return;

                filterMode = value;

                ApplyFilterMode();

                // Updated only after the filter events have been raised.
                IsFilterActive = filterMode == FilterModeTypes.Active;
            }
        }

        private void ApplyFilterMode()
        {
            if (SearchTextBox == null)
                return;

            switch (filterMode)
            {
                case FilterModeTypes.Active:
                DoFilter();
                OnFilterModeChanged();
                break;
                case FilterModeTypes.Inactive:
                // When the box held text, clearing it raises TextChanged. The handler then asks
                // for Inactive again, and the setter returns early because the mode is unchanged.
                SearchTextBox.Text = string.Empty;
                UnDoFilter();
                OnFilterModeChanged();
                break;
            }
        }

        public event FilterEventHandler FilterChanged;

        private void DoFilter()
        {
            if (FilterChanged != null)
            {
                // Passes the current text of the box, not a stored copy.
                FilterChanged(SearchTextBox.Text);
            }
        }

        private void UnDoFilter()
        {
            if (FilterChanged != null)
            {
                // Null tells listeners to remove the filter.
                FilterChanged(null);
            }
        }
    }
}
