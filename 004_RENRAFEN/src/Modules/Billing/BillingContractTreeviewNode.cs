/*
 * Shows a contract, a contract product detail or a plain caption as a WPF tree view item in the
 * billing contract tree. Each constructor fills the Caption and ContractNodeType dependency
 * properties and the Data object, then calls InitializeUI to copy Caption into Header. For
 * contracts and details, the node subscribes to the object's PropertyChanged event. On any
 * property change, the handlers re-read the node type and refresh Header from the object's current
 * caption.
 */
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing
{
    public class BillingContractTreeviewNode : TreeViewItem
    {
        #region Properties

        /// <summary>
        /// Both are dependency properties, so XAML bindings, styles and triggers can read them. An
        /// unset Caption falls back to the default text in the metadata, and an unset node type
        /// falls back to Unknown.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(nameof(Caption), typeof(string), typeof(BillingContractTreeviewNode), new FrameworkPropertyMetadata("Keine Bezeichnung festgelegt."));
        public static readonly DependencyProperty ContractNodeTypeProperty = DependencyProperty.Register(nameof(ContractNodeType), typeof(Internal.ContractNodeType), typeof(BillingContractTreeviewNode), new FrameworkPropertyMetadata(Internal.ContractNodeType.Unknown));


        public string Caption
        {
            get
            {
                return (string)GetValue(CaptionProperty);
            }
            set
            {
                SetValue(CaptionProperty, value);
            }
        }
        public Internal.ContractNodeType ContractNodeType
        {
            get
            {
                return (Internal.ContractNodeType)GetValue(ContractNodeTypeProperty);
            }
            set
            {
                SetValue(ContractNodeTypeProperty, value);
            }
        }
        /// <summary>
        /// Holds the object the node was built from. The change handlers cast it back to Contract
        /// or ContractProductDetail, so it must keep the object passed to the matching constructor.
        /// </summary>
        public object Data { get; internal set; }

        #endregion

        /// <summary>
        /// Erstellt eine TreeViewItem für den Contract-Baum im Abrechnungssystem.
        /// </summary>
        /// <param name="_Contract">Contract</param>
        public BillingContractTreeviewNode(Contract _Contract)
        {
            // A contract type that matches none of the three branches leaves ContractNodeType at
            // its default, Unknown.
            if (_Contract.ContractType == StaticTables.ContractTypes.BaseContract)
                this.ContractNodeType = Internal.ContractNodeType.BaseContract;
            else if (_Contract.ContractType == StaticTables.ContractTypes.ClientContract)
                this.ContractNodeType = Internal.ContractNodeType.ClientContract;
            else if (_Contract.ContractType == StaticTables.ContractTypes.ProjectContract)
                this.ContractNodeType = Internal.ContractNodeType.ProjectContract;

            // Any later property change on the contract re-runs the type mapping and the header
            // update in the handler below.
            _Contract.PropertyChanged += (_Contract_PropertyChanged);

            this.Caption = _Contract.Caption;
            this.Data = _Contract;
            this.InitializeUI();
        }

        void _Contract_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The type is re-evaluated on every property change, whatever property e names. If no
            // type matches, the node keeps its previous value.
            Contract C = (this.Data as Contract);
            if (C.ContractType == StaticTables.ContractTypes.BaseContract)
                this.ContractNodeType = Internal.ContractNodeType.BaseContract;
            else if (C.ContractType == StaticTables.ContractTypes.ClientContract)
                this.ContractNodeType = Internal.ContractNodeType.ClientContract;
            else if (C.ContractType == StaticTables.ContractTypes.ProjectContract)
                this.ContractNodeType = Internal.ContractNodeType.ProjectContract;
            // Header is set directly, so the displayed text follows the contract while the Caption
            // dependency property keeps the value it got at construction.
            this.Header = (sender as Contract).Caption;
        }

        /// <summary>
        /// Erstellt eine TreeViewItem für den Contract-Baum im Abrechnungssystem.
        /// </summary>
        /// <param name="_ContractDetail">Contract Detail</param>
        public BillingContractTreeviewNode(ContractProductDetail _ContractDetail)
        {
            this.Caption = _ContractDetail.Caption;
            // Detail nodes take their type straight from the detail's NodeType instead of mapping
            // it from a contract type.
            this.ContractNodeType = _ContractDetail.NodeType;
            this.Data = _ContractDetail;
            _ContractDetail.PropertyChanged += (_ContractDetail_PropertyChanged);
            this.InitializeUI();
        }

        void _ContractDetail_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ContractProductDetail C = (this.Data as ContractProductDetail);
            this.Header = (sender as ContractProductDetail).Caption;
            this.ContractNodeType = C.NodeType;
        }

        /// <summary>
        /// Erstellt eine TreeViewItem für den Contract-Baum im Abrechnungssystem.
        /// </summary>
        /// <param name="_Caption">Caption, was angezeigt werden soll</param>
        /// <param name="_ContractType">Der Styl für den Baum bei TreeView.</param>
        /// <param name="_data">Das gebundene Objekt dieses Eintrages.</param>
        public BillingContractTreeviewNode(string _Caption, Internal.ContractNodeType _ContractType = Internal.ContractNodeType.Unknown, object _data = null)
        {
            this.Caption = _Caption;
            this.ContractNodeType = _ContractType;
            // Data may stay null here, and no change handler is attached, so this node never
            // updates itself.
            this.Data = _data;
            this.InitializeUI();
        }

        #region Methoden


        /// <summary>
        /// Copies Caption into Header. Caption must be set first, as every constructor does;
        /// otherwise the default caption text is shown.
        /// </summary>
        public void InitializeUI()
        {
            this.Header = Caption;
        }

        #endregion

    }
}
