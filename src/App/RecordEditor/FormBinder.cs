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

    /// <summary>
    /// bmd inserts the record, bmt updates it.
    /// </summary>
    public enum EditMode {
        bmd,
        bmt,
    }

    /// <summary>
    /// A key of a field's input (bao) and, optionally, a button (baq) that run a handler (bap).
    /// </summary>
    public class ColumnBinding {

        public Key bao { get; set; }

        public KeyHandler bap { get; set; }

        public Button baq { get; set; }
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
    /// Binds the columns of a record to the inputs of an editor window: bms is the table, bnk the
    /// edit mode, bni the fields; bnm() wires them once every field is added.
    /// </summary>
    public class FormBinder {

        private readonly Shared.NumberFormatter formatter = new Shared.NumberFormatter();

        /// <summary>
        /// The field whose check or key handler runs now.
        /// </summary>
        private FieldBinding current;

        public string bms { get; set; }

        public Window bnb { get; set; }

        public RefreshAction bnf { get; set; }

        public SaveAction bne { get; set; }

        public ItemListControl bng { get; set; }

        public Button bnh { get; set; }

        public EditMode bnk { get; set; }

        public List<FieldBinding> bni { get; } = new List<FieldBinding>();

        public FieldBinding bnm(string column, string value, FieldDelegate check, TextBlock label, TextBox input, List<ColumnBinding> keys) {
            return new FieldBinding { Column = column, Value = value, Check = check, Label = label, Input = input, Keys = keys ?? new List<ColumnBinding>() };
        }

        public FieldBinding bnm(string column, double value, FieldDelegate check, TextBlock label, TextBox input, List<ColumnBinding> keys) {
            return this.bnm(column, value.ToString(CultureInfo.InvariantCulture), check, label, input, keys);
        }

        /// <summary>
        /// Shows the fields, wires their keys, buttons and checks and the save button, then fills
        /// the descriptions once.
        /// </summary>
        public void bnm() {
            foreach (FieldBinding field in this.bni) {
                field.Input.Text = field.Value;
                field.Label.Text = Shared.Localizer.Get(field.Column);
                field.Input.LostFocus += (sender, e) => this.Run(field, field.Check.Invoke);
                foreach (ColumnBinding binding in field.Keys) {
                    field.Input.KeyDown += (sender, e) => {
                        if (e.Key == binding.bao) {
                            e.Handled = true;
                            this.Run(field, binding.bap.Invoke);
                        }
                    };
                    if (binding.baq != null) {
                        binding.baq.Click += (sender, e) => this.Run(field, binding.bap.Invoke);
                    }
                }
            }
            this.bnh.Click += (sender, e) => this.Save();
            this.bnf();
        }

        /// <summary>
        /// The current text of the column's input.
        /// </summary>
        public string bnn(string column) {
            return this.bni.First(field => field.Column == column).Input.Text;
        }

        /// <summary>
        /// The default check: any value passes.
        /// </summary>
        public bool bns() {
            return true;
        }

        /// <summary>
        /// The date check: the field is empty or holds a date.
        /// </summary>
        public bool bno() {
            return this.current.Input.Text == string.Empty || this.formatter.ParseDate(this.current.Input.Text).Year != 1;
        }

        /// <summary>
        /// F1 on a date field puts today's date in it.
        /// </summary>
        public bool nfd() {
            this.current.Input.Text = this.formatter.amt(System.DateTime.Today);
            return true;
        }

        private bool Run(FieldBinding field, System.Func<bool> action) {
            this.current = field;
            return action();
        }

        // Every check runs, so each one refreshes what it shows; the labels of the fields that
        // fail are listed, and the window closes only after a successful save.
        private void Save() {
            List<string> failed = this.bni.Where(field => !this.Run(field, field.Check.Invoke)).Select(field => field.Label.Text).ToList();
            this.bng.ItemsSource = failed;
            if (failed.Count == 0 && this.bne()) {
                this.bnb.Close();
            }
        }
    }
}
