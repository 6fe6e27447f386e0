using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.AdditionContent.Pages
{
    /// <summary>
    /// Base for pages showing client/project data; ClientRow and ProjectRow are filled once, when
    /// the page first loads.
    /// </summary>
    public class PageBase : Page
    {
        #region public fields

        public DataRow ClientRow;
        public DataRow ProjectRow;

        #endregion

        #region private methods

        /// <summary>
        /// Initialisiert die Eigenschaften ClientRow und ProjectRow.
        /// </summary>
        private void initRows()
        {
            var window = Window.GetWindow(this);
            // Inside an AdditionContentWindow the window's rows win; otherwise the main window's
            // current list selections are used.
            if (window != null && window is AdditionContentWindow)
            {
                ClientRow = ((AdditionContentWindow)window).ClientRow;
                ProjectRow = ((AdditionContentWindow)window).ProjectRow;
            }
            else
            {
                if (App.MainWindowInstance.lbChooseClient.SelectedItem != null)
                {
                    ClientRow = ((DataRowView)App.MainWindowInstance.lbChooseClient.SelectedItem).Row;
                }
                if (App.MainWindowInstance.lbChooseProject.SelectedItem != null)
                {
                    ProjectRow = ((DataRowView)App.MainWindowInstance.lbChooseProject.SelectedItem).Row;
                }
            }
            // Reloads the client from the database so the row has every column used later
            // (address, colour, identifier). Rows[0] throws if the ID no longer exists.
            if (ClientRow != null)
            {
                var clientTable = new global::RENRAFEN.tr4lDataTableAdapters.tbl_clientsTableAdapter();
                clientTable.ClearBeforeFill = true;
                ClientRow = clientTable.GetDataByID(ClientRow.Field<long>("ID")).Rows[0];
            }
            else if (ProjectRow != null)
            {
                // With only a project chosen, its owning client is loaded through Client_ID so
                // address and colour are still available.
                var clientTable = new global::RENRAFEN.tr4lDataTableAdapters.tbl_clientsTableAdapter() { ClearBeforeFill = true };
                ClientRow = clientTable.GetDataByID(ProjectRow.Field<long>("Client_ID")).Rows[0];
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Initialisiert eine neue <see cref="PageBase"/> (Konstruktor).
        /// </summary>
        public PageBase()
        {
            Loaded += PageBase_Loaded;
            Unloaded += PageBase_Unloaded;
        }

        #endregion

        #region events

        /// <summary>
        /// Behandelt Ereignisse des Typs Loaded für die PageBase.
        /// </summary>
        /// <param name="sender">Der Auslöser des Ereignisses. </param>
        /// <param name="e">Einen Objekt dass auf zusätzliche Informationen des aufgetretenen Ereignisses zugreifen kann. </param>
        private void PageBase_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= PageBase_Loaded;
            initRows();
        }

        #endregion


        #region public methods

        /// <summary>
        /// Initialisiert eine in <see cref="PageBase" /> (alternativ Konstruktor)
        /// </summary>
        /// <param name="_ClientRow">Row des Clients</param>
        /// <param name="_ProjectRow">Row des Projektes</param>
        public PageBase(DataRow _ClientRow = null, DataRow _ProjectRow = null)
        {
            // Same event wiring as the parameterless constructor; rows passed here are still
            // replaced by initRows on load.
            Loaded += PageBase_Loaded;
            Unloaded += PageBase_Unloaded;
            ClientRow = _ClientRow;
            ProjectRow = _ProjectRow;
        }

        private void PageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= PageBase_Unloaded;
        }

        #endregion
    }
}
