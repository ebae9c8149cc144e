using System;
using System.Globalization;
using System.Linq;

namespace Shared
{
	/// <summary>
	/// Reads and writes numbers and dates in the invariant culture, and resolves what the host
	/// program hands in through the application domain. Dates read as yyyy-MM-dd, the SQL form.
	/// </summary>
	public class NumberFormatter
	{
		private const string DateFormat = "yyyy-MM-dd";

		// Characters that a Windows file name cannot hold, beside the control characters.
		private const string FileNameInvalid = "\"<>|:*?\\/";

		/// <summary>
		/// What the host program stored under this name with AppDomain.SetData, or null.
		/// </summary>
		public static object Resolve(string name)
		{
			return AppDomain.CurrentDomain.GetData(name);
		}

		/// <summary>
		/// The number in the text, or 0 for empty or bad text.
		/// </summary>
		public double ParseDouble(string text)
		{
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
		}

		public double ToDouble(string text) => ParseDouble(text);

		public double ParseAmount(string text) => ParseDouble(text);

		public double ParseNumber(string text) => ParseDouble(text);

		public int ParseInt(string text)
		{
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
		}

		public int ToInt(string text) => ParseInt(text);

		/// <summary>
		/// The value rounded half away from zero to this many decimals, with no group separators.
		/// </summary>
		public string FormatNumber(double value, int decimals)
		{
			return Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
		}

		public string FormatNumber(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The value padded with zeros to this width.
		/// </summary>
		public string PadNumber(int value, int width)
		{
			return value.ToString("D" + width, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The date as yyyy-MM-dd; year 1, the empty date, gives "".
		/// </summary>
		public string FormatValue(DateTime date)
		{
			return IsValidDate(date) ? date.ToString(DateFormat, CultureInfo.InvariantCulture) : string.Empty;
		}

		/// <summary>
		/// The text without the characters a file name cannot hold.
		/// </summary>
		public string FormatValue(string text)
		{
			return new string((text ?? string.Empty).Where(c => c >= ' ' && FileNameInvalid.IndexOf(c) < 0).ToArray());
		}

		public string FormatDate(DateTime date) => FormatValue(date);

		public string FormatDate(string text) => FormatValue(text);

		public string ToText(DateTime date) => FormatValue(date);

		public string ToText(string text) => FormatValue(text);

		public string Format(DateTime date) => FormatValue(date);

		public string Format(string text) => FormatValue(text);

		/// <summary>
		/// The date as a SQL parameter value.
		/// </summary>
		public string FormatSqlDate(DateTime date)
		{
			return date.ToString(DateFormat, CultureInfo.InvariantCulture);
		}

		public bool IsValidDate(DateTime date)
		{
			return date.Year != 1;
		}

		public bool IsEmpty(string text)
		{
			return string.IsNullOrWhiteSpace(text);
		}

		/// <summary>
		/// The number typed in a box, as the text a numeric column takes.
		/// </summary>
		public string ToNumberText(string text)
		{
			return ParseDouble(text).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The date in yyyy-MM-dd text, with or without a time; year 1 for empty or bad text.
		/// </summary>
		internal DateTime ParseDate(string text)
		{
			DateTime.TryParseExact(text, new[] { DateFormat, DateFormat + " HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
			return date;
		}
	}
}
