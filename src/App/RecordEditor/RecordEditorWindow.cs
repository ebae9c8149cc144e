/*
 * A WPF edit window that reads one record by key, binds its eleven columns to inputs through a
 * FormBinder, and writes the edits back inside a transaction. The constructor stores the caller's
 * text boxes and calls LoadRecord, which opens the read query and registers validators, F1
 * handlers, RefreshLookups and SaveRecord as delegates on the binder. The binder calls back into
 * those methods. SaveRecord commits or rolls back, then copies values into the caller's text boxes
 * if the caller's record set still points at the edited key. The read query stays open until
 * WindowUnloaded frees it.
 */
namespace App.RecordEditor {
    
    public sealed partial class RecordEditorWindow : EditorWindowBase {
        
        /// <summary>
        /// Assigned only when the read in LoadRecord succeeds. The validate and save methods that
        /// read it are reached only through delegates registered on it.
        /// </summary>
        private FormBinder binder;
        
        /// <summary>
        /// Holds the Commit result of the latest save. SaveRecord reads it only after a
        /// non-negative statement result, so a value left from an earlier call is never returned
        /// alone.
        /// </summary>
        private bool saved;
        
        /// <summary>
        /// Set by LoadRecord whether or not the read succeeds, and kept open for the window's
        /// lifetime until WindowUnloaded frees it.
        /// </summary>
        private Shared.MyQuery query;
        
        /// <summary>
        /// This and the following target boxes belong to the calling form. SaveRecord writes them
        /// only after a committed save.
        /// </summary>
        private readonly System.Windows.Controls.TextBox targetValue1;
        
        private readonly System.Windows.Controls.TextBox targetValue2;
        
        private readonly System.Windows.Controls.TextBox targetCode;
        
        private readonly System.Windows.Controls.TextBox targetCodeText;
        
        private readonly System.Windows.Controls.TextBox targetAmount;
        
        private readonly System.Windows.Controls.TextBox targetDate;
        
        private readonly System.Windows.Controls.TextBox targetOwner;
        
        private readonly System.Windows.Controls.TextBox targetOwnerText;
        
        private readonly System.Windows.Controls.TextBox targetRate;

        /// <summary>
        /// After a save, its current key column is compared with recordKey to decide whether the
        /// target boxes still show this record.
        /// </summary>
        private RecordSet records;

        private string recordKey;

        private readonly ValueFormatter formatter = new ValueFormatter();

        /// <summary>
        /// Supplies the save query and the transaction that SaveRecord commits or rolls back.
        /// </summary>
        private readonly Shared.MyConnect connection = (Shared.MyConnect)ValueFormatter.Resolve(StringTable.GetString(-490489048));

        private readonly RecordStore recordStore = new RecordStore((string)ValueFormatter.Resolve(StringTable.GetString(-490489032)));

        private readonly LookupService lookupService = new LookupService();

        private readonly ValidationHelper validationHelper = new ValidationHelper();

        private readonly QueryHelper queryHelper = new QueryHelper();

        public RecordEditorWindow(RecordSet records, string recordKey, System.Windows.Controls.TextBox targetValue1, System.Windows.Controls.TextBox targetValue2, System.Windows.Controls.TextBox targetCode, System.Windows.Controls.TextBox targetCodeText, System.Windows.Controls.TextBox targetAmount, System.Windows.Controls.TextBox targetDate, System.Windows.Controls.TextBox targetOwner, System.Windows.Controls.TextBox targetOwnerText, System.Windows.Controls.TextBox targetRate) {

            // Runs first so the named input controls exist before LoadRecord writes values into
            // them.
            this.InitializeComponent();
            this.targetValue1 = targetValue1;
            this.targetValue2 = targetValue2;
            this.targetCode = targetCode;
            this.targetCodeText = targetCodeText;
            this.targetAmount = targetAmount;
            this.targetDate = targetDate;
            this.targetOwner = targetOwner;
            this.targetOwnerText = targetOwnerText;
            this.targetRate = targetRate;
            this.records = records;
            this.recordKey = recordKey;
            // Called last, after every target box and the key are stored.
            this.LoadRecord(recordKey);
        }

        private void LoadRecord(string key) {

            this.query = this.queryHelper.ReadRecord(key, null);
            // On a failed read no binder is built, so no field has a validator or key handler and
            // saving stays disabled.
            if (this.query.Status) {
                // Mode starts as Update here. SaveRecord chooses insert, update or delete from
                // whatever Mode the binder holds when it is called.
                this.binder = new FormBinder {
                    TableName = StringTable.GetString(-490480522),
                    Window = this,
                    RefreshAction = new RefreshAction(this.RefreshLookups),
                    Mode = EditMode.Update,
                    SaveAction = new SaveAction(this.SaveRecord),
                    ItemList = this.itemList,
                    SaveButton = this.saveButton,
                };
                // Each CreateField takes a column name, the initial value read from the query, a
                // validator, a label, an input, and optional key bindings.
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490498431), this.query.FieldGet(StringTable.GetString(-490498431)), new FieldDelegate(this.binder.AcceptAny), this.nameLabel, this.nameInput, null));
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490567714), this.query.FieldGetDouble(StringTable.GetString(-490567714)), new FieldDelegate(this.binder.AcceptAny), this.valueLabel1, this.valueInput1, null));
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490567689), this.query.FieldGetDouble(StringTable.GetString(-490567689)), new FieldDelegate(this.binder.AcceptAny), this.valueLabel2, this.valueInput2, null));
                // When the code column is empty, the value of a second column is shown instead.
                // For example, code "" and second column "X" gives "X" in codeInput.
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490480051), (this.query.FieldGet(StringTable.GetString(-490480051)) == string.Empty) ? this.query.FieldGet(StringTable.GetString(-490498993)) : this.query.FieldGet(StringTable.GetString(-490480051)), new FieldDelegate(this.ValidateCode), this.codeLabel, this.codeInput, new System.Collections.Generic.List<ColumnBinding> {
                    new ColumnBinding {
                        // F1 in the code input, or the lookup button, opens the code lookup
                        // dialog.
                        Key = System.Windows.Input.Key.F1,
                        Handler = new KeyHandler(this.ShowCodeLookup),
                        Button = this.codeLookupButton,
                    },
                }));
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490568187), this.query.FieldGetDouble(StringTable.GetString(-490568187)), new FieldDelegate(this.binder.AcceptAny), this.amountLabel, this.amountInput, null));
                // An empty date is kept as an empty string instead of being formatted. The text is
                // checked with FieldGet before FieldGetDate is used.
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490498222), (this.query.FieldGet(StringTable.GetString(-490498222)) != string.Empty) ? this.formatter.FormatValue(this.query.FieldGetDate(StringTable.GetString(-490498222))) : string.Empty, new FieldDelegate(this.ValidateDates), this.dateLabel, this.dateInput, new System.Collections.Generic.List<ColumnBinding> {
                    new ColumnBinding {
                        // F1 fills the date with today through the binder. No button is attached.
                        Key = System.Windows.Input.Key.F1,
                        Handler = new KeyHandler(this.binder.SetToday),
                    },
                }));
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490477606), this.query.FieldGet(StringTable.GetString(-490477606)), new FieldDelegate(this.ValidateOwner), this.ownerLabel, this.ownerInput, new System.Collections.Generic.List<ColumnBinding> {
                    new ColumnBinding {
                        Key = System.Windows.Input.Key.F1,
                        Handler = new KeyHandler(this.ShowOwnerLookup),
                        Button = this.ownerLookupButton,
                    },
                }));
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490480095), this.query.FieldGetDouble(StringTable.GetString(-490480095)), new FieldDelegate(this.binder.AcceptAny), this.rateLabel, this.rateInput, null));
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490480065), this.query.FieldGetDouble(StringTable.GetString(-490480065)), new FieldDelegate(this.binder.AcceptAny), this.limitLabel, this.limitInput, null));
                // The end date is checked by the binder's CheckDate alone, while the start date
                // uses the cross-field ValidateDates.
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490480109), (this.query.FieldGet(StringTable.GetString(-490480109)) != string.Empty) ? this.formatter.FormatValue(this.query.FieldGetDate(StringTable.GetString(-490480109))) : string.Empty, new FieldDelegate(this.binder.CheckDate), this.endDateLabel, this.endDateInput, new System.Collections.Generic.List<ColumnBinding> {
                    new ColumnBinding {
                        Key = System.Windows.Input.Key.F1,
                        Handler = new KeyHandler(this.binder.SetToday),
                    },
                }));
                // A zero total falls back to a second column. For example, 0 and 125.5 shows
                // 125.5. A stored total of exactly 0 therefore cannot be shown as itself when the
                // other column is non-zero.
                this.binder.Fields.Add(this.binder.CreateField(StringTable.GetString(-490559996), (this.query.FieldGetDouble(StringTable.GetString(-490559996)) == 0) ? this.query.FieldGetDouble(StringTable.GetString(-490498088)) : this.query.FieldGetDouble(StringTable.GetString(-490559996)), new FieldDelegate(this.binder.AcceptAny), this.totalLabel, this.totalInput, null));
                // Called only after all eleven fields have been added to Fields.
                this.binder.Bind();
            }
            else {
                this.saveButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Passes the name text and four inputs to the helper, so the start date is judged together
        /// with rate, limit and end date.
        /// </summary>
        private bool ValidateDates() {

            return this.queryHelper.ValidateDates(this.nameInput.Text, this.dateInput, this.rateInput, this.limitInput, this.endDateInput);
        }

        private bool ShowCodeLookup() {

            // Maps two lookup columns onto codeInput and codeLookupText, so a chosen row fills
            // both the code and its description.
            LookupWindow lookup = new LookupWindow(StringTable.GetString(-490479669), new System.Collections.Generic.List<LookupParameter> {
                new LookupParameter {
                    Column = StringTable.GetString(-490479675),
                    Target = this.codeInput,
                },
                new LookupParameter {
                    Column = StringTable.GetString(-490479625),
                    Target = this.codeLookupText,
                },
            }, DialogMode.Select) {
                Owner = this,
            };
            // Modal; blocks until the dialog closes. The method returns true whether or not a row
            // was chosen.
            lookup.ShowDialog();
            return true;
        }

        private bool ValidateCode() {
            // A single filter field with an empty value is passed to the lookup, together with the
            // current code text read from the binder by column name.
            QueryField field = new QueryField();
            field.SetName(StringTable.GetString(-490479675));
            field.SetValue(string.Empty);
            System.Collections.Generic.List<QueryField> fields = new System.Collections.Generic.List<QueryField> {
                field,
            };
            string text;
            // found is what the binder receives as the field's validity. text receives the
            // description column of the matched row.
            bool found = this.lookupService.Lookup(this.binder, StringTable.GetString(-490480051), this.binder.GetInputText(StringTable.GetString(-490480051)), 4, LookupKind.Code, StringTable.GetString(-490479620), fields, StringTable.GetString(-490479625), out text);
            // The description is overwritten even when nothing is found, so it shows whatever Lookup
            // returned for the current code.
            this.codeLookupText.Text = text;
            return found;
        }

        private bool ShowOwnerLookup() {

            // Same pattern as ShowCodeLookup, filling ownerInput and ownerLookupText.
            LookupWindow lookup = new LookupWindow(StringTable.GetString(-490479709), new System.Collections.Generic.List<LookupParameter> {
                new LookupParameter {
                    Column = StringTable.GetString(-490479683),
                    Target = this.ownerInput,
                },
                new LookupParameter {
                    Column = StringTable.GetString(-490479634),
                    Target = this.ownerLookupText,
                },
            }, DialogMode.Select) {
                Owner = this,
            };
            lookup.ShowDialog();
            return true;
        }

        private bool ValidateOwner() {
            QueryField field = new QueryField();
            field.SetName(StringTable.GetString(-490479683));
            field.SetValue(string.Empty);
            System.Collections.Generic.List<QueryField> fields = new System.Collections.Generic.List<QueryField> {
                field,
            };
            string text;
            // Mirrors ValidateCode for the owner column, with its own table, kind and description
            // column.
            bool found = this.lookupService.Lookup(this.binder, StringTable.GetString(-490477606), this.binder.GetInputText(StringTable.GetString(-490477606)), 2, LookupKind.Owner, StringTable.GetString(-490479661), fields, StringTable.GetString(-490479634), out text);
            this.ownerLookupText.Text = text;
            return found;
        }

        /// <summary>
        /// Returns true only when the statement result is non-negative and the commit succeeds.
        /// </summary>
        private bool SaveRecord() {
            Shared.MyQuery saveQuery;
            QueryOptions transaction;
            int result;
            // The same condition text is appended to the query text and passed again to Update and
            // Delete along with keys.
            string condition = StringTable.GetString(-490481609);
            QueryField keyField = new QueryField();
            keyField.SetName(StringTable.GetString(-490498431));
            // The key value comes from the name input at save time, not from recordKey.
            keyField.SetValue(this.nameInput.Text);
            System.Collections.Generic.List<QueryField> keys = new System.Collections.Generic.List<QueryField> {
                keyField,
            };
            saveQuery = this.connection.AddQuery(StringTable.GetString(-490597347) + condition, keys, true);
            transaction = this.connection.BeginTransaction();
            // Cleared before any FieldPut so only the columns set in this call are written.
            saveQuery.ClearFieldsInfo();
            // The key column is only written on the branch that inserts; the update and delete
            // branches find the row through condition and keys.
            if (this.binder.Mode == EditMode.Insert) {
                saveQuery.FieldPut(StringTable.GetString(-490498431), this.nameInput.Text);
            }
            // Numeric inputs go through ToNumberText, code and owner are passed as typed, and the
            // two dates go through FieldPutDate.
            saveQuery.FieldPut(StringTable.GetString(-490567714), this.formatter.ToNumberText(this.valueInput1.Text), true);
            saveQuery.FieldPut(StringTable.GetString(-490567689), this.formatter.ToNumberText(this.valueInput2.Text), true);
            saveQuery.FieldPut(StringTable.GetString(-490480051), this.codeInput.Text, true);
            saveQuery.FieldPut(StringTable.GetString(-490568187), this.formatter.ToNumberText(this.amountInput.Text), true);
            saveQuery.FieldPutDate(StringTable.GetString(-490498222), this.dateInput.Text);
            saveQuery.FieldPut(StringTable.GetString(-490477606), this.ownerInput.Text, true);
            saveQuery.FieldPut(StringTable.GetString(-490480095), this.formatter.ToNumberText(this.rateInput.Text), true);
            saveQuery.FieldPut(StringTable.GetString(-490480065), this.formatter.ToNumberText(this.limitInput.Text), true);
            saveQuery.FieldPutDate(StringTable.GetString(-490480109), this.endDateInput.Text);
            saveQuery.FieldPut(StringTable.GetString(-490559996), this.formatter.ToNumberText(this.totalInput.Text), true);
            if (this.binder.Mode == EditMode.Insert) {
                result = saveQuery.Insert(this.binder.TableName, transaction);
            }
            else if (this.binder.Mode == EditMode.Update) {
                result = saveQuery.Update(this.binder.TableName, condition, keys, transaction);
            }
            else {
                result = saveQuery.Delete(this.binder.TableName, condition, keys, transaction);
            }
            // Any non-negative result counts as success, so a statement that reports 0 rows still
            // commits.
            if (result >= 0) {
                this.saved = this.connection.Commit(transaction);
                // If the caller's record set has moved to another key, the target boxes are left
                // untouched. The limit, end date, total and name inputs are never copied back.
                if (this.saved && (this.records.GetValue(StringTable.GetString(-490498431)) == this.recordKey)) {
                    this.targetValue1.Text = this.valueInput1.Text;
                    this.targetValue2.Text = this.valueInput2.Text;
                    this.targetCode.Text = this.codeInput.Text;
                    this.targetCodeText.Text = this.codeLookupText.Text;
                    this.targetAmount.Text = this.amountInput.Text;
                    this.targetDate.Text = this.dateInput.Text;
                    this.targetOwner.Text = this.ownerInput.Text;
                    this.targetOwnerText.Text = this.ownerLookupText.Text;
                    this.targetRate.Text = this.rateInput.Text;
                }
            }
            else {
                // A failed statement leaves saved unchanged, but the return expression checks the
                // result first, so false is returned.
                this.connection.Rollback(transaction);
            }
            // Reached after both commit and rollback, so the save query is freed on every path. A
            // commit that fails is rolled back as the transaction is released, and the save fails.
            saveQuery.FreeQuery();
            return result >= 0 && this.saved;
        }

        /// <summary>
        /// Refreshes the three description texts from the current name, code and owner inputs.
        /// Always reports true to the binder.
        /// </summary>
        private bool RefreshLookups() {

            this.nameLookupText.Text = this.queryHelper.Lookup(StringTable.GetString(-490480522), StringTable.GetString(-490498431), this.nameInput.Text, StringTable.GetString(-490494097), null);
            this.codeLookupText.Text = this.queryHelper.Lookup(StringTable.GetString(-490479620), StringTable.GetString(-490479675), this.codeInput.Text, StringTable.GetString(-490479625), null);
            this.ownerLookupText.Text = this.queryHelper.Lookup(StringTable.GetString(-490479661), StringTable.GetString(-490479683), this.ownerInput.Text, StringTable.GetString(-490479634), null);
            return true;
        }

        private void WindowUnloaded(object sender, System.Windows.RoutedEventArgs e) {

            // The query is assigned on both read outcomes, so it is freed here even when the read
            // failed.
            this.query.FreeQuery();
        }
    }
}
