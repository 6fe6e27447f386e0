/*
 * Represents one editable bill position row whose quantity, unit amount and VAT fields are
 * validated as they change. A valid combination recomputes the row price and its USt entry, and
 * then asks the owning BillPositionControl to recompute the totals. The owner is reached by
 * walking Parent from this item through a StackPanel and then a Grid, so the item must sit in
 * exactly that layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TaldaRio.WPF.UI;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Data;
using RENRAFEN.Modules.Settings.Central;

namespace RENRAFEN.Modules.AdditionContent.Pages.InterneControls
{
    public partial class BillPositionItem : UserControl
    {
        public BillPositionItem()
        {
            InitializeComponent();
        }

        #region private fields

        /// <summary>
        /// When true, the quantity field is divided by 60 before pricing.
        /// </summary>
        public bool IsTimeProduct = false;

        /// <summary>
        /// This position's VAT rate and amount, collected and grouped by BillPositionControl.Calc.
        /// </summary>
        public UStItem USt = new UStItem();

        #endregion

        #region private methods

        private void X_Click(object sender, RoutedEventArgs e)
        {
            // The owner is fetched before removal, because once the item is removed Parent is null
            // and the chain can no longer be walked.
            var billPositionControl = (BillPositionControl)((Grid)((StackPanel)Parent).Parent).Parent;

            ((StackPanel)Parent).Children.Remove(this);

            billPositionControl.Calc();
        }

        private void TBQuantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Texts set while the owner builds the item fire this before the item is loaded and
            // placed in the panel; they are ignored so the parent chain is not walked before it
            // exists.
            if (!IsLoaded) return;
            var _Quantity = 0;
            // Only whole numbers are valid quantities; an invalid entry turns the box orange and
            // skips recalculation.
            var _IsValid = Int32.TryParse((sender as TextBox).Text, out _Quantity);
            SetTextBoxUI(_IsValid, (sender as TextBox));
            if (_IsValid)
                Calc();
        }

        private void TBAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded) return;
            var sep = ((BillPositionControl)((Grid)((StackPanel)Parent).Parent).Parent).currency;
            var _Amount = 0.0d;
            var _IsValid = Money.GetMoney((sender as TextBox).Text, sep, out _Amount);
            SetTextBoxUI(_IsValid, (sender as TextBox));
            if (_IsValid)
                Calc();
        }

        private void TBVAT_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded) return;
            var _VAT = 0.0d;
            // The VAT text is parsed like a money value, with % in place of the currency symbol.
            var _IsValid = Money.GetMoney((sender as TextBox).Text, "%", out _VAT);
            SetTextBoxUI(_IsValid, (sender as TextBox));
            if (_IsValid)
                Calc();
        }

        private void SetTextBoxUI(bool _IsValid, TextBox _TextBox)
        {
            _TextBox.Background = new SolidColorBrush(_IsValid ? Colors.Transparent : Colors.Orange);
        }

        /// <summary>
        /// Machnt den Preis der Position und bestimmt den Betrag für den UStItem.
        /// </summary>
        private void CalcItem()
        {
            var sep = ((BillPositionControl)((Grid)((StackPanel)Parent).Parent).Parent).currency;
            var _Quantity = 0;
            var _Amount = 0.0d;
            var _VAT = 0.0d;
            var _QuantityIsValid = Int32.TryParse(TBQuantity.Text, out _Quantity);
            var _AmountIsValid = Money.GetMoney(TBAmount.Text, sep, out _Amount);
            var _VATIsValid = Money.GetMoney(TBVAT.Text, "%", out _VAT);
            // If any field is invalid, the previous price and USt values stay unchanged.
            if (_QuantityIsValid && _AmountIsValid && _VATIsValid)
            {
                // E.g. for a time product, 90 entered at 12.50 gives 1.5 × 12.50 = 18.75; at 19 %
                // the USt value is 18.75 × 0.19 = 3.5625.
                var _q = IsTimeProduct ? ((double)_Quantity / 60.0d) : _Quantity;
                var amound = _q * _Amount;
                TBAPrice.Text = Money.SetMoney(amound, sep);
                USt.Percentige = TBVAT.Text;
                USt.sortValue = _VAT / 100d;
                USt.Value = amound * USt.sortValue;
            }
        }

        private void Calc()
        {
            if (IsLoaded)
            {
                // The row is updated first because the owner's Calc reads this item's price text
                // and USt.
                CalcItem();
                ((BillPositionControl)((Grid)((StackPanel)Parent).Parent).Parent).Calc();
            }
        }

        #endregion
    }
}
