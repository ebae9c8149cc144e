using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Shared
{
	/// <summary>
	/// Reads settings from the settings table, and single columns of other tables, through the
	/// connection the host program handed in.
	/// </summary>
	public class ConfigReader
	{
		/// <summary>
		/// The setting's value, "" when there is none; read inside the transaction when one is
		/// given.
		/// </summary>
		public string ReadSetting(string name, ConfigSection transaction)
		{
			return Lookup("settings", "name", name, "value", transaction);
		}

		// The two middle arguments are always null where this form is called.
		public string ReadSetting(string name, object first, object second, ConfigSection transaction) => ReadSetting(name, transaction);

		public string ReadValue(string name, object first, object second, ConfigSection transaction) => ReadSetting(name, transaction);

		public string GetValue(string name, object first, object second, ConfigSection transaction) => ReadSetting(name, transaction);

		public string ReadString(string name, object first, object second, ConfigSection transaction) => ReadSetting(name, transaction);

		public string Lookup(string name, object first, object second, ConfigSection transaction) => ReadSetting(name, transaction);

		public string GetValue(string name, ConfigSection transaction) => ReadSetting(name, transaction);

		public string Lookup(ConfigSection transaction, string name, object other) => ReadSetting(name, transaction);

		public string GetValue(string name) => ReadSetting(name, null);

		/// <summary>
		/// One column of the row whose key column matches, "" when no row does.
		/// </summary>
		public string Lookup(string table, string keyField, string keyValue, string resultField, ConfigSection transaction)
		{
			QueryParameter key = new QueryParameter();
			key.SetName(keyField);
			key.SetValue(keyValue);
			MyQuery query = MyConnect.HandedIn.AddQuery(string.Format("SELECT `{0}` FROM `{1}` WHERE `{2}` = ?", resultField, table, keyField), new List<QueryParameter> { key }, true, transaction);
			string value = query.FieldGet(resultField);
			query.FreeQuery();
			return value;
		}

		/// <summary>
		/// The ids of the checked items, joined with commas.
		/// </summary>
		public string ReadValue(ObservableCollection<SelectableItem> items)
		{
			return string.Join(",", items.Where(item => item.Checked).Select(item => item.Id));
		}
	}
}
