using System;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using NPOI.HSSF.UserModel;
using RENRAFEN;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.TR4LControls;
using Xunit;

namespace telriNo.Tests
{
    /// <summary>
    /// Project report, its Excel export and the print layout store of 004 (the parts that run without
    /// WPF and SQL Server).
    /// </summary>
    public class PrintTests
    {
        [Fact]
        public void WrapSingleProject_AddsRoundedDurationAndZeroTravel()
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "StartTime", "EndTime", "Comment", "User", "TravelCosts", "TravelDistance", "Rounding" })
                t.Columns.Add(c);
            t.Rows.Add(new DateTime(2024, 3, 1, 8, 0, 0).ToString(), new DateTime(2024, 3, 1, 8, 37, 10).ToString(), "Besprechung", "Herr A B", null, null, "15");

            DataRow r = PrintWrapper.WrapSingleProject(t).Rows[0];

            Assert.Equal("45", r["Duration"]);
            Assert.Equal("0", r["TravelDistance"]);
            Assert.Equal("0", r["TravelCosts"]);
        }

        [Fact]
        public void ExcelConverter_ProjectSheet_DurationsRoundedByContract()
        {
            // The rated contract table as the database would give it: client 7, project 9, rounding 15.
            ContractsRated contracts = (ContractsRated)FormatterServices.GetUninitializedObject(typeof(ContractsRated));
            typeof(DataTable).GetConstructor(Type.EmptyTypes).Invoke(contracts, null);
            contracts.Columns.Add("cValidFrom", typeof(DateTime));
            contracts.Columns.Add("cValidTo", typeof(DateTime));
            contracts.Columns.Add("cClient_ID", typeof(long));
            contracts.Columns.Add("cProject_ID", typeof(long));
            contracts.Columns.Add("cRounding", typeof(int));
            contracts.Columns.Add("Rating", typeof(int));
            contracts.Rows.Add(null, null, 7L, 9L, 15, 110);

            ExcelConverter converter = (ExcelConverter)FormatterServices.GetUninitializedObject(typeof(ExcelConverter));
            typeof(ExcelConverter).GetField("ContractsRatedTable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(converter, contracts);

            // The columns ExcelWrapper.wrapProject builds.
            DataTable records = new DataTable();
            foreach (string c in new[] { "ID", "Bearbeiter", "Tätigkeit", "Startzeitpunkt", "Endzeitpunkt", "Dauer in Minuten", "Reise-Km", "Reise-Kosten in €", "Status" })
                records.Columns.Add(c);
            records.Rows.Add("1", "Herr A B", "Besprechung", new DateTime(2024, 3, 1, 8, 0, 0), new DateTime(2024, 3, 1, 8, 37, 10), null, 12.7, 3.5m, "");
            records.Rows.Add("2", "Frau C D", "Telefonat", new DateTime(2024, 3, 2, 9, 0, 0), new DateTime(2024, 3, 2, 9, 15, 0), null, 0, 0m, "");
            ExcelConverter.project project = new ExcelConverter.project { ClientID = 7, ProjectID = 9, ProjektName = "Meier - Marketing", AktenName = "", Records = records };

            HSSFWorkbook book = new HSSFWorkbook();
            typeof(ExcelConverter).GetMethod("createSheet", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(converter, new object[] { book, project });

            // Written and read back as a file would be.
            var stream = new System.IO.MemoryStream();
            book.Write(stream);
            HSSFWorkbook read = new HSSFWorkbook(new System.IO.MemoryStream(stream.ToArray()));
            var sheet = read.GetSheetAt(0);
            var evaluator = new HSSFFormulaEvaluator(read);

            Assert.Equal("Meier__Marketing_1", sheet.SheetName);
            Assert.Equal(45, evaluator.Evaluate(sheet.GetRow(4).GetCell(5)).NumberValue);
            Assert.Equal(15, evaluator.Evaluate(sheet.GetRow(5).GetCell(5)).NumberValue);
            Assert.Equal(12, sheet.GetRow(4).GetCell(6).NumericCellValue);
        }

        [Fact]
        public void PrintLayout_AddressFieldTable_RoundTripAndForeignTypesRefused()
        {
            DataTable fields = StaticValues.DefaultAddressFieldPositionTable();
            byte[] data; string schema;
            PrintLayoutDataManager.LightWeightSerialize(fields, out data, out schema);

            DataTable back = PrintLayoutDataManager.LightWeightDeserialize(data, schema);

            Assert.Equal(fields.Rows.Count, back.Rows.Count);
            for (int i = 0; i < fields.Rows.Count; i++)
                Assert.Equal(fields.Rows[i].ItemArray, back.Rows[i].ItemArray);
            Assert.Equal(typeof(double), back.Columns["EmpfRandOben"].DataType);

            // A value of a type outside the allowed list is refused on reading.
            DataTable foreign = new DataTable("Foreign");
            foreign.Columns.Add("Value", typeof(object));
            foreign.Rows.Add(new Version(1, 2));
            PrintLayoutDataManager.LightWeightSerialize(foreign, out data, out schema);
            Assert.Throws<SerializationException>(() => PrintLayoutDataManager.LightWeightDeserialize(data, schema));
        }
    }
}
