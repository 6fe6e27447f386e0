/*
 * Presents the rows of a DataTable as a filterable list where only one item can be chosen.
 * BindData and UpdateData turn each row into a SelectionItem in Items and hook its
 * PropertyChanged. ApplyFilter then copies the matching subset into VisibleItems, which
 * OnApplyTemplate sets as the ItemsSource. The selection lives in selectedItem and follows each
 * item's IsChecked: Item_PropertyChanged updates it and raises PropertyChanged,
 * SelectionChangeEvent and the bubbling SelectedItemChanged routed event. The search bar template
 * part sends filter text back through searchBar_FilterChanged. OnApplyTemplate must have run
 * before UpdateData restores a selection, because that step scrolls itemsControl.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    [TemplatePart(Name = ElementSearchBar, Type = typeof(SelectionFilterBar))]
    [TemplatePart(Name = ElementItemsControl, Type = typeof(ItemsControl))]
    [TemplatePart(Name = ElementFilterActiveBorder, Type = typeof(Border))]
    [TemplatePart(Name = ElementFilterActiveBarButton, Type = typeof(Button))]
    public partial class SelectionSingleItemStylized : UserControl, INotifyPropertyChanged, ISelection
    {

        #region Properties
        #region Public
        /// <summary>
        /// Backed by a dependency property; the constructor assigns a new GUID string, so each
        /// instance gets its own group name value.
        /// </summary>
        public string RadioButtonGroupName
        {
            get { return (string)GetValue(RadioButtonGroupNameProperty); }
            set { SetValue(RadioButtonGroupNameProperty, value); }
        }
        /// <summary>
        /// Returns the full unfiltered list, not only the items the filter currently shows.
        /// </summary>
        public ObservableCollection<SelectionItem> CurrentItems
        {
            get { return Items; }
        }
        /// <summary>
        /// Raises PropertyChanged for Orientation on every set, including when the value is
        /// unchanged.
        /// </summary>
        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                }
                NotifyPropertyChanged("Orientation");
            }
        }
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsDropDown
        {
            get { return isDropDown; }
            set
            {
                if (isDropDown == value)
                {
                    return;
                }

                isDropDown = value;
                NotifyPropertyChanged("IsDropDown");
            }
        }
        public SelectionItem SelectedItem
        {
            get
            {
                // Reports null while the list is empty, even if selectedItem still refers to an
                // item.
                if (CurrentItems.Count > 0)
                {
                    return selectedItem;
                }

                return null;
            }
            set
            {
                // Re-setting the item that is already selected and checked does nothing; setting
                // that same item while it is unchecked falls through, so it gets checked again.
                if (selectedItem == value && value != null && value.IsChecked)
                {
                    return;
                }

                // Unchecking the old item fires Item_PropertyChanged, which clears selectedItem
                // and raises the selection events. Checking the new item fires it again, so one
                // assignment can raise two notifications.
                if (selectedItem != null)
                {
                    selectedItem.IsChecked = false;
                }

                selectedItem = value;
                if (value != null)
                {
                    // Checking the item also goes through Item_PropertyChanged, which stores it in
                    // selectedItem again and scrolls it into view.
                    value.IsChecked = true;
                }
            }
        }
        #endregion Public
        #region Private
        /// <summary>
        /// Filtered subset of Items, kept in the same relative order; this is the collection the
        /// ItemsControl displays.
        /// </summary>
        private readonly ObservableCollection<SelectionItem> VisibleItems = new ObservableCollection<SelectionItem>();
        /// <summary>
        /// Every bound item regardless of the filter; ApplyFilter walks this list.
        /// </summary>
        private readonly ObservableCollection<SelectionItem> Items = new ObservableCollection<SelectionItem>();
        private Orientation orientation = Orientation.Vertical;
        /// <summary>
        /// May also be null after the search bar reports empty text; ApplyFilter treats null and
        /// blank text the same way.
        /// </summary>
        private string filter = ""; //Filter is set to lowercase!
        #endregion Private
        #endregion Properties

        #region Constructor
        static SelectionSingleItemStylized()
        {
            // Makes the control look up a default style keyed by its own type rather than by
            // UserControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionSingleItemStylized), new FrameworkPropertyMetadata(typeof(SelectionSingleItemStylized)));
        }
        public SelectionSingleItemStylized()
        {
            InitializeComponent();
            Loaded += SingleSelection_Loaded;
            RadioButtonGroupName = Guid.NewGuid().ToString();
        }
        #endregion Constructor
        #region Events
        /// <summary>
        /// Brings an item that is selected at start into view once the control has loaded and
        /// itemsControl is available.
        /// </summary>
        private void SingleSelection_Loaded(object sender, RoutedEventArgs e)
        {
            if (SelectedItem != null)
            {
                itemsControl.ScrollIntoView(SelectedItem);
            }
        }
        private void filterActiveBarButton_Click(object sender, RoutedEventArgs e)
        {
            closeFilter();
        }
        private void filterActiveBorder_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            closeFilter();
        }
        #endregion Events
        #region Functions
        #region Overrides
        /// <summary>
        /// Each template part is fetched with as and then used without a check, so the template
        /// must supply all four named parts with matching types.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            searchBar = GetTemplateChild(ElementSearchBar) as SelectionFilterBar;
            filterActiveBorder = GetTemplateChild(ElementFilterActiveBorder) as Border;
            itemsControl = GetTemplateChild(ElementItemsControl) as ItemsControl;
            filterActiveBarButton = GetTemplateChild(ElementFilterActiveBarButton) as Button;

            searchBar.FilterChanged += searchBar_FilterChanged;
            searchBar.FilterModeChanged += searchBar_FilterModeChanged;
            filterActiveBorder.MouseUp += filterActiveBorder_MouseUp;
            filterActiveBarButton.Click += filterActiveBarButton_Click;

            // FindResource throws if no resource with this key is reachable from the control.
            itemsControl.ItemTemplate = FindResource("SelectionSingleItemTemplate") as DataTemplate;
            itemsControl.ItemsSource = VisibleItems; //Must be at end
        }
        #endregion Overrides
        #region Public
        /// <summary>
        /// Will bind a DataTable to the Items contained. Will not reset items already there
        /// </summary>
        /// <param name="Table">Table containing Items. A row will create one item in this list</param>
        /// <param name="TextColumnName">Table will render Item text with this columns data</param>
        /// <param name="HtmlColorColumnName">Table will render Item color with this columns data</param>
        public void BindData(DataTable Table, string TextColumnName, string HtmlColorColumnName = "")
        {
            // BindData appends to the existing items. Without a text column it adds nothing and
            // does not reapply the filter.
            if (string.IsNullOrEmpty(TextColumnName))
            {
                return;
            }

            // The color column is optional; when it is given, each row's value goes through
            // General.ConvertColorHtmlString.
            if (string.IsNullOrEmpty(HtmlColorColumnName))
            {
                foreach (DataRow r in Table.Rows)
                {
                    Items.Add(AddEvent(new SelectionItem()
                    {
                        Text = r[TextColumnName].ToString(),
                        Data = r
                    }));
                }
            }
            else
            {
                foreach (DataRow r in Table.Rows)
                {
                    Items.Add(AddEvent(new SelectionItem()
                    {
                        Text = r[TextColumnName].ToString(),
                        Data = r,
                        Color = General.ConvertColorHtmlString(r[HtmlColorColumnName].ToString())
                    }));
                }
            }

            // Reapplying the filter inserts the new items into VisibleItems if they match the
            // current search text.
            ApplyFilter();
        }
        /// <summary>
        /// Will reset list, then bind a DataTable.
        /// Will save Item selection and checked values.
        /// Will save text filter.
        /// Will save visible items (duplicates cancel each other out).
        /// </summary>
        /// <param name="Table">Table containing Items. A row will create one item in this list</param>
        /// <param name="TextColumnName">Table will render Item text with this columns data</param>
        /// <param name="HtmlColorColumnName">Table will render Item color with this columns data</param>
        public void UpdateData(DataTable Table, string TextColumnName, string HtmlColorColumnName = "")
        {
            //Check if prior item was selected.
            if (SelectedItem != null)
            {
                // The text is remembered rather than the item, because every SelectionItem is
                // recreated below.
                lastselectedtext = SelectedItem.Text;
            }
            else lastselectedtext = null;

            //Reset and Save values
            VisibleItems.Clear(); //Items are in Items, this way current visible items won't effect refiltering.
            Items.Clear();


            // With an empty text column name the control is left empty, and this return skips
            // OnSelectionChange, so the reset raises no selection event.
            if (string.IsNullOrEmpty(TextColumnName))
            {
                return; //Reset
            }

            //Rebind items
            if (string.IsNullOrEmpty(HtmlColorColumnName))
            {
                foreach (DataRow r in Table.Rows)
                {
                    Items.Add(AddEvent(new SelectionItem()
                    {
                        Text = r[TextColumnName].ToString(),
                        Data = r
                    }));
                }
            }
            else
            {
                foreach (DataRow r in Table.Rows)
                {
                    Items.Add(AddEvent(new SelectionItem()
                    {
                        Text = r[TextColumnName].ToString(),
                        Data = r,
                        Color = General.ConvertColorHtmlString(r[HtmlColorColumnName].ToString())
                    }));
                }
            }

            // Filtering runs before the restore, so the visible list already reflects the kept
            // filter text.
            ApplyFilter();
            if (SelectedItem != null) //Previous item was saved. Lets restore that state.
            {
                bool DoesPriorSelectionExistInItems = false;
                foreach (SelectionItem i in VisibleItems)
                {
                    if (i.Text.Equals(SelectedItem))
                    {
                        DoesPriorSelectionExistInItems = true;
                    }
                }

                if (!DoesPriorSelectionExistInItems)
                {
                    SelectedItem = null;
                }
            }


            // Restores the selection to the first item whose text matches the saved text; checking
            // it sets selectedItem through Item_PropertyChanged. Example: with saved text "Blue"
            // and rows "Red", "Blue", "Blue", only the first "Blue" is checked. The search covers
            // Items, not VisibleItems.
            foreach (SelectionItem i in Items)
            {
                if (i.Text.Equals(lastselectedtext))
                {
                    i.IsChecked = true;
                    // itemsControl is only assigned in OnApplyTemplate, so this step needs the
                    // template to have been applied.
                    itemsControl.ScrollIntoView(i);
                    break;
                }
            }

            // Raised once after the rebuild, even when no item was restored.
            OnSelectionChange();
        }
        /// <summary>
        /// A CustomFilter handler, when one is attached, fully replaces the built-in substring
        /// test. It receives the current lowercased filter text along with each item.
        /// </summary>
        public void ApplyFilter()
        {
            foreach (SelectionItem i in Items)
            {
                if (CustomFilter != null)
                {
                    if (CustomFilter(this, new CustomFilterEventArgs(filter, i)) == CustomFilterResult.DisplayItem)
                    {
                        AddVisibleItem(i);
                    }
                    else
                    {
                        DropVisibleItem(i);
                    }

                    // Any item left hidden is unchecked. If it was the selected item,
                    // Item_PropertyChanged clears the selection and raises the selection events.
                    if (!VisibleItems.Contains(i))
                    {
                        i.IsChecked = false; //Remove visual selection.
                    }
                }
                else
                {
                    // The built-in test is a case-insensitive substring match: filter "ap" shows
                    // "Apple" and "Grape" but hides "Pear". A whitespace-only filter shows
                    // everything.
                    if (string.IsNullOrWhiteSpace(filter) || i.Text.ToLower().Contains(filter))
                    {
                        AddVisibleItem(i);
                    }
                    else
                    {
                        DropVisibleItem(i);
                    }

                    if (!VisibleItems.Contains(i))
                    {
                        i.IsChecked = false;  //Remove visual selection.
                    }
                }
            }
        }
        /// <summary>
        /// Notifies plain delegate subscribers first, then raises the routed SelectedItemChanged
        /// event.
        /// </summary>
        public void OnSelectionChange()
        {
            if (SelectionChangeEvent != null)
            {
                SelectionChangeEvent(this);
            }

            OnSelectedItemChanged();
        }
        #endregion Public
        #region Private
        /// <summary>
        /// Raised on this control, so it bubbles up through its ancestors.
        /// </summary>
        private void OnSelectedItemChanged()
        {
            RoutedEventArgs args = new RoutedEventArgs(SelectedItemChangedEvent);
            RaiseEvent(args);
        }
        /// <summary>
        /// Shows the filter-active border only while the search bar is in Active mode.
        /// </summary>
        private void searchBar_FilterModeChanged(object sender)
        {
            if (searchBar.FilterMode == SelectionFilterBar.FilterModeTypes.Active)
            {
                filterActiveBorder.Visibility = Visibility.Visible;
            }
            else
            {
                filterActiveBorder.Visibility = Visibility.Collapsed;
            }
        }
        private void searchBar_FilterChanged(string Filter)
        {
            // Null or empty text passes through unchanged; any other text is lowercased so it can
            // be compared with Text.ToLower() in ApplyFilter.
            filter = string.IsNullOrEmpty(Filter) ? Filter : Filter.ToLower();
            ApplyFilter();
        }
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Inserts Item right after the last earlier item of Items that is already visible, keeping
        /// VisibleItems in Items order. Example: Items A,B,C,D with A and C visible. Adding D finds
        /// C at visible index 1 and inserts at 2. Adding B finds A at 0 and inserts at 1. With no
        /// earlier visible item, InsertLocation stays -1 and the item goes to index 0.
        /// </summary>
        private void AddVisibleItem(SelectionItem Item)
        {
            if (VisibleItems.Contains(Item))
            {
                return;
            }

            int InsertLocation = -1;
            for (int i = 0; i < Items.IndexOf(Item); i++)
            {
                if (VisibleItems.Contains(Items[i]))
                {
                    InsertLocation = VisibleItems.IndexOf(Items[i]);
                }
            }

            VisibleItems.Insert(InsertLocation + 1, Item);
        }
        private void DropVisibleItem(SelectionItem Item)
        {
            if (VisibleItems.Contains(Item))
            {
                VisibleItems.Remove(Item);
            }
        }
        /// <summary>
        /// Every item created by the bind methods passes through here, so its IsChecked changes
        /// reach Item_PropertyChanged.
        /// </summary>
        private SelectionItem AddEvent(SelectionItem Input)
        {
            Input.PropertyChanged += Item_PropertyChanged;
            return Input;
        }
        /// <summary>
        /// Checking an item makes it selectedItem. Unchecking an item clears selectedItem only if
        /// that item was the selected one, so unchecking another item leaves the selection alone.
        /// In both cases PropertyChanged for SelectedItem and the selection events are raised.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is SelectionItem && e.PropertyName == "IsChecked")
            {
                SelectionItem Item = (SelectionItem)sender;
                if (Item.IsChecked)
                {
                    selectedItem = Item;
                    if (itemsControl != null)
                    {
                        itemsControl.ScrollIntoView(Item);
                    }
                }
                else
                {
                    if (selectedItem == Item)
                    {
                        selectedItem = null;
                    }
                }

                NotifyPropertyChanged("SelectedItem");
                OnSelectionChange();
            }
        }
        /// <summary>
        /// Checks and focuses the radio button that the right mouse button was released over, so a
        /// right click checks it just as a left click would.
        /// </summary>
        private void RightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RadioButton Box = (RadioButton)sender;
            if (Box == null)
            {
                return;
            }

            Box.IsChecked = true;
            Box.Focus();
        }
        /// <summary>
        /// Hides the border here as well, whether or not setting FilterMode makes the search bar
        /// raise FilterModeChanged.
        /// </summary>
        private void closeFilter()
        {
            searchBar.FilterMode = SelectionFilterBar.FilterModeTypes.Inactive;
            filterActiveBorder.Visibility = Visibility.Collapsed;
        }
        #endregion Private
        #endregion Functions

        #region Events
        /// <summary>
        /// Routed wrapper over SelectedItemChangedEvent, so handlers can be attached on this
        /// control or on its ancestors.
        /// </summary>
        public event RoutedEventHandler SelectedItemChanged
        {
            add
            {
                AddHandler(SelectedItemChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedItemChangedEvent, value);
            }
        }
        //PROPERTY CHANGED
        public event PropertyChangedEventHandler PropertyChanged;
        //SELECTION CHANGED
        public event SelectionChangeDelegate SelectionChangeEvent;
        //FILTER
        public event CustomFilterEventHandler CustomFilter;
        /// <summary>
        /// Returning DisplayItem shows the item; any other result hides it.
        /// </summary>
        public delegate CustomFilterResult CustomFilterEventHandler(object sender, CustomFilterEventArgs e);
        public class CustomFilterEventArgs
        {
            public CustomFilterEventArgs(string _FilterString, SelectionItem _CurrentItem)
            {
                Filter = _FilterString;
                CurrentItem = _CurrentItem;
            }

            /// <summary>
            /// Setters are internal, so handlers outside this assembly can read the arguments but
            /// not change them.
            /// </summary>
            public string Filter { get; internal set; }
            public SelectionItem CurrentItem { get; internal set; }
        }
        public enum CustomFilterResult
        {
            DisplayItem,
            IgnoreItem
        }
        #endregion Events

        #region Nested Classes
        public delegate void SelectionChangeDelegate(object sender); //a SelectionItem has changed
        #endregion

        #region Attributes
        /// <summary>
        /// OnApplyTemplate looks up the template parts by these names.
        /// </summary>
        private const string ElementSearchBar = "PART_Searchbar";
        private const string ElementItemsControl = "PART_ItemsControl";
        private const string ElementFilterActiveBorder = "PART_FilterActiveBar";
        private const string ElementFilterActiveBarButton = "PART_FilterActiveBarButton";

        public static readonly DependencyProperty RadioButtonGroupNameProperty =
            DependencyProperty.Register("RadioButtonGroupName", typeof(string), typeof(SelectionSingleItemStylized), new PropertyMetadata(string.Empty));

        public static readonly RoutedEvent SelectedItemChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(SelectionSingleItemStylized));

        private string lastselectedtext;
        /// <summary>
        /// Item_PropertyChanged writes this backing field directly and bypasses the SelectedItem
        /// setter, so IsChecked is not toggled again.
        /// </summary>
        private SelectionItem selectedItem;

        private bool isDropDown;
        private Border filterActiveBorder;
        private ItemsControl itemsControl;
        private SelectionFilterBar searchBar;
        private Button filterActiveBarButton;
        #endregion Attributes
    }
}
