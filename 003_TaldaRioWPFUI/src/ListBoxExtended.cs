/*
 * Shows each list entry as a small color swatch followed by a caption. The item template is
 * generated from XAML text with the two path properties substituted in, and it is rebuilt whenever
 * either path changes. The items always come from the control's own DataContext. By default a left
 * click on a selected entry deselects it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    public class ListBoxExtended : ListBox
    {

        public static readonly DependencyProperty DisplayColorPathProperty =
            DependencyProperty.Register("DisplayColorPath", typeof(string), typeof(ListBoxExtended),
                                    new PropertyMetadata("Color", OnPathChanged));

        public string DisplayColorPath 
        {
            get { return (string)GetValue(DisplayColorPathProperty); }
            set { SetValue(DisplayColorPathProperty, value); }
        }
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(ListBoxExtended),
            new PropertyMetadata("Caption", OnPathChanged));
        public string DisplayCaptionPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }
        private bool? enableUnselection;

        public ListBoxExtended()
        {
            // In the constructor both paths still hold their defaults "Color" and "Caption", so
            // the template is first built from those; later changes to the paths rebuild it.
            if (!string.IsNullOrWhiteSpace(DisplayColorPath) && !string.IsNullOrWhiteSpace(DisplayCaptionPath))
            {
                ItemTemplate = GetItemTemplate(DisplayColorPath, DisplayCaptionPath);
            }
            Loaded += ListBoxExtended_Loaded;
        }

        /// <summary>
        /// The template is only rebuilt when both paths are non-blank; otherwise the previous
        /// template stays in place.
        /// </summary>
        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (ListBoxExtended)d;
            if (!string.IsNullOrWhiteSpace(box.DisplayColorPath) && !string.IsNullOrWhiteSpace(box.DisplayCaptionPath))
            {
                box.ItemTemplate = box.GetItemTemplate(box.DisplayColorPath, box.DisplayCaptionPath);
            }
        }

        /// <summary>
        /// The generated template reaches this instance through x:Static
        /// self:ListBoxExtended.TextToColorConverter, so it must stay public and static. The xmlns
        /// in GetItemTemplate only resolves it while the class lives in an assembly named
        /// TaldaRio.WPF.UI.
        /// </summary>
        static public TextToColorConverter TextToColorConverter = new TextToColorConverter();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Binding ItemsSource to this control's own DataContext replaces any ItemsSource set
            // earlier, so the DataContext itself must be the item collection.
            SetBinding(ItemsSourceProperty, new Binding("DataContext") { Source = this });
        }

        /// <summary>
        /// A null backing field means the value was never set. The setter attaches or detaches the
        /// mouse handler only when the value actually changes, so repeated sets never subscribe
        /// twice.
        /// </summary>
        public bool IsUnselectionEnabled
        {
            get
            {
                if (!enableUnselection.HasValue) { enableUnselection = true; }
                return enableUnselection.Value;
            }
            set
            {
                if (enableUnselection == value) { return; }
                enableUnselection = value;
                if (enableUnselection.Value) { PreviewMouseDown += ListBoxExtended_PreviewMouseDown; }
                else { PreviewMouseDown -= ListBoxExtended_PreviewMouseDown; }
            }
        }

        void ListBoxExtended_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is detached on its first run, so the default is applied only once even
            // if the control is loaded again.
            Loaded -= ListBoxExtended_Loaded;
            if (!enableUnselection.HasValue)
            { IsUnselectionEnabled = true; }
        }

        void ListBoxExtended_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left-button presses deselect. The walk up the visual tree finds the ListBoxItem
            // that contains the clicked element, and clicks outside any item are ignored.
            if (e.LeftButton == MouseButtonState.Released) { return; }
            var item = (DependencyObject)e.OriginalSource;
            while (item != null && !(item is ListBoxItem))
            { item = VisualTreeHelper.GetParent(item); }
            if (item == null) { return; }
            var container = ((ListBoxItem)(object)item);
            if (container.IsSelected)
            {
                container.IsSelected = !container.IsSelected;
                // Marking the event handled keeps the normal click handling from selecting the
                // item again; clicks on unselected items pass through and select as usual.
                e.Handled = true;
            }
        }

        DataTemplate GetItemTemplate(string ColorPath, string MemberPath)
        {
            // Every occurrence of the DisplayColorPath and DisplayMemberPath tokens is replaced by
            // the given path. For example, ColorPath Hue and MemberPath Name yield Path=Hue on the
            // swatch and Path=Name on the text. The paths are inserted unescaped, so one
            // containing a double quote breaks the XAML and Parse throws.
            return (DataTemplate)XamlReader.Parse(("<DataTemplate xmlns:self=\"clr-namespace:TaldaRio.WPF.UI;assembly=TaldaRio.WPF.UI\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\" >" +
                "<Border Padding=\"10,3\" Margin=\"0\" HorizontalAlignment=\"Stretch\" >" +
                "<Grid>" +
                "<Border HorizontalAlignment=\"Left\" Width=\"16\" Height=\"16\"  BorderBrush=\"{x:Static SystemColors.ControlDarkBrush}\" BorderThickness=\"1\">" +
                "<Border Background=\"{Binding Path=DisplayColorPath, Converter={x:Static self:ListBoxExtended.TextToColorConverter}}\" BorderThickness=\"1\" " +
                "BorderBrush=\"{x:Static SystemColors.WindowBrush}\"/>" +
                "</Border>" +
                "<TextBlock Margin=\"20,0,0,0\" Text=\"{Binding Path=DisplayMemberPath}\" TextWrapping=\"Wrap\"/>" +
                "</Grid>" +
                "</Border>" +
                "</DataTemplate>").Replace("DisplayColorPath", ColorPath).Replace("DisplayMemberPath", MemberPath));
        }

    }
}
