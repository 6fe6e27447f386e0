/*
 * Lets the user view, enter and check the program license. When the window is first shown, it
 * fills its fields from the current license and shows the deactivate button only if that license
 * is valid. The code field can be filled by typing, by pasting from the clipboard, by loading a
 * file or through the trial action. The check command passes that code to
 * ProgramLicense.fetchLicenseCode, whose callback copies the result back, saves it and closes the
 * window with DialogResult true. Deactivating shuts the whole application down.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

using Microsoft.Win32;

namespace RENRAFEN.Licensing
{
  public partial class ProgramLicense_SerialPrompt : TR4LWindow
  {
    /// <summary>
    /// The Executed handlers below are named after these commands, and being static they are shared
    /// by every instance of the window.
    /// </summary>
    public static RoutedCommand CommandLaunchTestphase = new RoutedCommand();
    public static RoutedCommand CommandCheckLicense    = new RoutedCommand();
    public static RoutedCommand CommandCancel          = new RoutedCommand();
    public static RoutedCommand CommandLoad            = new RoutedCommand();
    public static RoutedCommand CommandInsert          = new RoutedCommand();

    public ProgramLicense_SerialPrompt()
    {
      InitializeComponent();
      // The fields are filled on SourceInitialized rather than in the constructor, so they show
      // the license state at the moment the window first gets its handle.
      this.SourceInitialized += new EventHandler(this.ProgramLicense_SerialPrompt_SourceInitialized);
    }

    #region Eventhandler
    private void ProgramLicense_SerialPrompt_SourceInitialized(object sender, EventArgs e)
    {
      this.LicenseCode.Text = ProgramLicense.License.LicenseCode;
      this.UserData.Text    = ProgramLicense.License.UserData;
      this.Status.Text      = ProgramLicense.LicenseStatus;
      tbHardwareID.Text     = ProgramLicense.License.MachineCodeAsString;
      // The deactivate button is visible only for a Valid status; any other status collapses it.
      this.ButtonDeaktivate.Visibility = ProgramLicense.License.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid ? Visibility.Visible : Visibility.Collapsed;
    }

    private void LaunchTestphase_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Any answer other than Yes, including closing the box, leaves the current code in place.
      if (MessageBox.Show("Dies wird die aktuelle Lizenz ersetzen. Bitte sichern Sie ggf. vorher Ihre Lizenz.\r\nMöchten Sie wirkliche die kostenfreie Testphase starten?", "Bestätigung - Seriennummer ersetzen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        return;

      LicenseCode.Text = "<TRIAL_LICENSE_CODE>";
      // The trial code then goes through the same check path as a code the user typed.
      CheckLicense_Executed(sender, e);
    }

    private void CheckLicense_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The window is passed as owner and the field text as the code. Saving, setting DialogResult
      // and closing happen only inside the callback, so the dialog stays open if fetchLicenseCode
      // never calls it.
      ProgramLicense.fetchLicenseCode(delegate(object s, LogicNP.CryptoLicensing.CryptoLicense CryptoLicense)
      {
        this.UserData.Text = CryptoLicense.UserData;
        this.LicenseCode.Text = CryptoLicense.LicenseCode;
        this.Status.Text = ProgramLicense.LicenseStatus;
        tbHardwareID.Text = CryptoLicense.MachineCodeAsString;
        // The license is saved before DialogResult is set and the window closes, so it is stored
        // before control returns to the caller.
        CryptoLicense.Save();
        this.DialogResult = true;
        this.Close();
      }, this, LicenseCode.Text);
    }

    private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void Load_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      var dlg = new OpenFileDialog();
      dlg.AddExtension = true;
      dlg.DefaultExt = "tslf";
      dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      dlg.Filter = "Einstellungsdatei (.license.xml)|*.license.xml|telriNo-Lizenzdatei (*.tslf)|*.tslf|Text-Datei (*.txt)|*.txt|Alle Dateien|*.xml;*.tslf;*.txt";
      dlg.FileName = "LizenzDatei";
      // The filter has four description/pattern pairs, so index 4 selects the last one, which
      // matches all three extensions at once.
      dlg.FilterIndex = 4;   //NOTE: index begins from 1
      var dlgresult = dlg.ShowDialog(this);
      // ShowDialog returns false or null when the user cancels, and only true goes on to read the
      // file.
      if (dlgresult.HasValue && dlgresult.Value == true)
      {
        try
        {
          // Any read or deserialize failure keeps the previous code in the field and only shows
          // the message.
          // SerializeFromFile answers null instead of throwing when the file holds no code.
          LicenseCode.Text = DALVALIA.Licensing.Xml.SerializeFromFile<string>(dlg.FileName) ?? throw new System.IO.InvalidDataException();
        }
        catch
        {
          MessageBox.Show("In der Datei konnten keine Lizenzinformationen gefunden werden. Bitte überprüfen Sie Ihre Auswahl.", "Fehlerhafte Auswahl", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }

    private void Insert_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The field is replaced with the clipboard text as it is, or with an empty string when the
      // clipboard holds no text; the code is checked only by the check command.
      LicenseCode.Text = Clipboard.GetText();
    }

    private void ButtonDeactivate_Click(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show("Computer deaktivieren bedeutet, dass dieser Computer wieder freigegeben wird und damit eine Aktivierung mehr für Ihre Grundlizenz zur Verfügung steht.\r\nBitte beachten Sie, dass der hier dargestellte Lizenzcode und ihre aktivierungsfähige Lizenz sich ggf. unterscheiden. Bitte verwenden Sie für Ihre nächste Aktivierung die ursprüngliche Lizenz! \r\nMöchten Sie fortfahren?", "Computer deaktivieren...", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        // Only Yes proceeds; No and Cancel leave everything unchanged.
        ProgramLicense.Deactivate();
        MessageBox.Show("Vorgang erfolgreich. Das Programm wird nun geschlossen.");
        // After deactivation the application exits with code 0 instead of returning to the dialog.
        Application.Current.Shutdown(0);
      }
    }
    #endregion
  }
}
