/*
 * Backs an editable letter page whose text boxes show grey placeholder words when empty, and whose
 * properties map those words back to empty strings. On first load it reads sender and bank details
 * from the central settings and fills the phrase box with sentences for the "Gutschrift" document
 * type. Picking a phrase copies it into the editor and swaps its <<Name>> tags for those details.
 * Setting Layout applies its font, letterhead and optional sender address, and Print prints the
 * control and then stores the document number.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Data;
using RENRAFEN.Modules.Settings.Central;
using TR4LControls = RENRAFEN.TR4LControls;

namespace RENRAFEN.Modules.AdditionContent.Pages.InterneControls
{
	/// <summary>
	/// Interaction logic for EditablePageControl.xaml
	/// </summary>
	public partial class EditablePageControl : UserControl
	{
		/// <summary>
		/// Tags in phrases are written as &lt;&lt;Name&gt;&gt;, e.g. &lt;&lt;IBAN&gt;&gt;.
		/// </summary>
		private const string openTag = "<<";
		private const string closeTag = ">>";

		private TR4LControls.PrintLayoutRecord layout;
		private CentralSettings cs = new CentralSettings();
		/// <summary>
		/// Filled by loadTags; these values feed tag replacement, and senderAdresse also fills the
		/// sender box when the layout asks for it.
		/// </summary>
		private string senderAdresse = string.Empty;
		private string SteuerNr = string.Empty;
		private string UStIDNr = string.Empty;
		private string BankName = string.Empty;
		private string BLZ = string.Empty;
		private string IBAN = string.Empty;
		private string BIC = string.Empty;
		private string KontoInhaber = string.Empty;
		private string KontoNr = string.Empty;
		private string Firma = string.Empty;
		/// <summary>
		/// Grey marks a box still showing its placeholder, black one holding real text.
		/// </summary>
		private SolidColorBrush EmptyTBColor = new SolidColorBrush(Colors.Gray);
		private SolidColorBrush FilledTBColor = new SolidColorBrush(Colors.Black);
		private TR4LControls.XpsContainer c = new TR4LControls.XpsContainer();

		public EditablePageControl()
		{
			InitializeComponent();
			initValues();

			// Settings and database are read on Loaded rather than here, so a Layout set before
			// that sees senderAdresse still empty.
			this.Loaded += EditablePageControl_Loaded;
			CBFloskel.SelectionChanged += CBFloskel_SelectionChanged;
		}

		private void CBFloskel_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The phrase text replaces whatever the editor held, then tags are resolved.
			TBFloskel.Text = (string)((ComboBox)sender).SelectedValue;
			CalcFloskel();
		}

		private void loadTags()
		{
			string _FieldValues = cs["fields"];
			// With no stored fields every tag value stays empty.
			if (string.IsNullOrEmpty(_FieldValues)) { return; }

			FieldRecords Record = DALVALIA.Licensing.Xml.SerializeFromString<FieldRecords>(_FieldValues);

			senderAdresse = Record.Adresse;
			Firma = Record.Firma;
			SteuerNr = Record.SteuerNr;
			UStIDNr = Record.UStIDNr;
			BankName = Record.BankName;
			KontoInhaber = Record.Kontoinhaber;
			KontoNr = Record.KontoNr;
			BLZ = Record.BLZ;
			IBAN = Record.IBAN;
			BIC = Record.BIC;
		}

		/// <summary>
		/// Only these nine tags are resolved; any other &lt;&lt;...&gt;&gt; text stays as typed.
		/// </summary>
		private void CalcFloskel()
		{
			Replace("SteuerNr", SteuerNr);
			Replace("UStIDNr", UStIDNr);
			Replace("BankName", BankName);
			Replace("BLZ", BLZ);
			Replace("IBAN", IBAN);
			Replace("BIC", BIC);
			Replace("KontoInhaber", KontoInhaber);
			Replace("KontoNr", KontoNr);
			Replace("Firma", Firma);
		}

		private void Replace(string _Name, string _Value)
		{
			// Replaces every occurrence: with IBAN "DE12", "IBAN: <<IBAN>>" becomes "IBAN: DE12";
			// an empty value just removes the tag.
			TBFloskel.Text = TBFloskel.Text.Replace(openTag + _Name + closeTag, _Value);
		}

		private void EditablePageControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing keeps this from running again when the control is loaded a second
			// time.
			this.Loaded -= EditablePageControl_Loaded;

			loadTags();

			// Takes the first row whose Caption is "Gutschrift" and lists only sentences bound to
			// that document type ID.
			DataRow Row = new tbl_documetType(false).FindByColumn<string>("Caption", "Gutschrift")[0];
			CBFloskel.ItemsSource = Query.ToDataTable("SELECT * FROM tbl_sentence WHERE DocumentTyp_ID = " + Row.Field<long>("ID").ToString(), null).DefaultView;
		}

		private void initValues()
		{
			// Assigning empty strings makes each setter show its placeholder word.
			SenderAdresse = string.Empty;
			EmpfaengerAdresse = string.Empty;
			Datum = string.Empty;
			KundenNr = string.Empty;
			BelegNr = string.Empty;
			Titel = string.Empty;
		}

		public TR4LControls.PrintLayoutRecord Layout
		{
			get { return layout; }
			set
			{
				// The font applies to the whole control, and the letterhead is reloaded on each
				// assignment.
				layout = value; FontFamily = layout.Font;
				loadLetterHead();
				// The sender box gets the stored address only when the layout paints a sender,
				// otherwise its placeholder.
				SenderAdresse = layout.PaintSender ? senderAdresse : string.Empty;
			}
		}

		/// <summary>
		/// Each read builds the document anew from the current layout; a write only shows it in the
		/// viewer.
		/// </summary>
		public XpsDocument Briefkopf { get { return loadDocument(); } set { xpsviewer.Document = value; } }
		public string SenderAdresse { 
			// Empty, whitespace-only or placeholder text all read as an empty string, so a box
			// holding exactly "Absender" reads as empty; the setter maps the other way, and the
			// properties below follow the same pattern.
			get { if (string.IsNullOrEmpty(TBAdrSender.Text) || string.IsNullOrWhiteSpace(TBAdrSender.Text) || TBAdrSender.Text == "Absender") return string.Empty; else return TBAdrSender.Text; }
			set { if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || value == "Absender") TBAdrSender.Text = "Absender"; else TBAdrSender.Text = value; }
		}
		public string EmpfaengerAdresse
		{
			get { if (string.IsNullOrEmpty(TBAdrEmpf.Text) || string.IsNullOrWhiteSpace(TBAdrEmpf.Text) || TBAdrEmpf.Text == "Empfänger") return string.Empty; else return TBAdrEmpf.Text; }
			set { if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || value == "Empfänger") TBAdrEmpf.Text = "Empfänger"; else TBAdrEmpf.Text = value; }
		}
		public string Datum
		{
			get { if (string.IsNullOrEmpty(TBDatum.Text) || string.IsNullOrWhiteSpace(TBDatum.Text) || TBDatum.Text == "Datum") return string.Empty; else return TBDatum.Text; }
			set { if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || value == "Datum") TBDatum.Text = "Datum"; else TBDatum.Text = value; }
		}
		public string KundenNr
		{
			get { if (string.IsNullOrEmpty(TBKundenNr.Text) || string.IsNullOrWhiteSpace(TBKundenNr.Text) || TBKundenNr.Text == "Kundennummer") return string.Empty; else return TBKundenNr.Text; }
			set { if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || value == "Kundennummer") TBKundenNr.Text = "Kundennummer"; else TBKundenNr.Text = value; }
		}
		public string BelegNr
		{
			get { if (string.IsNullOrEmpty(TBBelegNr.Text) || string.IsNullOrWhiteSpace(TBBelegNr.Text) || TBBelegNr.Text == "Belegnummer") return string.Empty; else return TBBelegNr.Text; }
			set { if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || value == "Belegnummer") TBBelegNr.Text = "Belegnummer"; else TBBelegNr.Text = value; }
		}
		public string Titel
		{
			get { if (string.IsNullOrEmpty(TBTitel.Text) || string.IsNullOrWhiteSpace(TBTitel.Text) || TBTitel.Text == "Titel") return string.Empty; else return TBTitel.Text; }
			set { if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || value == "Titel" ) TBTitel.Text = "Titel"; else TBTitel.Text = value; }
		}
		public string Floskel
		{
			// Returned as shown, unresolved tags included.
			get { return TBFloskel.Text; }
		}

		/// <summary>
		/// Prints the page through the print dialog and records its number in tbl_document, so
		/// the number is taken.
		/// </summary>
		public void Print(DocumentNumberManager.DocumentType _Type)
		{
			PrintDialog dlg = new PrintDialog();
			// A cancelled dialog returns before anything is stored, so the number stays free.
			if (dlg.ShowDialog() != true)
				return;
			dlg.PrintVisual(this, Titel + " " + BelegNr);

			// The record is written only after PrintVisual returns, with the number and type as
			// given and IsCanceled false.
			TelriNoTable documents = new TelriNoTable("tbl_document");
			DataRow row = documents.NewRow();
			row["DocNr"] = BelegNr;
			row["Type"] = (int)_Type;
			row["IsCanceled"] = false;
			documents.Rows.Add(row);
			documents.Save();
		}

		/// <summary>
		/// Each box recolours itself against its own placeholder word.
		/// </summary>
		private void TBAdrSender_TextChanged(object sender, TextChangedEventArgs e) { HandleTextChanged(sender, "Absender"); }
		private void TBAdrEmpf_TextChanged(object sender, TextChangedEventArgs e) { HandleTextChanged(sender, "Empfänger"); }
		private void TBDatum_TextChanged(object sender, TextChangedEventArgs e) { HandleTextChanged(sender, "Datum"); }
		private void TBBelegNr_TextChanged(object sender, TextChangedEventArgs e) { HandleTextChanged(sender, "Belegnummer"); }
		private void TBTitel_TextChanged(object sender, TextChangedEventArgs e) { HandleTextChanged(sender, "Titel");	}
		private void TBKundenNr_TextChanged(object sender, TextChangedEventArgs e) { HandleTextChanged(sender, "Kundennummer"); }

		private void TBKundenNr_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { HandleMouseDown(sender, e, "Kundennummer"); }
		private void TBAdrSender_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { HandleMouseDown(sender, e, "Absender"); }
		private void TBAdrEmpf_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { HandleMouseDown(sender, e, "Empfänger"); }
		private void TBDatum_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { HandleMouseDown(sender, e, "Datum"); }
		private void TBBelegNr_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { HandleMouseDown(sender, e, "Belegnummer"); }
		private void TBTitel_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { HandleMouseDown(sender, e, "Titel"); }

		/// <summary>
		/// The first click into an unfocused box is consumed: focus moves in, and a placeholder is
		/// fully selected so typing replaces it instead of placing the caret inside it.
		/// </summary>
		private void HandleMouseDown(object _Sender, System.Windows.Input.MouseButtonEventArgs e, string _Text)
		{
			TextBox TB = _Sender as TextBox;
			if( TB.IsKeyboardFocusWithin == false )
			{
				if (TB.Text == _Text) { TB.SelectAll(); }
				e.Handled = true;
				TB.Focus();
			}
		}

		private void HandleTextChanged(object _Sender, string _Text)
		{
			// Text equal to the placeholder shows grey, anything else black.
			if (((TextBox)_Sender).Text == _Text) { ((TextBox)_Sender).Foreground = EmptyTBColor; }
			else { ((TextBox)_Sender).Foreground = FilledTBColor; }
		}

		private void loadLetterHead()
		{
			// No letterhead is shown unless the first page is set to differ; a missing document
			// also leaves the viewer empty.
			if (layout.FirstPageDifferent == false) { Briefkopf = null; return; }
			var Doc = loadDocument();
			if (Doc != null) { Briefkopf = Doc; return; }

			Briefkopf = null;
		}

		private XpsDocument loadDocument()
		{
			// Returns null without a stored letterhead; otherwise the shared container is reloaded
			// with it.
			if( Layout.Letterhead == null ) { return null; }
			c.SetXpsDoc(Layout.Letterhead);
			return c.XpsDocument as XpsDocument;
		}
	}
}
