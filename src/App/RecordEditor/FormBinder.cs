using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.RecordEditor {

    public delegate bool RefreshAction();

    public delegate bool SaveAction();

    public delegate bool FieldDelegate();

    public delegate bool KeyHandler();

    public enum EditMode {
        Insert,
        Update,
    }

    /// <summary>
    /// A key of a field's input and, optionally, a button that run a handler.
    /// </summary>
    public class ColumnBinding {

        public Key Key { get; set; }

        public KeyHandler Handler { get; set; }

        public Button Button { get; set; }
    }

    /// <summary>
    /// One column of the edited record, with its check, its label and its input.
    /// </summary>
    public class FieldBinding {

        internal string Column;
        internal string Value;
        internal FieldDelegate Check;
        internal TextBlock Label;
        internal TextBox Input;
        internal List<ColumnBinding> Keys;
    }

    /// <summary>
    /// Binds the columns of a record to the inputs of an editor window; Bind() wires them once
    /// every field is added.
    /// </summary>
    public class FormBinder {

        private readonly Shared.NumberFormatter formatter = new Shared.NumberFormatter();

        /// <summary>
        /// The field whose check or key handler runs now.
        /// </summary>
        private FieldBinding current;

        public string TableName { get; set; }

        public Window Window { get; set; }

        public RefreshAction RefreshAction { get; set; }

        public SaveAction SaveAction { get; set; }

        public ItemListControl ItemList { get; set; }

        public Button SaveButton { get; set; }

        public EditMode Mode { get; set; }

        public List<FieldBinding> Fields { get; } = new List<FieldBinding>();

        public FieldBinding CreateField(string column, string value, FieldDelegate check, TextBlock label, TextBox input, List<ColumnBinding> keys) {
            return new FieldBinding { Column = column, Value = value, Check = check, Label = label, Input = input, Keys = keys ?? new List<ColumnBinding>() };
        }

        public FieldBinding CreateField(string column, double value, FieldDelegate check, TextBlock label, TextBox input, List<ColumnBinding> keys) {
            return this.CreateField(column, value.ToString(CultureInfo.InvariantCulture), check, label, input, keys);
        }

        /// <summary>
        /// Shows the fields, wires their keys, buttons and checks and the save button, then fills
        /// the descriptions once.
        /// </summary>
        public void Bind() {
            foreach (FieldBinding field in this.Fields) {
                field.Input.Text = field.Value;
                field.Label.Text = Shared.Localizer.Get(field.Column);
                field.Input.LostFocus += (sender, e) => this.Run(field, field.Check.Invoke);
                foreach (ColumnBinding binding in field.Keys) {
                    field.Input.KeyDown += (sender, e) => {
                        if (e.Key == binding.Key) {
                            e.Handled = true;
                            this.Run(field, binding.Handler.Invoke);
                        }
                    };
                    if (binding.Button != null) {
                        binding.Button.Click += (sender, e) => this.Run(field, binding.Handler.Invoke);
                    }
                }
            }
            this.SaveButton.Click += (sender, e) => this.Save();
            this.RefreshAction();
        }

        /// <summary>
        /// The current text of the column's input.
        /// </summary>
        public string GetInputText(string column) {
            return this.Fields.First(field => field.Column == column).Input.Text;
        }

        /// <summary>
        /// The default check: any value passes.
        /// </summary>
        public bool AcceptAny() {
            return true;
        }

        /// <summary>
        /// The date check: the field is empty or holds a date.
        /// </summary>
        public bool CheckDate() {
            return this.current.Input.Text == string.Empty || this.formatter.ParseDate(this.current.Input.Text).Year != 1;
        }

        /// <summary>
        /// F1 on a date field puts today's date in it.
        /// </summary>
        public bool SetToday() {
            this.current.Input.Text = this.formatter.FormatValue(System.DateTime.Today);
            return true;
        }

        private bool Run(FieldBinding field, System.Func<bool> action) {
            this.current = field;
            return action();
        }

        // Every check runs, so each one refreshes what it shows; the labels of the fields that
        // fail are listed, and the window closes only after a successful save.
        private void Save() {
            List<string> failed = this.Fields.Where(field => !this.Run(field, field.Check.Invoke)).Select(field => field.Label.Text).ToList();
            this.ItemList.ItemsSource = failed;
            if (failed.Count == 0 && this.SaveAction()) {
                this.Window.Close();
            }
        }
    }
}
