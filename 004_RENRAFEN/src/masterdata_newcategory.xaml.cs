/*
 * Small modal dialog for entering a category name. Focus goes to TB_Category once the window
 * source exists. OkCommand is enabled only while that box holds text, and executing it sets
 * DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
namespace RENRAFEN{
    public partial class MasterData_NewCategory : TR4LWindow
    {
        public static RoutedCommand OkCommand = new RoutedCommand();
        public MasterData_NewCategory()
        {
            InitializeComponent();
            this.SourceInitialized += new EventHandler(MasterData_NewCategory_SourceInitialized);
        }

        void MasterData_NewCategory_SourceInitialized(object sender, EventArgs e)
        {
            TB_Category.Focus();
        }

        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute can be queried before TB_Category exists; returning early leaves
            // CanExecute false, so OK stays disabled.
            if (TB_Category == null) { return; }
            e.CanExecute = TB_Category.Text.Length > 0;
        }

        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            this.DialogResult = true;
        }

        private void Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
