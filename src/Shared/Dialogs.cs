/*
 * Shows message boxes. ShowMessage and its alias give an OK box and Ask gives a Yes/No box; all of
 * them go through the private Show, which picks the icon from the kind and sets the owner.
 */
using System.Windows;

namespace Shared
{
	public enum MessageKind
	{
		Error,
		Information,
		Warning,
		Question,
		/// <summary>
		/// These names share the value of the member they are set to, so they get the same icon.
		/// </summary>
		Alert = Error,
		Aviso = Error,
		Informacao = Information,
	}

	/// <summary>
	/// Message boxes, owned by the window when there is one.
	/// </summary>
	public static class Dialogs
	{
		public static void ShowMessage(Window owner, string title, string text, MessageKind kind)
		{
			Show(owner, title, text, MessageBoxButton.OK, kind);
		}

		public static void Show(Window owner, string title, string text, MessageKind kind) => ShowMessage(owner, title, text, kind);

		/// <summary>
		/// Asks a Yes/No question; true on Yes.
		/// </summary>
		public static bool Ask(Window owner, string title, string text, MessageKind kind)
		{
			return Show(owner, title, text, MessageBoxButton.YesNo, kind) == MessageBoxResult.Yes;
		}

		private static MessageBoxResult Show(Window owner, string title, string text, MessageBoxButton buttons, MessageKind kind)
		{
			// Any kind other than Error, Warning or Question, including Information, gets the
			// Information icon.
			MessageBoxImage icon = kind == MessageKind.Error ? MessageBoxImage.Error : kind == MessageKind.Warning ? MessageBoxImage.Warning : kind == MessageKind.Question ? MessageBoxImage.Question : MessageBoxImage.Information;
			return owner != null ? MessageBox.Show(owner, text, title, buttons, icon) : MessageBox.Show(text, title, buttons, icon);
		}
	}
}
