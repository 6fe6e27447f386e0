/*
 * Recomputes and shows the invoice totals whenever the time section or the product section reports
 * a change. Calc parses each project sum from its displayed text and adds the product total to get
 * the net amount. It then gathers tax items from every user row, product row and product, merges
 * them into one line per rate in sortValue order, and adds those amounts to the net to get the
 * gross amount. Waehrung is the currency passed to each Money call for parsing and formatting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RENRAFEN.Modules.Billing.Print.Processing;

namespace RENRAFEN.Modules.Billing
{
    public partial class DocumentCreatorProdukt : UserControl
    {

        public string Waehrung;

        public DocumentCreatorProdukt()
        {
            this.InitializeComponent();

            // Both subscriptions lead to Calc, so a change in either section refreshes every total
            // on this control.
            TimeControl.CalculationChangeEvent += TimeControl_CalculationChangeEvent;
            ProductControl.AddProductEvent += ProductControl_AddProductEvent;
        }

        private void ProductControl_AddProductEvent(object sender)
        {
            this.Calc();
        }

        private void TimeControl_CalculationChangeEvent(object sender)
        {
            this.Calc();
        }

        private void Calc()
        {
            double Gesamt = 0;

            // Each project's sum is read back from its displayed text in Waehrung, so the total
            // matches what the rows show.
            foreach (BillingProject DI in this.TimeControl.ProjectRows.Children)
            {
                double d;
                Money.GetMoney(DI.TBProjektSummeValue.Text, Waehrung, out d);
                Gesamt = Gesamt + d;
            }

            var GesamtnettoBetrag = Gesamt + this.ProductControl.GesamtBetrag;

            TBGesamtBetrag.Text = Money.SetMoney(GesamtnettoBetrag, Waehrung);

            //----- SUMMIEREN DER USt-POS

            var USts = new List<UStItem>();
            // Zeit
            foreach (BillingProject DI in this.TimeControl.ProjectRows.Children)
            {
                foreach (BillingUser DU in DI.UserRows.Children)
                {
                    USts.Add(DU.USt);
                }
                foreach (BillingUser DU in DI.ProductRows.Children)
                {
                    USts.Add(DU.USt);
                }

            }

            // Produkte
            foreach (BillingProductItem PI in this.ProductControl.Produkts.Children)
            {
                // A product that has cumulative sub-items contributes only their tax items, not
                // its own.
                if (PI.KumItems.Children.Count < 1)
                {
                    USts.Add(PI.USt);
                }
                else
                {
                    foreach (ProductKumItem KPI in PI.KumItems.Children)
                    {
                        USts.Add(KPI.USt);
                    }
                }
            }

            //-------- Sortierung von USt-Stapeln
            var USts2 = new List<UStItem>();
            foreach (UStItem DU in USts)
            {
                UStItem ipu = null;

                // Scans the groups for one with the same rate; the first item seen for a rate sets
                // that group's sortValue.
                foreach (UStItem DU2 in USts2)
                {
                    if (DU2.Percentige == DU.Percentige)
                    {
                        ipu = DU2;
                        break;
                    }
                }
                if (ipu == null)
                {
                    ipu = new UStItem();
                    ipu.Percentige = DU.Percentige;
                    ipu.Value = 0;
                    ipu.sortValue = DU.sortValue;

                    USts2.Add(ipu);
                }
                // Amounts at the same rate add up, e.g. two items at one rate with 10 and 5 give a
                // single line of 15.
                ipu.Value = ipu.Value + DU.Value;

            }
            // Ordnen der USts

            var USts3 = (from usp in USts2
                         orderby usp.sortValue
                         select usp).ToList();


            // The panel is rebuilt from scratch on every call, so lines for rates no longer
            // present disappear.
            UStPercentiges.Children.Clear();

            foreach (var DU in USts3)
            {
                var bp = new BillingPercentiges();
                bp.TBCaption.Text = "Zzgl. " + DU.Percentige + ":";
                bp.TBValue.Text = Money.SetMoney(DU.Value, Waehrung);

                UStPercentiges.Children.Add(bp);
            }

            //----- Ende USt




            var GesamtBetrag = GesamtnettoBetrag;
            // Gross is net plus every grouped tax amount, e.g. a net of 100 with one tax line of
            // 19 gives 119.
            foreach (var D in USts3)
            {
                GesamtBetrag += D.Value;
            }

            TBGesamtBetragBrutto.Text = Money.SetMoney(GesamtBetrag, Waehrung);
        }

        public void ClearTime()
        {
            // Removes the project rows without calling Calc, so the totals shown stay as they are
            // until the next recalculation.
            this.TimeControl.ProjectRows.Children.Clear();
        }

        public void ClearProducts()
        {
            this.ProductControl.Produkts.Children.Clear();
            // Unlike ClearTime, this also calls onAddProductChange on the product section after
            // clearing.
            this.ProductControl.onAddProductChange();
        }


    }


}
