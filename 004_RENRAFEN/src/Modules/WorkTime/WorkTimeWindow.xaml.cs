/*
 * Window code-behind whose constructor only loads the components declared in its XAML markup.
 */
namespace RENRAFEN.Modules.WorkTime
{
    public partial class WorkTimeWindow : TR4LWindow
    {
        public WorkTimeWindow()
        {
            InitializeComponent();
        }
    }
}
