/*
 * Exercises the typed DataSet tr4lData, its generated table adapters and UserSecurity without a
 * SQL Server. It covers row-change events on tbl_timerecords, the mapping of each adapter's
 * insert, update and delete parameters to table columns, the password rules read from a
 * tbl_password_security row, and the password hash format. The adapters are only constructed and
 * their commands inspected.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using RENRAFEN;
using RENRAFEN.tr4lDataTableAdapters;
using Xunit;

namespace telriNo.Tests
{
    // 004's data layer without a database: the typed DataSet, the adapters' write commands, the password rules.
    public class DataLayerTests
    {
        [Fact]
        public void Timerecords_ChangedAndDeletedRowsReachSubscribers()
        {
            // As the history and the manipulation control collect the rows they save.
            var table = new tr4lData().tbl_timerecords;
            foreach (var id in new long[] { 1, 2 })
            {
                var r = table.Newtbl_timerecordsRow();
                r.ID = id; r.Project_ID = 7; r.User_ID = 3; r.StartTime = new System.DateTime(2026, 1, 1, 8, 0, 0);
                table.Addtbl_timerecordsRow(r);
            }
            // Marks both rows Unchanged, so Delete below keeps row 2 in the Deleted state instead
            // of detaching it, as it would for a row still in the Added state.
            table.AcceptChanges();
            var seen = new List<KeyValuePair<tr4lData.tbl_timerecordsRow, DataRowAction>>();
            // One handler on both events records changes, deletes and adds in a single list in the
            // order they happen.
            tr4lData.tbl_timerecordsRowChangeEventHandler handler = (s, e) => seen.Add(new KeyValuePair<tr4lData.tbl_timerecordsRow, DataRowAction>(e.Row, e.Action));
            table.tbl_timerecordsRowChanged += handler;
            table.tbl_timerecordsRowDeleted += handler;

            table.FindByID(1).Comment = "Besprechung";
            // RowDeleted is raised after the delete, so the recorded row already reports
            // DataRowState.Deleted.
            table.FindByID(2).Delete();
            var added = table.Newtbl_timerecordsRow();
            added.Project_ID = 7; added.User_ID = 3; added.StartTime = new System.DateTime(2026, 1, 1, 9, 0, 0);
            // Adding raises RowChanged with DataRowAction.Add, which makes the third entry.
            table.Addtbl_timerecordsRow(added);

            Assert.Equal(3, seen.Count);
            Assert.Equal(1, seen[0].Key.ID);
            Assert.Equal(DataRowAction.Change, seen[0].Value);
            Assert.Equal(DataRowAction.Delete, seen[1].Value);
            Assert.Equal(DataRowState.Deleted, seen[1].Key.RowState);
            Assert.Same(added, seen[2].Key);
            Assert.Equal(DataRowAction.Add, seen[2].Value);
            Assert.True(added.ID < 0); // a new row keeps a negative ID until the database gives it one

            // Only RowChanged is unsubscribed; the edit below would raise that event alone, so the
            // count must stay at 3.
            table.tbl_timerecordsRowChanged -= handler;
            table.FindByID(1).Comment = "danach";
            Assert.Equal(3, seen.Count);
        }

        [Fact]
        public void Adapters_WriteEveryParameterFromAColumnOfTheirTable()
        {
            // Each adapter is paired with an empty table of its own type, so every parameter's
            // SourceColumn can be checked against that table's columns.
            var adapters = new KeyValuePair<SqlDataAdapter, DataTable>[]
            {
                Pair(new tbl_timerecordsTableAdapter().Adapter, new tr4lData.tbl_timerecordsDataTable()),
                Pair(new tbl_projectsTableAdapter().Adapter, new tr4lData.tbl_projectsDataTable()),
                Pair(new tbl_clientsTableAdapter().Adapter, new tr4lData.tbl_clientsDataTable()),
                Pair(new tbl_statusTableAdapter().Adapter, new tr4lData.tbl_statusDataTable()),
                Pair(new tbl_categoryTableAdapter().Adapter, new tr4lData.tbl_categoryDataTable()),
                Pair(new tbl_user_clientsTableAdapter().Adapter, new tr4lData.tbl_user_clientsDataTable()),
                Pair(new tbl_user_projectsTableAdapter().Adapter, new tr4lData.tbl_user_projectsDataTable()),
                Pair(new tbl_password_securityTableAdapter().Adapter, new tr4lData.tbl_password_securityDataTable()),
            };
            foreach (var a in adapters)
            {
                foreach (var cmd in new[] { a.Key.InsertCommand, a.Key.UpdateCommand, a.Key.DeleteCommand })
                {
                    foreach (SqlParameter p in cmd.Parameters)
                    {
                        // The failure message names the table and the parameter that has no
                        // matching column.
                        Assert.True(a.Value.Columns.Contains(p.SourceColumn), a.Value.TableName + ": " + p.ParameterName);
                        // Also checks that the command text actually uses each parameter.
                        Assert.Contains(p.ParameterName, cmd.CommandText);
                    }
                }
                // Updates and deletes find the row by the ID it had when it was read.
                Assert.Equal(DataRowVersion.Original, a.Key.DeleteCommand.Parameters["@Original_ID"].SourceVersion);
                // Every insert reads the identity value the database assigns back into the new
                // row.
                Assert.Contains("SCOPE_IDENTITY()", a.Key.InsertCommand.CommandText);
            }
        }

        [Fact]
        public void Password_RulesOfTheSecurityTable()
        {
            var rules = new tr4lData().tbl_password_security;
            // The row is built through the untyped NewRow and then read back through the typed
            // indexer.
            var r = rules.NewRow();
            r.ItemArray = new object[] { 1L, 1, 1, 1, 1, 8, 12 }; // lower, upper, digits, special, min, max
            rules.Rows.Add(r);
            var row = rules[0];

            // "Abcdef1!" has 8 characters and one of each class, so nothing is refused. Each
            // following password breaks one rule: "Ab1!" has 4 characters, fewer than 8, and
            // "Abcdefghijk1!" has 13, more than 12.
            Assert.Equal("", UserSecurity.GetPasswordDeniedMessage("Abcdef1!", row));
            Assert.Contains("Großbuchstaben", UserSecurity.GetPasswordDeniedMessage("abcdef1!", row));
            Assert.Contains("Ziffern", UserSecurity.GetPasswordDeniedMessage("Abcdefg!", row));
            Assert.Contains("Sonderzeichen", UserSecurity.GetPasswordDeniedMessage("Abcdefg1", row));
            Assert.Contains("Kleinbuchstaben", UserSecurity.GetPasswordDeniedMessage("ABCDEF1!", row));
            Assert.Contains("mindestens 8 Zeichen", UserSecurity.GetPasswordDeniedMessage("Ab1!", row));
            Assert.Contains("höchstens 12 Zeichen", UserSecurity.GetPasswordDeniedMessage("Abcdefghijk1!", row));
            // Without a rules row: 3 to 128 characters of any kind.
            Assert.Equal("", UserSecurity.GetPasswordDeniedMessage("abc", null));
            // "ab" has 2 characters, one fewer than the minimum without rules.
            Assert.NotEqual("", UserSecurity.GetPasswordDeniedMessage("ab", null));
        }

        [Fact]
        public void Password_StoredAsLowerHexSha1()
        {
            // The hash is expected as 40 lowercase hex digits with no separators.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", UserSecurity.GetSHA1Hash("abc"));
        }

        /// <summary>
        /// Shortens the KeyValuePair construction in the adapter list above.
        /// </summary>
        private static KeyValuePair<SqlDataAdapter, DataTable> Pair(SqlDataAdapter a, DataTable t)
        {
            return new KeyValuePair<SqlDataAdapter, DataTable>(a, t);
        }
    }
}
