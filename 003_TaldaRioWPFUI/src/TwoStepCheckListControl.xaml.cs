/*
 * Shows a multi-select group list and a multi-select item list, and turns the group selection plus
 * an optional text filter into DataView RowFilter expressions. Both lists get their item sources,
 * selected-value paths and selection mode in OnApplyTemplate. Selection handlers, item templates
 * and command bindings are added later, on the first Loaded. Changing the group selection,
 * toggling the filter or typing in the filter box all run through lbGroup_SelectionChanged. That
 * handler filters the items by the chosen groups and then narrows the groups to those still
 * referenced by visible items. SelectCommand and SelectGroupsCommand take "All", "None", "Invert"
 * or "CB" to change either selection in bulk, and the AreAll properties report it back as
 * tri-state values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Interaktionslogik für TwoStepCheckListControl.xaml
    /// </summary>
    [TemplatePart(Name = ElementFilterTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementFilterToggleButton, Type = typeof(ToggleButton))]
    [TemplatePart(Name = ElementGroupListBox, Type = typeof(ListBox))]
    [TemplatePart(Name = ElementSelectListBox, Type = typeof(ListBox))]
    public partial class TwoStepCheckListControl : UserControl
    {
        /// <summary>
        /// All four parts are required; OnApplyTemplate throws if any is missing.
        /// </summary>
        const string ElementFilterTextBox = "PART_FilterTextBox";
        const string ElementFilterToggleButton = "PART_FilterToggleButton";
        const string ElementGroupListBox = "PART_GroupListBox";
        const string ElementSelectListBox = "PART_SelectListBox";

        TextBox tbFilter;
        ToggleButton tbtnFilterEnabled;
        ListBox lbGroup;
        ListBox lbSelect;


        /// <summary>
        /// Executed only through the command binding added on Loaded, with a string parameter
        /// handled by SelectGroups_Executed.
        /// </summary>
        public static RoutedCommand SelectGroupsCommand = new RoutedCommand();
        /// <summary>
        /// Executed through SelectCommand_Executed; non-string parameters are ignored.
        /// </summary>
        public static RoutedCommand SelectCommand = new RoutedCommand();

        public static readonly DependencyProperty GroupDisplayMemberPathProperty =
                 DependencyProperty.Register("GroupDisplayMemberPath", typeof(string), typeof(TwoStepCheckListControl), new PropertyMetadata("Caption"));
        public string GroupDisplayMemberPath
        {
            get
            {
                return ((string)GetValue(GroupDisplayMemberPathProperty));
            }
            set
            {
                SetValue(GroupDisplayMemberPathProperty, value);
            }
        }

        public static readonly DependencyProperty GroupDisplayColorPathProperty =
                 DependencyProperty.Register("GroupDisplayColorPath", typeof(string), typeof(TwoStepCheckListControl), new PropertyMetadata("Color"));
        public string GroupDisplayColorPath
        {
            get
            {
                return ((string)GetValue(GroupDisplayColorPathProperty));
            }
            set
            {
                SetValue(GroupDisplayColorPathProperty, value);
            }
        }

        /// <summary>
        /// Column of a group row that identifies the group; GetFilterStr matches it against the
        /// item column named by GroupConnectedItemPath.
        /// </summary>
        public static readonly DependencyProperty GroupSelectedItemPathProperty =
                 DependencyProperty.Register("GroupSelectedItemPath", typeof(string), typeof(TwoStepCheckListControl), new PropertyMetadata("ID"));
        public string GroupSelectedItemPath
        {
            get
            {
                return ((string)GetValue(GroupSelectedItemPathProperty));
            }
            set
            {
                SetValue(GroupSelectedItemPathProperty, value);
            }
        }


        /// <summary>
        /// Column of an item row holding its group's key, used in both filter strings.
        /// </summary>
        public static readonly DependencyProperty GroupConnectedItemPathProperty =
                 DependencyProperty.Register("GroupConnectedItemPath", typeof(string), typeof(TwoStepCheckListControl), new PropertyMetadata("Group_ID"));
        public string GroupConnectedItemPath
        {
            get
            {
                return ((string)GetValue(GroupConnectedItemPathProperty));
            }
            set
            {
                SetValue(GroupConnectedItemPathProperty, value);
            }
        }
        /// <summary>
        /// Column shown as item text and searched by the LIKE clause of GetFilterStr; like the
        /// color path, it is baked into the item template on Loaded, so later changes have no
        /// visual effect.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty =
         DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(TwoStepCheckListControl), new PropertyMetadata("Caption"));
        public string DisplayMemberPath
        {
            get
            {
                return ((string)GetValue(DisplayMemberPathProperty));
            }
            set
            {
                SetValue(DisplayMemberPathProperty, value);
            }
        }

        public static readonly DependencyProperty DisplayColorPathProperty =
                 DependencyProperty.Register("DisplayColorPath", typeof(string), typeof(TwoStepCheckListControl), new PropertyMetadata("Color"));
        public string DisplayColorPath
        {
            get
            {
                return ((string)GetValue(DisplayColorPathProperty));
            }
            set
            {
                SetValue(DisplayColorPathProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedItemPathProperty =
                 DependencyProperty.Register("SelectedItemPath", typeof(string), typeof(TwoStepCheckListControl), new PropertyMetadata("ID"));
        public string SelectedItemPath
        {
            get
            {
                return ((string)GetValue(SelectedItemPathProperty));
            }
            set
            {
                SetValue(SelectedItemPathProperty, value);
            }
        }


        /// <summary>
        /// Source for the group list; lbGroup's DataContext is bound to it, and when DataContext is
        /// a DataView this is cast to a DataView to set its RowFilter.
        /// </summary>
        public static readonly DependencyProperty GroupDataContextProperty =
                 DependencyProperty.Register("GroupDataContext", typeof(object), typeof(TwoStepCheckListControl), new PropertyMetadata(null));
        public object GroupDataContext
        {
            get
            {
                return ((object)GetValue(GroupDataContextProperty));
            }
            set
            {
                SetValue(GroupDataContextProperty, value);
            }
        }

        /// <summary>
        /// Tri-state summary of the group selection: false for none selected, true for all shown
        /// groups, null for some; "CB" reads it to decide between selecting all and none.
        /// </summary>
        public static readonly DependencyProperty AreAllGroupsSelectedProperty =
                 DependencyProperty.Register("AreAllGroupsSelected", typeof(bool?), typeof(TwoStepCheckListControl), new PropertyMetadata(false));
        public bool? AreAllGroupsSelected
        {
            get
            {
                return ((bool?)GetValue(AreAllGroupsSelectedProperty));
            }
            set
            {
                SetValue(AreAllGroupsSelectedProperty, value);
            }
        }

        public static readonly DependencyProperty AreAllSelectedProperty =
                 DependencyProperty.Register("AreAllSelected", typeof(bool?), typeof(TwoStepCheckListControl), new PropertyMetadata(false));
        public bool? AreAllSelected
        {
            get
            {
                return ((bool?)GetValue(AreAllSelectedProperty));
            }
            set
            {
                SetValue(AreAllSelectedProperty, value);
            }
        }

        /// <summary>
        /// Live selection collection of the item list; it reads lbSelect, so it is only usable
        /// after the template has been applied.
        /// </summary>
        public System.Collections.IList SelectedItems
        {
            get
            {
                return this.lbSelect.SelectedItems;
            }
        }


        static TwoStepCheckListControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TwoStepCheckListControl), new FrameworkPropertyMetadata(typeof(TwoStepCheckListControl)));
        }

        public TwoStepCheckListControl()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(TwoStepCheckListControl_Loaded);
        }

        /// <summary>
        /// Removing the handler first means the selection handlers, templates and command bindings
        /// are added once, even if Loaded is raised again later.
        /// </summary>
        private void TwoStepCheckListControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(TwoStepCheckListControl_Loaded);
            lbGroup.SelectionChanged += new SelectionChangedEventHandler(lbGroup_SelectionChanged);
            lbSelect.SelectionChanged += new SelectionChangedEventHandler(lbSelect_SelectionChanged);

            // Templates are built from the path properties as they are at load time.
            lbGroup.ItemTemplate = GetItemTemplate(this.GroupDisplayColorPath, this.GroupDisplayMemberPath);
            lbSelect.ItemTemplate = GetItemTemplate(this.DisplayColorPath, this.DisplayMemberPath);

            this.CommandBindings.Add(new CommandBinding(SelectCommand, SelectCommand_Executed));
            this.CommandBindings.Add(new CommandBinding(SelectGroupsCommand, SelectGroups_Executed));
        }

        /// <summary>
        /// "CB" becomes "All" unless every item is already selected, so with 3 of 5 selected (null)
        /// it selects all, and with 5 of 5 it clears; unknown strings do nothing.
        /// </summary>
        private void SelectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is string))
                return;

            string value = e.Parameter as string;
            if (value == "CB")
                value = (!AreAllSelected.HasValue || AreAllSelected.Value == false) ? "All" : "None";

            if (value == "All")
                lbSelect.SelectAll();
            else if (value == "None")
                lbSelect.UnselectAll();
            else if (value == "Invert")
            {
                // The loop walks Items while changing SelectedItems, a separate collection; each
                // change raises SelectionChanged and so updates AreAllSelected.
                foreach (var item in this.lbSelect.Items)
                {
                    if (this.lbSelect.SelectedItems.Contains(item))
                        this.lbSelect.SelectedItems.Remove(item);
                    else
                        this.lbSelect.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Same logic as SelectCommand_Executed but for the group list, with AreAllGroupsSelected
        /// deciding "CB".
        /// </summary>
        private void SelectGroups_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is string))
                return;

            string value = e.Parameter as string;
            if (value == "CB")
                value = ( !AreAllGroupsSelected.HasValue || AreAllGroupsSelected.Value == false) ? "All" : "None";

            if (value == "All")
                lbGroup.SelectAll();
            else if (value == "None")
                lbGroup.UnselectAll();
            else if (value == "Invert")
            {
                foreach (var item in this.lbGroup.Items)
                {
                    if (this.lbGroup.SelectedItems.Contains(item))
                        this.lbGroup.SelectedItems.Remove(item);
                    else
                        this.lbGroup.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Zero selected is tested first, so an empty list reports false, not true; the property is
        /// written only when the value differs, to avoid needless change notifications.
        /// </summary>
        void lbSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool? newSel = null;
            if (lbSelect.SelectedItems.Count == 0)
                newSel = false;
            else if (lbSelect.SelectedItems.Count == lbSelect.Items.Count)
                newSel = true;
            else
                newSel = null;

            if (AreAllSelected != newSel)
                AreAllSelected = newSel;
        }

        /// <summary>
        /// Also called directly with null arguments by the filter toggle and key handling, to
        /// reapply both row filters.
        /// </summary>
        void lbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool? newSel = null;
            if (lbGroup.SelectedItems.Count == 0)
                newSel = false;
            else if (lbGroup.SelectedItems.Count == lbGroup.Items.Count)
                newSel = true;
            else
                newSel = null;

            if (AreAllGroupsSelected != newSel)
                AreAllGroupsSelected = newSel;


            // The item filter is applied first, so the group filter built from lbSelect.Items sees
            // only the items that survived it.
            if (DataContext is System.Data.DataView)
            {
                (this.DataContext as System.Data.DataView).RowFilter = GetFilterStr();

                (this.GroupDataContext as System.Data.DataView).RowFilter = GetGroupFilterStr(); 
                // The group filter can drop groups from lbGroup.Items, which changes the counts,
                // so the tri-state is computed again.
                if (lbGroup.SelectedItems.Count == 0)
                    newSel = false;
                else if (lbGroup.SelectedItems.Count == lbGroup.Items.Count)
                    newSel = true;
                else
                    newSel = null;
                if (AreAllGroupsSelected != newSel)
                    AreAllGroupsSelected = newSel;
                // The item filter changed lbSelect.Items.Count, so AreAllSelected is refreshed as
                // well.
                lbSelect_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Multiple selection mode lets a plain click toggle an entry without modifier keys.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            tbFilter = Template.FindName(ElementFilterTextBox, this) as TextBox;
            tbtnFilterEnabled = Template.FindName(ElementFilterToggleButton, this) as ToggleButton;
            lbGroup = Template.FindName(ElementGroupListBox, this) as ListBox;
            lbSelect = Template.FindName(ElementSelectListBox, this) as ListBox;
            if (tbFilter == null || tbtnFilterEnabled == null || lbGroup == null || lbSelect == null)
                throw new Exception("TSCLC: Required Templateparts are not available!");

            lbGroup.SelectionMode = SelectionMode.Multiple;
            // The list's ItemsSource follows its own DataContext, which is bound to
            // GroupDataContext, so the groups shown are whatever GroupDataContext holds.
            lbGroup.SetBinding(ListBox.ItemsSourceProperty, new Binding("DataContext") { Source = lbGroup });
            lbGroup.SetBinding(ListBox.DataContextProperty, new Binding("GroupDataContext") { Source = this });
            lbGroup.SetBinding(ListBox.SelectedValuePathProperty, new Binding("GroupSelectedItemPath") { Source = this });

            lbSelect.SelectionMode = SelectionMode.Multiple;
            lbSelect.SetBinding(ListBox.ItemsSourceProperty, new Binding("DataContext") { Source = lbSelect });
            // Items come from the control's own DataContext through the same two-step binding.
            lbSelect.SetBinding(ListBox.DataContextProperty, new Binding("DataContext") { Source = this });
            lbSelect.SetBinding(ListBox.SelectedValuePathProperty, new Binding("SelectedItemPath") { Source = this });

            // Checking or unchecking the filter toggle reapplies both row filters.
            tbtnFilterEnabled.Checked += new RoutedEventHandler(TextFilterEnabledChanged);
            tbtnFilterEnabled.Unchecked += new RoutedEventHandler(TextFilterEnabledChanged);
            tbFilter.KeyUp += tbFilter_KeyUp;
        }

        /// <summary>
        /// Return turns the text filter on and Escape turns it off; every key then reapplies the
        /// filters, so typing while the toggle is on filters live.
        /// </summary>
        void tbFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                tbtnFilterEnabled.IsChecked = true;
            if(e.Key == Key.Escape)
                tbtnFilterEnabled.IsChecked = false; 
            TextFilterEnabledChanged(null, null);

        }

        /// <summary>
        /// Fills the placeholder tokens in a XAML string with the given column names and parses it
        /// into a template: a 16 by 16 color swatch bound through the converter, plus wrapped text.
        /// </summary>
        private DataTemplate GetItemTemplate(string ColorPath, string MemberPath)
        {
            string xamlString = @"<DataTemplate xmlns:self=""clr-namespace:TaldaRio.WPF.UI;assembly=TaldaRio.WPF.UI"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns:mc=""http://schemas.openxmlformats.org/markup-compatibility/2006"" xmlns:d=""http://schemas.microsoft.com/expression/blend/2008"">
<Border Padding=""0,0,10,0"" Margin=""0"" HorizontalAlignment=""Stretch"" >
<Grid>
<Border Margin=""10,3,0,3"" HorizontalAlignment=""Left"" Width=""16"" Height=""16""  BorderBrush=""{x:Static SystemColors.ControlDarkBrush}"" BorderThickness=""1"">
<Border Background=""{Binding Path=DisplayColorPath, Converter={x:Static self:ListBoxExtended.TextToColorConverter}}"" BorderThickness=""1"" BorderBrush=""{x:Static SystemColors.WindowBrush}""/>
</Border>
<TextBlock Margin=""30,3,0,3"" Text=""{Binding Path=DisplayMemberPath}"" TextWrapping=""Wrap""/>
</Grid>
</Border>
</DataTemplate>".Replace("DisplayColorPath",ColorPath).Replace("DisplayMemberPath", MemberPath);

            return XamlReader.Parse(xamlString) as DataTemplate;
        }
        /// <summary>
        /// Shared converter instances that XAML can reach with x:Static.
        /// </summary>
        public static TextToColorConverter TextToColorConverter = new TextToColorConverter();
        public static ReadableTextColorConverter ReadableTextColorConverter = new ReadableTextColorConverter();

        private void TextFilterEnabledChanged(object sender, RoutedEventArgs e)
        {
            lbGroup_SelectionChanged(null, null);
        }

        /// <summary>
        /// Escapes text for a DataView LIKE pattern: "[", "]", "*" and "%" are wrapped in brackets
        /// and a single quote is doubled, so "50%" becomes "50[%]" and "O'Hara" becomes "O''Hara";
        /// null or empty comes back unchanged.
        /// </summary>
        private static string EscapeLikeValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps the groups referenced by visible items, plus groups whose text matches the filter.
        /// Items with Group_ID 1, 4, 1 and filter text "ab" give "ID IN (1, 4) OR Caption LIKE
        /// '%ab%'".
        /// </summary>
        private string GetGroupFilterStr()
        {
            string value = "";
            List<string> list = new List<string>();
            foreach (var item in this.lbSelect.Items)
            {
                if (item is System.Data.DataRowView)
                {

                    // Reads the connected key from each visible item row; the list keeps each key
                    // once.
                    string s = (item as System.Data.DataRowView).Row[this.GroupConnectedItemPath].ToString();
                    if (!list.Contains(s))
                        list.Add(s);
                }
            }
            foreach (var s in list)
            {
                value = value + s + ", ";
            }

            if (value.EndsWith(", "))
                value = value.Substring(0, value.Length - 2);

            // Keys are joined unquoted, so the expression fits key columns whose values need no
            // quoting.
            if (!string.IsNullOrWhiteSpace(value))
                value = string.Format("{0} IN ({1}) OR ", this.GroupSelectedItemPath, value);
            if (tbtnFilterEnabled.IsChecked.HasValue)
                if (tbtnFilterEnabled.IsChecked.Value)
                    value = value + string.Format("{0} LIKE '%{1}%'", this.GroupDisplayMemberPath, EscapeLikeValue(this.tbFilter.Text));

            if (value.EndsWith(" OR "))
                value = value.Substring(0, value.Length - 4);

            // With the toggle off or indeterminate the result is empty, which clears the group
            // filter and shows all groups again.
            if (tbtnFilterEnabled.IsChecked.HasValue)
                if (tbtnFilterEnabled.IsChecked.Value)
                {
                    return value;
                }
            
                return "";
        }

        /// <summary>
        /// Builds the item filter: items belonging to any selected group, or whose text matches the
        /// filter. Groups 2 and 3 selected with text "x" give "Group_ID IN (2, 3) OR Caption LIKE
        /// '%x%'". With no group selected and the filter off, the result is empty, which shows
        /// every item.
        /// </summary>
        private string GetFilterStr()
        {
            string value = "";
            foreach (var item in this.lbGroup.SelectedItems)
            {
                // Selected groups that are not data rows contribute their ToString text as the
                // key.
                if (!(item is System.Data.DataRowView))
                {
                    value = value + item.ToString() + ", ";

                }
                else
                {
                    string a = (item as System.Data.DataRowView)[this.GroupSelectedItemPath]?.ToString();
                    value = value + a + ", ";
                }
            }
            if (value.EndsWith(", "))
                value = value.Substring(0, value.Length - 2);

            if (!string.IsNullOrWhiteSpace(value))
                value = string.Format("{0} IN ({1}) OR ", this.GroupConnectedItemPath, value);

            if (this.tbtnFilterEnabled.IsChecked.HasValue)
                if (this.tbtnFilterEnabled.IsChecked.Value)
                    value = value + string.Format("{0} LIKE '%{1}%'", this.DisplayMemberPath, EscapeLikeValue(this.tbFilter.Text));

            // Drops the dangling " OR " left when there is a group clause but no text clause.
            if (value.EndsWith(" OR "))
                value = value.Substring(0, value.Length - 4);

            return value;
        }
    }
}
