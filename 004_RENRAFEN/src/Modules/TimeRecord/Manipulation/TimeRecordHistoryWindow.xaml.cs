/*
 * Window code-behind that only loads the layout declared in its paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace RENRAFEN.Modules.TimeRecord.Manipulation
{
    /// <summary>
    /// TimeRecordHistoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TimeRecordHistoryWindow : TR4LWindow
    {
        public TimeRecordHistoryWindow()
        {
            // Builds the XAML-declared controls, which cannot be used before this call.
            InitializeComponent();
        }
    }
}
