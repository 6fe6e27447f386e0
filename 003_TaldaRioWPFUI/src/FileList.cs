/*
 * A ListBox of FileListItem entries whose files are added through a multi-select open dialog
 * (FileOpenCommand) or by drag and drop, filtered by a configurable list of extensions. FileItems
 * is the DataContext, and ItemsSource is bound to DataContext, so items added to FileItems appear
 * in the list. Adds to and removes from FileItems are relayed as FileAdded and FileRemoved, and
 * ItemDoubleClickCommand is forwarded as FileDoubleClicked. The drag handlers are attached on the
 * first Loaded event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;

namespace TaldaRio.WPF.UI
{
    public class FileList : ListBox
    {
        #region Properties
        /// <summary>
        /// Handler signature shared by the three file events; item is the affected entry.
        /// </summary>
        public delegate void FileHandler(object sender, FileListItem item);
        public event FileHandler FileAdded;
        public event FileHandler FileRemoved;
        public event FileHandler FileDoubleClicked;

        /// <summary>
        /// Static routed commands that templates can target; the constructor binds
        /// ItemDoubleClickCommand and FileOpenCommand on this control.
        /// </summary>
        public static RoutedCommand ItemDoubleClickCommand = new RoutedCommand();
        public static RoutedCommand FileOpenCommand = new RoutedCommand();
        public static RoutedCommand FileSaveCommand = new RoutedCommand();
        public static RoutedCommand FileRemoveCommand = new RoutedCommand();
        public static RoutedCommand UpdateCommand = new RoutedCommand();

        /// <summary>
        /// Observable so that additions and removals both update the view and raise FileAdded and
        /// FileRemoved.
        /// </summary>
        public ObservableCollection<FileListItem> FileItems { get; internal set; }

        /// <summary>
        /// Stored in lowercase without dots or stars and sorted; a single "*" entry means any
        /// extension is accepted.
        /// </summary>
        private List<String> fileExtensions = new List<String>();
        /// <summary>
        /// The getter rebuilds a dialog pattern, for example [jpg, png] gives "*.jpg;*.png" and
        /// ["*"] gives "*.*".
        /// </summary>
        public String FileExtensions { get
            {
                String ret = String.Empty;
                foreach (String ext in fileExtensions)
                    ret = ret + "*." + ext + ";";
                if (ret.EndsWith(";"))
                    ret = ret.Substring(0, ret.Length - 1);

                return ret;
            } 
            set
            {
                fileExtensions.Clear();
                // Null or whitespace resets the filter to accept every file.
                if (String.IsNullOrWhiteSpace(value))
                {
                    fileExtensions.Add("*");
                    return;
                }
                
                // Commas and pipes become separators, and dots and stars are stripped; for example
                // "*.PNG;.jpg|gif" becomes "png;jpg;gif" and then [png, jpg, gif].
                String[] exts = value.ToLower().Replace(",", ";").Replace("|", ";").Replace(".", "").Replace("*", "").Split(';');
                foreach (String ext in exts)
                    fileExtensions.Add(ext);

                // Sorting makes the getter return the extensions in alphabetical order.
                fileExtensions.Sort();
           }
        }
        #endregion
        #region Method

        public FileList()
            : base()
        {
            this.DefaultStyleKey = typeof(FileList);
            // Starts with the wildcard, so every file is accepted until FileExtensions is set.
            FileExtensions = null;

            this.Loaded += new RoutedEventHandler(FileList_Loaded);
            FileItems = new ObservableCollection<FileListItem>();
            FileItems.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FileItems_CollectionChanged);

            // ItemsSource follows DataContext, so if a caller replaces DataContext the list shows
            // the new object, while FileItems and its events stay on the original collection.
            this.DataContext = FileItems;
            Binding dataContext = new Binding("DataContext");
            dataContext.Source = this;
            this.SetBinding(ItemsSourceProperty, dataContext);

            this.CommandBindings.Add(new CommandBinding(ItemDoubleClickCommand, ItemDoubleClickHandler));
            this.CommandBindings.Add(new CommandBinding(FileOpenCommand, OpenFileHandler));
        }

        private void OpenFileHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The filter has the form "label (*.a,*.b)|*.a;*.b": a single entry whose label lists
            // the patterns and whose pattern part is FileExtensions.
            String filter = "Unterstützte Dateitypen (" + FileExtensions.Replace(";", ",")+ ")|" + FileExtensions;

            Microsoft.Win32.OpenFileDialog winDialog = new Microsoft.Win32.OpenFileDialog();
            winDialog.AddExtension = false;
            winDialog.CheckFileExists = true;
            winDialog.Multiselect = true;
            winDialog.Title = "Dateien hinzufügen...";
            winDialog.ValidateNames = true;
            winDialog.RestoreDirectory = true;
            winDialog.Filter = filter;
            winDialog.FilterIndex = 1;
            winDialog.DereferenceLinks = true;

            bool? bDlg = winDialog.ShowDialog();
            // A cancelled or closed dialog adds nothing.
            if (!bDlg.HasValue || !bDlg.Value)
                return;

            // Each selected file becomes its own item and raises its own FileAdded.
            foreach (var fileName in winDialog.FileNames)
                OpenFile(fileName);
        }

        private void ItemDoubleClickHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Without subscribers the double-click is ignored.
            if (FileDoubleClicked == null)
                return;

            // A command parameter that is not a FileListItem is passed on as null.
            FileDoubleClicked(this, e.Parameter as FileListItem);
        }

        private void FileItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove actions are relayed; Clear produces a Reset action, which raises
            // neither event.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && FileAdded != null)
                foreach (FileListItem item in e.NewItems)
                    FileAdded(this, item);
            
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && FileRemoved != null)
                foreach (FileListItem item in e.OldItems)
                    FileRemoved(this, item);
        }

        private void FileList_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so the drag handlers are attached only once even if the
            // control is loaded again.
            this.Loaded -= new RoutedEventHandler(FileList_Loaded);
            this.Drop += new DragEventHandler(FileList_Drop);
            this.DragOver += new DragEventHandler(FileList_DragOver);
            this.AllowDrop = true;
        }

        private void FileList_DragOver(object sender, DragEventArgs e)
        {
            //Korrekte Dateien?
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                // One matching file is enough to leave the default drop effect; Drop filters the
                // files one by one.
                String[] files = (String[])e.Data.GetData(DataFormats.FileDrop, true);
                foreach (String file in files)
                {
                    if (fileExtensions.Contains(Path.GetExtension(file).ToLower().Replace(".", "")) || fileExtensions.Contains("*"))
                        return;
                }
            }

            //Sonst ... nicht erlauben
            e.Effects = DragDropEffects.None;
            // Marking the event handled keeps the None effect, so the cursor shows the drop as
            // refused.
            e.Handled = true;
        }

        /// <summary>
        /// Only dropped files whose extension matches are added, as DragOver allows them.
        /// </summary>
        private void FileList_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
            // Files are filtered with the same extension test as DragOver, so non-matching files
            // in a mixed drop are skipped.
            foreach (var file in files)
                if (fileExtensions.Contains(Path.GetExtension(file).ToLower().Replace(".", "")) || fileExtensions.Contains("*"))
                    OpenFile(file);
        }

        /// <summary>
        /// No duplicate check is made, so the same file dropped twice gives two items.
        /// </summary>
        private void OpenFile(string FileName)
        {
            FileItems.Add(new FileListItem(FileName));
        }

        #endregion
    }
}
