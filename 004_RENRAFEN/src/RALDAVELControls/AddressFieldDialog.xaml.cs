/*
 * Dialog that edits one address field held in a DataRow. The constructor fills the controls from
 * the row: a caption, two font families, two font sizes, a multi-line flag and two groups of four
 * numeric boxes. The plus and minus buttons step those numbers by 0.01. The save command writes
 * every control back into the same row and closes the window. Cancel closes without writing, so
 * the row changes only through Save. The save command is enabled only after the window has loaded,
 * and then only while the caption is non-empty and both font size boxes report valid input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RENRAFEN.RALDAVELControls
{
    /// <summary>
    /// Interaktionslogik für AddressFieldDialog.xaml
    /// </summary>
    public partial class AddressFieldDialog : Window
    {
        /// <summary>
        /// The row is edited in place. The same column names are read in SetValues and written in
        /// Save, so both lists must be changed together.
        /// </summary>
        private System.Data.DataRow Row;

        /// <summary>
        /// Static, so every dialog instance shares one command object.
        /// </summary>
        public static RoutedCommand SaveCommand = new RoutedCommand();

        public AddressFieldDialog(System.Data.DataRow _Row)
        {
            Row = _Row;

            InitializeComponent();

            // SetValues must run after InitializeComponent, because the named controls it fills
            // are created there.
            SetValues();

            this.Loaded += new RoutedEventHandler(AddressFieldDialog_Loaded);
        }

        private void AddressFieldDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing and selecting the caption on load lets the user replace it by typing at
            // once.
            TBCaption.Focus();
            TBCaption.SelectAll();
        }
        /// <summary>
        /// Vergrößert den Wert des Textfeldes mit 0,01
        /// </summary>
        /// <param name="_TSB"></param>
        private void InCrease(TypeSecureTextBox _TSB)
        {
            // The box's value is taken as a double and raised by one step, so 1.5 becomes 1.51.
            _TSB.Text = (((double)_TSB.GetValue()) + 0.01).ToString();
        }
        /// <summary>
        /// Verringert den Wert des Textfeldes mit 0,01 
        /// wenn der Wert unter 0 liegt wird er auf 0 gesetzt
        /// </summary>
        /// <param name="_TSB"></param>
        private void DeCrease(TypeSecureTextBox _TSB)
        {
            // The stepped value is kept only while it stays above zero. For example, 0.25 becomes
            // 0.24, but 0.01 or 0.005 give zero or less and the text becomes 0, so the minus
            // buttons never produce a negative value.
            _TSB.Text = ((((double)_TSB.GetValue()) - 0.01) > 0 ? (((double)_TSB.GetValue()) - 0.01).ToString() : 0.ToString());
        }

        /// <summary>
        /// Each plus and minus handler below steps one of the eight numeric boxes. As SetValues
        /// shows, the A-prefixed boxes hold the Abs columns and the others hold the Empf columns.
        /// </summary>
        private void AMLPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(AMarginLeft);
        }

        private void AMLMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(AMarginLeft);
        }

        private void AMRPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(AMarginRight);
        }

        private void AMRMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(AMarginRight);
        }

        private void AMTPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(AMarginTop);
        }

        private void AMTMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(AMarginTop);
        }

        private void AMBPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(AMarginBottom);
        }

        private void AMBMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(AMarginBottom);
        }

        private void MLPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(MarginLeft);
        }

        private void MLMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(MarginLeft);
        }

        private void MRPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(MarginRight);
        }

        private void MRMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(MarginRight);
        }

        private void MTPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(MarginTop);
        }

        private void MTMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(MarginTop);
        }

        private void MBPlus_Click(object sender, RoutedEventArgs e)
        {
            InCrease(MarginBottom);
        }

        private void MBMinus_Click(object sender, RoutedEventArgs e)
        {
            DeCrease(MarginBottom);
        }

        private void SetValues()
        {
            // The casts to string here and to bool below throw InvalidCastException if a column
            // holds DBNull.
            TBCaption.Text = (string)Row["Bezeichnung"];

            System.Windows.Data.CollectionViewSource _FontsView;

            // Each combo box gets its own view over the installed font families, sorted by family
            // name, so the two boxes do not share one view.
            _FontsView = new System.Windows.Data.CollectionViewSource();
            _FontsView.Source = System.Windows.Media.Fonts.SystemFontFamilies;

            _FontsView.SortDescriptions.Add(
              new System.ComponentModel.SortDescription("Source", System.ComponentModel.ListSortDirection.Ascending));
        
            CBAbsFont.DataContext = _FontsView;

            // The stored name is compared with each installed family's Source. If none matches,
            // the box keeps no selection; if several match, the last one wins.
            foreach (System.Windows.Media.FontFamily _FontFamily in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                if (_FontFamily.Source == (string)Row["AbsSchriftart"])
                {
                    CBAbsFont.SelectedItem = _FontFamily;
                }
            }

            ITBAbsSchriftGroesse.Text = Row["AbsSchriftgroesse"].ToString();
            CBMultiLine.IsChecked = (bool)Row["AbsMultiLine"];

            AMarginLeft.Text = Row["AbsRandLinks"].ToString();
            AMarginRight.Text = Row["AbsRandOben"].ToString();
            AMarginTop.Text = Row["AbsBreite"].ToString();
            AMarginBottom.Text = Row["AbsHoehe"].ToString();
            
            _FontsView = new System.Windows.Data.CollectionViewSource();
            _FontsView.Source = System.Windows.Media.Fonts.SystemFontFamilies;

            _FontsView.SortDescriptions.Add(
              new System.ComponentModel.SortDescription("Source", System.ComponentModel.ListSortDirection.Ascending));

            CBEmpfFont.DataContext = _FontsView;

            foreach (System.Windows.Media.FontFamily _FontFamily in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                if (_FontFamily.Source == (string)Row["EmpfSchriftart"])
                {
                    CBEmpfFont.SelectedItem = _FontFamily;
                }
            }

            ITBEmpfSchriftGroesse.Text = Row["EmpfSchriftgroesse"].ToString();

            MarginLeft.Text = Row["EmpfRandLinks"].ToString();
            MarginRight.Text = Row["EmpfRandOben"].ToString();
            MarginTop.Text = Row["EmpfBreite"].ToString();
            MarginBottom.Text = Row["EmpfHoehe"].ToString();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing here skips Save, so the row keeps the values it was passed with.
            this.Close();
        }

        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Before the window has loaded, CanExecute stays at its default of false, so the
            // command remains disabled until then.
            if (this.IsLoaded)
            {
                e.CanExecute = IsDataValid();
            }
        }

        public void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Save runs before Close, so the row already holds the new values when the window goes
            // away.
            Save();
            this.Close();
        }

        /// <summary>
        /// Save parses both font size texts with int.Parse, which throws on text that is not an
        /// integer. It therefore relies on this check having enabled the command first.
        /// </summary>
        private bool IsDataValid()
        {
            if (this.TBCaption.Text.Length < 1)
                return false;
            if (this.ITBAbsSchriftGroesse.IsValid == false)
                return false;
            if (this.ITBEmpfSchriftGroesse.IsValid == false)
                return false;
            return true;
        }

        private void Save()
        {
            Row["Bezeichnung"] = this.TBCaption.Text;

            // A stored font that is not installed here leaves its box empty; the stored name is kept.
            if (CBAbsFont.SelectedItem != null)
                Row["AbsSchriftart"] = (System.Windows.Media.FontFamily)CBAbsFont.SelectedItem;
            // Font sizes are stored as int. The margin columns below store whatever GetValue
            // returns for each box.
            Row["AbsSchriftgroesse"] = int.Parse(ITBAbsSchriftGroesse.Text);
            Row["AbsMultiLine"] = CBMultiLine.IsChecked;

            Row["AbsRandLinks"] = AMarginLeft.GetValue();
            Row["AbsRandOben"] = AMarginRight.GetValue();
            Row["AbsBreite"] = AMarginTop.GetValue();
            Row["AbsHoehe"] = AMarginBottom.GetValue();

            if (CBEmpfFont.SelectedItem != null)
                Row["EmpfSchriftart"] = (System.Windows.Media.FontFamily)CBEmpfFont.SelectedItem;
            Row["EmpfSchriftgroesse"] = int.Parse(ITBEmpfSchriftGroesse.Text);
            Row["EmpfRandLinks"] = MarginLeft.GetValue();
            Row["EmpfRandOben"] = MarginRight.GetValue();
            Row["EmpfBreite"] = MarginTop.GetValue();
            Row["EmpfHoehe"] = MarginBottom.GetValue();
        }
    }
}
