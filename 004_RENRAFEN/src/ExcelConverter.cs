/*
 * Builds .xls workbooks of time records with NPOI and writes them to a path the user picks in a
 * save dialog. ExcelWrapper.wrapProject turns a typed time-record table into an
 * ExcelConverter.project whose Records table holds text values in a fixed column order.
 * exportSingleData and exportMultiData render one sheet per project through createSheet, while
 * exportDataTable renders any DataTable through createNormalSheet. Each export runs getFileName,
 * then IsFileInUse, then builds the workbook, calls save and finally openExcel. The project
 * exports report their outcome through IsSuccessfull, and createSheet reads each contract's
 * rounding step to write a rounded duration formula per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.IO;
using System.Diagnostics;
using RENRAFEN.Modules.Billing.Internal;

using NPOI.HSSF;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;

namespace RENRAFEN
{
    static class ExcelWrapper
    {
        /// <summary>
        /// Loads the user and status tables once, then copies each time record into a new table.
        /// Columns.Add with only a name creates string columns, so every value, including start and
        /// end times, is stored as text and parsed back in createSheet. The column order matters:
        /// createSheet reads the start time at index 3, and its duration formula refers to columns
        /// D and E, so Startzeitpunkt and Endzeitpunkt must stay fourth and fifth.
        /// </summary>
        public static ExcelConverter.project wrapProject(string _ProjectName, string _ReferenceName, tr4lData.tbl_timerecordsDataTable _Data, long _ClientID, long _ProjectID)
        {
            // Set when any comment had to be cut, so a single notice is shown after the loop
            // instead of one per record.
            bool tooMuchChars = false;
            tr4lDataTableAdapters.tbl_userTableAdapter UserTable = new tr4lDataTableAdapters.tbl_userTableAdapter() { ClearBeforeFill = true };
            tr4lDataTableAdapters.tbl_statusTableAdapter StatusTable = new tr4lDataTableAdapters.tbl_statusTableAdapter() { ClearBeforeFill = true };

            tr4lData.tbl_userDataTable User = UserTable.GetData();
            tr4lData.tbl_statusDataTable Status = StatusTable.GetData();

            ExcelConverter.project Project = new ExcelConverter.project();

            Project.ProjektName = _ProjectName;
            Project.AktenName = _ReferenceName;
            Project.ProjectID = _ProjectID;
            Project.ClientID = _ClientID;

            DataTable Daten = new DataTable();
            Daten.Columns.Add("ID");
            Daten.Columns.Add("Bearbeiter");
            Daten.Columns.Add("Tätigkeit");
            Daten.Columns.Add("Startzeitpunkt");
            Daten.Columns.Add("Endzeitpunkt");
            Daten.Columns.Add("Dauer in Minuten");
            Daten.Columns.Add("Reise-Km");
            // The caption contains the current currency symbol. createSheet formats this column as
            // money only when that symbol is €.
            Daten.Columns.Add("Reise-Kosten in " + Currency.GetSymbol());
            Daten.Columns.Add("Status");

            foreach (tr4lData.tbl_timerecordsRow timerecord in _Data)
            {
                DataRow row = Daten.NewRow();
                row["ID"] = timerecord.ID;
                // Each record's User_ID must exist in the user table. Example: a female user with
                // a title becomes "Frau <Titel> <Vorname> <Nachname>", and a male user without a
                // title becomes "Herr <Vorname> <Nachname>".
                string Anrede = (User.FindByID(timerecord.User_ID)).GenderIsFemale ? "Frau " : "Herr ";
                string Zusatz = (User.FindByID(timerecord.User_ID)["Title"] != DBNull.Value) ? User.FindByID(timerecord.User_ID).Title + " " : string.Empty;
                row["Bearbeiter"] = Anrede + Zusatz + User.FindByID(timerecord.User_ID).Forename + " " + User.FindByID(timerecord.User_ID).Surname;

                // Nullable columns are tested through the row indexer before the typed property is
                // read; a missing comment gives an empty cell.
                if (timerecord["Comment"] != DBNull.Value)
                {
                    // 32767 is the most characters an Excel cell holds. Longer comments keep their
                    // first 32767 characters and set the notice flag.
                    if (timerecord.Comment.Length <= 32767)
                    {
                        row["Tätigkeit"] = timerecord.Comment;
                    }
                    else
                    {
                        tooMuchChars = true;
                        row["Tätigkeit"] = timerecord.Comment.Substring(0, 32767);
                    }

                }
                else
                { row["Tätigkeit"] = string.Empty; }
                row["Startzeitpunkt"] = timerecord.StartTime;
                row["Endzeitpunkt"] = timerecord.EndTime;
                // Missing distance and costs are stored as 0, so the numeric parsing in
                // createSheet yields 0 rather than failing.
                row["Reise-Km"] = timerecord["TravelDisctance"] != DBNull.Value ? timerecord.TravelDisctance : 0;
                row["Reise-Kosten in " + Currency.GetSymbol()] = timerecord["TravelCosts"] != DBNull.Value ? timerecord.TravelCosts : 0m;
                // The status ID is resolved to its caption through the preloaded status table; a
                // record without a status gives an empty cell.
                row["Status"] = timerecord["Status_ID"] != DBNull.Value ? Status.FindByID(timerecord.Status_ID).Caption : string.Empty;
                Daten.Rows.Add(row);
            }

            Project.Records = Daten;
            // The notice names the project and appears at most once per call.
            if (tooMuchChars)
                MessageBox.Show("Einige Zellen des Projektes " + _ProjectName + " überschreiten die für Excel maximale Anzahl an Zeichen und werden automatisch gekürzt.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
            return Project;
        }
    }

    public class ExcelConverter
    {
        #region variables
        /// <summary>
        /// Counts every sheet this instance has built and is never reset. It is appended to each
        /// sheet name, so names from createSheet stay distinct across all exports of one instance.
        /// </summary>
        private int sheetNumber = 0;
        /// <summary>
        /// Numbers the placeholder names used for projects whose names contain no allowed
        /// characters.
        /// </summary>
        private int countEmpty = 0;
        #endregion

        #region propertys

        /// <summary>
        /// The Desktop folder, used only to form the initial FileName; getFileName replaces that
        /// name on every export.
        /// </summary>
        private static string defaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        /// <summary>
        /// Read by openExcel to decide whether the saved file is launched.
        /// </summary>
        private UserConfig userConfig = new UserConfig();
        private string defaultFileName = defaultDirectory + "\\" + "Zeiterfassungsmappe1" + ".XLS";
        public string FileName
        {
            get { return defaultFileName; }
            set { defaultFileName = value; }
        }
        /// <summary>
        /// Contract table that getRoundingMinutes queries for the rounding step valid at a record's
        /// start time.
        /// </summary>
        private ContractsRated ContractsRatedTable = new ContractsRated();
        /// <summary>
        /// Outcome of the last export: false when the target file is locked or writing throws, true
        /// on success. The project exports also set it to true on a cancelled dialog.
        /// </summary>
        public bool IsSuccessfull;
        #endregion

        #region methoden
        /// <summary>
        /// Ein Arbeitsblatt (inkl. Dateiendung und Pfad) als Excel-Datei speichern
        /// </summary>
        private void save(HSSFWorkbook _Arbeitsmappe)
        {
            // The workbook is serialized into memory first and then copied in one call to the
            // target file. FileMode.Create overwrites an existing file of the same name.
            MemoryStream file = new MemoryStream();
            _Arbeitsmappe.Write(file);
            file.Flush();
            file.Position = 0;

            FileStream stream = new FileStream(FileName, FileMode.Create);
            file.WriteTo(stream);

            stream.Flush();
            stream.Close();
        }

        private void getFileName()
        {
            // The dialog only offers .xls. On cancel FileName becomes the empty string, and every
            // export treats that as the signal to stop.
            Microsoft.Win32.SaveFileDialog save = new Microsoft.Win32.SaveFileDialog();
            save.DefaultExt = ".xls";
            save.Filter = "Excel-Datei (.xls)|*.xls";

            if (save.ShowDialog() == true)
            {
                FileName = save.FileName;
            }
            else
            {
                FileName = string.Empty;
            }

        }

        public bool IsFileInUse(string _FileName)
        {

            // A file that does not exist yet counts as free and leaves IsSuccessfull unchanged.
            if (!File.Exists(_FileName)) return false;

            try
            {
                // Opening the existing file for writing and closing it again probes for a lock.
                // Any exception counts as "in use": the user sees a notice, IsSuccessfull is
                // cleared and true is returned, so the caller stops before building the workbook.
                File.OpenWrite(_FileName).Close();
                IsSuccessfull = true;
                return false;
            }
            catch
            {
                IsSuccessfull = false;
                MessageBox.Show("Die Datei " + _FileName + " wird bereits von einen anderen Programm verwendet.\r\nBitte schließen Sie erst alle Programme, die auf diese Datei zugreifen und\r\nwiederholen Sie anschließend diesen Vorgang, um die Datei zu überschreiben.", "Zugriff verweigert", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
        }

        /// <summary>
        /// Exportiert ein Projekt in eine Excel-Datei
        /// </summary>
        public void exportSingleData(project _Project)
        {
            // Each export asks for a new path, so a FileName set beforehand is replaced by the
            // dialog result.
            getFileName();
            // Cancelling the save dialog is no error.
            if (FileName == string.Empty) { IsSuccessfull = true; return; }


            // A locked target ends the export with IsSuccessfull already set to false by
            // IsFileInUse.
            if (IsFileInUse(FileName)) return;


            HSSFWorkbook Arbeitsmappe = new HSSFWorkbook();
            // createSheet also queries the contract table once per record for the rounding step.
            HSSFSheet Arbeitsblatt = createSheet(Arbeitsmappe, _Project);

            // Errors while writing or launching are swallowed and reported only through
            // IsSuccessfull. A launch failure after a successful save therefore also reads as
            // failure.
            try
            {
                save(Arbeitsmappe);
                openExcel();
                IsSuccessfull = true;
            }
            catch
            {
                IsSuccessfull = false;
            }
        }

        /// <summary>
        /// Exportiert mehrerere Projekt eine Excel-Datei
        /// </summary>
        public void exportMultiData(List<project> _Projects)
        {
            getFileName();
            // Cancelling the save dialog is no error.
            if (FileName == string.Empty) { IsSuccessfull = true; return; }

            if (IsFileInUse(FileName)) return;
            
            //löst problem bei gleichlautende werkblattnamen///
            for (int i = 0; i < _Projects.Count - 1; i++)
            {
                for (int u = i + 1; u < _Projects.Count; u++)
                {
                    if (_Projects[i].ProjektName.ToLower() == _Projects[u].ProjektName.ToLower())
                    {
                        _Projects[u].ProjektName += "_";
                    }

                }

            }
            //////////////



            HSSFWorkbook Arbeitsmappe = new HSSFWorkbook();
            // Sheets are added in list order, so their numeric suffixes follow that order.
            foreach (project project in _Projects)
            {
                createSheet(Arbeitsmappe, project);
            }


            try
            {
                save(Arbeitsmappe);
                openExcel();
                IsSuccessfull = true;
            }
            catch
            {
                IsSuccessfull = false;
            }




        }

        /// <summary>
        /// Erstellt ein neues Arbeitsblatt zum Anzeigen von Projektektdaten
        /// </summary>
        private HSSFSheet createSheet(HSSFWorkbook _Arbeitsmappe, project _Project)
        {
            // Builds one sheet with this layout: title in row 0, file caption in row 1, row 2
            // empty, column headers in row 3, and one data row per record from row 4, banded white
            // and light grey. Records must have the column layout produced by wrapProject.
            sheetNumber++;

            //Namensvorschläge bereinigen////////////////////////////////
            string newSheetName = _Project.ProjektName.Replace(" ", "_");
            // After spaces became underscores, only ASCII letters, digits and underscores are
            // kept. Example: "Projekt Müller 2" becomes "Projekt_Mller_2", and as the first sheet
            // "Projekt_Mller_2_1".
            string allowedChart = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890_";
            string leegSheetName = string.Empty;

            foreach (char chr in newSheetName)
            {
                if (allowedChart.Contains(chr))
                {
                    leegSheetName += chr.ToString();
                }
            }
            // A name with no allowed characters becomes ___1___, ___2___ and so on.
            if (leegSheetName == string.Empty)
            {
                countEmpty++;
                leegSheetName = "___" + countEmpty.ToString() + "___";
            }


            // Cut to 26 characters so that, with the underscore and a sheet number of up to four
            // digits, the name stays within Excel's 31-character sheet-name limit.
            if (leegSheetName.Length > 26)
            { leegSheetName = leegSheetName.Substring(0, 26); }

            //vermeidung gleicher Namen vom gleichen Namensvorschlag
            leegSheetName = leegSheetName + "_" + sheetNumber.ToString();
            //////////////////////////////////////////////////////////////

            HSSFSheet Arbeitsblatt = (HSSFSheet)_Arbeitsmappe.CreateSheet(leegSheetName);

            /////////////////////////// Projektname ///////////////////
            HSSFRow ProjektnameRow = (HSSFRow)Arbeitsblatt.CreateRow(0);
            // The title cell shows the full project name, not the cleaned sheet name.
            ProjektnameRow.CreateCell(0).SetCellValue(_Project.ProjektName);
            HSSFFont ProjektnameStyle = (HSSFFont)_Arbeitsmappe.CreateFont();
            ProjektnameStyle.FontHeightInPoints = 18;
            ProjektnameStyle.Boldweight = (short)FontBoldWeight.Bold;
            ProjektnameRow.Cells[0].CellStyle = _Arbeitsmappe.CreateCellStyle();
            ProjektnameRow.Cells[0].CellStyle.SetFont(ProjektnameStyle);
            // The title is merged across as many columns as Records has, so it spans the table
            // below.
            Arbeitsblatt.AddMergedRegion(new CellRangeAddress(0, 0, 0, _Project.Records.Columns.Count - 1));


            /////////////////////////// Aktennamen ///////////////////
            HSSFRow AktennameRow = (HSSFRow)Arbeitsblatt.CreateRow(1);


            // A null or empty file name falls back to a generic caption.
            if (_Project.AktenName == string.Empty || _Project.AktenName == null)
            {
                AktennameRow.CreateCell(0).SetCellValue("Zeiterfassungen des Projektes");
            }
            else
            {
                AktennameRow.CreateCell(0).SetCellValue("Zeiterfassungen der Akte: " + _Project.AktenName);
            }


            HSSFFont AktennameStyle = (HSSFFont)_Arbeitsmappe.CreateFont();
            AktennameStyle.FontHeightInPoints = 12;
            AktennameStyle.Boldweight = (short)FontBoldWeight.Bold;
            AktennameRow.Cells[0].CellStyle = _Arbeitsmappe.CreateCellStyle();
            AktennameRow.Cells[0].CellStyle.SetFont(AktennameStyle);
            Arbeitsblatt.AddMergedRegion(new CellRangeAddress(1, 1, 0, _Project.Records.Columns.Count - 1));

            /////////////////////////// Überschrift ///////////////////
            HSSFFont HeaderFont = (HSSFFont)_Arbeitsmappe.CreateFont();
            HeaderFont.Boldweight = (short)FontBoldWeight.Bold;
            HeaderFont.Color = HSSFColor.White.Index;

            HSSFCellStyle HeaderCellStyle = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            HeaderCellStyle.Alignment = HorizontalAlignment.Center;
            HeaderCellStyle.SetFont(HeaderFont);
            HeaderCellStyle.FillForegroundColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.FillPattern = FillPattern.SolidForeground;

            HeaderCellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BottomBorderColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.RightBorderColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.TopBorderColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.LeftBorderColor = HSSFColor.Grey80Percent.Index;


            // Headers go in row 3, which leaves row 2 empty between the captions and the table.
            HSSFRow HeaderRow = (HSSFRow)Arbeitsblatt.CreateRow(3);

            for (int i = 0; i < _Project.Records.Columns.Count; i++)
            {
                HeaderRow.CreateCell(i).SetCellValue(_Project.Records.Columns[i].Caption);
                // Widths are in 1/256 of a character. 5120 gives about 20 characters, the activity
                // column gets 40 and the ID column 10.
                Arbeitsblatt.SetColumnWidth(i, 5120);
                if (_Project.Records.Columns[i].Caption == "Tätigkeit")
                {
                    Arbeitsblatt.SetColumnWidth(i, 10240);
                }
                if (_Project.Records.Columns[i].Caption == "ID")
                {
                    Arbeitsblatt.SetColumnWidth(i, 2560);
                }



                HeaderRow.Cells[i].CellStyle = HeaderCellStyle;
            }

            /////////////////////////// Zelle Arbeitszeit ///////////////////
            HSSFFont RecordsFont = (HSSFFont)_Arbeitsmappe.CreateFont();
            RecordsFont.Boldweight = (short)FontBoldWeight.Normal;

            // Base style for text cells. Every other data style is cloned from it or from its grey
            // twin and then changes only the fill or the number format. A border or font change
            // made here before the clones therefore carries through to all of them.
            HSSFCellStyle RecordsCellStylePrimary0 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStylePrimary0.FillForegroundColor = HSSFColor.White.Index;
            RecordsCellStylePrimary0.FillPattern = FillPattern.SolidForeground;
            RecordsCellStylePrimary0.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BottomBorderColor = HSSFColor.Grey80Percent.Index;
            RecordsCellStylePrimary0.RightBorderColor = HSSFColor.Grey80Percent.Index;
            RecordsCellStylePrimary0.TopBorderColor = HSSFColor.Grey80Percent.Index;
            RecordsCellStylePrimary0.LeftBorderColor = HSSFColor.Grey80Percent.Index;

            RecordsCellStylePrimary0.Alignment = HorizontalAlignment.Center;
            RecordsCellStylePrimary0.VerticalAlignment = VerticalAlignment.Center;
            RecordsCellStylePrimary0.SetFont(RecordsFont);
            RecordsCellStylePrimary0.WrapText = true;
            RecordsCellStylePrimary0.DataFormat = HSSFDataFormat.GetBuiltinFormat("text");

            HSSFCellStyle RecordsCellStyleSecundary0 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStyleSecundary0.CloneStyleFrom(RecordsCellStylePrimary0);
            // The grey twin is used on every second data row.
            RecordsCellStyleSecundary0.FillForegroundColor = HSSFColor.Grey25Percent.Index;

            /////////////////////////// Zelle Datum ///////////////////

            HSSFCellStyle RecordsCellStylePrimary1 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStylePrimary1.CloneStyleFrom(RecordsCellStylePrimary0);
            // Start and end times use the built-in date-time format.
            RecordsCellStylePrimary1.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy h:mm"); ;

            HSSFCellStyle RecordsCellStyleSecundary1 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStyleSecundary1.CloneStyleFrom(RecordsCellStyleSecundary0);
            RecordsCellStyleSecundary1.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy h:mm");


            /////////////////////////// Zelle ZahlenwertKommatDrei ///////////////////
            HSSFCellStyle RecordsCellStylePrimary2 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStylePrimary2.CloneStyleFrom(RecordsCellStylePrimary0);
            // Travel costs show two decimals with thousands grouping.
            RecordsCellStylePrimary2.DataFormat = HSSFDataFormat.GetBuiltinFormat("#,##0.00");

            HSSFCellStyle RecordsCellStyleSecundary2 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStyleSecundary2.CloneStyleFrom(RecordsCellStyleSecundary0);
            RecordsCellStyleSecundary2.DataFormat = HSSFDataFormat.GetBuiltinFormat("#,##0.00");

            /////////////////////////// Zelle Zahlenwert ///////////////////
            HSSFCellStyle RecordsCellStylePrimary3 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStylePrimary3.CloneStyleFrom(RecordsCellStylePrimary0);
            // Shows whole numbers; used for the ID, the kilometres and the duration formula.
            RecordsCellStylePrimary3.DataFormat = HSSFDataFormat.GetBuiltinFormat("0");

            HSSFCellStyle RecordsCellStyleSecundary3 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStyleSecundary3.CloneStyleFrom(RecordsCellStyleSecundary0);
            RecordsCellStyleSecundary3.DataFormat = HSSFDataFormat.GetBuiltinFormat("0");

            // True for the first, third, fifth data row and so on, which get the white styles.
            bool isOdd = true;

            for (int i = 0; i < _Project.Records.Rows.Count; i++)
            {
                // Column index 3 holds the start time as text from wrapProject. It is parsed with
                // the current culture and used to look up the rounding step that applies at that
                // moment.
                int roundingMinutes = getRoundingMinutes(_Project.ClientID, _Project.ProjectID, DateTime.Parse(_Project.Records.Rows[i][3].ToString()));
                // Sheet row 4 + i is Excel row i + 5, which is why the formula below refers to row
                // i + 5.
                HSSFRow Row = (HSSFRow)Arbeitsblatt.CreateRow(4 + i);


                for (int u = 0; u < _Project.Records.Columns.Count; u++)
                {
                    Row.CreateCell(u);
                    // Values are looked up by caption. For these columns no caption was set, so
                    // the caption equals the column name.
                    Object RowValue = _Project.Records.Rows[i][_Project.Records.Columns[u].Caption];
                    // newSheetName is reused here to hold the column name that selects the cell
                    // type.
                    newSheetName = _Project.Records.Columns[u].ColumnName;
                    switch (newSheetName)
                    {
                        case "Dauer in Minuten":
                            // Excel stores date-times as fractions of a day, and multiplying by
                            // 1440 turns them into minutes. Example for i = 0 and a step of 15:
                            // ROUNDUP(ROUND((E5*1440)-(D5*1440),6)/15,0)*15.
                            string endCell = "(E" + (i + 5).ToString() + "*1440)";
                            string startCell = "(D" + (i + 5).ToString() + "*1440)";
                            // Rounds up to a whole multiple of the rounding. Example: 37 minutes
                            // with a rounding of 15 gives ROUNDUP(37/15,0)*15 = 45. The minutes are rounded to
                            // 6 places first, so a float remainder (15.0000000001) does not add a step.
                            Row.Cells[u].SetCellFormula("ROUNDUP(ROUND(" + endCell + "-" + startCell + ",6)/" + roundingMinutes.ToString() + ",0)*" + roundingMinutes.ToString());
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary3 : RecordsCellStyleSecundary3;
                            break;

                        case "ID":
                            double id;
                            // The TryParse result is ignored, so an unparsable value leaves 0 in
                            // the cell.
                            double.TryParse(RowValue.ToString(), out id);
                            Row.Cells[u].SetCellValue(id);
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary3 : RecordsCellStyleSecundary3;
                            break;

                        case "Reise-Km":
                            double km;
                            double.TryParse(RowValue.ToString(), out km);
                            // Kilometres are cut down to whole numbers: 12.8 shows as 12.
                            Row.Cells[u].SetCellValue(Math.Floor(km));
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary3 : RecordsCellStyleSecundary3;
                            break;

                        // Matches only when Currency.GetSymbol() returns €, because the column
                        // name contains the symbol. With any other symbol the costs fall through
                        // to the text branch.
                        case "Reise-Kosten in €":
                            double kosten;
                            double.TryParse(RowValue.ToString(), out kosten);
                            Row.Cells[u].SetCellValue(kosten);
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary2 : RecordsCellStyleSecundary2;
                            break;

                        case "Startzeitpunkt":
                            DateTime startTime;
                            // The text written by wrapProject is parsed back into a DateTime. A
                            // failed parse leaves DateTime.MinValue.
                            DateTime.TryParse(RowValue.ToString(), out startTime);
                            Row.Cells[u].SetCellValue(startTime);
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary1 : RecordsCellStyleSecundary1;
                            break;

                        case "Endzeitpunkt":
                            DateTime endTime;
                            DateTime.TryParse(RowValue.ToString(), out endTime);
                            Row.Cells[u].SetCellValue(endTime);
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary1 : RecordsCellStyleSecundary1;
                            break;

                        default:
                            // Operator, activity and status stay text cells.
                            Row.Cells[u].SetCellValue(RowValue.ToString());
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary0 : RecordsCellStyleSecundary0;
                            break;
                    }
                }

                // Toggled after each record so consecutive rows alternate their fill.
                isOdd = !isOdd;
            }



            return Arbeitsblatt;
        }

        /// <summary>
        /// Exportiert eine Tabelle mit aufgezeichneten Zeiten in eine Excel-Datei
        /// </summary>
        public void exportDataTable(DataTable _DataTable, string _SheetName)
        {
            // Unlike the project exports, this one leaves IsSuccessfull untouched and does not
            // catch errors from saving or launching the file.
            getFileName();
            if (FileName == string.Empty)
                return;

            if (IsFileInUse(FileName)) return;

            HSSFWorkbook Arbeitsmappe = new HSSFWorkbook();
            HSSFSheet Arbeitsblatt = createNormalSheet(Arbeitsmappe, _DataTable, _SheetName);
            save(Arbeitsmappe);

            openExcel();
        }

        /// <summary>
        /// Erstellt ein neues Arbeitsblatt zum Anzeigen von tblTimerecords und Eigenschaften
        /// </summary>
        private HSSFSheet createNormalSheet(HSSFWorkbook _Arbeitsmappe, DataTable _DataTable, string _SheetName)
        {
            //Namensvorschläge bereinigen////////////////////////////////
            string newSheetName = _SheetName.Replace(" ", "_");
            // Builds a plain sheet with headers in row 0, data from row 1 and no title rows. The
            // sheet name is cleaned as in createSheet but neither truncated nor numbered. A name
            // with no allowed characters becomes "1".
            string allowedChart = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890_";
            string leegSheetName = string.Empty;

            foreach (char chr in newSheetName)
            {
                if (allowedChart.Contains(chr))
                {
                    leegSheetName += chr.ToString();
                }
            }

            if (leegSheetName == string.Empty)
                leegSheetName = "1";
            //////////////////////////////////////////////////////////////

            HSSFSheet Arbeitsblatt = (HSSFSheet)_Arbeitsmappe.CreateSheet(leegSheetName);

            HSSFFont HeaderFont = (HSSFFont)_Arbeitsmappe.CreateFont();
            HeaderFont.Boldweight = (short)FontBoldWeight.Bold;
            HeaderFont.Color = HSSFColor.White.Index;

            HSSFCellStyle HeaderCellStyle = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            HeaderCellStyle.Alignment = HorizontalAlignment.Center;
            HeaderCellStyle.SetFont(HeaderFont);
            HeaderCellStyle.FillForegroundColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.FillPattern = FillPattern.SolidForeground;

            HeaderCellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            HeaderCellStyle.BottomBorderColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.RightBorderColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.TopBorderColor = HSSFColor.Grey80Percent.Index;
            HeaderCellStyle.LeftBorderColor = HSSFColor.Grey80Percent.Index;


            /////////////////////////// Überschrift ///////////////////
            HSSFRow HeaderRow = (HSSFRow)Arbeitsblatt.CreateRow(0);
            for (int i = 0; i < _DataTable.Columns.Count; i++)
            {
                HeaderRow.CreateCell(i).SetCellValue(_DataTable.Columns[i].Caption);
                HeaderRow.Cells[i].CellStyle = HeaderCellStyle;
            }



            /////////////////////////// Spalten ///////////////////
            HSSFFont RecordsFont = (HSSFFont)_Arbeitsmappe.CreateFont();
            RecordsFont.Boldweight = (short)FontBoldWeight.Normal;

            HSSFCellStyle RecordsCellStylePrimary0 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStylePrimary0.FillForegroundColor = HSSFColor.White.Index;
            RecordsCellStylePrimary0.FillPattern = FillPattern.SolidForeground;
            RecordsCellStylePrimary0.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            RecordsCellStylePrimary0.BottomBorderColor = HSSFColor.Grey80Percent.Index;
            RecordsCellStylePrimary0.RightBorderColor = HSSFColor.Grey80Percent.Index;
            RecordsCellStylePrimary0.TopBorderColor = HSSFColor.Grey80Percent.Index;
            RecordsCellStylePrimary0.LeftBorderColor = HSSFColor.Grey80Percent.Index;

            // Text here is left aligned, unlike the centred cells in createSheet.
            RecordsCellStylePrimary0.Alignment = HorizontalAlignment.Left;
            RecordsCellStylePrimary0.VerticalAlignment = VerticalAlignment.Center;
            RecordsCellStylePrimary0.SetFont(RecordsFont);
            RecordsCellStylePrimary0.WrapText = true;
            RecordsCellStylePrimary0.DataFormat = HSSFDataFormat.GetBuiltinFormat("text");

            HSSFCellStyle RecordsCellStyleSecundary0 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStyleSecundary0.CloneStyleFrom(RecordsCellStylePrimary0);
            RecordsCellStyleSecundary0.FillForegroundColor = HSSFColor.Grey25Percent.Index;

            /////////////////////////// Zelle Zahlenwert ///////////////////
            HSSFCellStyle RecordsCellStylePrimary1 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStylePrimary1.CloneStyleFrom(RecordsCellStylePrimary0);
            // Numeric style for "Erfasste Stunden": right aligned with format 0, so values display
            // without decimals while the cell keeps the parsed value.
            RecordsCellStylePrimary1.Alignment = HorizontalAlignment.Right;
            RecordsCellStylePrimary1.DataFormat = HSSFDataFormat.GetBuiltinFormat("0");

            HSSFCellStyle RecordsCellStyleSecundary1 = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
            RecordsCellStyleSecundary1.CloneStyleFrom(RecordsCellStylePrimary1);
            RecordsCellStyleSecundary1.FillForegroundColor = HSSFColor.Grey25Percent.Index;
            RecordsCellStyleSecundary1.DataFormat = HSSFDataFormat.GetBuiltinFormat("0");

            bool isOdd = true;
            for (int i = 0; i < _DataTable.Rows.Count; i++)
            {

                HSSFRow Row = (HSSFRow)Arbeitsblatt.CreateRow(1 + i);

                for (int u = 0; u < _DataTable.Columns.Count; u++)
                {
                    Row.CreateCell(u);
                    Object RowValue = _DataTable.Rows[i][_DataTable.Columns[u].Caption];
                    newSheetName = _DataTable.Columns[u].ColumnName;
                    switch (newSheetName)
                    {
                        // Only this column is written as a number; an unparsable value becomes 0.
                        case "Erfasste Stunden":
                            double erfST;
                            double.TryParse(RowValue.ToString(), out erfST);
                            Row.Cells[u].SetCellValue(erfST);
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary1 : RecordsCellStyleSecundary1;
                            break;

                        default:
                            Row.Cells[u].SetCellValue(RowValue.ToString());
                            Row.Cells[u].CellStyle = isOdd ? RecordsCellStylePrimary0 : RecordsCellStyleSecundary0;
                            break;
                    }
                }

                isOdd = !isOdd;
            }


            // Columns are auto-sized after all rows exist, so the widths fit the longest content.
            for (int i = 0; i < _DataTable.Columns.Count; i++)
            {
                Arbeitsblatt.AutoSizeColumn(i);
            }

            return Arbeitsblatt;
        }

        private void openExcel()
        {
            // The file is launched only when the user setting isOpenExcel is on. With shell
            // execute it opens in the program associated with .xls, and ErrorDialog lets Windows
            // report a launch failure.
            if (userConfig.isOpenExcel)
                Process.Start(new ProcessStartInfo(FileName) { UseShellExecute = true, ErrorDialog = true });
        }

        private int getRoundingMinutes(long _ClientID, long _ProjectID, DateTime _From)
        {
            // Looks up the contract for the client and project at the given time and casts its
            // cRounding value to int. Without a match the step is 1, so the duration formula
            // rounds to whole minutes only.
            DataRow Instance = ContractsRatedTable.Find(_From, _ClientID, _ProjectID, false);
            if (Instance != null) return (int)Instance["cRounding"];
            else return 1;
        }
        #endregion



        #region Classes

        /// <summary>
        /// Data holder passed from ExcelWrapper.wrapProject to the export methods. createSheet uses
        /// ClientID and ProjectID for the rounding lookup.
        /// </summary>
        public class project
        {
            public long ClientID;
            public long ProjectID;
            public string ProjektName;
            public string AktenName;
            public DataTable Records;
        }

        #endregion
    }
}
