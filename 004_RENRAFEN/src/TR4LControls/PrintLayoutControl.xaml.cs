/*
 * Shows the print layouts as tabs, one PrintLayoutControlItem per tab, backed by the main window's
 * PrintLayoutManager. After loading, a short background wait runs. Its completion, on the UI
 * thread, hides the default tab's remove button and rebuilds the tabs from the manager's records.
 * Focusing the new-layout tab adds a blank layout. SaveLayouts reads every layout tab back, gives
 * unsaved ones an ID, hands the list to the manager and has the main window recalculate its print
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace RENRAFEN.TR4LControls {
  /// <summary>
  /// Interaction logic for PrintLayoutControl.xaml
  /// </summary> 
  public partial class PrintLayoutControl : UserControl {

    #region Constructor
    PrintLayoutDataManager Manager;
    public PrintLayoutControl() {
      InitializeComponent();
      Manager = App.MainWindowInstance.PrintLayoutManager;
      this.Loaded += PrintLayoutControl_Loaded;
      
    }
    #endregion Constructor

    void PrintLayoutControl_Loaded(object sender, RoutedEventArgs e) {
      // Unsubscribing stops a later Loaded event from rebuilding the tabs through LoadLayouts,
      // which would discard unsaved edits.
      this.Loaded -= PrintLayoutControl_Loaded;
      JB.Threading.Async.RunAsyncWait(bw_DoWork, bw_RunWorkerCompleted, null, null, null, waitControl);
    }

    private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
      System.Threading.Thread.Sleep(50);
    }

    void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
      // The tab changes are run through the Dispatcher so they happen on the UI thread.
      Dispatcher.Invoke(new Action(() => {

        ((PrintLayoutControlItem)DefaultItem.Content).btnRemoveLayout.Visibility = Visibility.Hidden;

        LoadLayouts();
      }));
    }


    void NewLayoutTabItem_GotFocus(object sender, RoutedEventArgs e) {
      AddNewLayout();
    }

    /// <summary>
    /// Removing and re-adding keeps the new-layout tab last after layout tabs are appended behind
    /// it.
    /// </summary>
    private void CalcTabPosition() {
      TheTabControl.Items.Remove(NewLayoutTabItem);
      TheTabControl.Items.Add(NewLayoutTabItem);
    }

    private void AddNewLayout() {
      var TI = new TabItem();
      var UC = new PrintLayoutControlItem();
      TI.Content = UC;

      UC.TBCaption.Text = "Bezeichnung";

      this.TheTabControl.Items.Add(TI);
      this.TheTabControl.SelectedItem = TI;

      CalcTabPosition();

      UC.TBCaption.SelectAll();
      UC.Focus();
    }

    private void AddLayout(PrintLayoutRecord _PrintLayoutRecord) {
      // A record with ID 0 is the default layout and fills the fixed first tab instead of getting
      // a tab of its own.
      if(_PrintLayoutRecord.ID == 0) {
        //Process Default
        ((PrintLayoutControlItem)DefaultItem.Content).Data = _PrintLayoutRecord;
        return;
      }

      //else continue
      var TI = new TabItem();
      var UC = new PrintLayoutControlItem();
      TI.Content = UC;

      this.TheTabControl.Items.Add(TI);
      UC.Data = _PrintLayoutRecord;
    }

    public void SaveLayouts() {
      List<PrintLayoutRecord> TheResult = new List<PrintLayoutRecord>();

      #region Identify new Layouts
      List<int> LayoutIDs = new List<int>();
      // The first pass collects the IDs already held (0 and up) so the second pass can avoid them.
      // Tabs whose content is not a PrintLayoutControlItem are skipped.
      foreach(TabItem TI in TheTabControl.Items) {
        if(TI.Content is PrintLayoutControlItem) {
          PrintLayoutRecord PLR = ((PrintLayoutControlItem)TI.Content).Data;
          if(PLR.ID > -1)
            LayoutIDs.Add(PLR.ID);
        }
      }
      #endregion Identify new Layouts

      #region Put new Layouts
      foreach(TabItem TI in TheTabControl.Items) {
        // This is reset for each tab, so every new layout gets the lowest ID not yet taken. With
        // 0, 1 and 3 in use, two new layouts get 2 and then 4.
        int UnUsed = 0;
        if(TI.Content is PrintLayoutControlItem) {
          PrintLayoutRecord PLR = ((PrintLayoutControlItem)TI.Content).Data;
          if(PLR.ID < 0) {

            while(LayoutIDs.Contains(UnUsed))
              UnUsed++;

            PLR.ID = UnUsed;
            LayoutIDs.Add(UnUsed);
          }
          // Records are collected in tab order, so the default tab's record comes first.
          TheResult.Add(PLR);
        }
      }
      #endregion Put new Layouts

      Manager.PrintLayoutSettings = TheResult;

      App.MainWindowInstance.CalcPrintLayoutUI(null); //Recalculate the PrintLayout for Printing

    }

    public void LoadLayouts() {
      // Clearing drops any unsaved edits before the fixed default and new-layout tabs are put
      // back.
      TheTabControl.Items.Clear();
      TheTabControl.Items.Add(DefaultItem);
      TheTabControl.Items.Add(NewLayoutTabItem);

      foreach(PrintLayoutRecord PLR in Manager.PrintLayoutSettings) {
        AddLayout(PLR);
      }

      CalcTabPosition();

      TheTabControl.SelectedIndex = 0;



    }
  }
}
