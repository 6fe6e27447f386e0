/*
 * A dialog for setting status properties. Its four check boxes open in the indeterminate (null)
 * state. The confirm command is enabled only while Caption holds text. Confirm or Cancel sets
 * DialogResult to true or false and closes the window.
 */
using System.Windows;
using System.Windows.Input;

namespace RENRAFEN.Dialogs
{
  /// <summary>
  /// Interaction logic for MasterData_StatusProperties.xaml
  /// </summary>
  public partial class MasterData_StatusProperties : Window
  {
    public MasterData_StatusProperties()
    {
      this.InitializeComponent();
      this.IsPayrolled.IsChecked                = null;
      this.IsPrinted.IsChecked                  = null;
      this.IsRelevantToPayroll.IsChecked        = null;
      this.IsUnchanged.IsChecked                = null;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // A missing or empty caption disables the confirm command, so the dialog can return true
      // only with a caption entered.
      e.CanExecute = this.Caption != null && this.Caption.Text.Length > 0;
    }

    private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }
  }
}
