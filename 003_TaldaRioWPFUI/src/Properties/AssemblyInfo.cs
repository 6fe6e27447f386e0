using System.Windows;

// The control templates (TimePicker, TimePickerPopup, SelectionFilterBar,
// SelectionSingleItemStylized, TwoStepCheckListControl, FileList) live in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
