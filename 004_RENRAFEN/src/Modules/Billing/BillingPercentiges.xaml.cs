using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing
{
    /// <summary>
    /// One VAT line of a bill: caption ("Zzgl. 19 %:") and amount.
    /// </summary>
    public partial class BillingPercentiges : UserControl
    {
        public BillingPercentiges()
        {
            InitializeComponent();
        }
    }
}
