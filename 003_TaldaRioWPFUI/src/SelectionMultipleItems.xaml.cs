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
    /// Interaktionslogik für SelectionMultipleItems.xaml
    /// </summary>
    public partial class SelectionMultipleItems : UserControl, INotifyPropertyChanged, ISelection
    {
        #region properties

        /// <summary>
        /// Get/Set CheckBox value
        /// </summary>
        public bool? IsAllChecked { get { return CBSelectAll.IsChecked; } set { CBSelectAll.IsChecked = value; } }

        /// <summary>
        /// Create DBNull-Row on BindData if True
        /// </summary>
        public bool CreateDBnullRow = false;

        /// <summary>
        /// all visible items
        /// </summary>
        private ObservableCollection<SelectionItem> VisibleItems = new ObservableCollection<SelectionItem>();

        /// <summary>
        /// All unfiltered items
        /// </summary>
        private ObservableCollection<SelectionItem> Items = new ObservableCollection<SelectionItem>();

        /// <summary>
        /// Public list of all unfiltered items
        /// </summary>
        public ObservableCollection<SelectionItem> AllItems { get { return Items; } }

        /// <summary>
        /// Selected Items
        /// </summary>
        private ObservableCollection<SelectionItem> selectedItems = new ObservableCollection<SelectionItem>();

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
            // Raises PropertyChanged even when the value is unchanged. The items panel binds its
            // StackPanel orientation to this property by element name.
            get { return orientation; }
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                }
                OnChange("Orientation");
            }
        }

        /// <summary>
        /// List of all selected items
        /// </summary>
        public virtual ObservableCollection<SelectionItem> SelectedItems { get { return selectedItems; } }

        /// <summary>
        /// Determines if all elements are selected
        /// </summary>
        private bool? isAllSelected = false;

        /// <summary>
        /// Gets or sets a value indicating whether is all selected
        /// </summary>
        public virtual bool? IsAllSelected
        {
            get { return isAllSelected; }
            set
            {
                // Returns early on an equal value, so the menu items and PropertyChanged only
                // update when the three-state value really changes.
                if (isAllSelected == value)
                    return;
                isAllSelected = value;
                OnChange("IsAllSelected");
                // Select all is disabled only when everything is selected, and Select none only
                // when nothing is. In the mixed state (null) both stay enabled.
                SelectAll.IsEnabled = !(isAllSelected == true);
                SelectNone.IsEnabled = !(isAllSelected == false);
            }
        }

        string filter = "";

        public string DBnullItemText = "";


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

            public SelectionItem CurrentItem{ get; internal set; }
        }

        /// <summary>
        /// Perform Custom filtering
        /// </summary>
        public void ApplyFilter()
        {
            // Rebuilds VisibleItems in place instead of replacing it, because the items control
            // keeps the reference it got in Loaded. Hidden items keep their check state and stay
            // in SelectedItems.
            foreach (var item in Items)
            {
                // A CustomFilter handler replaces the text match entirely. With several handlers
                // subscribed, only the last one's result counts.
                if (CustomFilter != null)
                {
                    if (CustomFilter(this, new CustomFilterEventArgs(filter, item)) == CustomFilterResult.DisplayItem)
                        AddVisibleItem(item);
                    else { DropVisibleItem(item); }
                    continue;
                }

                // The filter was lowercased in searchBar_FilterChanged, so this match is
                // case-insensitive. A blank or whitespace-only filter shows every item. Text must
                // not be null once a non-blank filter is set.
                if (string.IsNullOrWhiteSpace(filter) || item.Text.ToLower().Contains(filter))
                {

                    AddVisibleItem(item);

                }
                else
                {
                    DropVisibleItem(item);
                }
            }


            // Recomputes IsAllSelected.
            CheckIsMultiSelected();
        }

        private void AddVisibleItem(SelectionItem Item)
        {
            // Inserts right after the nearest earlier AllItems entry that is visible, so
            // VisibleItems keeps the order of AllItems. Example: AllItems A,B,C,D with A and D
            // visible; adding C finds A at index 0 and skips the hidden B, so C goes in at index
            // 1, giving A,C,D. Each call rescans with IndexOf and Contains, so cost grows quickly
            // with the item count.
            if (VisibleItems.Contains(Item))
                return;
            // keep the order

            int j = -1;
            for (int i = 0; i < AllItems.IndexOf(Item); i++)
            {
                if (VisibleItems.Contains(AllItems[i]))
                    j = VisibleItems.IndexOf(AllItems[i]);
            }
            VisibleItems.Insert(j + 1, Item);
        }

        private void DropVisibleItem(SelectionItem Item)
        {
            if (VisibleItems.Contains(Item))
                VisibleItems.Remove(Item);
        }

        #endregion

        public SelectionMultipleItems()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MultiSelection_Loaded);
            searchBar.FilterChanged += new SelectionFilterBar.FilterEventHandler(searchBar_FilterChanged);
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


        #region implement INotifyPropertyChanged

        /// <summary>
        /// Notify a changed property
        /// </summary>
        /// <param name="info">property name.</param>
        private void OnChange(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion



        void searchBar_FilterChanged(string Filter)
        {
            // Null or empty is kept as is. Anything else is lowercased once here, so ApplyFilter
            // compares it against lowercased item text.
            filter = string.IsNullOrEmpty(Filter) ? Filter : Filter.ToLower();
            ApplyFilter();
        }

        void MultiSelection_Loaded(object sender, RoutedEventArgs e)
        {

            // ItemsSource is assigned on Loaded. Items bound earlier are already in VisibleItems
            // and appear at that point.
            itemsControl.ItemsSource = VisibleItems;

        }

        /// <summary>
        /// Add Propery Changed Event to each Item
        /// </summary>
        /// <param name="Input"></param>
        private SelectionItem AddEvent(SelectionItem Input)
        {
            // Every entry added to Items goes through here, so its check changes reach
            // Item_PropertyChanged.
            Input.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            return Input;
        }

        /// <summary>
        /// Handel multi selection checked status
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Property Changed EventArgs.</param>
        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is SelectionItem) ||
                e.PropertyName != "IsChecked") return;
            SelectionItem data = (SelectionItem)sender;
            // SelectedItems follows check changes from any source: the item checkbox, the select
            // actions or the host setting IsChecked. Each change raises PropertyChanged and
            // SelectionChangeEvent once, so a bulk action over n items raises them n times.
            if (data.IsChecked)
                selectedItems.Add(data);
            else
                selectedItems.Remove(data);

            OnChange("SelectedItems");
            CheckIsMultiSelected();
            OnSelectionChange();


        }

        /// <summary>
        /// Select All and None Checker
        /// </summary>
        void CheckIsMultiSelected()
        {
            // Counts over all items, hidden ones included: hosts skip their own filter only when
            // every item is checked.
            if (selectedItems.Count == 0)
                IsAllSelected = false;
            else if (selectedItems.Count == Items.Count)
                IsAllSelected = true;
            else
                IsAllSelected = null;

        }

        /// <summary>
        /// Displaymemerpath if its a databound collection
        /// </summary>
        public string DisplayMemberPath { get; internal set; }


        /// <summary>
        /// Fill the SelecetionControl with values
        /// </summary>
        /// <param name="Table">DataTable values</param>
        /// <param name="TextColumnName">Column from Datatable specifing the is the value to show for each element</param>
        /// <param name="HtmlColorColumnName">Column from Datatable specifing the htmlcolor for the presented element</param>
        public void BindData(DataTable Table, string TextColumnName, string HtmlColorColumnName = "")
        {
            // Appends to Items without clearing, so a second call adds the rows again plus another
            // empty entry.
            if (CreateDBnullRow == true)
                Items.Add(AddEvent(new SelectionItem() { Text = DBnullItemText, Data = null }));

            // Returns before ApplyFilter, so with no column name the empty entry above stays out
            // of VisibleItems until the next filter run.
            if (string.IsNullOrEmpty(TextColumnName)) return;
            DisplayMemberPath = TextColumnName;

            // A DBNull cell gives empty text. Table must be non-null from here on.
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

            ApplyFilter();
        }

    #region CheckOperationEvent

        public event CheckOperationEventHandler CheckOperationChanged;

        public enum CheckOperationStatus { Started, Completed };

        public enum CheckOperationTask { SelectAll, SelectNone, InvertSelection };

        protected void OnCheckOperationChanged(CheckOperationTask Task, CheckOperationStatus Action)
        {
            if (CheckOperationChanged == null)
                return;

            CheckOperationChanged(this, new CheckOperationEventArgs(Task, Action));
        }

        public delegate void CheckOperationEventHandler(object sender, CheckOperationEventArgs e);

        public class CheckOperationEventArgs
        {
            public CheckOperationEventArgs(CheckOperationTask _operation, CheckOperationStatus _status)
            {
                Task = _operation;
                Action = _status;
            }

            public CheckOperationTask Task
            { get; internal set; }

            public CheckOperationStatus Action
            { get; internal set; }
        }

    #endregion


        /// <summary>
        /// Kinda weird, but this function removes the checkstatus of all items, thus selecting no element
        /// </summary>
        public void SelectNoItem()
        {
            // Clears only the visible items. Checked items hidden by the filter stay selected.
            SelectNone_Click(null, null);
        }


        void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            OnCheckOperationChanged(CheckOperationTask.SelectAll, CheckOperationStatus.Started);
            // Iterates a copy, because each IsChecked change runs Item_PropertyChanged and host
            // handlers while the loop is still going. Started and Completed bracket the per-item
            // SelectionChangeEvent calls, so a host can defer its work until Completed.
            foreach (SelectionItem item in VisibleItems.ToList())
            {
                item.IsChecked = true;
            }
            OnCheckOperationChanged(CheckOperationTask.SelectAll, CheckOperationStatus.Completed);
        }

        void SelectNone_Click(object sender, RoutedEventArgs e)
        {
            OnCheckOperationChanged(CheckOperationTask.SelectNone, CheckOperationStatus.Started);
            foreach (SelectionItem item in VisibleItems.ToList())
            {
                item.IsChecked = false;
            }
            OnCheckOperationChanged(CheckOperationTask.SelectNone, CheckOperationStatus.Completed);
        }

        /// <summary>
        /// Invert current selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SelectInvert_Click(object sender, RoutedEventArgs e)
        {
            OnCheckOperationChanged(CheckOperationTask.InvertSelection, CheckOperationStatus.Started);
            foreach (SelectionItem item in VisibleItems.ToList())
            {
                item.IsChecked = !item.IsChecked;
            }
            OnCheckOperationChanged(CheckOperationTask.InvertSelection, CheckOperationStatus.Completed);
        }

        private void CBSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // Setting IsAllChecked from code also raises Checked or Unchecked, and so selects all
            // or none of the visible items. Setting it to null raises neither.
            SelectAll_Click(sender, e);
        }

        private void CBSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            SelectNone_Click(sender, e);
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
            if (SelectionChangeEvent != null)
                SelectionChangeEvent(this);
        }

        /// <summary>
        /// Close and reset the Filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            searchBar.FilterMode = SelectionFilterBar.FilterModeTypes.Inactive;
            FilterText.Visibility = System.Windows.Visibility.Hidden;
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
            // Hidden is set after the mode change so it wins over searchBar_FilterModeChanged,
            // which shows the banner for Inactive.
            searchBar.FilterMode = SelectionFilterBar.FilterModeTypes.Inactive;
            FilterText.Visibility = System.Windows.Visibility.Hidden;
        }


    }

}
