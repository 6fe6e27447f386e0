/*
 * Edits one print layout inside a tab. A layout holds a caption, default margins (the AMargin
 * boxes), first-page margins (the Margin boxes), a font, an address field position chosen from a
 * table, several print flags and an optional letterhead XPS kept in an XpsContainer. The Data
 * property is the exchange with the parent: reading it builds a new PrintLayoutRecord from the
 * controls, and assigning it fills the controls from a record. sizeIt redraws the DocContent
 * preview from the first-page margins and the selected address row. It runs on load, on changes to
 * those margin boxes or the address selection, and when a row of the address table changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Data;
using Microsoft.Win32;
using RENRAFEN.RALDAVELControls;

namespace RENRAFEN.TR4LControls {
  /// <summary>
  /// Interaction logic for PrintLayoutControlItem.xaml
  /// </summary> 
  public partial class PrintLayoutControlItem : UserControl {

    #region Properties
    /// <summary>
    /// Holds the letterhead. Its bytes become the record's Letterhead, and SetData and
    /// BtnLoad_Click replace its document.
    /// </summary>
    XpsContainer Container;
    DataTable addressFields;
    public DataTable AddressFields {
      get { return addressFields; }
      // Only this setter rebinds the combo box; the constructor fills the backing field directly
      // and binds it itself.
      set {
        addressFields = value;
        CBAddressFieldPosition.ItemsSource = addressFields.DefaultView;
      }
    }
    /// <summary>
    /// While no row is selected this reports 1, the same index the constructor selects. The
    /// setter selects the row with the given ID, and uses the value as a list index only when no
    /// row has that ID.
    /// </summary>
    public int SelectedAddressFieldID {
      get {
        if(CBAddressFieldPosition.SelectedItem != null)
          return (int)((DataRowView)CBAddressFieldPosition.SelectedItem).Row["ID"];
        else
          return 1;
      }
      set {
        // Rows are matched by their ID column, which must hold an int or the unboxing cast throws.
        // With rows of ID 3 and 5, setting 5 selects the second row.
        foreach(object item in CBAddressFieldPosition.Items)
          if((int)((DataRowView)item).Row["ID"] == value) { CBAddressFieldPosition.SelectedItem = item; return; }
        CBAddressFieldPosition.SelectedIndex = value;
      }
    }

    /// <summary>
    /// -1 marks a layout never saved, and ID 0 marks the default layout.
    /// PrintLayoutControl.SaveLayouts replaces any negative ID with the lowest free one.
    /// </summary>
    public int ID = -1; //used by PrintLayout Control
    #endregion Properties
    #region Constructor
    public PrintLayoutControlItem() {
      InitializeComponent();
      Container = new XpsContainer();

      this.Loaded += PrintLayoutControlItem_Loaded;

      // These are the start values for both margin sets. sizeIt ignores calls before the control
      // is loaded, so these assignments draw nothing.
      AMarginLeft.Text = "2,5";
      AMarginRight.Text = "2";
      AMarginTop.Text = "2";
      AMarginBottom.Text = "1,5";
      MarginLeft.Text = "2,5";
      MarginRight.Text = "2";
      MarginTop.Text = "2";
      MarginBottom.Text = "1,5";

      addressFields = StaticValues.DefaultAddressFieldPositionTable();
      CollectionViewSource TheSource = new CollectionViewSource();
      // The system font families are sorted by their Source name and given to the font combo box
      // as its DataContext.
      TheSource.Source = Fonts.SystemFontFamilies;
      TheSource.SortDescriptions.Add(new SortDescription("Source", ListSortDirection.Ascending));
      CBSchriftart.DataContext = TheSource;

      // Segoe UI is preselected when installed; otherwise no font is selected.
      foreach(FontFamily FF in Fonts.SystemFontFamilies) {
        if(FF.Source == "Segoe UI") {
          CBSchriftart.SelectedItem = FF;
          break;
        }
      }

      CBAddressFieldPosition.ItemsSource = addressFields.DefaultView;
      // Index 1 matches the fallback the SelectedAddressFieldID getter reports when nothing is
      // selected.
      CBAddressFieldPosition.SelectedIndex = 1;
    }
    #endregion Constructor
    #region Executes
    private void PrintLayoutControlItem_Loaded(object sender, RoutedEventArgs e) {
      // This is the first sizeIt call that can draw. The RowChanged subscription goes to the table
      // held at load time.
      CalcFocus();
      sizeIt();
      addressFields.RowChanged += new DataRowChangeEventHandler(addressFields_RowChanged);
    }

    private void addressFields_RowChanged(object sender, DataRowChangeEventArgs e) {
      sizeIt();
    }

    private void TBCaption_TextChanged(object sender, TextChangedEventArgs e) {
      ((TabItem)this.Parent).Header = ((TextBox)sender).Text;
      CalcFocus();
    }

    private void CalcFocus() {
      // While the caption still shows the placeholder "Bezeichnung", focus returns to it with the
      // text selected, so typing replaces it.
      if(TBCaption.Text == "Bezeichnung") {
        TBCaption.Focus();
        TBCaption.SelectAll();
      }
    }

    //Remove Button
    private void Remove_Click(object sender, RoutedEventArgs e) {
      TabItem TI = (TabItem)this.Parent;
      TabControl TC = (TabControl)(TI.Parent);
      // The previous tab is selected before removal; for the first tab this gives -1, so no tab is
      // selected. A removed tab's layout is left out of the next SaveLayouts.
      TC.SelectedIndex = TC.Items.IndexOf(TI) - 1;
      TC.Items.Remove(TI);
    }

    private void InCrease(TypeSecureTextBox _TSB) {
      // Steps are 0.1 on the parsed value, written back with ToString, so the number format
      // follows the current culture.
      _TSB.Text = ((_TSB.GetValue() + 0.1)).ToString();
    }
    private void DeCrease(TypeSecureTextBox _TSB) {
      // Decreasing clamps at zero: 0.05 gives 0 instead of -0.05.
      _TSB.Text = _TSB.GetValue() - 0.1 > 0 ? (_TSB.GetValue() - 0.1).ToString() : 0.ToString();
    }
    private void AMLPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(AMarginLeft);
    }

    private void AMLMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(AMarginLeft);
    }

    private void AMRPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(AMarginRight);
    }
    private void AMRMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(AMarginRight);
    }

    private void AMTPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(AMarginTop);
    }

    private void AMTMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(AMarginTop);
    }

    private void AMBPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(AMarginBottom);
    }

    private void AMBMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(AMarginBottom);
    }



    //Seitenzahlen
    private void CBSeitenzahlen_Checked(object sender, RoutedEventArgs e) {
      // The page-two box is enabled only while page numbers are on, but its checked state is saved
      // either way.
      CBSeite2.IsEnabled = true;
    }

    private void CBSeitenzahlen_Unchecked(object sender, RoutedEventArgs e) {
      CBSeite2.IsEnabled = false;
    }

    private void MLPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(MarginLeft);
    }

    private void MLMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(MarginLeft);
    }

    private void MRPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(MarginRight);
    }

    private void MRMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(MarginRight);
    }

    private void MTPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(MarginTop);
    }

    private void MTMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(MarginTop);
    }

    private void MBPlus_Click(object sender, RoutedEventArgs e) {
      InCrease(MarginBottom);
    }

    private void MBMinus_Click(object sender, RoutedEventArgs e) {
      DeCrease(MarginBottom);
    }
    #endregion

    private void sizeIt() {
      // Nothing is drawn before load, while any first-page margin box holds invalid text, or when
      // no address row is selected.
      if(!this.IsLoaded)
        return;

      if(!MarginLeft.IsTextValid || !MarginRight.IsTextValid || !MarginBottom.IsTextValid || !MarginTop.IsTextValid || CBAddressFieldPosition.SelectedItem == null)
        return;

      DataRow selectedRow = ((DataRowView)CBAddressFieldPosition.SelectedItem).Row;

      // Margins go in left, right, top, bottom order, unlike the left, top, right, bottom order of
      // Thickness in GetData. The Abs* and Empf* columns each give left, top, width and height and
      // must hold doubles, or the unboxing casts throw.
      DocContent.SetCollection(MarginLeft.GetValue(), MarginRight.GetValue(), MarginTop.GetValue(), MarginBottom.GetValue(),
        (double)selectedRow["AbsRandLinks"], (double)selectedRow["AbsRandOben"], (double)selectedRow["AbsBreite"], (double)selectedRow["AbsHoehe"],
        (double)selectedRow["EmpfRandLinks"], (double)selectedRow["EmpfRandOben"], (double)selectedRow["EmpfBreite"], (double)selectedRow["EmpfHoehe"]);
    }

    #region sizer Events
    private void MarginLeft_TextChanged(object sender, TextChangedEventArgs e) {
      sizeIt();
    }

    private void MarginRight_TextChanged(object sender, TextChangedEventArgs e) {
      sizeIt();
    }

    private void MarginTop_TextChanged(object sender, TextChangedEventArgs e) {
      sizeIt();
    }

    private void MarginBottom_TextChanged(object sender, TextChangedEventArgs e) {
      sizeIt();
    }
    #endregion sizer Events

    private void AddressFieldBtn_Click(object sender, RoutedEventArgs e) {
      if(CBAddressFieldPosition.SelectedItem == null)
        return;

      // The dialog gets the selected row itself; if it changes that row, the RowChanged handler
      // redraws the preview.
      AddressFieldDialog AFD = new AddressFieldDialog(((DataRowView)(CBAddressFieldPosition.SelectedItem)).Row);
      AFD.ShowDialog();
    }

    private void CBAddressFieldPosition_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      //If the Address has been change, resize the Document
      sizeIt();
    }

    public PrintLayoutRecord Data {
      get { return GetData(); } set { SetData(value); }
    }

    private PrintLayoutRecord GetData() {
      PrintLayoutRecord result = new PrintLayoutRecord();
      // Each read builds a new record, so changes made to a returned record do not reach the
      // controls.
      result.ID = ID;

      result.Caption = TBCaption.Text;
      result.DefaultBorder = new Thickness(AMarginLeft.GetValue(), AMarginTop.GetValue(), AMarginRight.GetValue(), AMarginBottom.GetValue());

      // This is null when no font is selected.
      result.Font = (FontFamily)CBSchriftart.SelectedItem;
      result.AddressFieldPositionTable = AddressFields;
      result.SelectedAddressFieldPositionID = SelectedAddressFieldID;
      // IsChecked.Value throws if a check box is in the indeterminate state.
      result.PaintFoldMarks = CBFaltmarken.IsChecked.Value;
      result.PaintSiteNumbers = CBSeitenzahlen.IsChecked.Value;
      result.PaintSiteNumbersBeginnPageTwo = CBSeite2.IsChecked.Value;

      result.FirstPageDifferent = CBFirstPageDifferent.IsChecked.Value;
      result.PaintSender = CBAddress.IsChecked.Value;

      result.FirstPageDifferentBorder = new Thickness(MarginLeft.GetValue(), MarginTop.GetValue(), MarginRight.GetValue(), MarginBottom.GetValue());
      result.Letterhead = Container.XpsDocumentAsBytes;

      return result;
    }

    private void SetData(PrintLayoutRecord _Value) {
      ID = _Value.ID;

      TBCaption.Text = _Value.Caption;
      AMarginLeft.Text = _Value.DefaultBorder.Left.ToString();
      AMarginTop.Text = _Value.DefaultBorder.Top.ToString();
      AMarginRight.Text = _Value.DefaultBorder.Right.ToString();
      AMarginBottom.Text = _Value.DefaultBorder.Bottom.ToString();

      // The font is matched by family name; if no installed family matches, the previous selection
      // stays.
      foreach(FontFamily ff in Fonts.SystemFontFamilies) {
        if(ff.Source == _Value.Font.Source) {
          CBSchriftart.SelectedItem = ff;
          break;
        }
      }

      // The table is assigned before the selected ID, so the ID lookup searches the new table's
      // rows.
      AddressFields = _Value.AddressFieldPositionTable;
      SelectedAddressFieldID = (int)_Value.SelectedAddressFieldPositionID;


      CBFaltmarken.IsChecked = _Value.PaintFoldMarks;
      CBAddress.IsChecked = _Value.PaintSender;
      CBSeitenzahlen.IsChecked = _Value.PaintSiteNumbers;
      CBSeite2.IsChecked = _Value.PaintSiteNumbersBeginnPageTwo;

      CBFirstPageDifferent.IsChecked = _Value.FirstPageDifferent;

      MarginLeft.Text = _Value.FirstPageDifferentBorder.Left.ToString();
      MarginTop.Text = _Value.FirstPageDifferentBorder.Top.ToString();
      MarginRight.Text = _Value.FirstPageDifferentBorder.Right.ToString();
      MarginBottom.Text = _Value.FirstPageDifferentBorder.Bottom.ToString();

      // With no letterhead in the record, the container and viewer keep what they held.
      if(_Value.Letterhead != null) { //this is important, because the user wont find out that there is no Letterhead until the calc Update, where default Thicknes is used anyway
        Container.SetXpsDoc(_Value.Letterhead);
        DocViewer.Document = (Container.XpsDocument);
      }
    }

    #region Background Stuff

    private void BtnLoad_Click(object sender, RoutedEventArgs e) {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.DefaultExt = ".xps";
      dialog.Filter = "XPS Dokument (*.xps)|*.xps";

      // A cancelled dialog gives false and leaves the current letterhead in place.
      bool o = (bool)dialog.ShowDialog().GetValueOrDefault(false);
      if(o) {
        Container.SetXpsDoc(dialog.FileName);
        // The container gets the file path, while the viewer gets its own read-only XpsDocument on
        // the same file.
        XpsDocument Doc = new XpsDocument(dialog.FileName, FileAccess.Read);

        DocViewer.Document = (Doc);
      }
    }

    private void BtnDelete_Click(object sender, RoutedEventArgs e) {
      // Both the viewer and the container are cleared; the container is what supplies Letterhead
      // in GetData.
      DocViewer.Document = null;
      Container.SetXpsDocNull();
    }

    private void CBFirstPageDifferent_Checked(object sender, RoutedEventArgs e) {
      // The toolbar and viewer appear only while the first page differs. The margin group header
      // switches to "Folgeseiten" and DocContent draws its border.
      MiddleContent.Width = new GridLength(1, GridUnitType.Star);
      BKToolBar.Visibility = Visibility.Visible;
      Seitenraender.Header = "Folgeseiten";
      DocViewer.Visibility = Visibility.Visible;
      DocContent.HideBorder = false;
    }

    private void CBFirstPageDifferent_Unchecked(object sender, RoutedEventArgs e) {

      // A width of 0 pixels collapses the middle grid column.
      MiddleContent.Width = new GridLength(0, GridUnitType.Pixel);
      BKToolBar.Visibility = Visibility.Collapsed;
      Seitenraender.Header = "Seitenränder";
      DocViewer.Visibility = Visibility.Collapsed;

      DocContent.HideBorder = true;
      

    }

    private void CBAddress_Checked(object sender, RoutedEventArgs e) {
      // The CBAddress box, saved as PaintSender, drives the preview's HideFoldMarks flag.
      DocContent.HideFoldMarks = false;
    }

    private void CBAddress_Unchecked(object sender, RoutedEventArgs e) {
      DocContent.HideFoldMarks = true;
    }

    #endregion


  }

}
