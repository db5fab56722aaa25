using System.IO;

namespace Core
{
	/// <summary>
	/// A path on disk, in the engine's java.io-like style.
	/// </summary>
	public partial class FilePath
	{
		private readonly string path;

		public FilePath(string path)
		{
			this.path = path;
		}

		public FilePath(string directory, string name)
		{
			this.path = Path.Combine(directory, name);
		}

		public string GetPath()
		{
			return path;
		}

		public string GetName()
		{
			return Path.GetFileName(path);
		}

		public bool Exists()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		/// <summary>The whole file as text (UTF-8 unless the file has a byte order mark).</summary>
		public string ReadText()
		{
			return File.ReadAllText(path);
		}

		/// <summary>The directory part, or null when the path has none.</summary>
		public string GetParent()
		{
			string parent = Path.GetDirectoryName(path);
			return string.IsNullOrEmpty(parent) ? null : parent;
		}
	}
}
