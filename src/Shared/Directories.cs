using System;
using System.IO;

namespace Shared
{
	public static class Directories
	{
		/// <summary>
		/// Creates the folder of a file path; returns whether it exists afterwards.
		/// </summary>
		public static bool EnsureDirectory(string filePath)
		{
			try
			{
				string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
				Directory.CreateDirectory(folder);
				return Directory.Exists(folder);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				return false;
			}
		}

		public static bool EnsureExists(string filePath) => EnsureDirectory(filePath);

		public static bool PrepareFile(string filePath) => EnsureDirectory(filePath);

		public static bool PrepareFolder(string filePath) => EnsureDirectory(filePath);

		public static bool Ensure(string filePath) => EnsureDirectory(filePath);

		public static bool CreateFor(string filePath) => EnsureDirectory(filePath);
	}

	/// <summary>
	/// An item of a checked list on a host's screen.
	/// </summary>
	public class SelectableItem
	{
		public bool Checked { get; set; }

		public string Id { get; set; }
	}
}
