/*
 * Modal window around a FolderPicker named fPicker that confirms a folder choice, creating the
 * folder on disk if needed. It publishes the choice through its own SelectedPath only on success.
 * The create-folder button makes the picker editable and prefills its text box with the current
 * path plus a default name. That text reaches fPicker.SelectedPath through the picker's text
 * handler. OK rejects an empty path and calls Directory.CreateDirectory, which does nothing for an
 * existing folder; on a listed failure it shows the message and keeps the dialog open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Interaction logic for FolderPickerDialog.xaml
    /// </summary>
    public partial class FolderPickerDialog : System.Windows.Window
    {
        public static DependencyProperty SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(String), typeof(FolderPickerDialog),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string SelectedPath
        {
            get { return (String)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        public FolderPickerDialog()
        {
            InitializeComponent();
        }

        private void CreateDir_Click(object sender, RoutedEventArgs e)
        {
            fPicker.IsReadOnly = false;
            fPicker.tbFolder.Focus();
            fPicker.tbFolder.Text = fPicker.SelectedPath;
            // "C:\Data" has its last backslash at 2 against a final index of 6, so "\" is
            // appended; "C:\" and an empty path (-1 equals -1) are left as they are.
            if (fPicker.tbFolder.Text.LastIndexOf('\\') != fPicker.tbFolder.Text.Length - 1)
                fPicker.tbFolder.Text += "\\";
            // Marks where the default name starts, so the selection covers only the name and
            // typing replaces it.
            int l = fPicker.tbFolder.Text.Length;
            fPicker.tbFolder.Text += "Neuer Ordner";
            fPicker.tbFolder.Select(l, fPicker.tbFolder.Text.Length - l);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(fPicker.SelectedPath))
            {
                System.Windows.MessageBox.Show("Bitte wählen Sie einen Ordner aus.", "Kein Ordner gewählt", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                Directory.CreateDirectory(fPicker.SelectedPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            DialogResult = true;
            // Copied only after the directory exists, so callers never receive a path that failed
            // to be created.
            SelectedPath = fPicker.SelectedPath;
            this.Close();
        }
    }
}
