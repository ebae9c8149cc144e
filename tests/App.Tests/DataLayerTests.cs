/*
 * Checks the data layer against the live test database: reading rows with MyQuery, how NULLs and
 * failures read back, nested queries, binding by position, and writes inside transactions. xUnit
 * builds a new instance for each test, so the constructor rebuilds the items table each time.
 * Every test therefore starts from the same three rows, and row 2 holds NULL in amount and day.
 */
using System.Collections.Generic;
using Shared;
using Xunit;

namespace App.Tests
{
	public class DataLayerTests
	{
		private readonly MyConnect connection = Database.Connect();

		public DataLayerTests()
		{
			Database.Run(connection, "DROP TABLE IF EXISTS items");
			Database.Run(connection, "CREATE TABLE items (id INT PRIMARY KEY, name VARCHAR(20), amount DECIMAL(10,2), day DATE)");
			Database.Run(connection, "INSERT INTO items VALUES (1, 'one', 1.5, '2024-03-01'), (2, 'two', NULL, NULL), (3, 'three', 3, '2024-03-03')");
		}

		/// <summary>
		/// Every parameter gets the name "id". Binding goes by list position, so each value fills
		/// the next '?' whatever the name is.
		/// </summary>
		private static List<QueryParameter> Parameters(params string[] values)
		{
			List<QueryParameter> parameters = new List<QueryParameter>();
			foreach (string value in values)
			{
				QueryParameter parameter = new QueryParameter();
				parameter.SetName("id");
				parameter.SetValue(value);
				parameters.Add(parameter);
			}
			return parameters;
		}

		/// <summary>
		/// Reads the name column of each row. It loops while Status is true and calls Skip to move
		/// on, then frees the query once Status turns false.
		/// </summary>
		private List<string> Names(string sql, List<QueryParameter> parameters)
		{
			List<string> names = new List<string>();
			MyQuery query = connection.AddQuery(sql, parameters, true);
			while (query.Status)
			{
				names.Add(query.FieldGet("name"));
				query.Skip();
			}
			query.FreeQuery();
			return names;
		}

		[Fact]
		public void RowsComeBackInOrderUntilStatusTurnsFalse()
		{
			// Status is true as soon as the query is opened on a non-empty result, so the first
			// row can be read without calling Skip.
			MyQuery query = connection.AddQuery("SELECT * FROM items ORDER BY id", new List<QueryParameter>(), true);
			Assert.True(query.Status);
			Assert.Equal("one", query.FieldGet("name"));
			Assert.Equal(1.5, query.FieldGetDouble("amount"));
			Assert.Equal(new System.DateTime(2024, 3, 1), query.FieldGetDate("day"));
			query.Skip();
			query.Skip();
			Assert.Equal("three", query.FieldGet("name"));
			// This third Skip moves past the last row. After it Status is false and FieldGet gives
			// an empty string instead of failing.
			query.Skip();
			Assert.False(query.Status);
			Assert.Equal(string.Empty, query.FieldGet("name"));
		}

		[Fact]
		public void NullReadsAsEmptyZeroAndYearOne()
		{
			// Row 2 holds NULL in both amount and day. It reads back as "", as 0, and as a
			// DateTime in year one.
			MyQuery query = connection.AddQuery("SELECT * FROM items WHERE id = ?", Parameters("2"), true);
			Assert.Equal(string.Empty, query.FieldGet("amount"));
			Assert.Equal(0, query.FieldGetDouble("amount"));
			Assert.Equal(1, query.FieldGetDate("day").Year);
		}

		[Fact]
		public void FailingStatementsGiveStatusFalseOrMinusOne()
		{
			Assert.False(connection.AddQuery("SELECT * FROM missing_table", new List<QueryParameter>(), true).Status);
			// Id 1 already exists, so this insert breaks the primary key and Execute returns -1.
			Assert.Equal(-1, connection.Execute("INSERT INTO items VALUES (1, 'again', 0, NULL)", null, null));
			MyQuery query = connection.AddQuery("SELECT * FROM items", null, true);
			// Insert fails with -1 because the field list names a column that the table does not
			// have.
			query.FieldPut("no_such_column", "x");
			Assert.Equal(-1, query.Insert("items", null));
		}

		[Fact]
		public void NestedQueriesBothRead()
		{
			List<string> pairs = new List<string>();
			MyQuery outer = connection.AddQuery("SELECT id FROM items ORDER BY id", null, true);
			while (outer.Status)
			{
				// The inner query is opened and freed while the outer one stays on its current
				// row. Both still read, which gives the pairs 1one, 2two and 3three.
				MyQuery inner = connection.AddQuery("SELECT name FROM items WHERE id = ?", Parameters(outer.FieldGet("id")), true);
				pairs.Add(outer.FieldGet("id") + inner.FieldGet("name"));
				inner.FreeQuery();
				outer.Skip();
			}
			outer.FreeQuery();
			Assert.Equal(new[] { "1one", "2two", "3three" }, pairs);
		}

		[Fact]
		public void RepeatedNameBindsByPosition()
		{
			// Both parameters are named "id" but bind in order: BETWEEN 2 AND 3 gives two and
			// three.
			Assert.Equal(new[] { "two", "three" }, Names("SELECT name FROM items WHERE id BETWEEN ? AND ? ORDER BY id", Parameters("2", "3")));
		}

		[Fact]
		public void WritesInATransactionStayAfterCommitAndGoAfterRollback()
		{
			MyQuery query = connection.AddQuery("SELECT * FROM items", null, true);
			ConfigSection transaction = connection.BeginTransaction();
			// ClearFieldsInfo empties the fields left over from earlier FieldPut calls. Without
			// it, the insert and the update would also write those fields.
			query.ClearFieldsInfo();
			query.FieldPut("id", "4");
			query.FieldPut("name", "four", true);
			query.FieldPut("amount", 4.567, 2, false);
			query.FieldPutDate("day", "2024-03-04");
			Assert.Equal(1, query.Insert("items", transaction));
			query.ClearFieldsInfo();
			query.FieldPut("name", "second");
			Assert.Equal(1, query.Update("items", "id = ?", Parameters("2"), transaction));
			Assert.Equal(1, query.Delete("items", "id = ?", Parameters("1"), transaction));
			// After commit, row 1 is deleted, row 2 is renamed to second and row 4 is added, so
			// the names read second, three, four. The stored amount 4.567 reads back as 4.57.
			Assert.True(connection.Commit(transaction));
			Assert.Equal(new[] { "second", "three", "four" }, Names("SELECT name FROM items ORDER BY id", null));
			Assert.Equal(4.57, connection.AddQuery("SELECT amount FROM items WHERE id = 4", null, true).FieldGetDouble("amount"));

			transaction = connection.BeginTransaction();
			// DELETE id > 2 removes rows 3 and 4, giving a count of 2. Row 5 is then inserted, and
			// the rollback undoes all of it, so the names are the same as after the commit.
			Assert.Equal(2, connection.Execute("DELETE FROM items WHERE id > ?", Parameters("2"), transaction));
			query.ClearFieldsInfo();
			query.FieldPut("id", "5");
			Assert.Equal(1, query.Insert("items", transaction));
			connection.Rollback(transaction);
			Assert.Equal(new[] { "second", "three", "four" }, Names("SELECT name FROM items ORDER BY id", null));
		}
	}
}
