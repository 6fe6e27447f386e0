/*
 * Checks TimeConverter.getDuration against worked intervals, and PrintWrapper.WrapSingleProject on
 * a table of string columns. It also checks that RALDAVELColorReader reads colour groups from an
 * INI-style file, or falls back to its built-in set when the file does not exist.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using RENRAFEN;
using Xunit;

namespace telriNo.Tests
{
    // The parts of the time-record jobs that run without WPF and SQL Server: the rounded duration the print and
    // Excel exports show, the print table of one project, and the client colours.
    public class RecordsTests
    {
        [Fact]
        public void TimeConverter_getDuration_CountsStartedMinutesAndRoundsUp()
        {
            DateTime start = new DateTime(2026, 3, 2, 9, 0, 0);
            // 1 h 2 min 10 s counts as 63 started minutes. The next multiple of 15 is 75.
            Assert.Equal(75, TimeConverter.getDuration(start, start.AddHours(1).AddMinutes(2).AddSeconds(10), 15));
            // With a rounding of 1, the started minutes stand as they are.
            Assert.Equal(63, TimeConverter.getDuration(start, start.AddHours(1).AddMinutes(2).AddSeconds(10), 1));
            // Exactly 60 minutes is already a multiple of 15.
            Assert.Equal(60, TimeConverter.getDuration(start, start.AddHours(1), 15));
            // One day and 60 minutes is 1500 minutes, a multiple of 30. The day counts in full.
            Assert.Equal(1500, TimeConverter.getDuration(start, start.AddDays(1).AddMinutes(60), 30));
            // A rounding of 0 gives 0 minutes.
            Assert.Equal(0, TimeConverter.getDuration(start, start.AddHours(1), 0));
        }

        [Fact]
        public void PrintWrapper_WrapSingleProject_AddsRoundedDurationAndZeroTravel()
        {
            // The table TimeRecordManipulationControl.getPrintData builds (string columns) for the print preview.
            var table = new DataTable();
            foreach (string column in new[] { "StartTime", "EndTime", "Comment", "User", "TravelCosts", "TravelDistance", "Rounding" })
                table.Columns.Add(column);
            // 09:00:00 to 09:50:20 is 51 started minutes, rounded up to 60 by 15. The second row's
            // 7 minutes with rounding 1 stays 7.
            table.Rows.Add(new DateTime(2026, 3, 2, 9, 0, 0).ToString(), new DateTime(2026, 3, 2, 9, 50, 20).ToString(), "a", "u", "12,5", "30", "15");
            // Null travel values are expected to come out as "0".
            table.Rows.Add(new DateTime(2026, 3, 2, 11, 0, 0).ToString(), new DateTime(2026, 3, 2, 11, 7, 0).ToString(), "b", "u", null, null, "1");

            DataTable wrapped = PrintWrapper.WrapSingleProject(table);

            Assert.Equal(new[] { "60", "7" }, new[] { wrapped.Rows[0]["Duration"].ToString(), wrapped.Rows[1]["Duration"].ToString() });
            Assert.Equal(new[] { "30", "0" }, new[] { wrapped.Rows[0]["TravelDistance"].ToString(), wrapped.Rows[1]["TravelDistance"].ToString() });
            Assert.Equal("0", wrapped.Rows[1]["TravelCosts"].ToString());
        }

        [Fact]
        public void ColorReader_ReadsGroupedCodesAndFallsBackToDefaults()
        {
            // The client colours (ClientData's random colour and the picker) come from Colors.ini.
            string file = Path.GetTempFileName();
            try
            {
                // Section headers name the groups. The colour lines are expected in file order,
                // under the section above them.
                File.WriteAllLines(file, new[] { "[Hell]", "#FFB2B2", "#FFD9B2", "[Dunkel]", "#802020" });
                var colors = new RALDAVELColorReader(file).getCollection();
                Assert.Equal(new[] { "Hell:#FFB2B2", "Hell:#FFD9B2", "Dunkel:#802020" }, colors.Select(c => c.GroupName + ":" + c.ColorCode).ToArray());

                // A file that does not exist gives the built-in colours: 40 codes in 3 groups.
                var defaults = new RALDAVELColorReader(file + ".missing").getCollection();
                Assert.Equal(40, defaults.Count);
                Assert.Equal(3, defaults.Select(c => c.GroupName).Distinct().Count());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
