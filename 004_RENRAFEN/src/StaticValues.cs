using System.Data;

namespace RENRAFEN
{
    /// <summary>
    /// Fixed default values of the program.
    /// </summary>
    public static class StaticValues
    {
        /// <summary>
        /// The address field positions a print layout starts with (DIN 5008 form A and B, window
        /// envelope): sender line and recipient field, positions and sizes in cm from the page's
        /// top left corner. The row ID is its position in the list.
        /// </summary>
        public static DataTable DefaultAddressFieldPositionTable()
        {
            DataTable table = new DataTable("AddressFieldPositions");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("Bezeichnung", typeof(string));
            table.Columns.Add("AbsSchriftart", typeof(string));
            table.Columns.Add("AbsSchriftgroesse", typeof(int));
            table.Columns.Add("AbsMultiLine", typeof(bool));
            table.Columns.Add("AbsRandLinks", typeof(double));
            table.Columns.Add("AbsRandOben", typeof(double));
            table.Columns.Add("AbsBreite", typeof(double));
            table.Columns.Add("AbsHoehe", typeof(double));
            table.Columns.Add("EmpfSchriftart", typeof(string));
            table.Columns.Add("EmpfSchriftgroesse", typeof(int));
            table.Columns.Add("EmpfRandLinks", typeof(double));
            table.Columns.Add("EmpfRandOben", typeof(double));
            table.Columns.Add("EmpfBreite", typeof(double));
            table.Columns.Add("EmpfHoehe", typeof(double));

            table.Rows.Add(0, "DIN 5008 Form A", "Segoe UI", 7, false, 2.0, 2.7, 8.5, 0.5, "Segoe UI", 11, 2.0, 4.4, 8.5, 2.7);
            table.Rows.Add(1, "DIN 5008 Form B", "Segoe UI", 7, false, 2.0, 4.5, 8.5, 0.5, "Segoe UI", 11, 2.0, 6.2, 8.5, 2.7);
            return table;
        }
    }
}
