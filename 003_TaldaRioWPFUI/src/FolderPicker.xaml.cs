/*
 * Lets the user choose a folder either from a tree seeded with the machine's logical drives or by
 * typing into a text box, and exposes the result as the two-way-bindable SelectedPath. A tree
 * selection is copied into the text box, and each text change is copied into SelectedPath, so the
 * text box is the only route by which a path reaches the property. All of this wiring happens in
 * the Loaded handler, not the constructor.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Interaction logic for FolderPicker.xaml
    /// </summary>
    public partial class FolderPicker : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Defaults to true and binds two-way by default, so bound sources see changes made from
        /// code, such as the dialog's create-folder action.
        /// </summary>
        public static DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(Boolean), typeof(FolderPicker), 
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Defaults to the empty string; it is written only by the text box handler and never
        /// pushed back into the text box here.
        /// </summary>
        public static DependencyProperty SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(String), typeof(FolderPicker),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string SelectedPath
        {
            get { return (String)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        DependencyPropertyDescriptor dpd;

        public FolderPicker()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(FolderPicker_Loaded);
        }

        private void FolderPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Each drive root string, for example "C:\", becomes a top-level item shown with the
            // drive icon.
            foreach (string d in Directory.GetLogicalDrives())
            {
                folderPicker.Items.Add(new FolderPickerItem()
                {
                    FolderPath = d,
                    IconType = FolderPickerItemIconType.Drive
                });
            }
            // TreeView has no SelectedValue change event, so the property descriptor's
            // AddValueChanged is used to observe it.
            dpd = DependencyPropertyDescriptor.FromProperty(TreeView.SelectedValueProperty, typeof(TreeView));
            dpd.AddValueChanged(folderPicker, SelectedValueChanged);
            tbFolder.TextChanged += new TextChangedEventHandler(tbFolder_TextChanged);
        }

        void tbFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            SelectedPath = tbFolder.Text;
        }

        void SelectedValueChanged(object sender, EventArgs e)
        {
            // A null selection, as when the selection is cleared, leaves the typed text untouched.
            if (folderPicker.SelectedValue != null)
                tbFolder.Text = (string)folderPicker.SelectedValue;
        }
    }
}
