/*
 * A WPF user control that models one printable page: elements are stacked into an inner content
 * area until the next one would no longer fit, while an optional letterhead, two address blocks
 * and fold marks are laid out around it. Sizes are in device-independent units (96 per inch),
 * converted from the layout record's centimetre values by cmTodots. IsLetterPage switches the
 * control to full-page geometry and shows the letterhead either as an image or through an XPS
 * viewer. SetAddress and PaintFaltmarken read IsLetterPage and thePage's margin, so they depend on
 * what was set before them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using System.Windows.Threading;
using RENRAFEN.TR4LControls;

namespace RENRAFEN.Modules.Billing.Print.Processing
{
	public partial class PrintPage : UserControl
	{
		public bool IsOptimizedLetterPage;
		public Thickness rand;
		public StackPanel Elements = new StackPanel();
		public PrintLayoutRecord Layout;
		private bool isLetterPage;
		public bool HasContent;
		public UIElement LastAddedItem;
		/// <summary>
		/// Reused by every loadDocument call; SetAddress declares a local c that hides this field.
		/// </summary>
		private XpsContainer c = new XpsContainer();

		public PrintPage(Thickness _Rand, Size _ContentSize, PrintLayoutRecord _Layout)
		{
			this.InitializeComponent();

			this.Layout = _Layout;
			this.FontFamily = this.Layout.Font;
			this.rand = _Rand;

			// The negative margins pull the control and viewer outward by rand, and the width and
			// height add rand back, so the control covers the margin area while thePage keeps
			// exactly the content size.
			xpsviewer.Margin = new Thickness(-_Rand.Left, -_Rand.Top, -_Rand.Right, -_Rand.Bottom);
			this.Margin = new Thickness(-_Rand.Left, -_Rand.Top, -_Rand.Right, -_Rand.Bottom);
			this.Width = _Rand.Left + _ContentSize.Width + _Rand.Right;
			this.Height = _Rand.Top + _ContentSize.Height + _Rand.Bottom;
			this.thePage.Width = _ContentSize.Width;
			this.thePage.Height = _ContentSize.Height;
		}


		public bool IsLetterPage
		{
			get { return this.isLetterPage; }
			// The flag is stored at the end in every branch, even when no letterhead could be
			// shown.
			set
			{
				if (IsOptimizedLetterPage)
				{
					if (value)
					{
						if (this.Layout.LetterheadAsImage != null)
						{
							this.FontFamily = this.Layout.Font;

							// Switches the control to full-page size before the image is measured
							// at that size.
							this.calcPageSize();

							this.BriefkopfImage.Visibility = Visibility.Visible;
							this.BriefkopfImage.Source = this.Layout.LetterheadBitmapWithStreamSource;

							BriefkopfImage.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
							BriefkopfImage.Arrange(new Rect(new Size(BriefkopfImage.Width, BriefkopfImage.Height)));

							BriefkopfImage.UpdateLayout();
							// The empty synchronous Invoke at Render priority waits until the
							// dispatcher has processed the queued layout and render work, so the
							// letterhead is drawn before the setter returns.
							this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate
							{
							}));
						}
					}
					else
					{
						this.BriefkopfImage.Visibility = Visibility.Hidden;
					}
				}
				else
				{
					if (value)
					{
						this.xpsviewer.Visibility = Visibility.Visible;
						// May return null, in which case the viewer is made visible but given no
						// document.
						XpsDocument d = this.loadDocument();

						if (d != null)
						{
							this.xpsviewer.Document = d;

							xpsviewer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
							xpsviewer.Arrange(new Rect(new Size(xpsviewer.Width, xpsviewer.Height)));

							xpsviewer.UpdateLayout();
							this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate
								{
								}));

							d.Close();
						}
					}
					else
					{
						this.xpsviewer.Visibility = Visibility.Hidden;
						this.xpsviewer.Document = null;
					}
				}
				isLetterPage = value;
			}
		}

		public UIElement Content
		{
			get 
			{ 
				return PageContent.Child; 
			}
			set { PageContent.Child = value; }
		}


		public bool AddElement(UIElement _Element) 
		{
			Elements.Children.Add(_Element);
			Content = Elements;

			// Only measures, so DesiredSize is current for the fit test below.
			Render(Content, thePage.Width);
			
			
			// Keeps 16 units of spare height: with thePage.Height 1000, a stack whose desired
			// height is 990 fails because 984 < 990, and the element is taken back out and false
			// is returned.
			if (thePage.Height-16 < Elements.DesiredSize.Height || thePage.Width<Elements.DesiredSize.Width)
			{
				Elements.Children.Remove(_Element);
				if (Elements.Children.Count < 1)
				{
					HasContent = false;
				}
				return false;
			}
			else 
			{
				HasContent = true;
				LastAddedItem = _Element;
				return true;
			}
		}

		public void RemoveElement(UIElement _Element)
		{
			Elements.Children.Remove(_Element);
			Content = Elements;
			
			Render(Content, this.Width);

			// HasContent only changes to false here; adding or failing to add never sets it from
			// this method.
			if (Elements.Children.Count < 1)
			{
				HasContent = false;
			}
		}

		public void SetAddress(string _Absender, string _Empfaenger)
		{
			AbsenderMargin.Visibility = Visibility.Visible;
			Empfaenger.Visibility = Visibility.Visible;
			DataRow DR = null;
			// Picks the row whose ID equals the selected address-position ID.
			foreach (DataRow x in Layout.AddressFieldPositionTable.Rows)
			{
				if ((int)x["ID"] == Layout.SelectedAddressFieldPositionID)
				{
					DR = x;
					break;
				}
			}
			if (DR == null)
			{
				// Falls back to the second row; the indexer throws if the table has fewer than two
				// rows.
				DR = Layout.AddressFieldPositionTable.Rows[1];
			}
			// If no installed family has a matching Source, Absender keeps its current font.
			foreach (FontFamily x in Fonts.SystemFontFamilies)
			{
				if (x.Source == (string)DR["AbsSchriftart"])
				{
					this.Absender.FontFamily = x;
					break;
				}
			}
			Absender.FontSize = (int)DR["AbsSchriftgroesse"];
			if ((bool)DR["AbsMultiLine"])
			{
				Absender.Width = cmTodots((double)DR["AbsBreite"]);
				Absender.Height = cmTodots((double)DR["AbsHoehe"]);
				Absender.Text = _Absender;
			}
			else
			{
				AbsenderBorder.BorderThickness = new Thickness(0, 0, 0, 1);
				AbsenderMargin.Width = cmTodots((double)DR["AbsBreite"]);
				AbsenderMargin.Height = cmTodots((double)DR["AbsHoehe"]);
				// In single-line mode newlines become spaces and the block gets a bottom border
				// only.
				Absender.Text = _Absender.Replace("\n", " ");
			}
			if (this.IsLetterPage)
			{
				AbsenderMargin.Margin = new Thickness(cmTodots((double)DR["AbsRandLinks"]), cmTodots((double)DR["AbsRandOben"]), 0, 0);
			}
			else
			{
				// Off the letter page the control is shifted by rand, so subtracting rand places
				// the block at its centimetre position on the sheet.
				AbsenderMargin.Margin = new Thickness(-rand.Left + cmTodots((double)DR["AbsRandLinks"]), -rand.Top + cmTodots((double)DR["AbsRandOben"]), 0, 0);
			}

			Empfaenger.Text = _Empfaenger;
			Empfaenger.Width = cmTodots((double)DR["EmpfBreite"]);
			Empfaenger.Height = cmTodots((double)DR["EmpfHoehe"]);
			if (this.IsLetterPage)
			{
				Empfaenger.Margin = new Thickness(cmTodots((double)DR["EmpfRandLinks"]), cmTodots((double)DR["EmpfRandOben"]), 0, 0);
			}
			else
			{
				Empfaenger.Margin = new Thickness(-rand.Left + cmTodots((double)DR["EmpfRandLinks"]), -rand.Top + cmTodots((double)DR["EmpfRandOben"]), 0, 0);
			}
			foreach (FontFamily x in Fonts.SystemFontFamilies)
			{
				if (x.Source == (string)DR["EmpfSchriftart"])
				{
					Empfaenger.FontFamily = x;
					break;
				}
			}
			Empfaenger.FontSize = (int)DR["EmpfSchriftgroesse"];

			double a = AbsenderMargin.Margin.Top + AbsenderMargin.Height;
			double b = Empfaenger.Margin.Top + Empfaenger.Height;
			// c is the lower bottom edge of the two address blocks; the page content starts below
			// it.
			double c = a >= b ? a : b;

			if (this.IsLetterPage)
			{
				this.thePage.Margin = new Thickness(cmTodots(Layout.FirstPageDifferentBorder.Left), c, cmTodots(Layout.FirstPageDifferentBorder.Right), cmTodots(Layout.FirstPageDifferentBorder.Bottom));
				this.thePage.Width = this.Width - (cmTodots(Layout.FirstPageDifferentBorder.Left) + cmTodots(Layout.FirstPageDifferentBorder.Right));
				this.thePage.Height = this.Height - (c + cmTodots(Layout.FirstPageDifferentBorder.Bottom));
			}
			else
			{//manuelle umverteilung der ränder, muss aber!
				this.Margin = new Thickness(-rand.Left, -rand.Top, -rand.Right, -rand.Bottom);
				// 793.7 by 1122.5 equals 21 cm by 29.7 cm through cmTodots; this branch also
				// resets the address margins without the rand offset because the control now spans
				// the whole sheet.
				this.Width = 793.7;
				this.Height = 1122.5;
				this.thePage.Margin = new Thickness(rand.Left, c + rand.Top, rand.Right, rand.Bottom);
				this.thePage.Width = this.Width - (this.rand.Left + this.rand.Right);
				this.thePage.Height = this.Height - (c + this.rand.Top + this.rand.Bottom);
				this.AbsenderMargin.Margin = new Thickness(cmTodots((double)DR["AbsRandLinks"]), cmTodots((double)DR["AbsRandOben"]), 0, 0);
				this.Empfaenger.Margin = new Thickness(cmTodots((double)DR["EmpfRandLinks"]), cmTodots((double)DR["EmpfRandOben"]), 0, 0);
			}
		}

		public static void Render(UIElement _Element, double _Breite)
		{
			// Measures with unbounded height so DesiredSize reports the full stacked height at the
			// given width.
			_Element.Measure(new Size(_Breite, double.PositiveInfinity));
		}

		public void PaintFaltmarken()
		{
			FM1.Visibility = Visibility.Visible;
			FM2.Visibility = Visibility.Visible;
			if (IsLetterPage)
			{
				// 397 and 794 are cmTodots of about 10.5 cm and 21 cm from the top; the marks sit
				// 57 units left of thePage's left edge, so call after its margin is final.
				FM1.Margin = new Thickness(this.thePage.Margin.Left - 57, 397, 0, 0);
				FM2.Margin = new Thickness(this.thePage.Margin.Left - 57, 794, 0, 0);
			}
			else
			{
				// Subtracts rand.Top because the content origin here lies rand.Top below the sheet
				// edge.
				FM1.Margin = new Thickness(-57, 397 - rand.Top, 0, 0);
				FM2.Margin = new Thickness(-57, 794 - rand.Top, 0, 0);
			}
		}

		#region Logic


		private XpsDocument loadDocument()
		{
			this.FontFamily = this.Layout.Font;

			this.calcPageSize();

			// Loads the layout's letterhead into the shared container and returns whatever
			// document it then holds.
			c.SetXpsDoc(this.Layout.Letterhead);
			return c.XpsDocument;
		}

		/// <summary>
		/// Makes control, viewer and image full-page and insets thePage by
		/// FirstPageDifferentBorder; for example, a left border of 2 cm gives a left margin of
		/// about 75.6 units.
		/// </summary>
		private void calcPageSize()
		{
			// calculate with PageDifferntMargins, wich are in the same size of the whole page

			double thePageLeftMargin = cmTodots(this.Layout.FirstPageDifferentBorder.Left);
			double thePageTopMargin = cmTodots(this.Layout.FirstPageDifferentBorder.Top);
			double thePageRightMargin = cmTodots(this.Layout.FirstPageDifferentBorder.Right);
			double thePageBottomMargin = cmTodots(this.Layout.FirstPageDifferentBorder.Bottom);

			this.Margin = new Thickness(-this.rand.Left, -this.rand.Top, -this.rand.Right, -this.rand.Bottom);
			this.Width = 793.7;
			this.Height = 1122.5;

			// sets the Letterhead Area Sizes
			this.xpsviewer.Margin = new Thickness(0, 0, 0, 0);
			this.xpsviewer.Width = 793.7;
			this.xpsviewer.Height = 1122.5;
			this.BriefkopfImage.Width = 793.7;
			this.BriefkopfImage.Height = 1122.5;

			// sets the "ThePage" Area Sizes
			this.thePage.Width = 793.7 - (thePageLeftMargin + thePageRightMargin);
			this.thePage.Height = 1122.5 - (thePageTopMargin + thePageBottomMargin);
			this.thePage.Margin = new Thickness(thePageLeftMargin, thePageTopMargin, thePageRightMargin, thePageBottomMargin);
		}

		private double cmTodots(double cm)
		{
			// 0.393700787 is 1/2.54, so 1 cm gives about 37.8 units and 2.54 cm gives exactly 96.
			return cm * 96 * 0.393700787;// (96 DPI / 2.54 cm/inch)
		}

		#endregion
	}
}
