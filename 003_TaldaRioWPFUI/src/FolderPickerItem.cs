/*
 * Builds a folder tree one level ahead of what the user sees. An item lists the subfolders of
 * FolderPath as child items, and expanding it fills each of those children in turn, so a child
 * that has subfolders already shows an expander. Setting FolderPath, which the parent does for
 * each child it creates, updates Header through a value-changed handler. Expanding or collapsing
 * switches IconType between its plain and expanded forms.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// TreeViewItem that loads the subfolders of its folder path. Drive items call "FetchFolders" when they are loaded, subfolders are fetched when their parent is expanded. Changes on disk are not tracked.
/// </summary>
namespace TaldaRio.WPF.UI
{
    public class FolderPickerItem : TreeViewItem
    {
        private DependencyPropertyDescriptor IsExpandedDescriptor;
        private DependencyPropertyDescriptor FolderPathDescriptor;

        public static DependencyProperty IconTypeProperty = DependencyProperty.Register(
            "IconType", typeof(FolderPickerItemIconType), typeof(FolderPickerItem), new FrameworkPropertyMetadata(FolderPickerItemIconType.Unknown,
                System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public virtual FolderPickerItemIconType IconType { 
            get { return (FolderPickerItemIconType)GetValue(IconTypeProperty); } 
            set { SetValue(IconTypeProperty, value); } 
        } 

        public static DependencyProperty FolderPathProperty = DependencyProperty.Register(
            "FolderPath", typeof(string), typeof(FolderPickerItem), new FrameworkPropertyMetadata("",
                System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public virtual string FolderPath { 
            get { return (string)GetValue(FolderPathProperty); } 
            set { SetValue(FolderPathProperty, value); } 
        }

        public FolderPickerItem() 
        {
            // Handlers are attached through property descriptors because neither IsExpanded nor
            // FolderPath has a change callback in this class's metadata; they run on every change
            // of either property on this instance.
            IsExpandedDescriptor = DependencyPropertyDescriptor.FromProperty(IsExpandedProperty, typeof(FolderPickerItem));
            IsExpandedDescriptor.AddValueChanged(this, IsExpandedChanged);
            FolderPathDescriptor = DependencyPropertyDescriptor.FromProperty(FolderPathProperty, typeof(FolderPickerItem));
            FolderPathDescriptor.AddValueChanged(this, FolderPathChanged);
            this.Loaded += FolderPickerItem_Loaded;
        }

        void FolderPickerItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (IconType == FolderPickerItemIconType.Drive)
            { 
                FetchFolders(); 
            }
        }

        public void FetchFolders()
        {
            try
            {
                // Clearing first makes each call replace the list rather than append to it, since
                // a child is fetched again every time its parent is expanded.
                Items.Clear();
                // Any exception, for instance a missing folder or denied access, disables the
                // item, and because Items was already cleared it is left with no children.
                DirectoryInfo _BaseFolder = new DirectoryInfo(FolderPath);
                foreach(DirectoryInfo dir in _BaseFolder.GetDirectories())
                {
                    // Hidden, offline and temporary folders are left out, as are reparse points
                    // such as junctions and symbolic links.
                    if (dir.Attributes.HasFlag(FileAttributes.Hidden) || dir.Attributes.HasFlag(FileAttributes.ReparsePoint) || dir.Attributes.HasFlag(FileAttributes.Offline) || dir.Attributes.HasFlag(FileAttributes.Temporary))
                    { continue; }
                    Items.Add(new FolderPickerItem() { FolderPath = dir.FullName, IconType = FolderPickerItemIconType.Folder });
                }
            }
            catch { IsEnabled = false; }
        }
        
        void IsExpandedChanged(object sender, EventArgs e)
        { 
            if (IsExpanded) 
            { 
                foreach (object _Item in Items) 
                { 
                    if (_Item is FolderPickerItem) 
                    { 
                        ((FolderPickerItem)_Item).FetchFolders(); 
                    } 
                } 
                
                // The expanded icon is only set when the item has children to show; an empty item
                // keeps its current icon.
                if (Items.Count == 0) 
                { 
                    return; 
                } 
                // Drive becomes DriveExpanded and any other value becomes FolderExpanded; on
                // collapse only DriveExpanded goes back to Drive, and every other value becomes
                // Folder.
                IconType = (IconType == FolderPickerItemIconType.Drive) ? FolderPickerItemIconType.DriveExpanded : FolderPickerItemIconType.FolderExpanded;
            } 
            else 
            { IconType = (IconType == FolderPickerItemIconType.DriveExpanded) ? FolderPickerItemIconType.Drive : FolderPickerItemIconType.Folder; }
        }

        void FolderPathChanged(object sender, EventArgs e) 
        { 
            // Header is the last path segment: for C:\Users\Docs the last backslash is at index 8,
            // so Substring(9, 4) gives Docs. A path ending in a backslash, such as C:\, has all
            // its backslashes removed and shows as C:.
            Header = FolderPath.LastIndexOf('\\') == FolderPath.Length - 1 
                ? FolderPath.Replace("\\", "") 
                : FolderPath.Substring(FolderPath.LastIndexOf('\\') + 1, FolderPath.Length - FolderPath.LastIndexOf('\\') - 1); 
        }

    }
}
