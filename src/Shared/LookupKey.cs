using System.Collections.Generic;

namespace Shared
{
	/// <summary>
	/// The message texts of one language, read from the messages table.
	/// </summary>
	public class LookupKey
	{
		private readonly string language;

		public LookupKey(string language)
		{
			this.language = language;
		}

		/// <summary>
		/// The text for the key in this language, or the key itself where there is none.
		/// </summary>
		public string Translate(string key)
		{
			QueryParameter languageParameter = new QueryParameter();
			languageParameter.SetName("language");
			languageParameter.SetValue(language);
			QueryParameter nameParameter = new QueryParameter();
			nameParameter.SetName("name");
			nameParameter.SetValue(key);
			MyQuery query = MyConnect.HandedIn.AddQuery("SELECT text FROM messages WHERE language = ? AND name = ?", new List<QueryParameter> { languageParameter, nameParameter }, true);
			string text = query.Status ? query.FieldGet("text") : key;
			query.FreeQuery();
			return text;
		}

		public string GetText(string key) => Translate(key);

		public string Get(string key) => Translate(key);
	}

	/// <summary>
	/// The message texts of the language the host program handed in.
	/// </summary>
	public static class Localizer
	{
		public static string Get(string key)
		{
			return new LookupKey((string)NumberFormatter.Resolve(StringTable.GetString(-490489032))).Translate(key);
		}
	}
}
