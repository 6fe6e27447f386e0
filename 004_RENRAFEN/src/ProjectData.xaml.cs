/*
 * Edits an existing project or creates a new one for a client in a WPF dialog. Once the window's
 * source is initialized, it applies permission-based UI access and fills the typed dataset's
 * project and category tables. It then binds the grid to the row matching ProjectID and loads the
 * extension row that holds the limit value and status. For users allowed to change limits, a
 * background worker sums the project's recorded time. OK writes the project row through the table
 * adapter, saves the extension row and closes the window. The OK command stays disabled until
 * caption length, selections, limit validity and the permission-driven required fields all pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using RENRAFEN.tr4lDataTableAdapters;
using RENRAFEN.Modules;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Billing;
using System.Data.SqlClient;
using System.ComponentModel;

namespace RENRAFEN
{
    /// <summary>
    /// Interaction logic for ProjectData.xaml
    /// </summary>
    public partial class ProjectData : TR4LClientWindow
    {
        public static RoutedCommand dropCommand = new RoutedCommand();
        public static RoutedCommand moveCommand = new RoutedCommand();
        public static RoutedCommand OKCommand = new RoutedCommand();

        /// <summary>
        /// Default -1. It is read only when a new project row is built in
        /// OKCommandBinding_Executed, where it becomes the row's Client_ID.
        /// </summary>
        public static readonly DependencyProperty ClientIDProperty = DependencyProperty.Register("ClientID", typeof(long), typeof(ProjectData), new FrameworkPropertyMetadata(-1L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public long ClientID
        {
            get { return (long)this.GetValue(ClientIDProperty); }
            set { this.SetValue(ClientIDProperty, value); }
        }

        /// <summary>
        /// -1 means a new, unsaved project. Changes reach ProjectIDChanged only after the
        /// descriptor is hooked up in ProjectData_SourceInitialized, which is why that method also
        /// calls ProjectIDChanged once itself.
        /// </summary>
        public static readonly DependencyProperty ProjectIDProperty = DependencyProperty.Register("ProjectID", typeof(long), typeof(ProjectData), new FrameworkPropertyMetadata(-1L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public long ProjectID
        {
            get { return (long)this.GetValue(ProjectIDProperty); }
            set { this.SetValue(ProjectIDProperty, value); }
        }

        /// <summary>
        /// The row bound to grid1. After a new project is saved, it points at the newly added row,
        /// so the extension save can use its ID.
        /// </summary>
        private tr4lData.tbl_projectsRow row;

        private tbl_projectStatus ProjektStatusTable;
        private tbl_projectsExtension ProjektExtension;

        System.ComponentModel.DependencyPropertyDescriptor ProjectIDPropertyDescriptor;
        
        /// <summary>
        /// Depends on tbl_projects already being filled, because FindByID only searches rows held
        /// in memory. For -1 it clears the binding and makes the icon transparent. Otherwise it
        /// binds the row, colors the icon and appends the caption and reference to the current
        /// title, for example "...: Caption (R-1)".
        /// </summary>
        private void ProjectIDChanged(object sender, EventArgs e)
        {
            if (ProjectID == -1)
            {
                grid1.DataContext = null;
                UpdateIconColor(Colors.Transparent);
                return;
            }

            row = tr4lData.tbl_projects.FindByID(ProjectID);
            // Checked through the untyped indexer because the typed Description property throws on
            // DBNull. Replacing it with an empty string gives the bound text box a usable value.
            if (row["Description"] == DBNull.Value)
            {
                row.Description = string.Empty;
            }
            grid1.DataContext = row;
            UpdateIconColor(PColor);
            this.Title = this.Title + ": " + row.Caption;
            if (row.Reference.Length > 0) { this.Title = this.Title + " (" + row.Reference + ")"; }
        }

        private tr4lData tr4lData;
        private tr4lDataTableAdapters.tbl_projectsTableAdapter tr4lDatatbl_projectsTableAdapter;
        /// <summary>
        /// Stays transparent unless the color constructor is used.
        /// </summary>
        Color PColor = Colors.Transparent;

        public ProjectData()
        {
            InitializeComponent();
            // Setup is deferred to SourceInitialized so that ProjectID and ClientID, set by the
            // caller after construction, already hold their values.
            SourceInitialized += new EventHandler(ProjectData_SourceInitialized);
        }
        public ProjectData(Color _ProjectColor)
        {
            InitializeComponent();
            PColor = _ProjectColor;
            SourceInitialized += new EventHandler(ProjectData_SourceInitialized);
        }

        void ProjectData_SourceInitialized(object sender, EventArgs e)
        {
            // Each control's visibility or enabled state is tied to the listed permission names.
            UserSecurity.SetUIAccess(this.btnDelete, new string[] { "AllowDeleteClient", "AllowDeleteProject" });
            UserSecurity.SetUIAccess(this.SPValueControls, new string[] { "AllowChangeProjectDataLimits" });
            UserSecurity.SetUIAccess(this.CBProjektStatus, UserSecurity.UIAccessMode.DisabledAndCollapsed, new string[] { "AllowChangeProjectDataProjectStati" });

            // A bold label marks a field that IsDataChangedSuccessfullByUserAccess later requires,
            // so the label cue and the OK check use the same permission names.
            if (UserSecurity.HasAccess("IsRequiredProjectDataReference")) { this.LAkte.FontWeight = FontWeights.Bold; };
            if (UserSecurity.HasAccess("IsRequiredProjectDataDescription")) { this.LDescription.FontWeight = FontWeights.Bold; };
            if (UserSecurity.HasAccess("IsRequiredProjectDataRessort")) { this.LRessort.FontWeight = FontWeights.Bold; };
            if (UserSecurity.HasAccess("IsRequiredProjectDataLimit")) { this.LLimit.FontWeight = FontWeights.Bold; };

            // RemoveValueChanged on Closed undoes the subscription, since a descriptor
            // value-changed handler otherwise keeps a reference to the window.
            ProjectIDPropertyDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ProjectIDProperty, typeof(ProjectData));
            ProjectIDPropertyDescriptor.AddValueChanged(this, this.ProjectIDChanged);
            this.Closed += (s, args) => ProjectIDPropertyDescriptor.RemoveValueChanged(this, this.ProjectIDChanged);

            // The dataset is a shared XAML resource. Filling it here is what makes FindByID and
            // the category list work.
            this.tr4lData = (tr4lData)this.FindResource("tr4lData");
            this.tr4lDatatbl_projectsTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_projectsTableAdapter();
            this.tr4lDatatbl_projectsTableAdapter.Fill(this.tr4lData.tbl_projects);

            System.Windows.Data.CollectionViewSource tbl_projectsViewSource = ((System.Windows.Data.CollectionViewSource)(this.FindResource("tbl_projectsViewSource")));
            tbl_projectsViewSource.View.MoveCurrentToFirst();

            RENRAFEN.tr4lDataTableAdapters.tbl_categoryTableAdapter tbl_categoryTableAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_categoryTableAdapter();
            tbl_categoryTableAdapter.Fill(this.tr4lData.tbl_category);
            System.Windows.Data.CollectionViewSource tbl_categoryViewSource = ((System.Windows.Data.CollectionViewSource)(this.FindResource("tbl_categoryViewSource")));
            tbl_categoryViewSource.View.MoveCurrentToFirst();

            // Runs the binding for the initial ProjectID, because that value was set before the
            // descriptor existed.
            ProjectIDChanged(sender, e);

            ProjektStatusTable = new tbl_projectStatus(true);
            CBProjektStatus.ItemsSource = ProjektStatusTable.DefaultView;

            ProjektExtension = new tbl_projectsExtension();
            // Value is stored as 60 times the displayed amount. For example, a stored 600 shows as
            // 10, and OK multiplies by 60 again when saving.
            DataRow ProjektExtensionRow = ProjektExtension.ProjectExtensionRow(ProjectID);
            TBValue.Value = (double)ProjektExtensionRow["Value"] / 60d;
            CBProjektStatus.SelectedValue = (Int64)ProjektExtensionRow["Status_ID"];

            referenceNumber.Focus();

            // With no matching category, the first entry is selected.
            // IsDataChangedSuccessfullByUserAccess treats that entry as "not chosen" when the
            // Ressort field is required.
            if (category_IDComboBox.SelectedItem == null) { category_IDComboBox.SelectedIndex = 0; }

            // The current-usage lookup only feeds the limit controls, so it is skipped for users
            // who cannot change limits.
            if (!UserSecurity.HasAccess("AllowChangeProjectDataLimits")) { return; }

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // ProjectID is passed as the argument so the worker thread does not read the
            // dependency property.
            bw.RunWorkerAsync(ProjectID);
        }

        /// <summary>
        /// Runs off the UI thread. It sums the durations of finished time records in seconds and
        /// divides by 60, giving minutes rounded to one decimal. Any exception turns into a null
        /// result instead of propagating.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            long _ProjectID = (long)e.Argument;
            DataTable currentValue;
            try
            {
                currentValue = getDataTable("SELECT \r\n" +
                    "                                        ROUND(SUM(CAST(DATEDIFF(second, StartTime, EndTime) AS FLOAT)) / 60, 1) AS CurrentValue\r\n" +
                    "                                        FROM dbo.tbl_timerecords \r\n" + 
                "                                        WHERE EndTime IS NOT NULL AND Project_ID = @Project_ID",
                    RENRAFEN.Properties.Settings.Default.tr4lConnectionString,
                    new SqlParameter("@Project_ID", _ProjectID));
                e.Result = currentValue;
            }
            catch
            {
                e.Result = null;
                return;
            };

        }
        /// <summary>
        /// Runs on the UI thread. The zero text stays unless the query produced a non-null sum. For
        /// example, 5400 seconds of recorded time gives 90 minutes and is shown as 1.5 hours in
        /// current-culture "N" format.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            TBCurrentValue.Text = " (Derzeit 0,00 Stunden)";
            DataTable Result = (DataTable)e.Result;
            if (Result == null) { return; }

            // SUM over no matching rows returns NULL, so a project without finished records keeps
            // the zero text.
            if(Result.Rows.Count < 1 || Result.Rows[0]["CurrentValue"] == DBNull.Value){ return; }

            double CurrentValue = Result.Rows[0].Field<double>("CurrentValue");

            TBCurrentValue.Text = " (Derzeit " + (CurrentValue / 60d).ToString("N") + " Stunden)";
        }

        /// <summary>
        /// The whole result is loaded into memory. CloseConnection closes the connection once the
        /// reader is closed by DataTable.Load, and the using block disposes it in any case.
        /// </summary>
        public static System.Data.DataTable getDataTable(string _queryString, string _connectionString)
        {
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(_connectionString))
            {
                DataTable dt = new System.Data.DataTable();
                conn.Open();
                SqlCommand command = new SqlCommand(_queryString, conn);
                SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                dt.Load(reader);
                return dt;
            }
        }

        /// <summary>
        /// Same as the overload above, but values go in as SqlParameters instead of being placed
        /// inside the query text.
        /// </summary>
        private static System.Data.DataTable getDataTable(string _queryString, string _connectionString, params SqlParameter[] _parameters)
        {
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(_connectionString))
            {
                DataTable dt = new System.Data.DataTable();
                conn.Open();
                SqlCommand command = new SqlCommand(_queryString, conn);
                command.Parameters.AddRange(_parameters);
                SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                dt.Load(reader);
                return dt;
            }
        }

        private void OKCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Besides null guards for controls that may not exist yet, the caption must be 4 to
            // 255 characters, and both a category and a status must be selected.
            e.CanExecute = referenceNumber != null
                && captionTextBox != null
                && category_IDComboBox != null
                && category_IDComboBox.SelectedItem != null
                && captionTextBox.Text.Length >= 4
                && captionTextBox.Text.Length <= 255
                && CBProjektStatus != null
                && CBProjektStatus.SelectedItem != null
                && TBValue != null
                && TBValue.IsValid
                && IsDataChangedSuccessfullByUserAccess();
        }

        /// <summary>
        /// For a new project, a row is built from the controls and added to the table. Update then
        /// writes either that insert or the pending edits of the bound existing row.
        /// </summary>
        private void OKCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataRow _ProjektExtensionRow;

            if (ProjectID == -1)
            {
                tr4lData.tbl_projectsRow newrow = tr4lData.tbl_projects.Newtbl_projectsRow();
                newrow.Client_ID = ClientID;
                newrow.Category_ID = (Int64)category_IDComboBox.SelectedValue;
                newrow.Reference = referenceNumber.Text;
                newrow.Caption = captionTextBox.Text;
                newrow.Description = descriptionTextBox.Text;
                tr4lData.tbl_projects.Addtbl_projectsRow(newrow);
                row = newrow;
            }

            tr4lDatatbl_projectsTableAdapter.Update(row);

            // The extension row is looked up by row.ID after Update, so a new project uses the ID
            // the row holds once the insert has run.
            _ProjektExtensionRow = ProjektExtension.ProjectExtensionRow(row.ID);
            _ProjektExtensionRow["Value"] = TBValue.Value * 60d;
            _ProjektExtensionRow["Status_ID"] = (Int64)CBProjektStatus.SelectedValue;
            ProjektExtension.Save(_ProjektExtensionRow);

            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void deleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a saved project, with a positive ID, can be deleted. A new project (-1) cannot.
            e.CanExecute = ProjectID > 0L;
        }
        private void deleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie das Projekt wirklich löschen? Der Vorgang kann nicht rückgängig gemacht werden.", "Löschbestätigung",
                  MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // The window closes only when DeleteProject reports success.
            if (RENRAFEN.Modules.EraseManager.DeleteProject(ProjectID, false))
            {
                this.Close();
            }
        }

        private void moveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProjectID > 0L;
        }
        private void moveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The move is abandoned when HasAccessOrShoutDenied returns false.
            if (! UserSecurity.HasAccessOrShoutDenied("AllowMoveProject")) { return; }

            RENRAFEN.Modules.Project.MoveToClientDialog mtcd = new RENRAFEN.Modules.Project.MoveToClientDialog(ProjectID);
            mtcd.Owner = this;
            // The window closes only if the dialog returns true.
            if (mtcd.ShowDialog() == true)
            {
                this.Close();
            }
        }

        private void TBMoney_ValidValueChanged(object sender)
        {
            calc();
        }

        private void TBMoneyH_ValidValueChanged(object sender)
        {
            calc();
        }

        /// <summary>
        /// Recomputes only after load and while the calculator toggle is checked; an unchecked or
        /// indeterminate state does nothing. The limit is the money amount divided by the hourly
        /// amount, for example 1200 / 80 = 15. The result is also copied to the sample field.
        /// </summary>
        private void calc()
        {
            if (!this.IsLoaded) { return; }
            if (!TBCalc.IsChecked.HasValue) { return; }
            if (TBCalc.IsChecked.Value)
            {
                this.TBValue.Value = this.TBMoney.Value / this.TBMoneyH.Value;
                this.TBSampleValue.Value = this.TBValue.Value;
            }
        }

        /// <summary>
        /// Keeps TBValue in step with the sample field as it changes.
        /// </summary>
        private void SampleValueChanged(object sender)
        {
            this.TBValue.Value = this.TBSampleValue.Value;
        }

        /// <summary>
        /// Closes the calculator popup and applies the sample value to the limit.
        /// </summary>
        private void PopupOK_Click(object sender, RoutedEventArgs e)
        {
            this.SPCalc.IsOpen = false;
            this.TBValue.Value = this.TBSampleValue.Value;
        }

        public bool IsDataChangedSuccessfullByUserAccess()
        {
            // Returns false before load, so OK stays disabled until the controls are ready.
            if (!this.IsLoaded){ return false; }
            if (UserSecurity.HasAccess("IsRequiredProjectDataReference"))
            {
                // IsNullOrWhiteSpace already covers the empty case, so reference text made only of
                // spaces counts as missing.
                if (string.IsNullOrEmpty(this.referenceNumber.Text) || string.IsNullOrWhiteSpace(this.referenceNumber.Text))
                {
                    return false;
                }
            }
            if (UserSecurity.HasAccess("IsRequiredProjectDataDescription"))
            {
                if (string.IsNullOrEmpty(this.descriptionTextBox.Text) || string.IsNullOrWhiteSpace(this.descriptionTextBox.Text))
                {
                    return false;
                }
            }
            if (UserSecurity.HasAccess("IsRequiredProjectDataRessort"))
            {
                // The first category row counts as "no category", which matches the index-0
                // default chosen in ProjectData_SourceInitialized.
                if (this.category_IDComboBox.SelectedValue == null || (long)this.category_IDComboBox.SelectedValue == this.tr4lData.tbl_category[0].ID)
                {
                    return false;
                }
            }
            if (UserSecurity.HasAccess("AllowChangeProjectDataLimits"))
            {
                // The limit is required only for users who can edit it, and it must then be
                // greater than zero.
                if (UserSecurity.HasAccess("IsRequiredProjectDataLimit") && !(this.TBValue.Value > 0))
                {
                    return false;
                }
            }

            return true;

        }
    }
}
