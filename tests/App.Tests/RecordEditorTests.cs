/*
 * Tests the record editor's helpers against a table whose name and key column are read from the
 * string table. The constructor hands in the connection and language as the host program does,
 * then rebuilds the table with keys k1 and k2 for each test.
 */
using System.Collections.Generic;
using App.RecordEditor;
using Shared;
using Xunit;

namespace App.Tests
{
	public class RecordEditorTests
	{
		private readonly string table = StringTable.GetString(-490480522);
		private readonly string key = StringTable.GetString(-490498431);

		public RecordEditorTests()
		{
			MyConnect connection = Database.HandIn("en");
			// The table and column names come from the string table and are put into the SQL in
			// backticks, not bound as parameters.
			Database.Run(connection, string.Format("DROP TABLE IF EXISTS `{0}`", table));
			Database.Run(connection, string.Format("CREATE TABLE `{0}` (`{1}` VARCHAR(20) PRIMARY KEY, description VARCHAR(40))", table, key));
			Database.Run(connection, string.Format("INSERT INTO `{0}` VALUES ('k1', 'first'), ('k2', 'second')", table));
		}

		[Fact]
		public void LoadsTheRecordByItsKey()
		{
			QueryHelper helper = new QueryHelper();
			MyQuery record = helper.ReadRecord("k2", null);
			Assert.True(record.Status);
			Assert.Equal("second", record.FieldGet("description"));
			// An unknown key gives a query whose Status is false, not null.
			Assert.False(helper.ReadRecord("unknown", null).Status);
		}

		[Fact]
		public void ColumnLookupGivesTheMatchingRowOrEmpty()
		{
			QueryHelper helper = new QueryHelper();
			// Lookup gives the named column of the row whose key matches, or an empty string when
			// no row matches.
			Assert.Equal("first", helper.Lookup(table, key, "k1", "description", null));
			Assert.Equal(string.Empty, helper.Lookup(table, key, "k9", "description", null));
		}

		[Fact]
		public void LookupServiceFindsTheValueInTheTable()
		{
			// The fields list names the key column with an empty value. With it, Lookup finds k2
			// and returns true with the text set. For k7 it returns false and sets the text to
			// empty.
			QueryParameter field = new QueryParameter();
			field.SetName(key);
			field.SetValue(string.Empty);
			List<QueryParameter> fields = new List<QueryParameter> { field };
			string text;
			Assert.True(new LookupService().Lookup(null, "code", "k2", 4, LookupKind.Code, table, fields, "description", out text));
			Assert.Equal("second", text);
			Assert.False(new LookupService().Lookup(null, "code", "k7", 4, LookupKind.Code, table, fields, "description", out text));
			Assert.Equal(string.Empty, text);
		}
	}
}
