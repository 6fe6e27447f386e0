/*
 * Edits a single Contract in a WPF page. On Loaded, ReadContractData copies the contract's fields
 * into the controls; the user edits them, and Save parses them back onto the contract and calls
 * Contract.Save. The contract type, taken from the constructor or worked out from which IDs are
 * set, decides which client and project pickers are shown and enabled, and isContractTypeValid
 * checks that the IDs the type needs are present. CanIBeSaved gathers every input check and drives
 * the save command's CanExecute. A client ID set on the page before Loaded takes precedence over
 * the contract's own.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using RENRAFEN.Modules.Billing.Internal;
using JB;
using JB.Threading;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for ContractPage.xaml
    /// </summary>
    public partial class ContractPage : Page, INotifyPropertyChanged, ISaveable
    {
        #region Nofity

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The empty-string default follows the WPF convention that an empty property name means
        /// all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public Contract Contract { get; internal set; }
        
        /// <summary>
        /// Null means no project or client is chosen; the combination of the two decides the
        /// contract type in ReadContractType.
        /// </summary>
        private Nullable<Int64> projectID;
        private Nullable<Int64> clientID;
        private ContractType contractType;
        /// <summary>
        /// Setting the type also adjusts the UI: a base contract hides groupContractType, a client
        /// contract fixes and hides the type combo box and hides the project picker, and a project
        /// contract fixes and hides the combo box only. No branch makes anything visible again, and
        /// null leaves the UI untouched.
        /// </summary>
        public ContractType ContractType
        {
            get
            {
                return contractType;
            }
            internal set
            {
                contractType = value;
                if (contractType == null)
                    return;

                if (contractType == StaticTables.ContractTypes.BaseContract)
                    groupContractType.Visibility = Visibility.Collapsed;
                else if (contractType == StaticTables.ContractTypes.ClientContract)
                {
                    cbVertragsart.SelectedItem = StaticTables.ContractTypes.ClientContract;
                    cbVertragsart.Visibility = Visibility.Collapsed;
                    dpProject.Visibility = Visibility.Collapsed;
                }
                else if (contractType == StaticTables.ContractTypes.ProjectContract)
                {
                    cbVertragsart.SelectedItem = StaticTables.ContractTypes.ProjectContract;
                    cbVertragsart.Visibility = Visibility.Collapsed;
                }
            }
        }

        private Boolean isDateValid;
        public Boolean IsDateValid
        {
            get
            {
                return isDateValid;
            }
            set
            {
                // Returning on an unchanged value avoids raising PropertyChanged when nothing
                // changed.
                if (isDateValid == value)
                    return;

                isDateValid = value;
                this.NotifyPropertyChanged("IsDateValid");
            }
        }
        private void onIsDateValid()
        {
            this.IsDateValid = this.getIsDateValid();
        }
        /// <summary>
        /// Returns false while any of the four date controls is still null. Otherwise the range
        /// counts as invalid only when both checkboxes are checked, both dates are picked and
        /// valid-from is later than valid-to. Unchecking either bound makes it valid again.
        /// </summary>
        private Boolean getIsDateValid()
        {
            if (dpGueltigVon == null || dpGueltigBis == null || cbGueltigVon == null || cbGueltigBis == null)
                return false;

            if (cbGueltigBis.IsChecked.HasValue && cbGueltigBis.IsChecked.Value &&
                cbGueltigVon.IsChecked.HasValue && cbGueltigVon.IsChecked.Value &&
                dpGueltigVon.SelectedDate.HasValue && dpGueltigBis.SelectedDate.HasValue &&
                dpGueltigVon.SelectedDate.Value > dpGueltigBis.SelectedDate.Value)
                return false;

            return true;
        }

        /// <summary>
        /// Only fills in a type that is still unset: no IDs gives a base contract, a client alone
        /// gives a client contract, and both give a project contract. A project without a client
        /// leaves the type null, which isContractTypeValid rejects.
        /// </summary>
        private void ReadContractType()
        {
            if (ContractType == null)
            {
                if (!projectID.HasValue && !clientID.HasValue)
                    ContractType = StaticTables.ContractTypes.BaseContract;
                else if (clientID.HasValue && !projectID.HasValue)
                    ContractType = StaticTables.ContractTypes.ClientContract;
                else if (clientID.HasValue && projectID.HasValue)
                    ContractType = StaticTables.ContractTypes.ProjectContract;
            }
        }

#region Routed commands

        public static RoutedCommand chooseProject = new RoutedCommand();
#endregion
#region Constructor
        public ContractPage(Contract _Contract)
        {
            InitializeComponent();
            Contract = _Contract;
            this.Loaded += ContractPage_Loaded;
        }
        /// <summary>
        /// The field is written directly here, bypassing the setter's UI changes.
        /// ContractPage_Loaded applies them later by assigning the same value through the property.
        /// </summary>
        public ContractPage(Contract _Contract, ContractType _ContractType)
        {
            InitializeComponent();
            Contract = _Contract;
            this.Loaded += ContractPage_Loaded;
            this.contractType = _ContractType;
        }
#endregion

        /// <summary>
        /// Order matters: the data is read first so the type and IDs are known, then picker
        /// enabling and date validity are refreshed. Finally the type is reassigned through its
        /// setter so its visibility rules win over the combo box selection made in
        /// ReadContractData.
        /// </summary>
        void ContractPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReadContractData();
            this.cbVertragsart_SelectionChanged(sender, null);
            this.onIsDateValid();
            this.ContractType = this.contractType;

            // Applies UserSecurity's Disabled mode for the AllowContractCreateModify right to this
            // page.
            UserSecurity.SetUIAccess(this, UserSecurity.UIAccessMode.Disabled, new String[] { "AllowContractCreateModify" });

            // A client already fixed by the time the page loads is shown but cannot be changed,
            // because its picker is hidden.
            if (this.ClientID.HasValue)
                this.dpClient.Visibility = Visibility.Collapsed;
        }

        public Nullable<Int64> ClientID
        {
            get
            {
                return clientID;
            }
            // Setting the client ID through this property also refreshes the client caption shown
            // in tbClient.
            set
            {
                clientID = value;
                this.FetchClientName();
            }
        }

        private void ReadContractData()
        {
            projectID = Contract.Project_ID;
            // The contract's client is used only if none was set on the page beforehand.
            if (!clientID.HasValue)
                this.ClientID = Contract.Client_ID;

            tbBezeichnung.Text = Contract.Caption;
            tbBeschreibung.Text = Contract.Description;
            tbRounding.Text = !Contract.Rounding.HasValue ? String.Empty : Contract.Rounding.Value.ToString();

            // The discount is stored as a fraction and shown as a percentage: 0.025 becomes 2.5
            // and is formatted with "N", for example "2.50" under a culture using a dot as the
            // decimal separator.
            tbSkontoProzent.Text = (Contract.CashDiscountValue * 100).ToString("N");
            tbSkontoTage.Text = Contract.CashDiscountDays.ToString();
            tbZahlungszielTage.Text = Contract.TermOfCreditInDays.ToString();

            cbGueltigBis.IsChecked = Contract.ValidTo.HasValue;
            cbGueltigVon.IsChecked = Contract.ValidFrom.HasValue;
            // An unset date still gets today in its picker, but its checkbox stays unchecked, so
            // Save writes null back.
            dpGueltigVon.SelectedDate = Contract.ValidFrom.HasValue ? Contract.ValidFrom.Value : DateTime.Now;
            dpGueltigBis.SelectedDate = Contract.ValidTo.HasValue ? Contract.ValidTo.Value : DateTime.Now;

            // Index 1 is picked for contracts with a project and 0 otherwise; the ContractType
            // setter may later overwrite the selection.
            cbVertragsart.SelectedIndex = projectID.HasValue ? 1 : 0;
            this.ReadContractType();

            FetchClientName();
            FetchProjectName();
        }

        private void FetchClientName()
        {
            // The caption is looked up synchronously in StaticTables.Clients; an unknown ID leaves
            // the text unchanged.
            if (!clientID.HasValue || tbClient == null)
                return;

            DataRow dataRow = StaticTables.Clients.FindByID(clientID.Value);
            if (dataRow == null)
                return;

            tbClient.Text = (String)dataRow["Caption"];
        }

        private void FetchProjectName()
        {
            if (!projectID.HasValue)
                return;
            // The project is looked up in the background through Async.Run, with the ID passed as
            // the worker's argument. The completion callback writes the caption and does nothing
            // when no row was found.
            Async.Run(delegate(Object s, DoWorkEventArgs e)
                {
                    Projects projects = new Projects();
                    e.Result = projects.FindByID((Int64)e.Argument);
                },
                delegate(Object ss, RunWorkerCompletedEventArgs ee)
                {
                    if (ee.Result == null)
                        return;
                    tbProject.Text = (String)((DataRow)ee.Result)["Caption"];
                },
                projectID.Value);
        }

        private void cbVertragsart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also runs from Loaded with null arguments, and can fire before the pickers exist,
            // hence the null checks.
            if (cbVertragsart.SelectedItem == null || dpClient == null || dpProject == null)
                return;

            ContractType type = (ContractType)cbVertragsart.SelectedItem;
            // Each ContractType's own flags decide whether the client and project pickers can be
            // used.
            dpClient.IsEnabled = type.IsClientEnabled;
            dpProject.IsEnabled = type.IsProjectEnabled;
        }

        private void btnChooseClient_Click(object sender, RoutedEventArgs e)
        {
            Dialogs.ClientSelection dialog = new RENRAFEN.Modules.Billing.Dialogs.ClientSelection();
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Owner = System.Windows.Window.GetWindow(this);
            dialog.ShowDialog();
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                // The field is written directly, skipping the ClientID setter's lookup, because
                // the dialog already supplies the caption.
                clientID = dialog.ID;
                tbClient.Text = dialog.Caption;
            }
        }

        private void chooseProjectCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A project can only be chosen within a client, so the command stays disabled until a
            // client ID exists.
            e.CanExecute = this.clientID.HasValue;
        }

        private void chooseProjectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reading clientID.Value relies on the CanExecute check above.
            RENRAFEN.Modules.Billing.Dialogs.ProjectSelection dialog = new RENRAFEN.Modules.Billing.Dialogs.ProjectSelection(this.clientID.Value);
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Owner = System.Windows.Window.GetWindow(this);
            dialog.ShowDialog();
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                projectID = dialog.ID;
                tbProject.Text = dialog.Caption;
            }
        }
        
        /// <summary>
        /// A project contract needs both IDs, a client contract needs a client, and a base contract
        /// needs neither; an unset type fails.
        /// </summary>
        private Boolean isContractTypeValid()
        {
            return
                (this.ContractType == StaticTables.ContractTypes.ProjectContract && projectID.HasValue && clientID.HasValue) ||
                (StaticTables.ContractTypes.ClientContract == this.ContractType && clientID.HasValue) ||
                ContractType == StaticTables.ContractTypes.BaseContract;
        }

#region ISaveable
        public void DisableInternalStorageUI()
        {
            btnSave.IsEnabled = false;
            btnSave.Visibility = Visibility.Collapsed;
        }
        public Boolean CanIBeSaved()
        {
            // Caption, discount percentage, discount days and credit term must be non-empty;
            // rounding may stay blank. Whitespace-only text passes these checks and is turned into
            // "0" by Save.
            if (tbBezeichnung.Text.Length > 0 && 
                tbSkontoProzent.Text.Length > 0 &&
                tbSkontoTage.Text.Length > 0 && 
                tbZahlungszielTage.Text.Length > 0)
            {
                Int32 value;
                Single floatValue;
                if ((String.IsNullOrWhiteSpace(tbSkontoProzent.Text) || Single.TryParse(tbSkontoProzent.Text, out floatValue)) &&
                    (String.IsNullOrWhiteSpace(tbSkontoTage.Text) || Int32.TryParse(tbSkontoTage.Text, out value)) &&
                    (String.IsNullOrWhiteSpace(tbZahlungszielTage.Text) || Int32.TryParse(tbZahlungszielTage.Text, out value)) &&
                    (String.IsNullOrWhiteSpace(tbRounding.Text) || Int32.TryParse(tbRounding.Text, out value)) &&
                    this.isContractTypeValid() &&
                    this.getIsDateValid())
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Callers should check CanIBeSaved first, because Int32.Parse and Double.Parse throw on
        /// text that does not parse.
        /// </summary>
        public void Save()
        {
            tbSkontoProzent.Text = String.IsNullOrWhiteSpace(tbSkontoProzent.Text) ? "0" : tbSkontoProzent.Text;
            tbSkontoTage.Text = String.IsNullOrWhiteSpace(tbSkontoTage.Text) ? "0" : tbSkontoTage.Text;
            tbZahlungszielTage.Text = String.IsNullOrWhiteSpace(tbZahlungszielTage.Text) ? "0" : tbZahlungszielTage.Text;

            // An unchecked bound is cleared in its picker so the contract receives null for it.
            if (!cbGueltigVon.IsChecked.Value)
                dpGueltigVon.SelectedDate = null;
            if (!cbGueltigBis.IsChecked.Value)
                dpGueltigBis.SelectedDate = null;

            Contract.Project_ID = this.projectID;
            Contract.Client_ID = this.clientID;
            Contract.Caption = tbBezeichnung.Text;
            Contract.Description = tbBeschreibung.Text;
            if (String.IsNullOrWhiteSpace(tbRounding.Text))
                Contract.Rounding = null;
            else
                Contract.Rounding = Int32.Parse(tbRounding.Text);

            // The percentage is turned back into a fraction: "2.5" is stored as 0.025.
            Contract.CashDiscountValue = Double.Parse(tbSkontoProzent.Text) / 100;
            Contract.CashDiscountDays = Int32.Parse(tbSkontoTage.Text);
            Contract.TermOfCreditInDays = Int32.Parse(tbZahlungszielTage.Text);

            Contract.ValidTo = dpGueltigBis.SelectedDate;
            Contract.ValidFrom = dpGueltigVon.SelectedDate;

            Contract.Save();
            // Fills in the contract type if it was still unset, using the IDs that were just
            // saved.
            this.ReadContractType();
        }
#endregion

        private void saveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF re-queries this as input changes, so the save command is enabled exactly while
            // CanIBeSaved holds.
            e.CanExecute = this.CanIBeSaved();
        }
        private void saveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Save();
        }
        /// <summary>
        /// Changes to the date pickers refresh IsDateValid so bindings on it update.
        /// </summary>
        private void dpGueltigVon_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.onIsDateValid();
        }
        private void dpGueltigVon_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            this.onIsDateValid();
        }

    }
}
