using System;
using System.Windows.Input;

namespace RENRAFEN
{
    /// <summary>
    /// Interaction logic for MainWindowAbout.xaml
    /// </summary>
    public partial class MainWindowAbout : TR4LWindow
    {
        public MainWindowAbout()
        {
            InitializeComponent();


            Version.Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                
        }

        /// <summary>
        /// Help (F1) throws deliberately after confirmation; any answer other than Yes, including
        /// Cancel, returns without throwing.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Möchten Sie wirklich eine Exception provozieren?", "Frage", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                return;

            throw new Exception("MWA: Provozierte Exception");
        }
    }

}
