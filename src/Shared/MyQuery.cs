using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MySqlConnector;

namespace Shared
{
	/// <summary>
	/// The rows of one query, read into memory, with a current row. Status is true while there is
	/// a current row. The field puts collect column values for Insert, Update and Delete.
	/// </summary>
	public class MyQuery
	{
		private static readonly NumberFormatter formatter = new NumberFormatter();
		private readonly MyConnect connection;
		private readonly Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		private readonly List<object[]> rows = new List<object[]>();
		private readonly List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();
		private int position;

		internal MyQuery(MyConnect connection)
		{
			this.connection = connection;
		}

		public bool Status => position < rows.Count;

		public void Skip()
		{
			if (Status)
			{
				position++;
			}
		}

		public void FreeQuery()
		{
			rows.Clear();
			position = 0;
		}

		internal void Load(MySqlDataReader reader)
		{
			for (int i = 0; i < reader.FieldCount; i++)
			{
				columns.TryAdd(reader.GetName(i), i);
			}
			while (reader.Read())
			{
				object[] row = new object[reader.FieldCount];
				reader.GetValues(row);
				rows.Add(row);
			}
		}

		/// <summary>
		/// The column's text in the current row; "" for NULL, an unknown column or no row.
		/// </summary>
		public string FieldGet(string name)
		{
			object value = Value(name);
			switch (value)
			{
				case null:
					return string.Empty;
				case DateTime date:
					return date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				case byte[] bytes:
					return System.Text.Encoding.UTF8.GetString(bytes);
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		public double FieldGetDouble(string name)
		{
			return formatter.ParseDouble(FieldGet(name));
		}

		/// <summary>
		/// The column's date, or default(DateTime), year 1, where there is none.
		/// </summary>
		public DateTime FieldGetDate(string name)
		{
			object value = Value(name);
			return value is DateTime date ? date : formatter.ParseDate(FieldGet(name));
		}

		public void ClearFieldsInfo()
		{
			fields.Clear();
		}

		/// <summary>
		/// Sets a column's value for the next write; a column put again takes the new value.
		/// </summary>
		public void FieldPut(string name, string value)
		{
			fields.RemoveAll(field => string.Equals(field.Key, name, StringComparison.OrdinalIgnoreCase));
			fields.Add(new KeyValuePair<string, object>(name, value));
		}

		// Values go to the server as parameters, so the flag that asked for quoting has nothing
		// left to do.
		public void FieldPut(string name, string value, bool quoted)
		{
			FieldPut(name, value);
		}

		public void FieldPut(string name, double value, int decimals, bool quoted)
		{
			FieldPut(name, formatter.FormatNumber(value, decimals));
		}

		/// <summary>
		/// Puts a date typed as text; empty or unreadable text writes NULL.
		/// </summary>
		public void FieldPutDate(string name, string text)
		{
			DateTime date = formatter.ParseDate(text);
			FieldPut(name, date.Year != 1 ? formatter.FormatSqlDate(date) : null);
		}

		/// <summary>
		/// Inserts the put values; returns the rows affected, or -1 on error.
		/// </summary>
		public int Insert(string table, ConfigSection transaction)
		{
			string sql = string.Format("INSERT INTO `{0}` (`{1}`) VALUES ({2})", table, string.Join("`, `", fields.Select(field => field.Key)), string.Join(", ", fields.Select(field => "?")));
			return connection.Execute(sql, fields.Select(field => field.Value), transaction);
		}

		public int Update(string table, string where, List<QueryParameter> parameters, ConfigSection transaction)
		{
			string sql = string.Format("UPDATE `{0}` SET {1} WHERE {2}", table, string.Join(", ", fields.Select(field => "`" + field.Key + "` = ?")), where);
			return connection.Execute(sql, fields.Select(field => field.Value).Concat(parameters.Select(parameter => (object)parameter.Value)), transaction);
		}

		public int Delete(string table, string where, List<QueryParameter> parameters, ConfigSection transaction)
		{
			return connection.Execute(string.Format("DELETE FROM `{0}` WHERE {1}", table, where), parameters.Select(parameter => (object)parameter.Value), transaction);
		}

		private object Value(string name)
		{
			if (!Status || !columns.TryGetValue(name, out int index) || rows[position][index] is DBNull)
			{
				return null;
			}
			return rows[position][index];
		}
	}
}
