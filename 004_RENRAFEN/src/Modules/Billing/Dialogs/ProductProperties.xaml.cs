/*
 * Backs a product-editing dialog. Four two-way-bound dependency properties hold the product's
 * name, description, package ID and VAT ID. The save and cancel handlers store the outcome in
 * Result and then close the window. Save can run only when the name has non-whitespace text and
 * both IDs are positive, so the -1 defaults keep it blocked until real IDs arrive. Once the window
 * has loaded, a value-changed subscription on ProductName keeps the title in step with the name,
 * and closing the window removes that subscription.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Windows.Controls;
using RENRAFEN.Modules.Data;
using RENRAFEN.Modules.Billing.Internal;
using System.ComponentModel;

namespace RENRAFEN.Modules.Billing.Dialogs
{
    /// <summary>
    /// Interaction logic for ProductProperties.xaml
    /// </summary>
    public partial class ProductProperties : TR4LWindow
    {
        /// <summary>
        /// Static, so one command object of each kind is shared by every instance of the dialog.
        /// </summary>
        public static RoutedCommand SaveCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();

        /// <summary>
        /// Defaults to "Neues Produkt", so a fresh dialog already has a non-empty name and meets
        /// that part of the Save condition.
        /// </summary>
        public static readonly DependencyProperty ProductNameProperty = DependencyProperty.Register("ProductName",
                typeof(string), typeof(ProductProperties), new FrameworkPropertyMetadata("Neues Produkt",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Per-instance descriptor used to attach and detach the ProductName change listener for
        /// this window.
        /// </summary>
        DependencyPropertyDescriptor ProductNameChangedDescriptor = DependencyPropertyDescriptor.FromProperty(ProductNameProperty, typeof(ProductProperties));

        public static readonly DependencyProperty ProductDescriptionProperty = DependencyProperty.Register("ProductDescription",
                typeof(string), typeof(ProductProperties), new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Registered under the name "ProductPackageID", which is the name bindings must use. The
        /// default of -1 fails the &gt; 0 check in SaveCB_CanExecute.
        /// </summary>
        public static readonly DependencyProperty ProductPackage_IDProperty = DependencyProperty.Register("ProductPackageID",
                typeof(long), typeof(ProductProperties), new FrameworkPropertyMetadata((long)-1,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Registered as "VATID". The default of -1 means no VAT rate is chosen, so Save stays
        /// disabled until a positive ID is set.
        /// </summary>
        public static readonly DependencyProperty VAT_IDProperty = DependencyProperty.Register("VATID",
                typeof(long), typeof(ProductProperties), new FrameworkPropertyMetadata((long)-1,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ProductProperties()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ProductProperties_Loaded);
        }

        ~ProductProperties()
        {
            ProductNameChangedDescriptor.RemoveValueChanged(this, ProductNameChanged);
        }

        /// <summary>
        /// Unhooks itself first, so a later Loaded event cannot add a second value-changed
        /// subscription. The Closed lambda removes the one subscription that was added.
        /// </summary>
        void ProductProperties_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(ProductProperties_Loaded);

            ProductNameChangedDescriptor.AddValueChanged(this, ProductNameChanged);
            this.Closed += (s, args) => ProductNameChangedDescriptor.RemoveValueChanged(this, ProductNameChanged);
        }

        /// <summary>
        /// Example: setting ProductName to "Beratung" sets the title to "Produkteigenschaften:
        /// Beratung". The title is rewritten only while it is non-null.
        /// </summary>
        private void ProductNameChanged(object sender, EventArgs e)
        {
            if (this.Title != null)
                this.Title = "Produkteigenschaften: " + this.ProductName;
        }

        #region Properties

        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); }
        }

        public string ProductDescription
        {
            get { return (string)GetValue(ProductDescriptionProperty); }
            set { SetValue(ProductDescriptionProperty, value); }
        }

        public long ProductPackageID
        {
            get { return (long)GetValue(ProductPackage_IDProperty); }
            set 
            { 
                SetValue(ProductPackage_IDProperty, value);
            }
        }

        public long VATID
        {
            get { return (long)GetValue(VAT_IDProperty); }
            set 
            { 
                SetValue(VAT_IDProperty, value);
            }
        }

        /// <summary>
        /// Null until a command runs; true after Save and false after Cancel.
        /// </summary>
        public Nullable<bool> Result { get; set; }
        #endregion

        #region Command Handlers

        private void SaveCB_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Example: name "Test", VATID 1 and ProductPackageID -1 gives false, because the
            // package ID still has its default.
            e.CanExecute = !string.IsNullOrWhiteSpace(this.ProductName) && this.VATID > 0 && this.ProductPackageID > 0;
        }

        private void SaveCB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Result = true;
            this.Close();
        }

        private void CancelCB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Result = false;
            this.Close();
        }
        #endregion

    }
}
