/*
 * Turns the rows of a DataTable into a single-sheet XLSX workbook that NPOI builds in memory, then
 * writes it to disk in one step. An optional caption row comes first. After it comes one sheet row
 * for each table row that is not marked deleted, so the sheet rows have no gaps. Each cell that is
 * not null is typed by the runtime type of its value. The file is created or overwritten only
 * after the whole workbook is built.
 */
using System;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace JB.External.File.Writer
{
    /// <summary>
    /// Writes Excel workbooks.
    /// </summary>
    public static class Excel
    {
        /// <summary>
        /// Writes the table as an .xlsx file with one sheet. Cells keep their type: numbers, dates and
        /// booleans are written as such, everything else as text. With writeColumnNames the first row
        /// holds the column captions. Characters Excel does not allow in a sheet name are replaced.
        /// </summary>
        public static void DataTableToXLSXWithType(DataTable table, string fileName, string sheetName, bool writeColumnNames)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(sheetName));
            ICellStyle dateStyle = workbook.CreateCellStyle();
            // One style is created for the whole workbook and given to every date cell. Without a
            // date format, Excel would show a DateTime as its raw serial number.
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd.mm.yyyy hh:mm");

            // rowIndex is the next free sheet row. The header takes row 0 when it is written, so
            // the data starts at row 1; without a header the data starts at row 0.
            int rowIndex = 0;
            if (writeColumnNames)
            {
                IRow header = sheet.CreateRow(rowIndex++);
                for (int c = 0; c < table.Columns.Count; c++)
                    header.CreateCell(c).SetCellValue(table.Columns[c].Caption);
            }

            foreach (DataRow dataRow in table.Rows)
            {
                // Deleted rows are skipped before a sheet row is created, so they leave no empty
                // sheet row. Reading the values of a deleted DataRow would throw.
                if (dataRow.RowState == DataRowState.Deleted)
                    continue;
                IRow row = sheet.CreateRow(rowIndex++);
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    object value = dataRow[c];
                    // Null and DBNull create no cell at all, so the sheet cell stays blank instead
                    // of holding empty text.
                    if (value == null || value == DBNull.Value)
                        continue;
                    ICell cell = row.CreateCell(c);
                    switch (Type.GetTypeCode(value.GetType()))
                    {
                        case TypeCode.Byte:
                        case TypeCode.SByte:
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                            cell.SetCellValue(Convert.ToDouble(value));
                            break;
                        case TypeCode.DateTime:
                            cell.SetCellValue((DateTime)value);
                            cell.CellStyle = dateStyle;
                            break;
                        case TypeCode.Boolean:
                            cell.SetCellValue((bool)value);
                            break;
                        default:
                            cell.SetCellValue(Convert.ToString(value));
                            break;
                    }
                }
            }

            // FileMode.Create overwrites an existing file, and the using block closes the stream
            // even if Write throws.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                workbook.Write(stream);
        }
    }
}
