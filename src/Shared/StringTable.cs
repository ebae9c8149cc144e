using System.Globalization;

/// <summary>
/// Stand-in for the original's string table. The original decodes each id from hidden
/// resources of its own (SQL, field names, formats, message keys); those strings are not
/// decoded here, and each id gives its own digits.
/// </summary>
public static class StringTable
{
	public static string GetString(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}

	public static string Get(int id) => GetString(id);
}
