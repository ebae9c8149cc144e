using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.RecordEditor {

    public enum DialogMode {
        Select,
    }

    public enum LookupKind {
        Code,
        Owner,
    }

    /// <summary>
    /// A column of the lookup's rows and the box that takes its value.
    /// </summary>
    public class LookupParameter {

        public string Column { get; set; }

        public TextBox Target { get; set; }
    }

    /// <summary>
    /// Lists the rows of its source query. Double-click or Enter on a row writes each parameter's
    /// column into its box and closes; Escape closes and leaves the boxes as they were.
    /// </summary>
    public class LookupWindow : Window {

        private readonly List<LookupParameter> parameters;

        private readonly List<string[]> rows = new List<string[]>();

        private readonly ListBox list = new ListBox();

        public LookupWindow(string source, List<LookupParameter> parameters, DialogMode mode) {
            this.parameters = parameters;
            Shared.MyQuery query = Shared.MyConnect.HandedIn.AddQuery(source, new List<QueryParameter>(), true);
            while (query.Status) {
                this.rows.Add(parameters.Select(parameter => query.FieldGet(parameter.Column)).ToArray());
                query.Skip();
            }
            query.FreeQuery();
            this.list.ItemsSource = this.rows.Select(row => string.Join("  ", row)).ToList();
            this.list.MouseDoubleClick += (sender, e) => this.Pick();
            this.PreviewKeyDown += (sender, e) => {
                if (e.Key == Key.Enter) {
                    this.Pick();
                }
                else if (e.Key == Key.Escape) {
                    this.Close();
                }
            };
            this.Content = this.list;
            this.Width = 480;
            this.Height = 360;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void Pick() {
            if (this.list.SelectedIndex >= 0) {
                for (int i = 0; i < this.parameters.Count; i++) {
                    this.parameters[i].Target.Text = this.rows[this.list.SelectedIndex][i];
                }
                this.DialogResult = true;
            }
        }
    }

    /// <summary>
    /// Checks a field's value against the table it refers to.
    /// </summary>
    public class LookupService {

        /// <summary>
        /// Looks the value up in the table under the fields' key columns. True when a row is
        /// found, with its result field in text; false with "" otherwise.
        /// </summary>
        public bool Lookup(FormBinder binder, string column, string value, int width, LookupKind kind, string table, List<QueryField> fields, string resultField, out string text) {
            fields.ForEach(field => field.SetValue(value));
            string where = string.Join(" AND ", fields.Select(field => "`" + field.Name + "` = ?"));
            Shared.MyQuery query = Shared.MyConnect.HandedIn.AddQuery(string.Format("SELECT `{0}` FROM `{1}` WHERE {2}", resultField, table, where), fields, true);
            bool found = query.Status;
            text = query.FieldGet(resultField);
            query.FreeQuery();
            return found;
        }
    }
}
