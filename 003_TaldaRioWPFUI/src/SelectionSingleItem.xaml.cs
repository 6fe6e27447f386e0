/*
 * A WPF user control that shows a filterable list of SelectionItem entries built from DataTable
 * rows and tracks one selected item. BindData or UpdateData turns rows into items and hooks each
 * item's PropertyChanged to Item_PropertyChanged. That handler keeps selectedItem current and
 * raises SelectionChangeEvent through OnSelectionChange. ApplyFilter copies the matching subset of
 * Items into VisibleItems, which the items control displays once the control has loaded, and
 * unchecks any item it hides. The filter bar supplies the filter text and shows or hides the
 * filter banner. An optional All button stands for "no item selected" and is kept in step with the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Interaktionslogik für SelectionSingleItem.xaml
    /// </summary>
    public partial class SelectionSingleItem : UserControl, INotifyPropertyChanged, ISelection
    {
        #region BudgetBarVisibility Dependency

        /// <summary>
        /// Registered with a default of Collapsed, so the value stays Collapsed until a host or
        /// binding sets it.
        /// </summary>
        public static DependencyProperty BudgetBarVisibilityProperty =
            DependencyProperty.Register("BudgetBarVisibility",
            typeof(Visibility), typeof(SelectionSingleItem), new FrameworkPropertyMetadata(Visibility.Collapsed));
        public Visibility BudgetBarVisibility
        {
            get { return (Visibility)GetValue(BudgetBarVisibilityProperty); }
            set { SetValue(BudgetBarVisibilityProperty, value); }
        }

        #endregion
        #region RadioButtonGroupName Dependency
        /// <summary>
        /// Defaults to an empty string, but the constructor replaces it with a new GUID for every
        /// instance.
        /// </summary>
        public static readonly DependencyProperty RadioButtonGroupNameProperty = DependencyProperty.Register
        (
            "RadioButtonGroupName",
            typeof(string),
            typeof(SelectionSingleItem),
            new PropertyMetadata(string.Empty)
        );
        public virtual string RadioButtonGroupName
        {
            get { return (string)GetValue(RadioButtonGroupNameProperty); }
            set { SetValue(RadioButtonGroupNameProperty, value); }
        }

        #endregion

        #region properties

        /// <summary>
        /// selected item
        /// </summary>
        SelectionItem selectedItem;

        /// <summary>
        /// is there a all button to unselect every item?
        /// </summary>
        bool isAllButtonEnabled;

        /// <summary>
        /// The setter changes BtnAll's visibility before it stores the flag. Hidden keeps the
        /// button's layout space. OnSelectionChange and BtnAll_Checked both read the flag, so a
        /// hidden All button is neither updated nor acted on.
        /// </summary>
        public bool IsAllButtonEnabled
        {
            get { return isAllButtonEnabled; }
            set
            {
                if (value == true)
                    BtnAll.Visibility = Visibility.Visible;
                else
                    BtnAll.Visibility = Visibility.Hidden;

                isAllButtonEnabled = value;
            }
        }

        /// <summary>
        /// all visible items
        /// </summary>
        private ObservableCollection<SelectionItem> VisibleItems = new ObservableCollection<SelectionItem>();

        /// <summary>
        /// All unfiltered items
        /// </summary>
        private ObservableCollection<SelectionItem> Items = new ObservableCollection<SelectionItem>();

        /// <summary>
        /// public, readonly list off all unfiltered items
        /// </summary>
        public ObservableCollection<SelectionItem> CurrentItems { get { return Items; } }

        /// <summary>
        /// used for restoring last selected item when updating data
        /// </summary>
        string lastselectedtext;

        /// <summary>
        /// allignment orientation
        /// </summary>
        Orientation orientation = Orientation.Vertical;


        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets allignment orientation
        /// </summary>
        public virtual Orientation Orientation
        {
            get
            {
                return orientation;
            }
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
        /// Selected item
        /// </summary>
        public virtual SelectionItem SelectedItem
        {
            get
            {
                // Returns null whenever Items is empty, even if selectedItem still holds a
                // reference. This is the case right after UpdateData has cleared the lists.
                if (CurrentItems.Count <= 0) return null;
                return selectedItem;
            }
            set
            {
                // Only stores the reference. It neither checks or unchecks any item nor raises
                // PropertyChanged or SelectionChangeEvent, so the UI is not updated by assigning
                // it.
                selectedItem = value;
            }

        }

        /// <summary>
        /// Holds the filter text in lowercase, as set by searchBar_FilterChanged. Null, empty or
        /// whitespace means every item is shown.
        /// </summary>
        string filter = "";

        #region Filter

        /// <summary>
        /// Set delegate for filtering items. Next time ApplyFilter() is called, this function will is called
        /// </summary>
        public event CustomFilterEventHandler CustomFilter;

        /// <summary>
        /// Delegate deciding whether an item is displayed
        /// </summary>
        public delegate CustomFilterResult CustomFilterEventHandler(object sender, CustomFilterEventArgs e);

        /// <summary>
        /// Custom Filter return states
        /// </summary>
        public enum CustomFilterResult { DisplayItem, IgnoreItem }

        /// <summary>
        /// Custom Filter Event Arguments
        /// </summary>
        public class CustomFilterEventArgs
        {
            public CustomFilterEventArgs(string _FilterString, SelectionItem _CurrentItem)
            {
                Filter = _FilterString;
                CurrentItem = _CurrentItem;
            }

            public string Filter { get; internal set; }

            public SelectionItem CurrentItem { get; internal set; }
        }

        /// <summary>
        /// Perform Custom filtering
        /// </summary>
        public void ApplyFilter()
        {
            // Walks Items in their original order. Each item is either added to or removed from
            // VisibleItems, so repeated calls with the same filter leave the visible list
            // unchanged.
            foreach (var item in Items)
            {
                if (CustomFilter != null)
                {
                    // When a CustomFilter handler is attached, its result alone decides visibility
                    // and the built-in text match is skipped for that item. The handler receives
                    // the current lowercase filter string.
                    if (CustomFilter(this, new CustomFilterEventArgs(filter, item)) == CustomFilterResult.DisplayItem)
                    {
                        AddVisibleItem(item);
                    }
                    else { DropVisibleItem(item); }

                    // A hidden item is unchecked so the selection never rests on an entry the user
                    // cannot see. The uncheck goes through Item_PropertyChanged, which clears
                    // selectedItem and raises SelectionChangeEvent.
                    if (!VisibleItems.Contains(item)) item.IsChecked = false;
                    continue;
                }

                // The match is case-insensitive because both sides are lowercase. For example,
                // filter "ber" matches the item text "Berlin".
                if (string.IsNullOrWhiteSpace(filter) || item.Text.ToLower().Contains(filter))
                {
                    AddVisibleItem(item);

                }
                else
                {
                    DropVisibleItem(item);
                }
                if (!VisibleItems.Contains(item)) item.IsChecked = false;
            }

        }

        private void AddVisibleItem(SelectionItem Item)
        {
            if (VisibleItems.Contains(Item))
                return;
            int j = -1;
            // Finds the position in VisibleItems of the last visible item that comes before Item
            // in Items, and inserts right after it. Example: Items A,B,C,D and visible A,D. Adding
            // C scans A and B, so j becomes 0 (A), and C is inserted at 1, giving A,C,D.
            for (int i = 0; i < Items.IndexOf(Item); i++)
            {
                if (VisibleItems.Contains(Items[i]))
                    j = VisibleItems.IndexOf(Items[i]);
            }
            VisibleItems.Insert(j + 1, Item);
        }

        private void DropVisibleItem(SelectionItem Item)
        {
            if (VisibleItems.Contains(Item))
                VisibleItems.Remove(Item);
        }

        #endregion

        public SelectionSingleItem()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SingleSelection_Loaded);
            searchBar.FilterChanged += new SelectionFilterBar.FilterEventHandler(searchBar_FilterChanged);
            // A fresh GUID per instance gives each control its own radio button group. Checking an
            // item in one control then cannot uncheck items in another control on the same window.
            this.RadioButtonGroupName = Guid.NewGuid().ToString();
            searchBar.FilterModeChanged += new SelectionFilterBar.FilterModeChangeDelegate(searchBar_FilterModeChanged);

        }

        private void searchBar_FilterModeChanged(object sender)
        {
            // The Filter banner is shown while the bar is Active and hidden in any other mode.
            if (searchBar.FilterMode == SelectionFilterBar.FilterModeTypes.Active)
                FilterText.Visibility = Visibility.Visible;
            else
                FilterText.Visibility = Visibility.Hidden;
        }

        void searchBar_FilterChanged(string Filter)
        {
            // Null or empty text is passed through unchanged, and ApplyFilter treats it as "show
            // everything".
            filter = string.IsNullOrEmpty(Filter) ? Filter : Filter.ToLower();
            ApplyFilter();
        }


        #region implement INotifyPropertyChanged

        /// <summary>
        /// Notify a changed property
        /// </summary>
        /// <param name="info">property name.</param>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion




        /// <summary>
        /// Add Propery Changed Event to each Item
        /// </summary>
        /// <param name="Input"></param>
        private SelectionItem AddEvent(SelectionItem Input)
        {
            Input.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            return Input;
        }

        /// <summary>
        /// Handel single selection checked status
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Property Changed EventArgs.</param>
        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes matter. Other property notifications from items are ignored.
            if (!(sender is SelectionItem) || e.PropertyName != "IsChecked") return;
            SelectionItem data = (SelectionItem)sender;
            // A newly checked item becomes the selection. An unchecked item clears the selection
            // only if it is the current one. So whether a radio group unchecks the old item before
            // or after checking the new one, selectedItem ends up on the new item.
            if (data.IsChecked)
                selectedItem = data;
            else if (selectedItem == data)
                selectedItem = null;
            NotifyPropertyChanged("SelectedItem");

            OnSelectionChange();
        }
        /// <summary>
        /// Update all DataBound items
        /// </summary>
        /// <param name="Table">Datatable</param>
        /// <param name="TextColumnName">Column specifying the name/text of each item</param>
        /// <param name="HtmlColorColumnName">Column specifing the color</param>
        public void UpdateData(DataTable Table, string TextColumnName, string HtmlColorColumnName = "")
        {
            // fetch last selection

            if (SelectedItem != null)
                lastselectedtext = SelectedItem.Text;
            else lastselectedtext = null;

            // Both lists are emptied before the rebuild. The previous selection survives only as
            // its text in lastselectedtext.
            VisibleItems.Clear();
            Items.Clear();

            // Without a text column the control stays empty. No selection is restored and no
            // SelectionChangeEvent is raised.
            if (string.IsNullOrEmpty(TextColumnName)) return;

            // Each row becomes one item with the row itself as Data and the text column's value as
            // Text. The color column, when given, is converted from its string value.
            if (string.IsNullOrEmpty(HtmlColorColumnName))
                foreach (DataRow item in Table.Rows)
                    Items.Add(AddEvent(new SelectionItem() { Text = item[TextColumnName].ToString(), Data = item }));
            else
                foreach (DataRow item in Table.Rows)
                    Items.Add(AddEvent(new SelectionItem()
                    {
                        Text = item[TextColumnName].ToString(),
                        Data = item,
                        Color = General.ConvertColorHtmlString(item[HtmlColorColumnName].ToString())
                    }));

            // Filtering runs before the selection is restored, so the current filter applies to
            // the new rows at once.
            ApplyFilter();


            // check if last item still exits, if not clear selection
            if (SelectedItem != null)
            {
                bool flag = false;
                foreach (SelectionItem item in VisibleItems)
                {
                    if (item.Text.Equals(SelectedItem)) flag = true;

                }
                if (flag == false) SelectedItem = null;
            }

            // restore selection
            if (lastselectedtext == null)
                SelectedItem = null;
            else
                foreach (SelectionItem item in Items)
                {
                    // The selection is restored by text, not by reference, because the items are
                    // new objects. The first item with equal text is checked, and
                    // Item_PropertyChanged then sets selectedItem. If the text occurs more than
                    // once, only the first match is selected.
                    if (item.Text.Equals(lastselectedtext))
                    {
                        item.IsChecked = true;
                        break;
                    }
                }

            // Raised once at the end whether or not a selection was restored, so the All button
            // and listeners see the final state.
            OnSelectionChange();
        }
        /// <summary>
        /// Bind new data  (call this method inital after updating new values)
        /// </summary>
        /// <param name="Table">Datatable</param>
        /// <param name="TextColumnName">Column specifying the name/text of each item</param>
        /// <param name="HtmlColorColumnName">Column specifing the color</param>
        public void BindData(DataTable Table, string TextColumnName, string HtmlColorColumnName = "")
        {
            // Appends to Items without clearing them, so it is meant for the first load.
            // UpdateData is the method that clears the lists and restores the previous selection.
            if (string.IsNullOrEmpty(TextColumnName)) return;

            if (string.IsNullOrEmpty(HtmlColorColumnName))
                foreach (DataRow item in Table.Rows)
                    Items.Add(AddEvent(new SelectionItem() { Text = item[TextColumnName].ToString(), Data = item }));
            else
                foreach (DataRow item in Table.Rows)
                    Items.Add(AddEvent(new SelectionItem()
                    {
                        Text = item[TextColumnName].ToString(),
                        Data = item,
                        Color = General.ConvertColorHtmlString(item[HtmlColorColumnName].ToString())
                    }));

            // Applies the current filter so the new items appear in VisibleItems.
            ApplyFilter();
        }

        private void RightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A right mouse release on a row checks its radio button and moves focus to it, the
            // same as a left click would.
            RadioButton item = (RadioButton)sender;
            if (item == null) return;
            item.IsChecked = true;
            item.Focus();
        }

        /// <summary>
        /// Called, when a new item is checked or unchecked
        /// </summary>
        public event SelectionChangeDelegate SelectionChangeEvent;
        public delegate void SelectionChangeDelegate(object sender);

        /// <summary>
        /// Fire Changed event (Value is checked or not)
        /// </summary>
        public virtual void OnSelectionChange()
        {
            // When the All button is enabled, it mirrors the selection: it is checked exactly when
            // no item is selected.
            if (isAllButtonEnabled)
            {
                if (SelectedItem != null)
                    BtnAll.IsChecked = false;
                else
                    BtnAll.IsChecked = true;
            }
            if (SelectionChangeEvent != null) SelectionChangeEvent(this);
        }

        /// <summary>
        /// All button checked, unselect the current item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAll_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking the selected item runs Item_PropertyChanged, which clears selectedItem
            // and calls OnSelectionChange. That call sets BtnAll.IsChecked to true again, which it
            // already is, so no loop follows.
            if (isAllButtonEnabled == false) return;
            if (SelectedItem != null)
                SelectedItem.IsChecked = false;
        }


        void SingleSelection_Loaded(object sender, RoutedEventArgs e)
        {

            // The source is assigned on Loaded. It is the same VisibleItems instance that BindData
            // fills, so items bound before loading still appear.
            itemsControl.ItemsSource = VisibleItems;

        }
        private void FilterText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            closeFilter();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            closeFilter();
        }

        private void closeFilter()
        {
            // Hides the banner directly rather than depending on searchBar_FilterModeChanged to do
            // it.
            searchBar.FilterMode = SelectionFilterBar.FilterModeTypes.Inactive;
            FilterText.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
