using System.Collections.Generic;
using System.Windows.Controls;

namespace App.RecordEditor {

    /// <summary>
    /// The record editor's queries: its record, single columns of other tables, and its date check.
    /// </summary>
    public class QueryHelper : Shared.ConfigReader {

        private readonly Shared.NumberFormatter formatter = new Shared.NumberFormatter();

        /// <summary>
        /// The record with this key, from the table and key column the editor saves to.
        /// </summary>
        public Shared.MyQuery ReadRecord(string key, ConfigSection transaction) {
            QueryParameter parameter = new QueryParameter();
            parameter.SetName(StringTable.GetString(-490498431));
            parameter.SetValue(key);
            return Shared.MyConnect.HandedIn.AddQuery(string.Format("SELECT * FROM `{0}` WHERE `{1}` = ?", StringTable.GetString(-490480522), StringTable.GetString(-490498431)), new List<QueryParameter> { parameter }, true, transaction);
        }

        /// <summary>
        /// Each date is empty or a date, and when both are set the end date is not before the date.
        /// </summary>
        public bool ValidateDates(string name, TextBox date, TextBox rate, TextBox limit, TextBox endDate) {
            System.DateTime start = this.formatter.ParseDate(date.Text);
            System.DateTime end = this.formatter.ParseDate(endDate.Text);
            bool hasStart = date.Text != string.Empty;
            bool hasEnd = endDate.Text != string.Empty;
            return (!hasStart || start.Year != 1) && (!hasEnd || end.Year != 1) && (!hasStart || !hasEnd || end >= start);
        }
    }

    /// <summary>
    /// Created with the editor; it holds no checks of its own.
    /// </summary>
    public class ValidationHelper {
    }

    /// <summary>
    /// The calling form's record set, read from a query.
    /// </summary>
    public class RecordSet {

        private readonly Shared.MyQuery query;

        public RecordSet(Shared.MyQuery query) {
            this.query = query;
        }

        /// <summary>
        /// The column's value in the current row.
        /// </summary>
        public string GetValue(string column) {
            return this.query.FieldGet(column);
        }
    }
}
