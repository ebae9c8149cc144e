namespace App.RecordEditor {

    /// <summary>
    /// What the host chose for an export; its key names the setting that holds the selection.
    /// </summary>
    public class ExportOptions {

        private readonly string key;

        public ExportOptions(string key) {
            this.key = key;
        }

        public string GetKey() {
            return this.key;
        }
    }
}
