/*
 * Hosts the bill list in a page for one optional client; the parameterless constructor leaves
 * ClientID null and never sets the list's ClientID.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Overview
{
    public partial class BillListingPage : Page
    {
        public long? ClientID { get; internal set; }

        public BillListingPage()
        {
            InitializeComponent();
        }

        public BillListingPage(long? clientID = null)
        {
            ClientID = clientID;
            // The call must come before billListing is used, because InitializeComponent creates
            // that element.
            InitializeComponent();
            billListing.ClientID = clientID;
        }
    }
}
