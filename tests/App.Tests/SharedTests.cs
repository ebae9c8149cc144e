/*
 * Tests number and date formatting, settings read through ConfigReader, translated messages and
 * the creation of a file's folder. Settings and messages are read from the test database after a
 * connection and the language "pt" are handed in.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Shared;
using Xunit;

namespace App.Tests
{
	public class FormatterTests
	{
		private readonly NumberFormatter formatter = new NumberFormatter();

		[Fact]
		public void EmptyAndBadTextParseToZero()
		{
			// Bad text parses to 0 as a whole, so "12,5x" is not read as 12. Only a period works
			// as the decimal point.
			Assert.Equal(0, formatter.ParseDouble(string.Empty));
			Assert.Equal(0, formatter.ParseDouble("12,5x"));
			Assert.Equal(12.5, formatter.ParseDouble("12.5"));
			Assert.Equal(0, formatter.ParseInt(null));
			// "3.5" is not an integer, so it gives 0 rather than 3.
			Assert.Equal(0, formatter.ParseInt("3.5"));
			Assert.Equal(42, formatter.ParseInt("42"));
		}

		[Fact]
		public void NumbersArePaddedAndRoundedWithoutSeparators()
		{
			Assert.Equal("0003", formatter.PadNumber(3, 4));
			Assert.Equal("12", formatter.PadNumber(12, 2));
			// The numbers are rounded to the given number of decimals and written without
			// thousands separators: 1234.5 gives 1235 and 1234567.891 gives 1234567.89.
			Assert.Equal("1235", formatter.FormatNumber(1234.5, 0));
			Assert.Equal("1234567.89", formatter.FormatNumber(1234567.891, 2));
		}

		[Fact]
		public void DatesFormatAsSqlDatesAndYearOneAsEmpty()
		{
			Assert.Equal("2024-02-29", formatter.FormatValue(new DateTime(2024, 2, 29)));
			// Year one, the value a NULL date reads as in DataLayerTests, formats as empty and
			// does not count as a valid date.
			Assert.Equal(string.Empty, formatter.FormatValue(default(DateTime)));
			Assert.False(formatter.IsValidDate(default(DateTime)));
		}

		[Fact]
		public void FileNameFormDropsCharactersAFileNameCannotHold()
		{
			// The characters /, :, * and ? are dropped, while spaces and hyphens stay.
			Assert.Equal("AB 12-3", formatter.FormatValue("A/B: 12*-3?"));
		}
	}

	public class SettingsAndMessagesTests
	{
		/// <summary>
		/// The field initializer runs before the constructor body, so the connection and the
		/// language "pt" are handed in before the tables are cleared.
		/// </summary>
		private readonly MyConnect connection = Database.HandIn("pt");

		public SettingsAndMessagesTests()
		{
			Database.Run(connection, "DELETE FROM settings");
			Database.Run(connection, "DELETE FROM messages");
			Database.Run(connection, "INSERT INTO settings VALUES ('rate', '23')");
			Database.Run(connection, "INSERT INTO messages VALUES ('pt', 'title', 'Título'), ('en', 'title', 'Title'), ('en', 'only', 'English')");
		}

		[Fact]
		public void SettingsReadFromTheTableAndInsideATransaction()
		{
			ConfigReader reader = new ConfigReader();
			Assert.Equal("23", reader.ReadSetting("rate", null));
			Assert.Equal(string.Empty, reader.ReadSetting("missing", null));
			// The row is inserted after BeginTransaction and is visible to a Lookup given that
			// transaction. After the rollback, GetValue finds nothing.
			ConfigSection transaction = connection.BeginTransaction();
			Database.Run(connection, "INSERT INTO settings VALUES ('pending', 'yes')");
			Assert.Equal("yes", reader.Lookup(transaction, "pending", null));
			connection.Rollback(transaction);
			Assert.Equal(string.Empty, reader.GetValue("pending"));
		}

		[Fact]
		public void ReadValueJoinsOnlyCheckedIds()
		{
			ObservableCollection<SelectableItem> items = new ObservableCollection<SelectableItem>
			{
				new SelectableItem { Id = "1", Checked = true },
				new SelectableItem { Id = "2" },
				new SelectableItem { Id = "3", Checked = true },
			};
			// Only checked items count, and their ids are joined with commas.
			Assert.Equal("1,3", new ConfigReader().ReadValue(items));
		}

		[Fact]
		public void MessagesReadInTheirLanguageAndFallBackToTheKey()
		{
			// LookupKey takes its language from its argument, while Localizer.Get uses the
			// handed-in "pt". "only" has no pt message, so Localizer.Get gives back the key
			// itself.
			Assert.Equal("Title", new LookupKey("en").Translate("title"));
			Assert.Equal("Título", Localizer.Get("title"));
			Assert.Equal("only", Localizer.Get("only"));
		}
	}

	public class DirectoriesTests
	{
		[Fact]
		public void CreatesTheNestedFolderOfAFileOrFails()
		{
			// A root folder with a new Guid keeps runs apart. It is deleted again at the end of
			// the test.
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string file = Path.Combine(root, "a", "b", "report.xml");
			Assert.True(Directories.EnsureDirectory(file));
			Assert.True(Directory.Exists(Path.Combine(root, "a", "b")));
			File.WriteAllText(Path.Combine(root, "plain"), string.Empty);
			// A plain file stands where a folder has to be created, so EnsureDirectory returns
			// false.
			Assert.False(Directories.EnsureDirectory(Path.Combine(root, "plain", "sub", "report.xml")));
			Directory.Delete(root, true);
		}
	}
}
