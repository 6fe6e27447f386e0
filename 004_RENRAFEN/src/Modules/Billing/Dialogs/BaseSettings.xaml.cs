/*
 * Runs a billing setup check as soon as it is constructed and, if something is missing, shows
 * itself as a modal dialog that walks through four steps: database tables, a base contract, a
 * time-cost price and a travel-distance price on that contract. The constructor starts a
 * background table check. Its completion calls RequirementsCheck, which loads products, contracts
 * and contract details in the background and passes them to RequirementsCheck2 and
 * CheckForBaseContract. Each step flag raises PropertyChanged, and once all four are true the
 * window closes itself. CheckCompleted reports the cancel state at most once, whether the check
 * passes or the window closes.
 */
using JB.Threading;
using TaldaRio.WPF;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using RENRAFEN.Modules.Billing.Internal;
using RALDAVEL.Library.Modules.DataBaseManager;
using System.Security.Cryptography;
using RENRAFEN.Modules.Billing.Pages;
using TaldaRio.WPF.UI;



namespace RENRAFEN.Modules.Billing.Dialogs
{
    /// <summary>
    /// Interaktionslogik für BaseSettings.xaml
    /// </summary>
    public partial class BaseSettings : Window, INotifyPropertyChanged, Internal.IWasCancelled
    {
        /// <summary>
        /// Implements IWasCancelled by returning WasCanceled; it is also the value passed to
        /// CheckCompleted.
        /// </summary>
        public bool GetWasCancelled()
        {
            return WasCanceled;
        }

        /// <summary>
        /// Carries the three loaded tables from the background work in RequirementsCheck to its
        /// completion callback, which copies them into the window's fields.
        /// </summary>
        private class ResultSet
        {
            public Contracts contracts;
            public ContractProductDetails contractDetails;
            public Products products;
        }


        /// <summary>
        /// Backing field of the first step, set from the result of the database table check.
        /// </summary>
        private bool isStepTableStructureCompleted = false;
        public bool IsStepTableStructureCompleted
        {
            get
            {
                return isStepTableStructureCompleted;
            }
            internal set
            {
                // Returning early on an equal value means PropertyChanged, and with it the
                // auto-close check in BaseSettings_PropertyChanged, fires only on a real change.
                if (IsStepTableStructureCompleted == value)
                    return;
                isStepTableStructureCompleted = value;
                NotifyPropertyChanged();
            }
        }
        private bool isStepBaseContractCompleted = false;
        
        public bool IsStepBaseContractCompleted
        {
            get
            {
                return isStepBaseContractCompleted;
            }
            internal set
            {
                if (IsStepBaseContractCompleted == value)
                    return;
                isStepBaseContractCompleted = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Set by CheckForTimeCosts, or directly from the result of the time-cost price window.
        /// </summary>
        private bool isStepTimeCostsCompleted = false;
        /// <summary>
        /// Old: Contract is being available and has at least one position with time costs in it...
        /// </summary>
        public bool IsStepTimeCostsCompleted
        {
            get
            {
                return isStepTimeCostsCompleted;
            }
            internal set
            {
                if (IsStepTimeCostsCompleted == value)
                    return;
                isStepTimeCostsCompleted = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Set by CheckForTravelCosts, or directly from the result of the travel-distance price
        /// window.
        /// </summary>
        private bool isStepDistanceCostsCompleted = false;
        /// <summary>
        /// Old: Contract is being available and has at last one position with distance costs in it...
        /// </summary>
        public bool IsStepDistanceCostsCompleted
        {
            get
            {
                return isStepDistanceCostsCompleted;
            }
            internal set
            {
                if (IsStepDistanceCostsCompleted == value)
                    return;
                isStepDistanceCostsCompleted = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Chosen by CheckForBaseContract; the price steps use its ID, so they depend on it being
        /// set first.
        /// </summary>
        public Internal.Contract BaseContract { get; internal set; }


        /// <summary>
        /// Guards CheckCompleted so it fires once, whether from RequirementsCheck2 or from the
        /// Closed handler.
        /// </summary>
        bool WasEventFired = false;
        /// <summary>
        /// Ensures ShowDialog is called at most once, even though RequirementsCheck and
        /// RequirementsCheck2 can each reach it and the check can be relaunched.
        /// </summary>
        bool IsShown = false;
        /// <summary>
        /// Stops RequirementsCheck from starting a second data load while one is still in flight,
        /// for example when SetTableStructureResync triggers it twice.
        /// </summary>
        bool CheckIsRunning = false;

        public bool WasCanceled { get; internal set; }


        public delegate void CheckCompletedHandler(bool WasCanceled);
        /// <summary>
        /// Fires when this window closes, passing the WasCanceled proeprty.
        /// </summary>
        public event CheckCompletedHandler CheckCompleted;
        /// <summary>
        /// The optional handler is subscribed before LaunchCheck starts the background work, so an
        /// early result can reach it. Closed is attached afterwards and handles the cancel state
        /// when the window closes.
        /// </summary>
        public BaseSettings(CheckCompletedHandler checkCompleted = null)
        {
            InitializeComponent();
            if (checkCompleted != null)
                CheckCompleted += new CheckCompletedHandler(checkCompleted.Invoke);

            PropertyChanged += BaseSettings_PropertyChanged;

            LaunchCheck();
            Closed += BaseSettings_Closed;
        }

        bool SaveClicked = false;
        /// <summary>
        /// Closing without Save counts as cancelled, but if all four steps are complete the result
        /// is forced to not cancelled. Example: the user clicks Cancel after every step is done,
        /// and CheckCompleted still receives false.
        /// </summary>
        private void BaseSettings_Closed(object sender, EventArgs e)
        {
            if (!SaveClicked)
                WasCanceled = true;
            if (IsStepBaseContractCompleted && IsStepDistanceCostsCompleted && IsStepTableStructureCompleted && IsStepTimeCostsCompleted)
                WasCanceled = false;
            if (CheckCompleted != null && !WasEventFired)
            {
                WasEventFired = true;
                CheckCompleted(GetWasCancelled());
            }
        }
        /// <summary>
        /// Starts the whole chain again from the table check. The base contract window also calls
        /// it after a save, so the check reruns with fresh data.
        /// </summary>
        private void LaunchCheck()
        {
            FetchStepTableStructureCompleted();
        }
        /// <summary>
        /// Every step setter lands here, so completing the last open step from any path closes the
        /// dialog with WasCanceled false.
        /// </summary>
        private void BaseSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsStepBaseContractCompleted && IsStepDistanceCostsCompleted && IsStepTableStructureCompleted && IsStepTimeCostsCompleted)
            {
                WasCanceled = false;
                Close();
            }
        }


        #region Requirements Check

        /// <summary>
        /// Filled only by the completion callback in RequirementsCheck. Null while a load is
        /// running, which RequirementsCheck2 and the command handlers test for.
        /// </summary>
        Contracts contracts;
        ContractProductDetails contractDetails;
        Products products;
        /// <summary>
        /// Returns until all three tables are present. If no usable base contract is found, it
        /// resets CheckIsRunning before ShowDialog, because ShowDialog blocks and the caller's own
        /// reset would otherwise wait until the window closes.
        /// </summary>
        private void RequirementsCheck2()
        {
            if (contractDetails == null || contracts == null || products == null)
                return;

            if(!CheckForBaseContract())
            {
                if(!IsShown)
                {
                    IsShown = true;
                    CheckIsRunning = false;
                    ShowDialog();
                }
              
            }
            else
            {
                if (CheckCompleted != null && !WasEventFired)
                {
                    WasEventFired = true;
                    CheckCompleted(GetWasCancelled());
                }
            }
        }

        /// <summary>
        /// If the tables are missing, the dialog is shown modally right here. ShowDialog blocks, so
        /// the second condition below is evaluated only after the window closes, against the state
        /// at that point.
        /// </summary>
        private void RequirementsCheck()
        {
            if (!IsStepTableStructureCompleted && !IsShown)
            {
                IsShown = true;
                ShowDialog();
            }
            if (IsStepTableStructureCompleted && !CheckIsRunning)
            {
                CheckIsRunning = true;
                // The fields are cleared before loading, so RequirementsCheck2 and the step
                // commands do nothing until the new data has arrived.
                contractDetails = null;
                contracts = null;
                products = null;
                Async.Run((object ss, DoWorkEventArgs ee)=>
                {
                    ResultSet rs = new ResultSet();
                    rs.products = new Products(true, false);
                    rs.contracts = new Contracts();
                    rs.contractDetails = new ContractProductDetails();
                    ee.Result = rs;
                }, (object sss, RunWorkerCompletedEventArgs eee) =>
                {

                    // CheckIsRunning is reset before the worker's exception is rethrown on the
                    // completion callback, so a later check can still start.
                    if (eee.Error != null)
                    {
                        CheckIsRunning = false;
                        throw eee.Error;
                    }
                    ResultSet rs = (ResultSet)eee.Result;
                    products = rs.products;
                    contracts = rs.contracts;
                    contractDetails = rs.contractDetails;

                    RequirementsCheck2();
                    
                    CheckIsRunning = false;
                });
                
            } 
           

        }



        /// <summary>
        /// The work and completion methods take the work and completed event args of
        /// BackgroundWorker. The database call runs in the first, and the step update in the
        /// second.
        /// </summary>
        private void FetchStepTableStructureCompleted()
        {
            Async.Run(GetStepTableStructureAsync, GetStepTableStructureResync);
        }
        /// <summary>
        /// Reports whether all required tables exist, using the configured connection string.
        /// </summary>
        private void GetStepTableStructureAsync(object sender, DoWorkEventArgs e)
        {
            DBManager dBManager = new DBManager(Properties.Settings.Default.tr4lConnectionString);
            e.Result = dBManager.AreAllDBTablesExisting();
        }
        /// <summary>
        /// An error or a non-bool result counts as incomplete. Example: if the database call
        /// throws, e.Error is set, isExisting becomes null and the step flag becomes false. The
        /// check then continues through RequirementsCheck either way.
        /// </summary>
        private void GetStepTableStructureResync(object sender, RunWorkerCompletedEventArgs e)
        {
            bool? isExisting = e.Error == null ? e.Result as bool? : null;
            IsStepTableStructureCompleted = isExisting != null && isExisting.Value;
            RequirementsCheck();
        }
        #endregion
        #region ModifyTableStructure
        /// <summary>
        /// Creates the tables in the background, then measures the step again rather than assuming
        /// success.
        /// </summary>
        private void ApplyStepTableStructure()
        {
            Async.Run(SetTableStructureAsync, SetTableStructureResync);
        }

        /// <summary>
        /// Reruns the existence check, so the step flag reflects the database after creation.
        /// RequirementsCheck is reached twice, through GetStepTableStructureResync and directly,
        /// and CheckIsRunning keeps this to one data load.
        /// </summary>
        private void SetTableStructureResync(object sender, RunWorkerCompletedEventArgs e)
        {
            Async.Run(GetStepTableStructureAsync, (s, ee) =>
            {
                GetStepTableStructureResync(s, ee);
                RequirementsCheck();

                MessageBox.Show("Die Tabellenstruktur wurde erfolgreich angepasst", "Vorgang abgeschlossen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            });
        }
        private void SetTableStructureAsync(object sender, DoWorkEventArgs e)
        {
            DBManager dBManager = new DBManager(Properties.Settings.Default.tr4lConnectionString);
            dBManager.CreateDBTables();
        }

        #endregion

        #region Check for Base Contract
        /// <summary>
        /// Returns false when there is no base contract, so the dialog is shown. A row is taken as
        /// the base contract when both validity dates are null, or when it is the only base
        /// contract. Its validity is then cleared and saved, making it open-ended.
        /// </summary>
        private bool CheckForBaseContract()
        {
            if (contracts.BaseContracts.Count <= 0)
                return false;


            bool hasToShowHintForNullFromAndToValues = false;
            bool hasToShowHintForNullValues = false;

            // The loop stops at the first matching row, so the flags only reflect the rows visited
            // up to that point.
            foreach (DataRowView row in contracts.BaseContracts)
            {
                if (row.Row.IsNull("ValidFrom"))
                    hasToShowHintForNullValues = true;

                if (row.Row.IsNull("ValidTo"))
                    hasToShowHintForNullFromAndToValues = true;


                if ((row.Row.IsNull("ValidFrom") && row.Row.IsNull("ValidTo")) || contracts.BaseContracts.Count == 1)
                {
                    BaseContract = contracts.GetContract(row.Row);
                    BaseContract.ValidFrom = null;
                    BaseContract.ValidTo = null;
                    BaseContract.Save();
                    break;
                }
            }

            IsStepBaseContractCompleted = BaseContract != null;

            // Reached only if no row matched but some date was null. A message is shown, and the
            // window closes as saved and not cancelled, and true is returned, so
            // RequirementsCheck2 then fires CheckCompleted. The message is a warning when both
            // flags are set and an error otherwise.
            if (BaseContract == null && (hasToShowHintForNullFromAndToValues || hasToShowHintForNullValues))
            {
                if (hasToShowHintForNullValues && hasToShowHintForNullFromAndToValues)
                {
                    
                    MessageBox.Show("Es konnte kein eindeutiger Basisvertrag ermittelt werden. Die Gültigkeit der bestehenden Basisverträge ist jedoch korrekt. Bitte überprüfen Sie in den Basisverträgen, ob für alle Benutzer Dienstleistungspreise für Zeitabrechnung und Reisekilometer festgelegt wurden.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    
                    MessageBox.Show("Ihre Basisverträge weisen keine offene Gültigkeit für Gültig von / Gültig bis auf. Bitte sorgen Sie dafür, je ein Basisvertrag durchgehend gültig ist.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                SaveClicked = true;
                WasCanceled = false;
                Close();
                return true;
            }

            // Both price checks run only when the first succeeds, so a missing time price leaves
            // the distance flag untouched.
            return CheckForTimeCosts() && CheckForTravelCosts();
        }
        /// <summary>
        /// Counts current rows in contract details for the time-record product on the base
        /// contract. Example: product ID 5 and contract ID 12 give the filter "Product_ID = 5 AND
        /// Contract_ID = 12", and one or more rows completes the step.
        /// </summary>
        private bool CheckForTimeCosts()
        {
            if (BaseContract == null)
                return false;

            DataView cpdView = new DataView(contractDetails, string.Format("Product_ID = {0} AND Contract_ID = {1}", products.TimeRecord.ID, BaseContract.ID), string.Empty, DataViewRowState.CurrentRows);
            IsStepTimeCostsCompleted = cpdView.Count >= 1;
            return IsStepTimeCostsCompleted;
        }

        /// <summary>
        /// Same as CheckForTimeCosts but for the travel-distance product, setting the distance
        /// step.
        /// </summary>
        private bool CheckForTravelCosts()
        {
            if (BaseContract == null)
                return false;

            DataView cpdView = new DataView(contractDetails, string.Format("Product_ID = {0} AND Contract_ID = {1}", products.TravelDistance.ID, BaseContract.ID), string.Empty, DataViewRowState.CurrentRows);
            IsStepDistanceCostsCompleted = cpdView.Count >= 1;
            return IsStepDistanceCostsCompleted;
        }
        #endregion

        #region Command Validations
        /// <summary>
        /// Save is enabled only when every step is complete.
        /// </summary>
        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (IsStepBaseContractCompleted && IsStepDistanceCostsCompleted &&
                IsStepTableStructureCompleted && IsStepTimeCostsCompleted);
        }

        /// <summary>
        /// The table step can be run only while the tables are still missing. The later steps are
        /// enabled in order, each requiring the ones before it.
        /// </summary>
        private void CommandStepTableStructureBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsStepTableStructureCompleted;
        }

        private void CommandStepBaseContractBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsStepTableStructureCompleted;
        }

        private void CommandStepTimeCostsCompletedBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsStepTableStructureCompleted && IsStepBaseContractCompleted;
        }

        /// <summary>
        /// Closed will still clear WasCanceled if all four steps happen to be complete.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            WasCanceled = true;
            Close();
        }
        #endregion

        #region Command Executions

        /// <summary>
        /// SaveClicked keeps the Closed handler from marking the result as cancelled.
        /// </summary>
        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveClicked = true;
            WasCanceled = false;
            Close();
        }

        private void CommandStepTableStructureBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyStepTableStructure();
        }
        /// <summary>
        /// Opens a non-modal editor for a new base contract, owned by this window. Nothing happens
        /// until contracts has been loaded.
        /// </summary>
        private void CommandStepBaseContractBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (contracts == null)
                return;
            FrameWindow frame = new FrameWindow(new ContractPage(contracts.NewContract(), StaticTables.ContractTypes.BaseContract));
            frame.Closed += baseContract_Closed;
            frame.Owner = this;
            frame.Show();
        }
        /// <summary>
        /// Creates a price row for the base contract. Once the page has loaded, it is tied to the
        /// time-record product. The step flag is then set from whether that window was cancelled,
        /// not by querying the data again.
        /// </summary>
        private void CommandStepTimeCostsCompletedBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (contractDetails == null || products == null)
                return;
            QuantityPricePage qPP = new QuantityPricePage(contractDetails.NewContractProductDetail(BaseContract.ID), StaticTables.ReferenceTypes.TypeProduct);
            qPP.Loaded += TimeCostsPage_Loaded;
            FrameWindow frame = new FrameWindow(qPP);
            frame.Closed += StepTimeCostsWindow_Closed;
            frame.Owner = this;
            frame.Show();
        }
        private void TimeCostsPage_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as QuantityPricePage).SetReference(products.TimeRecord.ID, true);
        }
        /// <summary>
        /// Same as the time-cost step, but tied to the travel-distance product and setting the
        /// distance flag.
        /// </summary>
        private void CommandStepDistanceCostsCompletedBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (contractDetails == null || products == null)
                return;
            QuantityPricePage qPP = new QuantityPricePage(contractDetails.NewContractProductDetail(BaseContract.ID), StaticTables.ReferenceTypes.TypeProduct);
            qPP.Loaded += StepDistancePage_Loaded;
            FrameWindow frame = new FrameWindow(qPP);
            frame.Closed += StepDistanceWindow_Closed;
            frame.Owner = this;
            frame.Show();
        }
        private void StepDistancePage_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as QuantityPricePage).SetReference(products.TravelDistance.ID, true);
        }


        /// <summary>
        /// Only a saved contract reruns the full check, which reloads contracts and may pick the
        /// new one as BaseContract.
        /// </summary>
        private void baseContract_Closed(object sender, EventArgs e)
        {
            if (!(sender as FrameWindow).GetWasCancelled())
                LaunchCheck();
        }

        /// <summary>
        /// Completing the step here can be what triggers the auto-close in
        /// BaseSettings_PropertyChanged.
        /// </summary>
        private void StepTimeCostsWindow_Closed(object sender, EventArgs e)
        {
            var frame = sender as FrameWindow;
            IsStepTimeCostsCompleted = !frame.GetWasCancelled();
        }
        private void StepDistanceWindow_Closed(object sender, EventArgs e)
        {
            var frame = sender as FrameWindow;
            IsStepDistanceCostsCompleted = !frame.GetWasCancelled();
        }


        #endregion


        /// <summary>
        /// Static, so all instances share these commands, and the command handlers above decide
        /// when each one is enabled.
        /// </summary>
        public static RoutedCommand CommandStepTableStructure = new RoutedCommand();
        public static RoutedCommand CommandStepBaseContract = new RoutedCommand();
        public static RoutedCommand CommandStepTimeCostsCompleted = new RoutedCommand();
        public static RoutedCommand CommandStepDistanceCostsCompleted = new RoutedCommand();


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify a certain Property, which Proeprty is specified in the <paramref name="propertyName"/> string
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The property name comes from the caller's member name, so each step setter reports
            // its own property without a string literal.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
