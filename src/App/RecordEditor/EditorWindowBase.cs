namespace App.RecordEditor {

    /// <summary>
    /// The window that editor dialogs derive from; their XAML page's root.
    /// </summary>
    public class EditorWindowBase : System.Windows.Window {
    }

    /// <summary>
    /// The list under an editor's fields. The form binder lists in it the labels of the fields
    /// whose check fails when the user saves.
    /// </summary>
    public class ItemListControl : System.Windows.Controls.ListBox {
    }
}
