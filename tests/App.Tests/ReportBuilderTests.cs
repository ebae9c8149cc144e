/*
 * Reaches ReportBuilder's private helpers by reflection: a binary search over keyed lists,
 * stripping separators, splitting a label, and a totals query that finds nothing. The arguments of
 * the ref parameters are read back from the same object array after each call.
 */
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace App.Tests
{
	/// <summary>
	/// The helpers the exports rest on, on a ReportBuilder created as a host creates it.
	/// </summary>
	public class ReportBuilderTests
	{
		private readonly ReportBuilder builder;

		public ReportBuilderTests()
		{
			Database.HandIn("en");
			builder = new ReportBuilder();
		}

		// An array passed whole comes back with the ref arguments' new values.
		private object Call(string name, params object[] arguments)
		{
			// GetMethod throws AmbiguousMatchException if the name has several non-public instance
			// overloads, and gives null if it has none.
			return typeof(ReportBuilder).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(builder, arguments);
		}

		[Fact]
		public void BinarySearchFindsKeysAndReportsAbsentOnes()
		{
			List<ReportLine> lines = new List<ReportLine>();
			// The keys are added in ascending order, which the binary search needs. "D" is found
			// at 3 and "A" at 0. "Bb", which falls between B and C, and any key in an empty list
			// give -1.
			foreach (string key in new[] { "A", "B", "C", "D", "E" })
			{
				lines.Add(new ReportLine { Name = key });
			}
			Assert.Equal(3, Call("FindIndex", lines, "D"));
			Assert.Equal(0, Call("FindIndex", lines, "A"));
			Assert.Equal(-1, Call("FindIndex", lines, "Bb"));
			Assert.Equal(-1, Call("FindIndex", new List<ReportLine>(), "A"));
			List<ResultRow> rows = new List<ResultRow> { new ResultRow { Key = "k1" }, new ResultRow { Key = "k2" } };
			Assert.Equal(1, Call("FindKeyIndex", rows, "k2"));
			Assert.Equal(-1, Call("FindKeyIndex", rows, "k3"));
			Assert.Equal(-1, Call("FindKeyIndex", new List<ResultRow>(), "k1"));
		}

		[Fact]
		public void StripSeparatorsAndSplitLabel()
		{
			// The separators -, /, . and _ are dropped, leaving the digits 123456.
			Assert.Equal("123456", Call("StripSeparators", "12-34/5.6_"));
			// SplitLabel fills three ref outputs with a leading word from the string table, the
			// next word and the rest. When that word is absent, the first output is empty. A label
			// made of that word alone leaves the other two empty.
			object[] arguments = { StringTable.GetString(-490506945) + " X12 Rest of name", null, null, null };
			Call("SplitLabel", arguments);
			Assert.Equal(new object[] { StringTable.GetString(-490506945), "X12", "Rest of name" }, new[] { arguments[1], arguments[2], arguments[3] });
			arguments = new object[] { "Plain words here", null, null, null };
			Call("SplitLabel", arguments);
			Assert.Equal(new object[] { string.Empty, "Plain", "words here" }, new[] { arguments[1], arguments[2], arguments[3] });
			arguments = new object[] { StringTable.GetString(-490506975), null, null, null };
			Call("SplitLabel", arguments);
			Assert.Equal(new object[] { StringTable.GetString(-490506975), string.Empty, string.Empty }, new[] { arguments[1], arguments[2], arguments[3] });
		}

		[Fact]
		public void QueryTotalsFindingNothingGivesZeroAndResetsAmounts()
		{
			// The four doubles are ref arguments. When the query finds no row, QueryTotals returns
			// 0 and sets all four to 0.
			object[] arguments = { "1", "2", "3", "4", 1d, 2d, 3d, 4d };
			Assert.Equal(0d, Call("QueryTotals", arguments));
			Assert.Equal(new object[] { 0d, 0d, 0d, 0d }, new[] { arguments[4], arguments[5], arguments[6], arguments[7] });
		}
	}
}
