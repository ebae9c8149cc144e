using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace Shared
{
	/// <summary>
	/// One row of a report file: an element with a text value and child rows. In the group form
	/// the element is named after the group, and the row's name goes into the type attribute.
	/// </summary>
	public class ReportRow
	{
		private string value;

		public ReportRow(string name, string value)
			: this(null, null, name, value, null)
		{
		}

		public ReportRow(string name, string value, List<ReportRow> children)
			: this(null, null, name, value, children)
		{
		}

		public ReportRow(string group, string type, string name, string value, List<ReportRow> children = null)
		{
			Group = group;
			Type = type;
			Name = name;
			this.value = value;
			Children = children ?? new List<ReportRow>();
		}

		public string Group { get; }

		public string Type { get; }

		public string Name { get; }

		public List<ReportRow> Children { get; }

		public string GetValue()
		{
			return value;
		}

		public void SetValue(string value)
		{
			this.value = value;
		}

	}

	/// <summary>
	/// Builds a tree of report rows behind prolog lines, and saves both as a UTF-8 XML file.
	/// </summary>
	public class ReportWriter
	{
		private readonly List<string> prolog = new List<string>();
		private readonly List<ReportRow> top = new List<ReportRow>();

		/// <summary>
		/// Adds a prolog line, written as given, in call order, before the rows.
		/// </summary>
		public void Begin(string line)
		{
			prolog.Add(line);
		}

		public void Write(string line) => Begin(line);

		public void AddDeclaration(string line) => Begin(line);

		public void SetRoot(string line) => Begin(line);

		public void AddNode(string line) => Begin(line);

		/// <summary>
		/// Appends the row under the parent, or at the top when the parent is null, and returns
		/// the row's own child list.
		/// </summary>
		public List<ReportRow> AddNode(List<ReportRow> parent, ReportRow row)
		{
			(parent ?? top).Add(row);
			return row.Children;
		}

		public List<ReportRow> Write(List<ReportRow> parent, ReportRow row) => AddNode(parent, row);

		public List<ReportRow> Add(List<ReportRow> parent, ReportRow row) => AddNode(parent, row);

		/// <summary>
		/// The row of this name among the rows and their children, or null.
		/// </summary>
		public ReportRow FindNode(List<ReportRow> rows, string name)
		{
			foreach (ReportRow row in rows ?? top)
			{
				ReportRow found = row.Name == name ? row : FindNode(row.Children, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Writes the prolog lines and the rows; false when the file cannot be written.
		/// </summary>
		public bool SaveToFile(string file, bool indent)
		{
			try
			{
				using (StreamWriter stream = new StreamWriter(file, false, new UTF8Encoding(false)))
				{
					prolog.ForEach(stream.WriteLine);
					XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, Indent = indent };
					using (XmlWriter xml = XmlWriter.Create(stream, settings))
					{
						top.ForEach(row => WriteRow(xml, row));
					}
				}
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				return false;
			}
		}

		public bool Write(string file, bool indent) => SaveToFile(file, indent);

		public bool Save(string file, bool indent) => SaveToFile(file, indent);

		/// <summary>
		/// The text with XML markup characters escaped.
		/// </summary>
		public string Encode(string text)
		{
			return SecurityElement.Escape(text);
		}

		// Names are encoded only where they are not valid XML names.
		private static void WriteRow(XmlWriter xml, ReportRow row)
		{
			if (row.Group != null)
			{
				xml.WriteStartElement(XmlConvert.EncodeLocalName(row.Group));
				xml.WriteAttributeString(XmlConvert.EncodeLocalName(row.Type), row.Name);
			}
			else
			{
				xml.WriteStartElement(XmlConvert.EncodeLocalName(row.Name));
			}
			if (row.GetValue() != null)
			{
				xml.WriteString(row.GetValue());
			}
			row.Children.ForEach(child => WriteRow(xml, child));
			xml.WriteEndElement();
		}
	}

	/// <summary>
	/// Where a note of an export goes; nothing writes one yet.
	/// </summary>
	public class ReportTarget
	{
	}
}
