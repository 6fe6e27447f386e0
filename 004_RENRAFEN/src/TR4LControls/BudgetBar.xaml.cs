using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JB.GUI.WPF;

namespace RENRAFEN.TR4LControls
{
	/// <summary>
	/// Stellt einen Fortschrittsbalken für ein
	/// Budget (Benutzerdefinierte Werte) dar
	/// </summary>
	public partial class BudgetBar : UserControl
	{
		#region Variables
		public static DependencyProperty MinValueProperty
			= DependencyProperty.Register("MinValue", typeof(double), typeof(BudgetBar), new FrameworkPropertyMetadata(default(double)));
		public static DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(double), typeof(BudgetBar), new FrameworkPropertyMetadata(default(double)));
		public static DependencyProperty CurrentValueProperty =
			DependencyProperty.Register("CurrentValue", typeof(double), typeof(BudgetBar), new FrameworkPropertyMetadata(default(double)));
		public static DependencyProperty IsActiveProperty =
			DependencyProperty.Register("IsActive", typeof(bool), typeof(BudgetBar), new FrameworkPropertyMetadata(true));

		public delegate void ValueChangeDelegate(object sender);
		public event ValueChangeDelegate ValueChanged;

		private bool renderOnValueChange;

		private SolidColorBrush leftValidValueColor = new SolidColorBrush(Color.FromRgb(138, 226, 52));
		private SolidColorBrush rightValidValueColor = new SolidColorBrush(Color.FromRgb(78, 154, 6));
		private SolidColorBrush leftInvalidValueColor = new SolidColorBrush(Color.FromRgb(239, 41, 41));
		private SolidColorBrush rightInvalidValueColor = new SolidColorBrush(Color.FromRgb(164, 0, 0));
		#endregion

		#region Constructor
		public BudgetBar()
		{
			InitializeComponent();

			Loaded += BudgetBar_Loaded;

			// The properties are registered without change callbacks, so these descriptors are
			// what re-calculate the bar on any change. Min, Max and Current also raise
			// ValueChanged, while IsActive only updates the opacity.
			System.ComponentModel.DependencyPropertyDescriptor.FromProperty(MinValueProperty, typeof(BudgetBar)).AddValueChanged(this, OnValueChanged);
			System.ComponentModel.DependencyPropertyDescriptor.FromProperty(MaxValueProperty, typeof(BudgetBar)).AddValueChanged(this, OnValueChanged);
			System.ComponentModel.DependencyPropertyDescriptor.FromProperty(CurrentValueProperty, typeof(BudgetBar)).AddValueChanged(this, OnValueChanged);
			System.ComponentModel.DependencyPropertyDescriptor.FromProperty(IsActiveProperty, typeof(BudgetBar)).AddValueChanged(this, OnIsActiveChanged);

			// This is a first value only. CalculateView overwrites the tooltip on every update, so
			// text assigned to ToolTipDescription after construction shows up from the next update
			// on.
			ToolTip = this.ToolTipDescription;
		}

		private void BudgetBar_Loaded(object sender, RoutedEventArgs e)
		{
			// Widths are derived from OuterBorder.ActualWidth, which is 0 until layout has run.
			// Values set before Loaded would give a zero-width bar, so the view is recomputed
			// here.
			this.UpdateView();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Minimum value of the progressbar in 100%
		/// </summary>
		public double MinValue
		{
			get { return (double)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}
		/// <summary>
		/// Maximum value of the progressbar in 100%
		/// </summary>
		public double MaxValue
		{
			get { return (double)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}
		/// <summary>
		/// Current value between min and max
		/// </summary>
		public double CurrentValue
		{
			get { return (double)GetValue(CurrentValueProperty); }
			set { SetValue(CurrentValueProperty, value); }
		}
		/// <summary>
		/// Flag if the control is active (otherwise it is darkened)
		/// </summary>
		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}
		/// <summary>
		/// Fording the control to re-render if the value changed
		/// </summary>
		public bool RenderOnValueChange
		{
			get { return renderOnValueChange; }
			set { renderOnValueChange = value; }
		}
		/// <summary>
		/// Color of the left progressbar valid value (Standard: Green)
		/// </summary>
		public SolidColorBrush LeftValidValueColor
		{
			get { return leftValidValueColor; }
			set { leftValidValueColor = value; UpdateView(); }
		}
		/// <summary>
		/// Color of the right progressbar valid value (Standard: Dark Green)
		/// </summary>
		public SolidColorBrush RightValidValueColor
		{
			get { return rightValidValueColor; }
			set { rightValidValueColor = value; UpdateView(); }
		}
		/// <summary>
		/// Color of the right progressbar invalid value (Standard: Dark Red)
		/// </summary>
		public SolidColorBrush RightInvalidValueColor
		{
			get { return rightInvalidValueColor; }
			// The fade at the right edge is defined in XAML and does not read this brush, so its
			// colour has to be copied over by hand.
			set { rightInvalidValueColor = value; GSInvalidColor.Color = value.Color; UpdateView(); }
		}
		/// <summary>
		/// Color of the left progressbar invalid value (Standard: Red)
		/// </summary>
		public SolidColorBrush LeftInvalidValueColor
		{
			get { return leftInvalidValueColor; }
			set { leftInvalidValueColor = value; UpdateView(); }
		}
		/// <summary>
		/// Color of the border around the progressbar 
		/// </summary>
		public SolidColorBrush BorderColor { get => (SolidColorBrush)OuterBorder.BorderBrush; set { OuterBorder.BorderBrush = value; InnerBorder.BorderBrush = value; } }
		/// <summary>
		/// Text of the tooltip description
		/// </summary>
		public string ToolTipDescription { get; set; }
		/// <summary>
		/// Currency for the tooltip
		/// </summary>
		public string ToolTipCurrency { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Updates the view
		/// </summary>
		public void UpdateView()
		{
			this.CalculateView();

			// Calculating alone only sets properties. The extra render runs only when
			// RenderOnValueChange is set.
			if (RenderOnValueChange)
			{
				Helper.Render(this);
			}
		}

		#region trivial
		/// <summary>
		/// Calculates the view as a value change was detected
		/// </summary>
		private void CalculateView()
		{
			// An invalid range shows "N/A" and dims the bar to 0.3. The early return skips
			// OnIsActiveChanged, so the dimming holds even when IsActive is true.
			if (!this.IsValid())
			{
				this.RightBorder.Visibility = Visibility.Collapsed;
				this.GSLeft.Color = Colors.Transparent;
				this.GSRight.Color = Colors.Transparent;

				this.TBNA.Visibility = Visibility.Visible;
				this.InnerBorder.Width = this.OuterBorder.ActualWidth;

				this.Opacity = 0.3;
				this.ToolTip = ToolTipDescription + " N/A";

				return;
			}
			else
			{
				this.TBNA.Visibility = Visibility.Collapsed;
			}

			// A value exactly equal to MaxValue still counts as within budget.
			if (this.CurrentValue <= this.MaxValue)
			{
				this.RightBorder.Visibility = Visibility.Collapsed;
				this.GSLeft.Color = LeftValidValueColor.Color;
				this.GSRight.Color = RightValidValueColor.Color;
				// Example: Min 0, Max 200, Current 50 and a width of 300 give 300 * 50 / 200 = 75.
				this.InnerBorder.Width = this.OuterBorder.ActualWidth * ((this.CurrentValue - this.MinValue) / (this.MaxValue - this.MinValue));
			}
			else
			{
				this.RightBorder.Visibility = Visibility.Visible;
				this.GSLeft.Color = LeftInvalidValueColor.Color;
				this.GSRight.Color = RightInvalidValueColor.Color;
				// Over budget, the bar fills the full width in the invalid colours, and the red
				// fade on the right marks the overrun.
				this.InnerBorder.Width = this.OuterBorder.ActualWidth;
			}

			// IsValid guarantees MaxValue > MinValue >= 0, so MaxValue is positive here and the
			// percentage cannot divide by zero. Example: "Budget 50 EUR von 200 EUR | 25.00%",
			// where the "N" format follows the current culture.
			this.ToolTip = this.ToolTipDescription + " " + this.CurrentValue.ToString() + " " + this.ToolTipCurrency + " von " + this.MaxValue.ToString() + " " + this.ToolTipCurrency + " | " + (this.CurrentValue / this.MaxValue * 100).ToString("N") + "%";
			// The valid path must undo the 0.3 opacity that the invalid path may have set, so the
			// IsActive opacity is applied again.
			this.OnIsActiveChanged(this, null);
		}

		/// <summary>
		/// Decides if the value is valid according to the min and max settings
		/// </summary>
		/// <returns>Returns TRUE if the value is valid, otherwise FALSE</returns>
		private bool IsValid()
		{
			// Min must be non-negative and below Max, and Current must not fall below Min. Current
			// above Max is still valid and is drawn as over budget.
			return (this.MinValue < this.MaxValue) && (this.CurrentValue >= this.MinValue) && (this.MinValue >= 0);
		}

		/// <summary>
		/// Forwards the event as the Value is changed
		/// </summary>
		/// <param name="sender">SIGNGLETON</param>
		/// <param name="e">SIGNGLETON</param>
		private void OnValueChanged(object sender, EventArgs e)
		{
			// The view is updated before subscribers are notified, so handlers see the new state.
			this.UpdateView();

			// Forwards the event
			if (ValueChanged != null)
			{
				ValueChanged(this);
			}
		}

		/// <summary>
		/// Darkens the component if it is not active
		/// </summary>
		/// <param name="sender">SIGNGLETON</param>
		/// <param name="e">SIGNGLETON</param>
		private void OnIsActiveChanged(object sender, EventArgs e)
		{
			if (this.IsActive)
			{
				this.Opacity = 1;
			}
			else
			{
				this.Opacity = 0.3;
			}
		}
		#endregion
		#endregion
	}
}
