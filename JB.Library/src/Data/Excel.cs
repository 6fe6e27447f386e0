using System.Data;
using System.IO;
using NPOI.SS.UserModel;

namespace JB.Data
{
    /// <summary>
    /// Reads Excel workbooks (.xls and .xlsx).
    /// </summary>
    public static class Excel
    {
        /// <summary>
        /// Reads one sheet into a table of text columns ("Column1", "Column2", ...), one row per sheet
        /// row from the first row on; each cell holds the text Excel shows for it, empty cells are null.
        /// </summary>
        public static DataTable ExcelToDataTable(string fileName, int sheetIndex)
        {
            IWorkbook workbook;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                workbook = WorkbookFactory.Create(stream);

            ISheet sheet = workbook.GetSheetAt(sheetIndex);
            DataTable table = new DataTable(sheet.SheetName);
            DataFormatter formatter = new DataFormatter();
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();

            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                DataRow dataRow = table.NewRow();
                if (row != null)
                {
                    for (int c = 0; c < row.LastCellNum; c++)
                    {
                        while (table.Columns.Count <= c)
                            table.Columns.Add("Column" + (table.Columns.Count + 1), typeof(string));
                        ICell cell = row.GetCell(c);
                        string text = cell == null ? null : formatter.FormatCellValue(cell, evaluator);
                        if (!string.IsNullOrEmpty(text))
                            dataRow[c] = text;
                    }
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }
}
