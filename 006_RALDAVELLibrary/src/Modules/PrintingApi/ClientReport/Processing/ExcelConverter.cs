/*
 * Writes one .xls workbook per client in the print data, each holding a single formatted sheet
 * that lists the client's projects, the users under each project, and the project and client
 * totals. Export first asks the user for a folder and keeps that path in FileName. For each client
 * it then builds a fresh workbook, fills it with createSheet and writes it with save, which uses
 * FileName as the target directory. createSheet picks one of two layouts from the first user of
 * the first project: a minutes-only table when that user's HourlyCosts is negative, otherwise a
 * table with hourly rate, minutes and costs columns. The static IsSuccessfull flag is shared by
 * every instance and is written by IsFileInUse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static RALDAVEL.Library.Modules.PrintingApi.ClientReport.PrintWrapper;

using NPOI.HSSF.UserModel;
using System.IO;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using System.Windows;
using NPOI.SS.Util;
using BorderStyle = NPOI.SS.UserModel.BorderStyle;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;


namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing
{
  internal class ExcelConverter
  {
    /// <summary>
    /// Header labels for the table: Minuten appears in both layouts, while Stundensatz and Kosten
    /// appear only in the cost-based layout.
    /// </summary>
    private string Stundensatz = "Stundensatz";
    private string Minuten = "Minuten";
    private string Kosten = "Kosten?";
    /// <summary>
    /// Static, so all instances share it. IsFileInUse sets it to true when an existing file could
    /// be opened for writing and to false when that failed. It is left unchanged when the file does
    /// not exist.
    /// </summary>
    public static bool IsSuccessfull = false;
    /// <summary>
    /// Holds a directory path, not a file name. It starts as the desktop folder; static fields are
    /// initialised before any instance exists, so defaultDirectory is already set here.
    /// </summary>
    private string defaultFileName = defaultDirectory;
    /// <summary>
    /// The output folder. getDirectory overwrites it with the chosen path, or with an empty string
    /// on cancel. save prefixes every file path with it.
    /// </summary>
    public string FileName
    {
      get { return defaultFileName; }
      set { defaultFileName = value; }
    }
    /// <summary>
    /// Desktop folder: the initial output folder and the folder the directory dialog opens at.
    /// </summary>
    private static string defaultDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

    public ExcelConverter()
    {

    }
    /// <summary>
    /// Builds the file name from the caption plus the client number in parentheses. Example:
    /// Caption "Müller GmbH" and ClientNumber "42" give "Müller GmbH (42)", which becomes
    /// "Müller_GmbH_(42)" after replacement and is written as
    /// &lt;FileName&gt;\Müller_GmbH_(42).xls.
    /// </summary>
    private void save(HSSFWorkbook _Arbeitsmappe, PrintClient _Client)
    {
      string fileName = _Client.Caption + (string.IsNullOrEmpty(_Client.ClientNumber) ? string.Empty : (" (" + _Client.ClientNumber + ")"));

      // Replaces the space and the characters Windows forbids in file names with underscores. Each
      // replacement swaps one character for one, so the length never changes.
      foreach (char character in "\\ /:*?<>|\"")
      {
        fileName = fileName.Replace(character, '_');
      }

      // The name can only be empty when the caption is empty and there is no client number. A
      // single underscore then keeps the path from ending in "\.xls".
      if (fileName == string.Empty)
        fileName = "_";
      fileName = FileName + "\\" + fileName + ".xls";

      // This check runs before the overwrite prompt. A file locked by another program would make
      // the FileStream below throw; instead the user is told and only this client is skipped.
      if (IsFileInUse(fileName))
      {
        System.Windows.MessageBox.Show("Die Datei \"" + fileName + "\" wird bereits von einen anderen Programm verwendet.\r\nBitte schließen Sie erst alle Programme, die auf diese Datei zugreifen und\r\nwiederholen Sie anschließend diesen Vorgang, um die Datei zu überschreiben.", "Zugriff verweigert");
        return;
      }
      // Any answer other than Yes skips this client. Export still goes on to the next one.
      if (File.Exists(fileName))
      {
        if (System.Windows.MessageBox.Show("Die Datei \"" + fileName + "\" existiert bereits, soll diese überschrieben werden?", "Hinweis", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk) != System.Windows.MessageBoxResult.Yes)
          return;
      }

      // The workbook is serialised into memory first and then copied to disk. FileMode.Create
      // truncates an existing file, so an approved overwrite replaces it completely.
      MemoryStream ms = new MemoryStream();
      _Arbeitsmappe.Write(ms);
      ms.Flush();
      ms.Position = 0;
      FileStream fsout = new FileStream(fileName, FileMode.Create);
      ms.WriteTo(fsout);
      fsout.Flush();
      fsout.Close();
    }
    /// <summary>
    /// Shows a folder dialog. An empty FileName is the signal Export checks to stop before writing
    /// anything.
    /// </summary>
    private void getDirectory()
    {
      FolderBrowserDialog fbd = new FolderBrowserDialog();
      fbd.Description = "Dieser Vorgang erzeugt für jeden Mandanten eine Excel-Datei, bitte wählen Sie einen Speicherort für diese Dateien.";
      fbd.SelectedPath = defaultDirectory;
      if (fbd.ShowDialog() == DialogResult.OK)
        FileName = fbd.SelectedPath;
      else
        FileName = string.Empty;
    }
    /// <summary>
    /// Returns false for a file that does not exist. Otherwise it opens the file for writing and
    /// closes it again. Any exception, including one caused by missing permissions or a read-only
    /// file, is reported as "in use".
    /// </summary>
    public static bool IsFileInUse(string _FileName)
    {
      if (!File.Exists(_FileName))
        return false;
      try
      {
        File.OpenWrite(_FileName).Close();
        IsSuccessfull = true;
      }
      catch
      {
        IsSuccessfull = false;
        return true;
      }
      return false;
    }
    /// <summary>
    /// Entry point. If the dialog is cancelled, no file is written for any client. An empty list
    /// writes nothing and shows no message.
    /// </summary>
    public void Export(List<PrintClient> _PrintData)
    {
      getDirectory();
      if (FileName == string.Empty)
      {
        System.Windows.MessageBox.Show("Es wurde kein Verzeichnis ausgewählt.", "Hinweis", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        return;
      }
      foreach (PrintClient client in _PrintData)
      {
        // Each client gets a new workbook, so sheets and cell styles never build up across files.
        HSSFWorkbook Arbeitsmappe = new HSSFWorkbook();
        createSheet(Arbeitsmappe, client);
        save(Arbeitsmappe, client);
      }
    }
    private HSSFSheet createSheet(HSSFWorkbook _Arbeitsmappe, PrintClient _Client)
    {
      #region Sheet erstellen.

      // Sheet name: spaces become underscores, then only ASCII letters, digits and underscores are
      // kept. Example: "Müller GmbH" becomes "Müller_GmbH", then "Mller_GmbH". A name emptied this
      // way becomes "_", and the result is cut to 30 characters, inside Excel's 31-character
      // limit.
      string caption = _Client.Caption.Replace(" ", "_");
      string erlaubteZeichen = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890_";
      string SheetName = string.Empty;
      foreach (char zeichen in caption)
      {
        if (erlaubteZeichen.Contains(zeichen))
          SheetName += zeichen.ToString();
      }
      if (SheetName == string.Empty)
        SheetName = "_";
      if (SheetName.Length > 30)
        SheetName = SheetName.Substring(0, 30);
      HSSFSheet Sheet = (HSSFSheet)_Arbeitsmappe.CreateSheet(SheetName);
      #endregion

      #region Styles erstellen.
      // Cell styles and fonts belong to the workbook that creates them, so they are rebuilt for
      // each new workbook.
      HSSFCellStyle styleClient = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      HSSFFont styleClientFont = (HSSFFont)_Arbeitsmappe.CreateFont();
      styleClientFont.FontHeightInPoints = 18;
      styleClientFont.Boldweight = (short)FontBoldWeight.Bold;
      styleClient.SetFont(styleClientFont);

      HSSFCellStyle styleProject = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      HSSFFont styleProjectFont = (HSSFFont)_Arbeitsmappe.CreateFont();
      styleProjectFont.FontHeightInPoints = 14;
      styleProjectFont.Boldweight = (short)FontBoldWeight.Bold;
      styleProject.SetFont(styleProjectFont);
      styleProject.BorderBottom = BorderStyle.Thin;
      styleProject.BorderLeft = BorderStyle.Thin;
      styleProject.BorderRight = BorderStyle.Thin;
      styleProject.BorderTop = BorderStyle.Thin;
      // The grey fill shows only together with the SolidForeground fill pattern set below.
      styleProject.FillForegroundColor = HSSFColor.Grey25Percent.Index;
      styleProject.FillPattern = FillPattern.SolidForeground;
      styleProject.WrapText = true;

      HSSFCellStyle styleCurrentDate = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      HSSFFont styleCurrentDateFont = (HSSFFont)_Arbeitsmappe.CreateFont();
      styleCurrentDateFont.Boldweight = (short)FontBoldWeight.Bold;
      styleCurrentDate.SetFont(styleCurrentDateFont);

      HSSFCellStyle styleHead = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      HSSFFont styleHeadFont = (HSSFFont)_Arbeitsmappe.CreateFont();
      styleHeadFont.Boldweight = (short)FontBoldWeight.Bold;
      styleHead.SetFont(styleHeadFont);
      styleHead.Alignment = HorizontalAlignment.Center;
      styleHead.FillForegroundColor = HSSFColor.Grey25Percent.Index;
      styleHead.FillPattern = FillPattern.SolidForeground;
      styleHead.BorderBottom = BorderStyle.Thin;
      styleHead.BorderLeft = BorderStyle.Thin;
      styleHead.BorderRight = BorderStyle.Thin;
      styleHead.BorderTop = BorderStyle.Thin;

      HSSFCellStyle styleBox = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      styleBox.BorderBottom = BorderStyle.Thin;
      styleBox.BorderLeft = BorderStyle.Thin;
      styleBox.BorderRight = BorderStyle.Thin;
      styleBox.BorderTop = BorderStyle.Thin;

      HSSFCellStyle styleValue = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      styleValue.BorderBottom = BorderStyle.Thin;
      styleValue.BorderLeft = BorderStyle.Thin;
      styleValue.BorderRight = BorderStyle.Thin;
      styleValue.BorderTop = BorderStyle.Thin;
      styleValue.Alignment = HorizontalAlignment.Right;

      // Only a left border: stacked on column 1 of each user row, it draws the left edge of the
      // indented user block.
      HSSFCellStyle styleBoxLeft = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      styleBoxLeft.BorderLeft = BorderStyle.Thin;

      HSSFCellStyle styleSum = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      HSSFFont styleSumFont = (HSSFFont)_Arbeitsmappe.CreateFont();
      styleSumFont.Boldweight = (short)FontBoldWeight.Bold;
      styleSum.SetFont(styleSumFont);

      styleSum.BorderBottom = BorderStyle.Thin;
      styleSum.BorderLeft = BorderStyle.Thin;
      styleSum.BorderRight = BorderStyle.Thin;
      styleSum.BorderTop = BorderStyle.Thin;
      styleSum.Alignment = HorizontalAlignment.Right;

      HSSFCellStyle styleTotalSum = (HSSFCellStyle)_Arbeitsmappe.CreateCellStyle();
      HSSFFont styleTotalSumFont = (HSSFFont)_Arbeitsmappe.CreateFont();
      styleTotalSumFont.Boldweight = (short)FontBoldWeight.Bold;
      styleTotalSum.SetFont(styleTotalSumFont);
      styleTotalSum.BorderBottom = BorderStyle.Thin;
      styleTotalSum.BorderLeft = BorderStyle.Thin;
      styleTotalSum.BorderRight = BorderStyle.Thin;
      styleTotalSum.BorderTop = BorderStyle.Thin;

      #endregion

      #region Kostenstellenabschluss erstellen.
      // The layout is decided only by the first user of the first project, so the client needs at
      // least one project whose first entry has at least one user. A negative hourly rate selects
      // the minutes-only layout.
      if (_Client.Projects[0].Users[0].HourlyCosts < 0)
      {
        int iLine = 0;

        #region Client: "BezeichnungMandant"
        // Row layout: the title in row 0, merged over columns 0–3; row 1 blank; the date in row 2;
        // row 3 blank; the header in row 4.
        HSSFRow rowClient = (HSSFRow)Sheet.CreateRow(iLine);
        rowClient.CreateCell(0).SetCellValue(_Client.Caption + (string.IsNullOrEmpty(_Client.ClientNumber) ? string.Empty : (" (" + _Client.ClientNumber + ")")));
        rowClient.Cells[0].CellStyle = (ICellStyle)styleClient;
        Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 0, 3));

        #endregion
        iLine += 2;

        #region Date: "DatumUhrzeit"
        HSSFRow rowCurrentDate = (HSSFRow)Sheet.CreateRow(iLine);
        rowCurrentDate.CreateCell(0).SetCellValue(_Client.DateString);
        rowCurrentDate.Cells[0].CellStyle = (ICellStyle)styleCurrentDate;
        Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 0, 3));
        #endregion
        iLine += 2;

        #region Head: "_ | _ | _ | Minuten"
        HSSFRow rowHead = (HSSFRow)Sheet.CreateRow(iLine);
        // Row.Cells is indexed by position among the cells created so far, not by column. Here
        // Cells[0] is the cell in column 3, and the same offset holds for every row below.
        rowHead.CreateCell(3).SetCellValue(Minuten);
        rowHead.Cells[0].CellStyle = (ICellStyle)styleHead;
        #endregion
        iLine++;

        #region Line Head: "----------------"
        // A bordered empty cell under the header closes the box around the Minuten heading in
        // column 3.
        HSSFRow rowHeadBox = (HSSFRow)Sheet.CreateRow(iLine);
        rowHeadBox.CreateCell(3);
        rowHeadBox.Cells[0].CellStyle = (ICellStyle)styleBox;
        #endregion

        foreach (PrintProject project in _Client.Projects)
        {
          #region Project: "Projektbezeichng (Projektnummer)"
          // iLine is advanced before each row is created, so project, user, sum and closing rows
          // follow one another with no gaps. Example: header in 4, box in 5, the first project in
          // 6 and its first user in 7.
          iLine++;
          HSSFRow rowProject = (HSSFRow)Sheet.CreateRow(iLine);
          rowProject.CreateCell(1).SetCellValue(project.Caption + (string.IsNullOrEmpty(project.Reference) ? string.Empty : (" (" + project.Reference + ")")));
          rowProject.Cells[0].CellStyle = (ICellStyle)styleProject;
          rowProject.CreateCell(2);
          rowProject.Cells[1].CellStyle = (ICellStyle)styleProject;
          rowProject.CreateCell(3);
          rowProject.Cells[2].CellStyle = (ICellStyle)styleProject;
          // The project caption, with the Reference in parentheses when one is present, spans
          // columns 1–3. All three cells get the grey style so the border runs around the whole
          // merged area.
          Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 1, 3));

          #endregion

          foreach (PrintUser user in project.Users)
          {
            #region User: "  _ | UserName | User-Minuten"

            iLine++;
            // User row: column 1 carries only the left border, the name goes in column 2 and the
            // minutes go as a number in column 3.
            HSSFRow rowUserBorder = (HSSFRow)Sheet.CreateRow(iLine);
            rowUserBorder.CreateCell(1);
            rowUserBorder.Cells[0].CellStyle = (ICellStyle)styleBoxLeft;

            rowUserBorder.CreateCell(2).SetCellValue(user.Caption);
            rowUserBorder.Cells[1].CellStyle = (ICellStyle)styleBox;

            rowUserBorder.CreateCell(3).SetCellValue(user.Minutes);
            rowUserBorder.Cells[2].CellStyle = (ICellStyle)styleValue;
            #endregion
          }
          #region "Projektsumme: * * * GesamtProjektMinuten *"
          // The sum comes from project.Minutes as a stored value, not as an Excel formula over the
          // user rows. The label is merged over columns 1–2.
          iLine++;
          HSSFRow rowProjectSum = (HSSFRow)Sheet.CreateRow(iLine);
          rowProjectSum.CreateCell(1).SetCellValue("Projektsumme:");
          rowProjectSum.Cells[0].CellStyle = (ICellStyle)styleTotalSum;
          rowProjectSum.CreateCell(2);
          rowProjectSum.Cells[1].CellStyle = (ICellStyle)styleTotalSum;
          rowProjectSum.CreateCell(3).SetCellValue(project.Minutes);
          rowProjectSum.Cells[2].CellStyle = (ICellStyle)styleSum;
          Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 1, 2));

          #endregion

          #region "_        | ---------------- | _"
          // A bordered empty cell in column 3 follows each project as a separator before the next
          // one.
          iLine++;
          HSSFRow rowProjectBottom = (HSSFRow)Sheet.CreateRow(iLine);
          rowProjectBottom.CreateCell(3);
          rowProjectBottom.Cells[0].CellStyle = (ICellStyle)styleBox;
          #endregion
        }
        #region "Gesamtsumme: * * GesamtsummeMinuten"
        // The grand total takes _Client.Minutes directly. The label spans columns 0–2, so it
        // starts one column further left than the project sums.
        iLine++;
        HSSFRow rowDevelopedProjectSum = (HSSFRow)Sheet.CreateRow(iLine);
        rowDevelopedProjectSum.CreateCell(0).SetCellValue("Gesamtsumme:");
        rowDevelopedProjectSum.Cells[0].CellStyle = (ICellStyle)styleTotalSum;
        rowDevelopedProjectSum.CreateCell(1);
        rowDevelopedProjectSum.Cells[1].CellStyle = (ICellStyle)styleTotalSum;
        rowDevelopedProjectSum.CreateCell(2);
        rowDevelopedProjectSum.Cells[2].CellStyle = (ICellStyle)styleTotalSum;
        rowDevelopedProjectSum.CreateCell(3).SetCellValue(_Client.Minutes);
        rowDevelopedProjectSum.Cells[3].CellStyle = (ICellStyle)styleSum;
        Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 0, 2));
        #endregion

        #region Breite der Spalten definieren.
        // Widths are given in 1/256 of a character: 3 characters for the two indent columns and 12
        // for the minutes. Column 2 is auto-sized to the user names, and merged cells are taken
        // into account.
        Sheet.SetColumnWidth(0, 256 * 3);
        Sheet.SetColumnWidth(1, 256 * 3);
        Sheet.AutoSizeColumn(2, true);
        Sheet.SetColumnWidth(3, 256 * 12);
        #endregion
      }
      #endregion

      #region Kostenbasierter Abschluss erstellen.
      else
      {
        // Same row sequence as above, but over six columns, adding Stundensatz (3) and Kosten (5)
        // around Minuten (4).
        int iLine = 0;

        #region Client: "BezeichnungMandant"
        HSSFRow rowClient = (HSSFRow)Sheet.CreateRow(iLine);
        rowClient.CreateCell(0).SetCellValue(_Client.Caption + (string.IsNullOrEmpty(_Client.ClientNumber) ? string.Empty : (" (" + _Client.ClientNumber + ")")));
        rowClient.Cells[0].CellStyle = (ICellStyle)styleClient;
        Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 0, 5));
        #endregion
        iLine += 2;

        #region Date: "DatumUhrzeit"
        HSSFRow rowCurrentDate = (HSSFRow)Sheet.CreateRow(iLine);
        rowCurrentDate.CreateCell(0).SetCellValue(_Client.DateString);
        rowCurrentDate.Cells[0].CellStyle = (ICellStyle)styleCurrentDate;
        Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 0, 5));
        #endregion
        iLine += 2;

        #region Head: "_ | _ | _ | StdSatz | Minuten | Kosten "
        HSSFRow rowHead = (HSSFRow)Sheet.CreateRow(iLine);
        // As above, Cells[0..2] here are the cells in columns 3, 4 and 5.
        rowHead.CreateCell(3).SetCellValue(Stundensatz);
        rowHead.Cells[0].CellStyle = (ICellStyle)styleHead;

        rowHead.CreateCell(4).SetCellValue(Minuten);
        rowHead.Cells[1].CellStyle = (ICellStyle)styleHead;

        rowHead.CreateCell(5).SetCellValue(Kosten);
        rowHead.Cells[2].CellStyle = (ICellStyle)styleHead;
        #endregion
        iLine++;

        #region Line Head: "----------------------------------------"
        HSSFRow rowHeadBox = (HSSFRow)Sheet.CreateRow(iLine);
        rowHeadBox.CreateCell(3);
        rowHeadBox.Cells[0].CellStyle = (ICellStyle)styleBox;

        rowHeadBox.CreateCell(4);
        rowHeadBox.Cells[1].CellStyle = (ICellStyle)styleBox;

        rowHeadBox.CreateCell(5);
        rowHeadBox.Cells[2].CellStyle = (ICellStyle)styleBox;
        #endregion

        foreach (PrintProject project in _Client.Projects)
        {
          #region Project: "Projektbezeichng (Projektnummer)"
          iLine++;
          HSSFRow rowProject = (HSSFRow)Sheet.CreateRow(iLine);
          rowProject.CreateCell(1).SetCellValue(project.Caption + (string.IsNullOrEmpty(project.Reference) ? string.Empty : (" (" + project.Reference + ")")));
          rowProject.Cells[0].CellStyle = (ICellStyle)styleProject;
          rowProject.CreateCell(2);
          rowProject.Cells[1].CellStyle = (ICellStyle)styleProject;
          rowProject.CreateCell(3);
          rowProject.Cells[2].CellStyle = (ICellStyle)styleProject;
          rowProject.CreateCell(4);
          rowProject.Cells[3].CellStyle = (ICellStyle)styleProject;
          rowProject.CreateCell(5);
          rowProject.Cells[4].CellStyle = (ICellStyle)styleProject;
          Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 1, 5));
          #endregion

          foreach (PrintUser user in project.Users)
          {
            #region User: "    UserName | Stundensatz | User-Minuten | UserKosten"
            iLine++;
            HSSFRow rowUserBorder = (HSSFRow)Sheet.CreateRow(iLine);
            rowUserBorder.CreateCell(1);
            rowUserBorder.Cells[0].CellStyle = (ICellStyle)styleBoxLeft;
            rowUserBorder.CreateCell(2).SetCellValue(user.Caption);
            rowUserBorder.Cells[1].CellStyle = (ICellStyle)styleBox;
            // The rate and costs are written as text with a " €" suffix, formatted by ToString in
            // the current culture. Only the minutes stay numeric cells.
            rowUserBorder.CreateCell(3).SetCellValue(user.HourlyCosts.ToString() + " €");
            rowUserBorder.Cells[2].CellStyle = (ICellStyle)styleValue;
            rowUserBorder.CreateCell(4).SetCellValue(user.Minutes);
            rowUserBorder.Cells[3].CellStyle = (ICellStyle)styleValue;
            rowUserBorder.CreateCell(5).SetCellValue(user.Costs.ToString() + " €");
            rowUserBorder.Cells[4].CellStyle = (ICellStyle)styleValue;
            #endregion
          }
          #region "Projektsumme: * * * GesamtMinuten * Gesamtkosten"
          iLine++;
          HSSFRow rowProjectSum = (HSSFRow)Sheet.CreateRow(iLine);
          rowProjectSum.CreateCell(1).SetCellValue("Projektsumme:");
          rowProjectSum.Cells[0].CellStyle = (ICellStyle)styleTotalSum;
          rowProjectSum.CreateCell(2);
          rowProjectSum.Cells[1].CellStyle = (ICellStyle)styleTotalSum;
          rowProjectSum.CreateCell(3);
          // Column 3 stays empty in the sum row but gets the sum style, so the bordered block runs
          // unbroken from column 3 to 5.
          rowProjectSum.Cells[2].CellStyle = (ICellStyle)styleSum;
          rowProjectSum.CreateCell(4).SetCellValue(project.Minutes);
          rowProjectSum.Cells[3].CellStyle = (ICellStyle)styleSum;
          rowProjectSum.CreateCell(5).SetCellValue(project.Costs.ToString() + " €");
          rowProjectSum.Cells[4].CellStyle = (ICellStyle)styleSum;
          Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 1, 2));
          #endregion

          #region "_        | _ | ------------- | ---------------- | -------------"
          iLine++;
          HSSFRow rowProjectBottom = (HSSFRow)Sheet.CreateRow(iLine);
          rowProjectBottom.CreateCell(3);
          rowProjectBottom.Cells[0].CellStyle = (ICellStyle)styleBox;

          rowProjectBottom.CreateCell(4);
          rowProjectBottom.Cells[1].CellStyle = (ICellStyle)styleBox;

          rowProjectBottom.CreateCell(5);
          rowProjectBottom.Cells[2].CellStyle = (ICellStyle)styleBox;
          #endregion
        }
        #region "Gesamtsumme: * * * Summeminuten * Summekosten"
        iLine++;
        HSSFRow rowDevelopedProjectSum = (HSSFRow)Sheet.CreateRow(iLine);
        rowDevelopedProjectSum.CreateCell(0).SetCellValue("Gesamtsumme:");
        rowDevelopedProjectSum.Cells[0].CellStyle = (ICellStyle)styleTotalSum;
        rowDevelopedProjectSum.CreateCell(1);
        rowDevelopedProjectSum.Cells[1].CellStyle = (ICellStyle)styleTotalSum;
        rowDevelopedProjectSum.CreateCell(2);
        rowDevelopedProjectSum.Cells[2].CellStyle = (ICellStyle)styleTotalSum;
        rowDevelopedProjectSum.CreateCell(3);
        rowDevelopedProjectSum.Cells[3].CellStyle = (ICellStyle)styleSum;
        rowDevelopedProjectSum.CreateCell(4).SetCellValue(_Client.Minutes);
        rowDevelopedProjectSum.Cells[4].CellStyle = (ICellStyle)styleSum;
        rowDevelopedProjectSum.CreateCell(5).SetCellValue(_Client.Costs.ToString() + " €");
        rowDevelopedProjectSum.Cells[5].CellStyle = (ICellStyle)styleSum;
        // The grand total label spans columns 0–3 here, because column 3 holds the rates, which
        // have no total.
        Sheet.AddMergedRegion(new CellRangeAddress(iLine, iLine, 0, 3));
        #endregion

        #region Breite der Spalten definieren.
        // The same indent and auto-size widths as the minutes-only layout, with 12-character
        // columns for rate, minutes and costs.
        Sheet.SetColumnWidth(0, 256 * 3);
        Sheet.SetColumnWidth(1, 256 * 3);
        Sheet.AutoSizeColumn(2, true);
        Sheet.SetColumnWidth(3, 256 * 12);
        Sheet.SetColumnWidth(4, 256 * 12);
        Sheet.SetColumnWidth(5, 256 * 12);
        #endregion
      }
      #endregion

      // Returns the sheet it filled; the workbook passed in already holds it.
      return Sheet;
    }
  }
}
