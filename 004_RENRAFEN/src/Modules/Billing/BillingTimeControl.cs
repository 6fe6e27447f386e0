/*
 * Builds one BillingProject per project of a client and relays their changes as a single
 * CalculationChangeEvent. AddProject turns each user's minutes and the project's travel distance
 * into rows, splitting them over tier rows (Staffel) when those exist, and adds travel costs as
 * one item. Tier tables must supply cdsQuantityTo and cdsAmount as Int64 values. Each row carries
 * an ID from p, which separates time, distance and cost rows. The event fires on load, on every
 * project recalculation and whenever a project total's text changes.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing
{
	/// <summary>
	/// Interaction logic for BillingTimeControl.xaml
	/// </summary>
	public partial class BillingTimeControl : UserControl
	{
		#region Variables
		/// <summary>
		/// Tabelle Steuersätze
		/// </summary>
		public DataTable SteuerTable;

		/// <summary>
		/// Währung
		/// </summary>
		public string Waehrung = "€";
		#endregion
        #region Product Container

        /// <summary>
        /// Only its TimeRecord, TravelDistance and TravelCosts IDs are read here.
        /// </summary>
        private Internal.Products p = new Internal.Products(false, false);

        #endregion
        #region Init
        /// <summary>
		/// Enthält mehrere Projekt-Datensätze
		/// </summary>
		public BillingTimeControl()
		{
			InitializeComponent();

            this.Loaded += new RoutedEventHandler(BillingTimeControl_Loaded);
		}

        private void BillingTimeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Raising the event once on load lets listeners read the initial state even if no
            // project recalculates.
            OnSelectionChange();
        }
        #endregion
        #region Events
        public event CalculationChangeDelegate CalculationChangeEvent;
        public delegate void CalculationChangeDelegate(object sender);
        public virtual void OnSelectionChange()
        {
            if (CalculationChangeEvent != null)
                CalculationChangeEvent(this);
        }
        #endregion
        #region Functions
        /// <summary>
        /// Adds projects without clearing earlier ones, so calling this twice lists each project
        /// twice.
        /// </summary>
        public void CalculateProjects(BillingWrapper.PrintClient _Client)
        {
            foreach (BillingWrapper.PrintProject item in _Client.Projects)
            {
                AddProject(item);
            }
        }

        private void AddProject(BillingWrapper.PrintProject _Project)
        {
            BillingProject b = new BillingProject(Waehrung, SteuerTable);
            b.CalculationChangeEvent += new BillingProject.CalculationChangeDelegate(Project_CalculationChangeEvent);
            b.TBProjektSummeValue.TextChanged += new TextChangedEventHandler(TBProjektSummeValue_TextChanged);

            // The reference is appended in parentheses only when it has non-space characters; for
            // example, 'Website' with 'A-7' becomes 'Website (A-7)'.
            b.TBCaption.Text = _Project.Caption + (string.IsNullOrEmpty(_Project.Reference) || string.IsNullOrWhiteSpace(_Project.Reference) ? string.Empty: " (" + _Project.Reference + ")");
            b.TBDescription.Text = _Project.Description;
            b.ProjectID = _Project.ProjectID;

            foreach (BillingWrapper.PrintUser item in _Project.Users)
            {
                if (item.Staffel != null)
                {
                    long minutes = item.Minutes;
                    foreach (DataRow staffel in item.Staffel)
                    {
                        // For time tiers, cdsQuantityTo is in hours and is converted to minutes;
                        // cdsAmount is divided by 100, so 4500 becomes 45.0.
                        long MinutesTo = (long)staffel["cdsQuantityTo"] * 60;
                        double Amount = ((long)staffel["cdsAmount"]) / 100.0;

                        // A tier with a positive limit below the remaining minutes bills exactly
                        // that limit and passes the rest on; otherwise the tier takes everything
                        // left and the loop stops. Example: 150 minutes with tiers of 1 hour at
                        // 6000 and 0 hours at 4500 give a 60-minute row at 60.0 and a 90-minute
                        // row at 45.0.
                        if (MinutesTo < minutes && MinutesTo > 0)
                        {
                            b.AddUser(item.Caption, Amount, (int)MinutesTo, item.VatID, p.TimeRecord.ID);
                            minutes = minutes - MinutesTo;
                        }
                        else
                        {
                            b.AddUser(item.Caption, Amount, (int)minutes, item.VatID, p.TimeRecord.ID);
                            break;
                        }
                    }
                }
                else
                {
                    // Without tiers, the whole time is billed at HourlyCosts in one row, with the
                    // minutes narrowed to int.
                    b.AddUser(item.Caption, item.HourlyCosts, (int)item.Minutes, item.VatID, p.TimeRecord.ID);
                }
            }

            if (_Project.TravelDistance > 0)
            {
                if (_Project.Staffel != null)
                {
                    long distance = _Project.TravelDistance;
                    foreach (DataRow staffel in _Project.Staffel)
                    {
                        // Distance tiers are used in kilometres as they stand, without the
                        // hour-to-minute factor.
                        long KmTo = (long)staffel["cdsQuantityTo"];
                        double Amount = ((long)staffel["cdsAmount"]) / 100.0;

                        if (KmTo < distance && KmTo > 0)
                        {
                            b.AddProduct("Reisedistanz (Km)", Amount, (int)KmTo, _Project.VatIDReiseDistanz, p.TravelDistance.ID);
                            distance = distance - KmTo;
                        }
                        else
                        {
                            b.AddProduct("Reisedistanz (Km)", Amount, (int)distance, _Project.VatIDReiseDistanz, p.TravelDistance.ID);
                            break;
                        }
                    }
                }
                else
                {
                    b.AddProduct("Reisedistanz (Km)", _Project.TravelDistanceCosts, (int)_Project.TravelDistance, _Project.VatIDReiseDistanz, p.TravelDistance.ID);
                }
            }
            if (_Project.TravelCosts > 0)
            {
                // Travel costs become one product with quantity 1, so its price is the full
                // amount.
                b.AddProduct("Reisekosten", _Project.TravelCosts, 1, _Project.VatIDReiseKosten, p.TravelCosts.ID);
            }
            this.ProjectRows.Children.Add(b);
            // A project with no rows is still added to ProjectRows, but collapsed.
            if (b.UserRows.Children.Count < 1 && b.ProductRows.Children.Count < 1)
                b.Visibility = Visibility.Collapsed;
        }

        private void Project_CalculationChangeEvent(object sender)
        {
            OnSelectionChange();
        }

        private void TBProjektSummeValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnSelectionChange();
        }
        #endregion
	}
}
