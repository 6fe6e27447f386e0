/*
 * Manages text sentences linked to document types in a grid. On its first load it seeds a default
 * sentence built from placeholder tokens when the table is empty. It then fills the Sentences
 * table on a background worker and binds the grid on completion. Save is enabled only after that
 * load and while changes are pending. The many click handlers each insert one <<Token>>
 * placeholder at the caret of the TextBox held in the clicked menu item's Tag.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JB;
using JB.Collections;
using JB.Threading;
using RENRAFEN.Modules.Billing.Internal;
using System.ComponentModel;

namespace RENRAFEN.Modules.Billing.Pages
{
	/// <summary>
	/// Interaktionslogik für SentencesPage.xaml
	/// </summary>
	public partial class SentencesPage: System.Windows.Controls.Page
	{
		Sentences Currencys;
		/// <summary>
		/// Called only from the load completion, once Currencys holds the loaded table.
		/// </summary>
		private void InitializingCompleted ()
		{
			dGrid.DataContext=Currencys.DefaultView;
		}
		private void SaveCommand_Executed (object sender, ExecutedRoutedEventArgs e)
		{
			Currencys.Save();
		}
		private void SaveCommand_CanExecute (object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute=Currencys != null && Currencys.UnsavedChanges;
		}
		
		public SentencesPage ()
		{
			InitializeComponent();
			Loaded += new RoutedEventHandler(ProductPackagePage_Loaded);
			
		}

		void ProductPackagePage_Loaded(object sender, RoutedEventArgs e)
		{
			// Detaches itself, so the combo source setup and the seeding run once even if the page
			// is loaded again.
			Loaded -= new RoutedEventHandler(ProductPackagePage_Loaded);
			CBDocType.ItemsSource = new tbl_documetType(true).DefaultView;
			// The seeding runs synchronously and finishes before the background load below starts.
			Sentences Test = new Sentences();
			// Only an empty table gets the default; any existing row prevents it.
			if (Test.Rows.Count < 1)
			{
				string DefaultSentence=
"Zahlungsbedingungen:"+Environment.NewLine+Environment.NewLine+
"Brutto-Rechnungsbetrag fällig am: <<Zahlungsziel>>"+Environment.NewLine+
"Rechnungbetrag abzügl. <<SkontoProzent>> Skonto am <<SkontoDatum>>: <<SkontoBetrag>>."+Environment.NewLine+Environment.NewLine+
"Steuernummer: <<SteuerNr>>"+Environment.NewLine+
"USt-ID-Nr: <<UStIDNr>>"+Environment.NewLine+Environment.NewLine+
"Bankverbingung:"+Environment.NewLine+Environment.NewLine+
"Bankname: <<BankName>>"+Environment.NewLine+
"BLZ: <<BLZ>>"+Environment.NewLine+
"Kontonummer: <<KontoNr>>"+Environment.NewLine+
"IBAN: <<IBAN>>";
				DataRow SNC_New=Test.NewRow();
				SNC_New["Caption"] = "Default";
				SNC_New["Sentence"] = DefaultSentence;
				// Requires a document type captioned "Rechnung"; if none exists, no default is
				// seeded.
				DataRow documentRechnung = new tbl_documetType(false).FindByColumn<string>("Caption", "Rechnung").FirstOrDefault();
				if (documentRechnung != null)
				{
					// The foreign key is written as the string form of the document type's ID.
					SNC_New["DocumentTyp_ID"] = documentRechnung.Field<long>("ID").ToString();
					Test.Rows.Add(SNC_New);
					Test.Save();
				}
			}
			// Currencys stays null until this completion runs, which SaveCommand_CanExecute
			// checks.
			Async.Run(delegate(object ss,DoWorkEventArgs ee){ee.Result=new Sentences();}
			,delegate(object sss,RunWorkerCompletedEventArgs eee){
				Currencys=(Sentences)eee.Result;
				InitializingCompleted();
			});
			// Applies access by the permission name, before the background load has finished.
			UserSecurity.SetUIAccess(this, "AllowSentenceManagement");
		}

		/// <summary>
		/// Each handler below requires the MenuItem's Tag to be the target TextBox; e.g. text
		/// 'Bank: ' with the caret at 6 becomes 'Bank: &lt;&lt;BankName&gt;&gt;'.
		/// </summary>
		private void Bankname_Click (object sender, RoutedEventArgs e)
		{
			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<BankName>>");
		}

		private void BLZ_Click (object sender, RoutedEventArgs e)
		{


			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<BLZ>>");
		}

		private void Kontonummer_Click (object sender, RoutedEventArgs e)
		{


			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<KontoNr>>");

		}

		private void IBAN_Click (object sender, RoutedEventArgs e)
		{

			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<IBAN>>");
		}

		private void SkontoBetrag_Click (object sender, RoutedEventArgs e)
		{

			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<SkontoBetrag>>");
		}

		private void SkontoDatum_Click (object sender, RoutedEventArgs e)
		{

			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<SkontoDatum>>");
		}

		private void SkontoProzent_Click (object sender, RoutedEventArgs e)
		{


			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<SkontoProzent>>");
		}

		private void Steuernummer_Click (object sender, RoutedEventArgs e)
		{

			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<SteuerNr>>");
		}

		private void UStIDNr_Click (object sender, RoutedEventArgs e)
		{

			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<UStIDNr>>");
		}

		private void Zahlungsziel_Click (object sender, RoutedEventArgs e)
		{

			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<Zahlungsziel>>");
		}

		/// <summary>
		/// This token and the two that follow are not part of the seeded default sentence.
		/// </summary>
		private void Kontoinhaber_Click (object sender, RoutedEventArgs e)
		{
			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<KontoInhaber>>");
		}

		private void Firmenname_Click (object sender, RoutedEventArgs e)
		{
			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<Firma>>");
		}

		private void BIC_Click (object sender, RoutedEventArgs e)
		{
			TextBox tb = (((sender as MenuItem).Tag) as TextBox);
			tb.Text = tb.Text.Insert(tb.CaretIndex, "<<BIC>>");
		}
	}
}
