using System.Data;
using System.Windows.Media;

namespace RENRAFEN
{
    /// <summary>
    /// Print preview of the time records of one project (the table PrintWrapper.WrapSingleProject builds),
    /// under a band in the project colour with the heading (client - project) and the reference.
    /// </summary>
    public partial class TR4LPrintWindow : TR4LWindow
    {
        public TR4LPrintWindow(Color _Color)
        {
            InitializeComponent();
            HeaderBand.Background = new SolidColorBrush(_Color);
            HeadingText.Foreground = ReferenceText.Foreground = new SolidColorBrush(TaldaRio.WPF.UI.General.GetReadableForegroundColor(_Color));
        }

        public string Heading
        {
            get { return HeadingText.Text; }
            set { HeadingText.Text = value; Title = "Drucken - " + value; }
        }

        public string Reference
        {
            get { return ReferenceText.Text; }
            set { ReferenceText.Text = value; }
        }

        /// <summary>The table to print; the font comes from the print layout chosen in the main window.</summary>
        public DataTable Data
        {
            get { return PrintControl.DataTable; }
            set
            {
                PrintControl.FM = App.MainWindowInstance.PrintLayoutManager.SelectedLayout.Font;
                PrintControl.DataTable = value;
            }
        }
    }
}
