/*
 * Checks that ReportWriter saves its prolog lines and its row tree as XML, that Encode escapes
 * markup and that FileWriter writes text in the encoding it is set to. Each test instance gets its
 * own new temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Shared;
using Xunit;

namespace App.Tests
{
	public class WriterTests
	{
		private readonly string folder = Directory.CreateTempSubdirectory().FullName;

		[Fact]
		public void SavesPrologAndNestedRowsAsXml()
		{
			ReportWriter writer = new ReportWriter();
			// Prolog lines are written exactly as given and before the rows. The XML writer works
			// on fragments and adds no declaration of its own, so this declaration is the file's
			// first line.
			writer.Begin("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			writer.Write("<!-- report -->");
			// AddNode returns the new row's child list, which then serves as the parent of the
			// next rows.
			List<ReportRow> root = writer.AddNode(null, new ReportRow("report", null));
			List<ReportRow> header = writer.AddNode(root, new ReportRow("header", null));
			writer.AddNode(header, new ReportRow("kind", "A & B", null));
			// In the group form the element is named field, and the row's name total goes into the
			// name attribute. The row object itself is kept, so SetValue after AddNode still
			// changes the saved value to 5.
			ReportRow total = new ReportRow("field", "name", "total", "1");
			writer.AddNode(root, total);
			total.SetValue("5");
			string file = Path.Combine(folder, "report.xml");
			Assert.True(writer.SaveToFile(file, true));

			string[] lines = File.ReadAllLines(file);
			Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", lines[0]);
			Assert.Equal("<!-- report -->", lines[1]);
			XElement report = XDocument.Load(file).Root;
			// The & is escaped when written and read back as plain text by XDocument.
			Assert.Equal("A & B", report.Element("header").Element("kind").Value);
			XElement field = report.Element("field");
			Assert.Equal("total", field.Attribute("name").Value);
			Assert.Equal("5", field.Value);
			// FindNode matches on Name, so the group-form row is found by total, not by its
			// element name.
			Assert.Same(total, writer.FindNode(root, "total"));
			Assert.Null(writer.FindNode(root, "missing"));
		}

		[Fact]
		public void SaveToAnUnwritablePathReturnsFalse()
		{
			ReportWriter writer = new ReportWriter();
			writer.AddNode(null, new ReportRow("report", "x"));
			// The missing folder makes the StreamWriter throw an IOException, which SaveToFile
			// catches and turns into false.
			Assert.False(writer.SaveToFile(Path.Combine(folder, "missing", "report.xml"), true));
		}

		[Fact]
		public void EncodeEscapesMarkup()
		{
			Assert.Equal("a &lt;b&gt; &amp; &quot;c&quot;", new ReportWriter().Encode("a <b> & \"c\""));
		}

		[Fact]
		public void FileWriterWritesInTheEncodingSet()
		{
			string file = Path.Combine(folder, "out.txt");
			FileWriter writer = new FileWriter(file, 512);
			Assert.True(writer.Open(FileMode.Create));
			writer.SetEncoding(Encoding.Latin1);
			// Four characters are taken from index 1, "ação". In Latin-1 each becomes one byte, 61
			// E7 E3 6F. The second Close does not throw.
			writer.Write("xação;", 1, 4);
			writer.Close();
			writer.Close();
			Assert.Equal(new byte[] { (byte)'a', 0xE7, 0xE3, (byte)'o' }, File.ReadAllBytes(file));
			// Open returns false when the folder does not exist.
			Assert.False(new FileWriter(Path.Combine(folder, "missing", "out.txt")).Open(FileMode.Create));
		}
	}
}
