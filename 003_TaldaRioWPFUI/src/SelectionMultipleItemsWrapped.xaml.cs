/*
 * Shows a filterable, checkable list of SelectionItem entries and tracks which ones are checked.
 * BindData fills Items from a DataTable and subscribes to each item's changes. ApplyFilter copies
 * the matching subset, in original order, into VisibleItems, which the items control uses as its
 * source once Loaded fires. Checking or unchecking an item updates SelectedItems, recomputes
 * IsAllSelected and raises SelectionChangeEvent. Select all, none and invert act only on visible
 * items, while the all-selected state counts every item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TaldaRio.WPF.UI
{
	/// <summary>
	/// Interaction logic for SelectionMultipleItemsWrapped.xaml
	/// </summary>
	public partial class SelectionMultipleItemsWrapped : UserControl, INotifyPropertyChanged, ISelection
	{

		/// <summary>
		/// Defaults to 100 and binds two-way unless a binding says otherwise.
		/// </summary>
		public static readonly DependencyProperty AllItemsWidthProperty = DependencyProperty.Register("AllItemsWidth",
			typeof(double), typeof(SelectionMultipleItemsWrapped),
			new FrameworkPropertyMetadata((double)100, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double AllItemsWidth
		{
			get { return (double)GetValue(AllItemsWidthProperty); }
			set { SetValue(AllItemsWidthProperty, value); }
		}
		public static readonly DependencyProperty AllItemsHasSameWidthProperty = DependencyProperty.Register("AllItemsHasSameWidth",
			typeof(bool), typeof(SelectionMultipleItemsWrapped),
			new FrameworkPropertyMetadata((bool)false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool AllItemsHasSameWidth
		{
			get { return (bool)GetValue(AllItemsHasSameWidthProperty); }
			set { SetValue(AllItemsHasSameWidthProperty, value); }
		}

		#region Custom Filter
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

		public enum CustomFilterResult
		{
			DisplayItem = 0,
			IgnoreItem = 1
		}

		/// <summary>
		/// When a handler is attached it alone decides visibility: DisplayItem shows the item and
		/// any other result hides it.
		/// </summary>
		public event CustomFilterEventHandler CustomFilter;
		public delegate CustomFilterResult CustomFilterEventHandler(object sender, CustomFilterEventArgs e);
		#endregion

		#region Public Properties
		/// <summary>
		/// VisibleItems is the filtered subset of Items, kept in the same order, that the control
		/// lists.
		/// </summary>
		private ObservableCollection<SelectionItem> VisibleItems = new ObservableCollection<SelectionItem>();
		private ObservableCollection<SelectionItem> Items = new ObservableCollection<SelectionItem>();
		public bool? IsAllChecked
		{
			get { return CBSelectAll.IsChecked; }
			set { CBSelectAll.IsChecked = value; }
		}

		public ObservableCollection<SelectionItem> AllItems
		{
			get { return this.Items; }
		}

		private ObservableCollection<SelectionItem> selectedItems = new ObservableCollection<SelectionItem>();
		public event PropertyChangedEventHandler PropertyChanged;

		private Orientation orientation = Orientation.Vertical;
		public virtual Orientation Orientation
		{
			get { return orientation; }
			// PropertyChanged is raised on every set, even when the value is unchanged.
			set
			{
				if (orientation != value)
				{
					orientation = value;
				}
				NotifyPropertyChanged("Orientation");
			}
		}

		public virtual ObservableCollection<SelectionItem> SelectedItems
		{
			get { return selectedItems; }
		}

		private bool? isAllSelected = false;
		public virtual bool? IsAllSelected
		{
			get
			{
				return isAllSelected;
			}
			set
			{
				if (isAllSelected == value) return;
				isAllSelected = value;
				NotifyPropertyChanged("IsAllSelected");
				// Select all is disabled once everything is selected and select none once nothing
				// is, while the mixed state (null) enables both.
				SelectAll.IsEnabled = (isAllSelected != true);
				SelectNone.IsEnabled = (isAllSelected != false);
			}
		}
		#endregion

		public SelectionMultipleItemsWrapped()
		{
			InitializeComponent();

			this.Loaded += new RoutedEventHandler(MultiSelection_Loaded);
			searchBar.FilterChanged += searchBar_FilterChanged;
			searchBar.FilterModeChanged += new SelectionFilterBar.FilterModeChangeDelegate(searchBar_FilterModeChanged);
		}

		void searchBar_FilterModeChanged(object sender)
		{
			if (searchBar.FilterMode == SelectionFilterBar.FilterModeTypes.Active)
			{
				FilterText.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				FilterText.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		private string filter = "";
		void searchBar_FilterChanged(string Filter)
		{
			// Lowercasing once here lets ApplyFilter match case-insensitively against each
			// lowercased item text; null is kept and counts as no filter.
			filter = (string.IsNullOrEmpty(Filter) ? Filter : Filter.ToLower());
			ApplyFilter();
		}

		/// <summary>
		/// A CustomFilter handler, if attached, decides for every item. Otherwise an empty or
		/// whitespace filter shows all items. IsAllSelected is recomputed.
		/// </summary>
		public void ApplyFilter()
		{
			foreach (SelectionItem Item in this.Items)
			{
				if (CustomFilter != null)
				{
					if (CustomFilter(this, new CustomFilterEventArgs(filter, Item)) == CustomFilterResult.DisplayItem)
						AddVisibleItem(Item);
					else
						DropVisibleItem(Item);
				}
				else
				{
					if (string.IsNullOrWhiteSpace(filter) || Item.Text.ToLower().Contains(filter))
					{
						AddVisibleItem(Item);
					}
					else
					{
						DropVisibleItem(Item);
					}
				}
			}
			CheckIsMultiSelected();
		}

		private void AddVisibleItem(SelectionItem Item)
		{
			if (this.VisibleItems.Contains(Item)) return;

			// Finds the visible position of the last item that precedes Item in Items and inserts
			// right after it. E.g. with Items [A,B,C,D] and [A,D] visible, adding C scans A and B,
			// finds A at 0 and inserts at 1, giving [A,C,D]. If nothing before it is visible, the
			// index stays -1 and Item goes first.
			int intLastIndex = -1;
			for (int i = 0; i < this.AllItems.IndexOf(Item); i++)
			{
				if (VisibleItems.Contains(AllItems[i])) intLastIndex = VisibleItems.IndexOf(AllItems[i]); 
			}

			this.VisibleItems.Insert(intLastIndex + 1, Item);
		}

		private void DropVisibleItem(SelectionItem Item)
		{
			if (VisibleItems.Contains(Item)) VisibleItems.Remove(Item);
		}

		void MultiSelection_Loaded(object sender, RoutedEventArgs e)
		{
			// The items control lists VisibleItems rather than Items, so filtering changes what it
			// shows.
			this.itemsControl.ItemsSource = VisibleItems;
		}

		private SelectionItem AddEvent(SelectionItem Input)
		{
			// This subscription is what lets checks on the item reach SelectedItems; items added
			// to AllItems directly do not get it.
			Input.PropertyChanged += Item_PropertyChanged;
			return Input;
		}

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is SelectionItem && e.PropertyName == "IsChecked")
			{
				SelectionItem Item = (SelectionItem)sender;

				// SelectionItem only notifies on a real IsChecked change, so each toggle adds or
				// removes the item once and repeated sets create no duplicates.
				if (Item.IsChecked)
				{
					selectedItems.Add(Item);
				}
				else
				{
					selectedItems.Remove(Item);
				}
				NotifyPropertyChanged("SelectedItems");
				CheckIsMultiSelected();
				// Fires once per changed item, so selecting ten unchecked visible items raises ten
				// events.
				OnSelectionChange();
			}
		}

		/// <summary>
		/// false when nothing is checked, true when every item, hidden ones included, is checked,
		/// null otherwise.
		/// </summary>
		private void CheckIsMultiSelected()
		{
			if (selectedItems.Count == 0)
			{
				this.IsAllSelected = false;
			}
			else if (selectedItems.Count == Items.Count)
			{
				this.IsAllSelected = true;
			}
			else
			{
				this.IsAllSelected = null;
			}
		}

		public string DBnullItemText = "";
		public bool CreateDBnullRow = false;
		public void BindData(DataTable Table, string TextColumnName, string HtmlColorColumnName = "")
		{
			// The optional null-data entry comes first and is added even when no text column is
			// given. That early return skips ApplyFilter, so the entry stays hidden until
			// ApplyFilter runs later. Each call appends and keeps existing Items.
			if (CreateDBnullRow) Items.Add(AddEvent(new SelectionItem() { Text = DBnullItemText, Data = null }));
			
			if (string.IsNullOrEmpty(TextColumnName)) return;

			if (string.IsNullOrEmpty(HtmlColorColumnName))
			{
				foreach (DataRow Row in Table.Rows)
				{
					Items.Add(AddEvent(new SelectionItem { Text = Row[TextColumnName].ToString(), Data = Row }));
				}
			}
			else
			{
				foreach (DataRow Row in Table.Rows)
				{
					Items.Add(AddEvent(new SelectionItem { Text = Row[TextColumnName].ToString(), Data = Row, Color = General.ConvertColorHtmlString(Row[HtmlColorColumnName].ToString()) }));
				}
			}
			ApplyFilter();
		}

		private void SelectAll_Click(object sender, RoutedEventArgs e)
		{
			// Only visible items change, so under a filter hidden items keep their state and
			// IsAllSelected may stay null.
			foreach (SelectionItem item in VisibleItems)
			{
				item.IsChecked = true;
			}
		}

		private void SelectNone_Click(object sender, RoutedEventArgs e)
		{
			foreach (SelectionItem item in VisibleItems)
			{
				item.IsChecked = false;
			}
		}

		private void SelectInvert_Click(object sender, RoutedEventArgs e)
		{
			foreach (SelectionItem item in VisibleItems)
			{
				item.IsChecked = !item.IsChecked;
			}
		}

		/// <summary>
		/// The header checkbox drives the same visible-only select all and select none.
		/// </summary>
		private void CBSelectAll_Checked(object sender, RoutedEventArgs e)
		{
			SelectAll_Click(sender, e);
		}

		private void CBSelectAll_Unchecked(object sender, RoutedEventArgs e)
		{
			SelectNone_Click(sender, e);
		}

		public event SelectionChangeDelegate SelectionChangeEvent;
		public delegate void SelectionChangeDelegate(object sender);
		public virtual void OnSelectionChange()
		{
			if (SelectionChangeEvent != null) SelectionChangeEvent(this);
		}

		private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Sets the filter bar to inactive and hides FilterText, the same steps closeFilter
			// takes.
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
			searchBar.FilterMode = SelectionFilterBar.FilterModeTypes.Inactive;
			FilterText.Visibility = System.Windows.Visibility.Hidden;
		}
	}
}
