/*
 * Splits each client's projects and users into fixed-height table pages and hands each page to the
 * PrintManager. TableManager first derives the usable content area from the page size and margins.
 * createTable then walks clients, projects and users in order, measuring each row at the content
 * width through GetGridHeight and adding it to the current TableSite until the running height
 * exceeds the space left after the title, date, header, footer and page label. A project that
 * overflows is marked split and resumes on the next page at the user where it stopped, with its
 * minute and cost totals carried over. Once a client's last page is built, the page labels of all
 * that client's pages are renumbered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing.Print;
using static RALDAVEL.Library.Modules.PrintingApi.ClientReport.PrintWrapper;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing.TableManager
{
    #region TableManager
    /// <summary>
    /// Owns the pagination loop and the content-area size that TableSite and UserRow both measure
    /// against.
    /// </summary>
    public class TableManager
    {
        #region Fields
        /// <summary>
        /// Supplies the page size, the margins and the font family FM, and receives the finished
        /// pages through AddPage and ClearPages.
        /// </summary>
        public PrintManager PM;
        /// <summary>
        /// Clients are paged in list order, and each client starts on a fresh page.
        /// </summary>
        List<PrintClient> PrintData;
        #endregion
        #region Properties
        /// <summary>
        /// A public field, so InitSizes can assign Width and Height of the struct in place. Both
        /// are clamped at zero, because System.Windows.Size rejects negative values.
        /// </summary>
        public Size ContentSize; 
        #endregion

        #region Constructor
        /// <param name="_PM">Eine Referenz zum PrintManager</param>
        /// <param name="_PrintData">Liste der Print-Quelldaten (z.B. für Druck bei Gruppierung nach Kunde)</param>
        public TableManager(PrintManager _PM, List<PrintClient> _PrintData)
        {
            PM = _PM;
            PrintData = _PrintData;
            // Must run before any TableSite or UserRow is built, since their measurements read
            // ContentSize.
            InitSizes();
        } 
        #endregion

        #region Methods
        private void InitSizes()
        {
            // Content size is the page size minus the left+right and top+bottom margin sums, each
            // floored at zero. Example: a width of 800 with margins 50 and 50 gives 700.
            var p = PM.getPageSize();

            if (p.Width - (PM.get_margin_Left_size() + PM.get_margin_Right_size()) < 0d)
            {
                ContentSize.Width = 0d;
            }
            else
            {
                ContentSize.Width = p.Width - (PM.get_margin_Left_size()
                                               + PM.get_margin_Right_size());
            }

            if (p.Height - (PM.get_margin_Top_size() + PM.get_marginBottom_size()) < 0d)
            {
                ContentSize.Height = 0d;
            }
            else
            {
                ContentSize.Height = p.Height - (PM.get_margin_Top_size()
                                                 + PM.get_marginBottom_size());
            }
        }
        /// <summary>
        /// Erstellt eine Tabelle und fügt sie an den Druckmanager weiter.
        /// </summary>
        public void createTable()
        {
            // Collects the page-number TextBlocks of the current client's pages, so they can be
            // renumbered once the client's page count is known.
            List<TextBlock> SeitenZähler = new List<TextBlock>();
            SeitenZähler.Clear();
            //Index-Variablen
            int count_client = 0;
            // cprow and cmrow survive across pages: cprow points at the project to continue and
            // cmrow at the user to continue within it. Both reset only when their project or
            // client is finished.
            int cprow = 0;
            int cmrow = 0;
            // Running height of the project and user rows placed on the current page, compared
            // against TableSite.ContentHeight.
            double height_total_whole = 0;
            //ProjectRow-Variablen
            int gesamt_minutes = 0;
            // Totals of the current project. They are not reset when a project is split, so the
            // project row on a continuation page shows the cumulative project sum.
            double gesamt_costs = 0;
            //TableSite-Variablen
            int site_minutes = 0;
            // Running totals for the client. They are reset only after the client's last page, so
            // each page footer shows the sum of all pages so far.
            double site_costs = 0;
            // Set when the current page finishes its client, which triggers renumbering and
            // resetting the client totals.
            bool endseite = false;
            #region Seitengenerator
            // Each iteration builds exactly one page for PrintData[count_client]. count_client
            // advances only once all of that client's projects are placed.
            while (count_client < PrintData.Count)
            {
                //neue Seite anlegen
                TableSite table_site = new TableSite(
                    PrintData[count_client],
                    this, 
                    PM.FM);
                TextBlock SeitenAnzeige;
                //solange noch ProjectRows vorhanden sind
                while (cprow < PrintData[count_client].Projects.Count)
                {
                    //Projektzeile erstellen
                    ProjectRow projectrow = new ProjectRow(PrintData[count_client].Projects[cprow], this);
                    //gesamthöhe anpassen
                    height_total_whole += projectrow.Height;
                    // Project totals already carried from the previous page of a split project.
                    int start_minutes = gesamt_minutes;
                    // Snapshot of the carried totals, so only the amounts added on this page flow
                    // into the site totals below.
                    double start_costs = gesamt_costs;
                    //bis Ende aller UserRows: UserRow erstellen
                    for (; cmrow < PrintData[count_client].Projects[cprow].Users.Count(); cmrow++)
                    {
                        //Userzeile erstellen
                        UserRow userRow = new UserRow(PrintData[count_client].Projects[cprow].Users[cmrow], this);
                        //gesamthöhe anpassen
                        height_total_whole += userRow.Height;
                        //wenn Tabelle zu klein für erste Zeile -> Abbruch
                        if((cprow==0 && cmrow==0
                            && table_site.ContentHeight < height_total_whole)
                            || ContentSize.Width < 400d
                            )
                        {
                            // Raised for the very first user of a client's first project when even
                            // that row plus its project row does not fit below the fixed page
                            // parts, or when the content width is below 400. Continuing would loop
                            // without placing anything.
                            System.Windows.MessageBox.Show("Die Seitenränder verhindern, dass der Inhalt dargestellt " +
                                    "werden kann, bitte ändern Sie die Ränder.", "Hinweis",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // Discards every page added so far, including those of earlier
                            // clients, before aborting.
                            PM.ClearPages();
                            return;
                        }
                        //wenn neue Zeile auf die Seite passt:
                        if (height_total_whole <= table_site.ContentHeight)
                        {
                            // Totals grow only for rows actually placed. A row that does not fit
                            // still had its height added above, which pushes height_total_whole
                            // over ContentHeight and drives the split handling below.
                            gesamt_minutes += PrintData[count_client].Projects[cprow].Users[cmrow].Minutes;
                            gesamt_costs += PrintData[count_client].Projects[cprow].Users[cmrow].Costs;
                            //zur ProjektZeile hinzufügen
                            projectrow.AddUserRow(userRow);
                        }
                        else //wenn nicht auf die Seite passt -> Abbruch
                            break; 
                    }
                    //wenn ProjektZeile leer
                    if (!projectrow.HasUsers())
                        break;                    
                    //ProjektZeile wird definitiv verwendet: Tabellenzeile modifizieren
                    projectrow.Minutes = gesamt_minutes;
                    // Cumulative project totals. Example: users of 30 and 20 minutes on page one
                    // and 40 on page two show 50 on the first project row and 90 on its
                    // continuation.
                    projectrow.Costs = gesamt_costs;
                    //Summe der Seite aufaddieren
                    site_minutes += gesamt_minutes - start_minutes;
                    // Adds only this page's share. With the example above, 50 is added on page one
                    // and 40 on page two, so the site sum counts nothing twice.
                    site_costs += gesamt_costs - start_costs;
                    // Holds only if the user loop ran to the end without breaking, meaning the
                    // whole rest of the project is on this page.
                    if (height_total_whole <= table_site.ContentHeight)
                    {
                        //ProjektZeile vollständig: einiges reseten
                        cmrow = 0;
                        gesamt_minutes = 0;
                        gesamt_costs = 0;
                        //Tabellenzeile der Seite hinzufügen
                        table_site.AddProjectRow(projectrow);
                        //Zeilenindex der Projekte aktualisieren
                        cprow++;
                    }
                    else //ProjektZeile wird auf der nächsten Seite fortgesetzt
                    {
                        // cmrow still points at the user that did not fit, so the next page
                        // restarts the same project at that user.
                        projectrow.IsSplitted = true;
                        table_site.AddProjectRow(projectrow);
                        break;
                    }
                }
                //wenn Rest der Rows auf die Seite passen
                if (height_total_whole <= table_site.ContentHeight)
                {
                    // Reaching here with the height still within bounds means the project loop
                    // ended because no projects remain for this client.
                    endseite = true;
                    cprow = 0; //resett für neue Seite
                    count_client++;
                }
                else//wenn Rest auf eine weitere Seite muss
                {
                    // Marks the footer as a subtotal instead of a grand total.
                    table_site.IsSplitted = true;
                }
                // Each new page starts with an empty height budget.
                height_total_whole = 0;
                //Summe für Site setzen
                table_site.Minutes = site_minutes;
                // Must be set before GetTableSite, which writes Minutes and Costs into the footer
                // text.
                table_site.Costs = site_costs;
                #endregion
                SeitenAnzeige = new TextBlock();
                SeitenAnzeige.FontFamily = PM.FM;
                //Seite erstellen und zur Liste hinzufügen
                PM.AddPage(table_site.GetTableSite(out SeitenAnzeige));
                #region Seitenanzeige
                // The TextBlock returned through the out parameter is the one inside the page
                // grid, so changing its Text later still changes that page.
                SeitenZähler.Add(SeitenAnzeige);
                //wenn alle Projekte und Zeiten des Kunden bereits verarbeitet wurden
                if (endseite)
                {
                    // Numbering restarts per client. A client spanning three pages gets "Seite 1
                    // von 3" to "Seite 3 von 3".
                    for (int i = 0; i < SeitenZähler.Count; i++)
                    {
                        SeitenZähler[i].Text = "Seite " + (i + 1) + " von " + SeitenZähler.Count;
                    }
                    SeitenZähler.Clear();
                    // Clears the client-wide running totals so the next client starts from zero.
                    site_minutes = 0;
                    site_costs = 0;
                    endseite = false;
                } 
                #endregion
            }
        } 
        /// <summary>
        /// Berechnet die Höhe des übergebenen Grids unter Berücksichtigung der Tabellenbreite.
        /// </summary>
        public double GetGridHeight(Grid _Element)
        {
            // Measures with unlimited height at the content width, so wrapped text yields the
            // row's natural height for the real table width.
            _Element.Measure(new
                    Size(ContentSize.Width, Double.PositiveInfinity));
            return _Element.DesiredSize.Height;
        } 
        #endregion
    } 
    #endregion
    #region TableSite
    /// <summary>
    /// One printed page for a single client. It holds the project rows placed on it, the split flag
    /// and the running totals for its footer, and builds its grid on demand.
    /// </summary>
    class TableSite
    {
        #region Fields
        private FontFamily FM;
        private PrintClient Client;
        private TableManager TableManager;
        #endregion
        #region Properties
        /// <summary>
        /// Height left for project rows: the content height minus the height of the title, date,
        /// header, footer and page label of an empty page.
        /// </summary>
        private double contentHeight;
        public double ContentHeight
        {
            get { return contentHeight; }
        }

        /// <summary>
        /// IsSplitted switches the footer label to subtotal. Minutes and Costs are the footer
        /// values and must be set before GetTableSite.
        /// </summary>
        public bool IsSplitted;
        public int Minutes;
        public double Costs;
        #endregion

        #region Constructor
        /// <param name="_Client">Quellobjekt</param>
        /// <param name="_TableManager">Referenz zum TableManager</param>
        public TableSite(PrintClient _Client, TableManager _TableManager, FontFamily _FM)
        {
            FM = _FM;
            Client = _Client;
            TableManager = _TableManager;
            TextBlock SeitenAnzeige = new TextBlock();
            SeitenAnzeige.FontFamily = FM;
            
            // While this runs, Projects is empty and contentHeight is still 0, so GetTableSite
            // builds an unstretched grid. Measuring it gives the height of the fixed parts alone.
            contentHeight = TableManager.ContentSize.Height 
                            - TableManager.GetGridHeight(GetTableSite(out SeitenAnzeige));
        } 
        #endregion
        //Liste der Projekt-Zeilen die in Tabelle aufgenommen wurden
        List<ProjectRow> Projects = new List<ProjectRow>();
        /// <summary>
        /// Gibt eine Zeile an die SeitenInstanz weiter.
        /// </summary>
        public void AddProjectRow(ProjectRow _ProjectRow)
        {
            Projects.Add(_ProjectRow);
        }
        /// <summary>
        /// Erstellt ein Grid für die Seite und setzt somit eine Tabelle zusammen.
        /// </summary>
        /// <param name="_refSeiten">Referenz zur Seitenanzeige, ist an diesem Punkt noch nicht 
        ///     abschließend verwendbar</param>
        public Grid GetTableSite(out TextBlock _refSeiten)
        {
            Grid TableSite = new Grid();
            // Skipping the fixed height while contentHeight is 0 is what lets the constructor
            // measure the natural height. Later grids fill the content height so the star row
            // pushes the page label down.
            if (contentHeight != 0)
            {
                TableSite.Height = TableManager.ContentSize.Height;
            }
            #region ContentDefinition
            // Rows 0 to 4 size to content for title, date, header, project rows and footer. The
            // final star row takes the remaining height for the page label.
            TableSite.RowDefinitions.Add(new RowDefinition() 
                { Height = new GridLength(1, GridUnitType.Auto) });
            TableSite.RowDefinitions.Add(new RowDefinition() 
                { Height = new GridLength(1, GridUnitType.Auto) });
            TableSite.RowDefinitions.Add(new RowDefinition() 
                { Height = new GridLength(1, GridUnitType.Auto) });
            TableSite.RowDefinitions.Add(new RowDefinition() 
                { Height = new GridLength(1, GridUnitType.Auto) });
            TableSite.RowDefinitions.Add(new RowDefinition() 
                { Height = new GridLength(1, GridUnitType.Auto) });
            TableSite.RowDefinitions.Add(new RowDefinition() 
                { Height = new GridLength(1, GridUnitType.Star) }); 
            #endregion
            #region Titel
            //Kundencaption
            TextBlock Titel = new TextBlock();
            Titel.FontFamily = FM;
            Titel.Margin = Style.ClientRow.AbstandCaption;
            // The client number is appended in parentheses only if it is not null, empty or
            // whitespace. Example: caption "X" and number "7" give "X (7)".
            Titel.Text = Client.Caption + (string.IsNullOrEmpty(Client.ClientNumber) 
                        || string.IsNullOrWhiteSpace(Client.ClientNumber) 
                        ? string.Empty 
                        : " (" + Client.ClientNumber + ")");
            Titel.FontSize = 16;
            Titel.FontWeight = FontWeights.Bold;
            Titel.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(Titel, 0);
            Grid.SetColumn(Titel, 0);
            TableSite.Children.Add(Titel);
            #endregion
            #region DatumsBereich    
            //Datumsbereich    
            TextBlock Datum = new TextBlock();
            Datum.FontFamily = FM;
            Datum.Margin = Style.ClientRow.AbstandDauer;
            Datum.Text = Client.DateString;
            Datum.FontSize = 12;
            Datum.FontWeight = FontWeights.Bold;
            Datum.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(Datum, 1);
            Grid.SetColumn(Datum, 0);
            TableSite.Children.Add(Datum); 
            #endregion
            #region Tabellenkopf
            // Project rows go between the header and footer, stacked in the order AddProjectRow
            // received them.
            Grid THead = getTableHead();
            Grid.SetRow(THead, 2);
            Grid.SetColumn(THead, 0);
            TableSite.Children.Add(THead); 
            #endregion
            #region Zeilen
            StackPanel ProjectRows = new StackPanel();
            foreach (ProjectRow pr in Projects)
            {
                ProjectRows.Children.Add(pr.GetProjectRow());
            }
            Grid.SetRow(ProjectRows, 3);
            Grid.SetColumn(ProjectRows, 0);
            TableSite.Children.Add(ProjectRows); 
            #endregion
            #region Unterkopf
            Grid TFeet = getTableFeet();
            Grid.SetRow(TFeet, 4);
            Grid.SetColumn(TFeet, 0);
            TableSite.Children.Add(TFeet);
            #endregion
            #region SeitenAnzeige
            TextBlock SeitenAnzeige = new TextBlock();
            SeitenAnzeige.FontFamily = FM;
            // Placeholder text. createTable overwrites it once the client's page count is known.
            SeitenAnzeige.Text = "Seite 1 von 1";
            SeitenAnzeige.FontSize = 12;
            SeitenAnzeige.TextWrapping = TextWrapping.Wrap;
            SeitenAnzeige.HorizontalAlignment = HorizontalAlignment.Right;
            SeitenAnzeige.VerticalAlignment = VerticalAlignment.Bottom;
            Grid.SetRow(SeitenAnzeige, 5);
            Grid.SetColumn(SeitenAnzeige, 0);
            TableSite.Children.Add(SeitenAnzeige);
            #endregion
            // Hands out the label so the caller can renumber it after more pages exist.
            _refSeiten = SeitenAnzeige;
            return TableSite;
        }
        /// <summary>
        /// Erstellt das Grid für den Tabellenkopf
        /// </summary>
        Grid getTableHead()
        {
            // Builds the column header. Its layout depends on whether the client is billed hourly.
            Grid Head = new Grid();
            Head.Margin = Style.ClientRow.AbstandTabellenkopf;

            #region ColumnDefinition
            Head.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = Style.ClientRow.Column1
            });
            // Only the first user of the first project decides the layout for the whole client, so
            // the client needs at least one project with at least one user, or the indexing
            // throws. A negative HourlyCosts selects the minutes-only layout.
            if (Client.Projects[0].Users[0].HourlyCosts >= 0)
            {
                Head.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = Style.ClientRow.Column2
                });
            }
            Head.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = Style.ClientRow.Column3
            });
            if (Client.Projects[0].Users[0].HourlyCosts >= 0)
            {
                Head.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = Style.ClientRow.Column4
                });
            }
            #endregion
            #region Content
            //Summen- + Dauerbereich, wenn stündlich abgerechnet
            if (Client.Projects[0].Users[0].HourlyCosts >= 0)
            {
                //zweite Spalte mit Stundensatz definieren
                Border SecondColumn = Style.ClientRow.BorderColumn2;
                Grid.SetRow(SecondColumn, 0);
                Grid.SetColumn(SecondColumn, 1);
                Head.Children.Add(SecondColumn);

                // In the hourly layout, column 0 has no heading and columns 1 to 3 carry rate,
                // minutes and net amount.
                TextBlock MinutenOption = new TextBlock();
                MinutenOption.FontFamily = FM;
                MinutenOption.Text = "Stundensatz";
                MinutenOption.TextAlignment = Style.ClientRow.HeadAlignment;
                MinutenOption.FontSize = 12.0;
                MinutenOption.FontWeight = FontWeights.Bold;
                MinutenOption.TextWrapping = TextWrapping.Wrap;
                Grid.SetRow(MinutenOption, 0);
                Grid.SetColumn(MinutenOption, 1);
                Head.Children.Add(MinutenOption);

                //dritte Spalt mit DauerInMinuten definieren
                Border ThirdColumn = Style.ClientRow.BorderColumn3;
                Grid.SetRow(ThirdColumn, 0);
                Grid.SetColumn(ThirdColumn, 2);
                Head.Children.Add(ThirdColumn);

                TextBlock DauerOption = new TextBlock();
                DauerOption.FontFamily = FM;
                DauerOption.Text = "Minuten";
                DauerOption.TextAlignment = Style.ClientRow.HeadAlignment;
                DauerOption.FontSize = 12.0;
                DauerOption.FontWeight = FontWeights.Bold;
                DauerOption.TextWrapping = TextWrapping.Wrap;
                Grid.SetRow(DauerOption, 0);
                Grid.SetColumn(DauerOption, 2);
                Head.Children.Add(DauerOption);

                //vierte Spalte mit Summe definieren
                Border FourthColumn = Style.ClientRow.BorderColumn4;
                Grid.SetRow(FourthColumn, 0);
                Grid.SetColumn(FourthColumn, 3);
                Head.Children.Add(FourthColumn);

                TextBlock SummenOption = new TextBlock();
                SummenOption.FontFamily = FM;
                SummenOption.TextAlignment = Style.ClientRow.HeadAlignment;
                SummenOption.Text = "Betrag/Netto";
                SummenOption.FontSize = 12.0;
                SummenOption.FontWeight = FontWeights.Bold;
                SummenOption.TextWrapping = TextWrapping.Wrap;
                Grid.SetRow(SummenOption, 0);
                Grid.SetColumn(SummenOption, 3);
                Head.Children.Add(SummenOption);
            }
            else //Mittlerer Dauerbereich in Minuten, Einzelminutenabrechnung
            {
                //dritte Spalt mit DauerInMinuten definieren
                Border ThirdColumn = Style.ClientRow.BorderColumn3;
                // Minutes-only layout: two columns, with the minutes heading in column 1.
                Grid.SetRow(ThirdColumn, 0);
                Grid.SetColumn(ThirdColumn, 1);
                Head.Children.Add(ThirdColumn);

                TextBlock DauerOption = new TextBlock();
                DauerOption.FontFamily = FM;
                DauerOption.Text = "Minuten";
                DauerOption.TextAlignment = Style.ClientRow.HeadAlignment;
                DauerOption.FontSize = 12.0;
                DauerOption.FontWeight = FontWeights.Bold;
                DauerOption.TextWrapping = TextWrapping.Wrap;
                Grid.SetRow(DauerOption, 0);
                Grid.SetColumn(DauerOption, 1);
                Head.Children.Add(DauerOption);
            }
            #endregion
            return Head;
        }
        /// <summary>
        /// Erstellt das Grid für den Tabellenunterkopf
        /// </summary>
        Grid getTableFeet()
        {
            // Footer with the label in column 0, the minutes in column 1 and, for hourly billing,
            // the cost in column 2.
            Grid Foot = new Grid();
            Foot.Margin = Style.ClientRow.AbstandTabellenkopf;

            #region ColumnDefinition
            Foot.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = Style.ClientRow.Column1
            });
            Foot.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = Style.ClientRow.Column2
            });
            // The third column and the cost cell exist only when the first user's HourlyCosts is
            // not negative, matching the header.
            if (Client.Projects[0].Users[0].HourlyCosts >= 0)
            {
                Foot.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = Style.ClientRow.Column3
                });
            }
            #endregion
            #region Content
            Border Foot1 = Style.ClientRow.BorderFeet1;
            Grid.SetRow(Foot1, 0);
            Grid.SetColumn(Foot1, 0);
            Foot.Children.Add(Foot1);

            TextBlock Texts = new TextBlock();
            Texts.FontFamily = FM;
            // A page followed by more pages of the same client shows a subtotal, and the client's
            // last page shows the grand total.
            Texts.Text = IsSplitted ? "Zwischensumme:" : "Gesamtsumme:";
            Texts.Margin = Style.TextMargin;
            Texts.FontSize = 12.0;
            Texts.FontWeight = FontWeights.Bold;
            Texts.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(Texts, 0);
            Grid.SetColumn(Texts, 0);
            Foot.Children.Add(Texts);

            Border Foot2 = Style.ClientRow.BorderFeet2;
            Grid.SetRow(Foot2, 0);
            Grid.SetColumn(Foot2, 1);
            Foot.Children.Add(Foot2);

            TextBlock Minutes = new TextBlock();
            Minutes.FontFamily = FM;
            // Running client total set by createTable, not a sum of the rows on this page alone.
            Minutes.Text = this.Minutes.ToString();
            Minutes.Margin = Style.ValueMargin;
            Minutes.FontSize = 12.0;
            Minutes.FontWeight = FontWeights.Bold;
            Minutes.TextWrapping = TextWrapping.Wrap;
            Minutes.HorizontalAlignment = Style.ValueAlignment;
            Grid.SetRow(Minutes, 0);
            Grid.SetColumn(Minutes, 1);
            Foot.Children.Add(Minutes);

            if (Client.Projects[0].Users[0].HourlyCosts >= 0)
            {
                Border Foot3 = Style.ClientRow.BorderFeet2;
                Grid.SetRow(Foot3, 0);
                Grid.SetColumn(Foot3, 2);
                Foot.Children.Add(Foot3);

                TextBlock Costs = new TextBlock();
                Costs.FontFamily = FM;
                // Formatted with the current culture's default double format, with no fixed number
                // of decimals.
                Costs.Text = this.Costs.ToString() + " €";
                Costs.Margin = Style.ValueMargin;
                Costs.FontSize = 12.0;
                Costs.FontWeight = FontWeights.Bold;
                Costs.TextWrapping = TextWrapping.Wrap;
                Costs.HorizontalAlignment = Style.ValueAlignment;
                Grid.SetRow(Costs, 0);
                Grid.SetColumn(Costs, 2);
                Foot.Children.Add(Costs); 
            }
            #endregion
            return Foot;
        }
    } 
    #endregion
    #region UserRow Client Instanz
    /// <summary>
    /// One user line inside a project. Its height is measured once at construction and used by
    /// createTable's page-fit check.
    /// </summary>
    class UserRow
    {
        #region Fields
        private FontFamily FM;
        private double height;
        private PrintUser User;
        #endregion
        #region Properties
        /// <summary>
        /// Höhe des Grids
        /// </summary>
        public double Height
        {
            get { return height; }
        } 
        #endregion
        #region Constructors
        public UserRow(PrintUser _User, TableManager _TableManager)
        {
            FM = _TableManager.PM.FM;
            User = _User;
            // Builds the grid only to measure it at the content width; the result is cached in
            // height.
            height = _TableManager.GetGridHeight(GetUserRow());
        } 
        #endregion
        #region Methods
        /// <summary>
        /// Erstellt die Benutzerzeile
        /// </summary>
        public Grid GetUserRow()
        {
            Grid UserRow = new Grid();
            #region ColumnDefinition
            UserRow.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = Style.UserRow.Column1
            });
            UserRow.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = Style.UserRow.Column2
            });
            // Decided per user: a non-negative HourlyCosts gives five columns (empty, caption,
            // rate, minutes, amount). Otherwise there are three columns (empty, caption, minutes)
            // using widths Column1, Column2 and Column4.
            if (User.HourlyCosts >= 0)
            {
                UserRow.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = Style.UserRow.Column3
                });
            }
            UserRow.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = Style.UserRow.Column4
            });
            if (User.HourlyCosts >= 0)
            {
                UserRow.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = Style.UserRow.Column5
                });
            }
            #endregion
            #region Content
            Border UserRow1 = Style.UserRow.BorderColumn1;
            Grid.SetRow(UserRow1, 0);
            Grid.SetColumn(UserRow1, 0);
            UserRow.Children.Add(UserRow1);
            Border UserRow2 = Style.UserRow.BorderColumn2;
            Grid.SetRow(UserRow2, 0);
            Grid.SetColumn(UserRow2, 1);
            UserRow.Children.Add(UserRow2);

            if (User.HourlyCosts >= 0)
            {
                Border UserRow3 = Style.UserRow.BorderColumn3;
                Grid.SetRow(UserRow3, 0);
                Grid.SetColumn(UserRow3, 2);
                UserRow.Children.Add(UserRow3);

                Border UserRow4 = Style.UserRow.BorderColumn4;
                Grid.SetRow(UserRow4, 0);
                Grid.SetColumn(UserRow4, 3);
                UserRow.Children.Add(UserRow4);

                Border UserRow5 = Style.UserRow.BorderColumn5;
                Grid.SetRow(UserRow5, 0);
                Grid.SetColumn(UserRow5, 4);
                UserRow.Children.Add(UserRow5);
            }
            else
            {
                // In the minutes-only layout, the Column4 border moves to grid column 2, because
                // the rate column is absent.
                Border UserRow4 = Style.UserRow.BorderColumn4;
                Grid.SetRow(UserRow4, 0);
                Grid.SetColumn(UserRow4, 2);
                UserRow.Children.Add(UserRow4);
            }

            // The caption always sits in column 1, and column 0 only carries a border.
            TextBlock UserCaption = new TextBlock();
            UserCaption.FontFamily = FM;
            UserCaption.Text = User.Caption;
            UserCaption.Margin = Style.TextMargin;
            UserCaption.FontSize = 12.0;
            UserCaption.VerticalAlignment = VerticalAlignment.Center;
            UserCaption.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(UserCaption, 0);
            Grid.SetColumn(UserCaption, 1);
            UserRow.Children.Add(UserCaption);

            // Value cells follow the column layout chosen above. Amounts get " €" appended after
            // default double formatting.
            if (User.HourlyCosts >= 0)
            {
                #region stundenabrechnung
                TextBlock HourlyCosts = new TextBlock();
                HourlyCosts.FontFamily = FM;
                HourlyCosts.Text = User.HourlyCosts + " €";
                HourlyCosts.Margin = Style.ValueMargin;
                HourlyCosts.FontSize = 12.0;
                HourlyCosts.VerticalAlignment = VerticalAlignment.Center;
                HourlyCosts.HorizontalAlignment = Style.ValueAlignment;
                Grid.SetRow(HourlyCosts, 0);
                Grid.SetColumn(HourlyCosts, 2);
                UserRow.Children.Add(HourlyCosts);

                TextBlock Duration = new TextBlock();
                Duration.FontFamily = FM;
                Duration.Text = User.Minutes.ToString();
                Duration.Margin = Style.ValueMargin;
                Duration.FontSize = 12.0;
                Duration.VerticalAlignment = VerticalAlignment.Center;
                Duration.HorizontalAlignment = Style.ValueAlignment;
                Grid.SetRow(Duration, 0);
                Grid.SetColumn(Duration, 3);
                UserRow.Children.Add(Duration);

                TextBlock Amount = new TextBlock();
                Amount.FontFamily = FM;
                Amount.Text = User.Costs.ToString() + " €";
                Amount.Margin = Style.ValueMargin;
                Amount.FontSize = 12.0;
                Amount.VerticalAlignment = VerticalAlignment.Center;
                Amount.HorizontalAlignment = Style.ValueAlignment;
                Grid.SetRow(Amount, 0);
                Grid.SetColumn(Amount, 4);
                UserRow.Children.Add(Amount);
                #endregion
            }
            else
            {
                #region keine Stundenabrechnung
                TextBlock Duration = new TextBlock();
                Duration.FontFamily = FM;
                Duration.Text = User.Minutes.ToString();
                Duration.Margin = Style.ValueMargin;
                Duration.FontSize = 12.0;
                Duration.VerticalAlignment = VerticalAlignment.Center;
                Duration.HorizontalAlignment = Style.ValueAlignment;
                Grid.SetRow(Duration, 0);
                Grid.SetColumn(Duration, 2);
                UserRow.Children.Add(Duration);
                #endregion
            }
            #endregion
            return UserRow;
        } 
        #endregion
    } 
    #endregion
}
