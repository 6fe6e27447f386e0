/*
 * Category settings page: on first load it fills tbl_category of the shared tr4lData resource
 * through a table adapter, and its buttons import from Excel, add a row named in a dialog, and
 * save. Rows stay in memory until save calls Update. The grid is disabled for users without
 * AllowCategoryManagement.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RENRAFEN.Dialogs;
using RENRAFEN.IO;

namespace RENRAFEN.Modules.Settings.Central.Pages
{
    public partial class ResortPage : Page
    {
        tr4lData tr4lData;
        RENRAFEN.tr4lDataTableAdapters.tbl_categoryTableAdapter tr4lDatatbl_categoryTableAdapter;

        public ResortPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ResortPage_Loaded);

            UserSecurity.SetUIAccess(this.MainGrid, UserSecurity.UIAccessMode.Disabled, new string[] { "AllowCategoryManagement" });
        }

        private void ResortPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching the handler makes the fill run only once, even if the page raises Loaded
            // again after being navigated back to.
            Loaded -= new RoutedEventHandler(ResortPage_Loaded);
            try
            {
                tr4lData = (tr4lData)FindResource("tr4lData");
                tr4lDatatbl_categoryTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_categoryTableAdapter();
                tr4lDatatbl_categoryTableAdapter.Fill(tr4lData.tbl_category);
                ((CollectionViewSource)FindResource("tbl_categoryViewSource")).View.MoveCurrentToFirst();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        private void importCategory_Click(object sender, RoutedEventArgs e)
        {
            ExcelImport.ImportResorts(tr4lData);
        }

        private void newCategory_Click(object sender, RoutedEventArgs e)
        {
            var window = new MasterData_NewCategory();
            // ShowDialog returns a nullable bool; a null result counts as cancelled, the same as
            // false.
            if (!(window.ShowDialog() ?? false))
                return;
            var newcategory = tr4lData.tbl_category.Newtbl_categoryRow();
            newcategory.Caption = window.TB_Category.Text;

            // The row only enters the in-memory table; writing it out is left to
            // saveCategory_Click.
            tr4lData.tbl_category.Addtbl_categoryRow(newcategory);
        }

        private void saveCategory_Click(object sender, RoutedEventArgs e)
        {
            // Shifting focus lets the grid commit an open cell edit to its row before Update runs,
            // so a value still being typed is included.
            tbl_categoryDataGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            tr4lDatatbl_categoryTableAdapter.Update(tr4lData.tbl_category);
        }
    }
}
