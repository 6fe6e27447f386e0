/*
 * Window with the bill list for an optional client; it passes that client to the list and gives
 * the list its DocViewer as Browser.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Overview
{
    public partial class BillListingWindow : TR4LWindow
    {
        public long? ClientID { get; internal set; }

        public BillListingWindow(long? clientID = (long?)null)
        {
            ClientID = clientID;

            InitializeComponent();

            billListing.ClientID = clientID;
            billListing.Browser = DocViewer;
        }
    }
}
