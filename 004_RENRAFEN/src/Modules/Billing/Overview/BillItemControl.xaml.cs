/*
 * Shows one bill as a list entry. The constructor copies the DataRow fields into text blocks,
 * shades non-alternate entries and paints a colour gradient. IsCanceled shows a strike line and
 * disables the entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Data;
using TaldaRio.WPF.UI;

namespace RENRAFEN.Modules.Billing.Overview
{
    /// <summary>
    /// Rechnungsanzeige in der "BillListingControl"-ListBox
    /// </summary>
    public partial class BillItemControl : UserControl
    {
        /// <summary>
        /// Erstellt eine neue BillItemControl-Instanz
        /// </summary>
        /// <param name="row">DataRow. Felder: 'ID', 'DateBill', 'Caption', 'Waehrung', 'Color', 'KundenNr', 'BillNr', 'Value', 'IsCanceled'</param>
        public BillItemControl(DataRow row, bool isAlternate)
        {
            // IsAlternate is kept even when row is null, and then the control stays empty with its
            // default background.
            IsAlternate = isAlternate;
            InitializeComponent();

            if (row == null)
                return;

            // Non-alternate entries get the system control colour at alpha 64 of 255, which
            // striping relies on, while alternate entries keep the default background.
            if (!IsAlternate)
                Background = new SolidColorBrush(Color.FromArgb(64, System.Windows.SystemColors.ControlBrush.Color.R, System.Windows.SystemColors.ControlBrush.Color.G, System.Windows.SystemColors.ControlBrush.Color.B));

            // The direct casts need ID as long, DateBill as DateTime, Value as double and
            // IsCanceled as bool; DBNull or another type throws InvalidCastException.
            BillID = (long)row["ID"];
            TBRechnungsNr.Text = row["BillNr"].ToString();
            TBDate.Text = ((DateTime)row["DateBill"]).ToShortDateString();
            TBValue.Text = Money.SetMoney((double)row["Value"], row["Waehrung"].ToString());
            // Set through the property so that the strike line and IsEnabled follow the value.
            IsCanceled = (bool)row["IsCanceled"];

            TBMandant.Text = row["Caption"].ToString();
            TBKundenNr.Text = row["KundenNr"].ToString();

            // The gradient runs left to right, from the row colour at 30% of the width to
            // transparent at the right edge.
            BG.Background = new LinearGradientBrush(General.ConvertColorHtmlString(row["Color"].ToString()), Colors.Transparent, new Point(0.3, 0), new Point(1, 0));
        }

        public bool IsCanceled
        {
            get
            {
                return isCanceled;
            }
            set
            {
                if (value)
                {
                    theLine.Visibility = System.Windows.Visibility.Visible;
                    this.IsEnabled = false;
                }
                else
                {
                    theLine.Visibility = System.Windows.Visibility.Collapsed;
                    this.IsEnabled = true;
                }
                isCanceled = value;
            }
        }
        bool isCanceled = false;

        public bool IsChecked
        {
            get
            {
                // A null (indeterminate) checkbox state counts as unchecked.
                return ((bool)(CBCheck.IsChecked == true ? true : false));
            }
        }

        public long BillID;
        public bool IsAlternate;
    }
}
