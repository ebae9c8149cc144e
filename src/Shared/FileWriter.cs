/*
 * Writes text to a file. Open makes the stream, and the first Write wraps it in a writer with the
 * encoding set by then. Close disposes both, so the object can be opened again.
 */
using System;
using System.IO;
using System.Text;

namespace Shared
{
	/// <summary>
	/// A buffered text file, written in the encoding set before the first write.
	/// </summary>
	public class FileWriter
	{
		private readonly string file;
		private readonly int bufferSize;
		/// <summary>
		/// UTF-8 with no byte order mark, unless SetEncoding changes it.
		/// </summary>
		private Encoding encoding = new UTF8Encoding(false);
		private FileStream stream;
		private StreamWriter writer;

		public FileWriter(string file, int bufferSize = 512)
		{
			this.file = file;
			this.bufferSize = bufferSize;
		}

		public bool Open(FileMode mode)
		{
			try
			{
				stream = new FileStream(file, mode, FileAccess.Write, FileShare.Read, bufferSize);
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				return false;
			}
		}

		public void SetEncoding(Encoding encoding)
		{
			this.encoding = encoding;
		}

		public void Write(string text, int start, int length)
		{
			// The writer is built only once, so SetEncoding after this does not change its
			// encoding.
			writer = writer ?? new StreamWriter(stream, encoding, bufferSize);
			writer.Write(text.AsSpan(start, length));
		}

		public void Close()
		{
			writer?.Dispose();
			stream?.Dispose();
			writer = null;
			stream = null;
		}
	}
}
