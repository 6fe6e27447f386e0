namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// The icon a FolderPickerItem stands for. Unknown is the default until the picker sets Drive
    /// or Folder; the Expanded forms are set while the item is open.
    /// </summary>
    public enum FolderPickerItemIconType
    {
        Unknown,
        Drive,
        DriveExpanded,
        Folder,
        FolderExpanded
    }
}
