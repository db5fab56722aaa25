using System;
using System.Collections;
using System.IO;

namespace Core
{
	public partial class FilePath
	{
		public static readonly string Separator = Path.DirectorySeparatorChar.ToString();
		public static readonly char SeparatorChar = Path.DirectorySeparatorChar;

		/// <summary>A new empty file in directory (the system temp folder when empty).</summary>
		public static FilePath CreateTempFile(string directory)
		{
			return CreateTempFile("", "tmp", new FilePath(directory));
		}

		public string GetAbsolutePath()
		{
			return Path.GetFullPath(path);
		}

		public bool IsAbsolute()
		{
			return Path.IsPathRooted(path);
		}

		public bool IsFile()
		{
			return File.Exists(path);
		}

		public bool IsDirectory()
		{
			return Directory.Exists(path);
		}

		public long Length
		{
			get { return File.Exists(path) ? new FileInfo(path).Length : 0; }
		}

		public bool Delete()
		{
			if (File.Exists(path))
			{
				File.Delete(path);
				return true;
			}
			if (Directory.Exists(path))
			{
				Directory.Delete(path);
				return true;
			}
			return false;
		}

		/// <summary>Creates the directory (and its parents); false when it already exists.</summary>
		public bool CreateDirectory()
		{
			if (Directory.Exists(path))
			{
				return false;
			}
			Directory.CreateDirectory(path);
			return true;
		}

		public bool MakeDirectories()
		{
			return CreateDirectory();
		}

		/// <summary>Creates the file when it does not exist yet; false when it does.</summary>
		public bool CreateNewFile()
		{
			try
			{
				using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
				{
				}
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>Names of the entries of this directory.</summary>
		public string[] List()
		{
			if (!Directory.Exists(path))
			{
				return null;
			}
			string[] entries = Directory.GetFileSystemEntries(path);
			for (int i = 0; i < entries.Length; i++)
			{
				entries[i] = Path.GetFileName(entries[i]);
			}
			return entries;
		}

		/// <summary>Moves this file to target, replacing it.</summary>
		public void MoveTo(FilePath target)
		{
			if (File.Exists(target.path))
			{
				File.Delete(target.path);
			}
			File.Move(path, target.path);
		}
	}

	public partial class ObjectList
	{
		public void AddAll(ObjectList items)
		{
			AddRange(items);
		}

		public void AddItem(object item)
		{
			Add(item);
		}

		/// <summary>A shallow copy that is again an ObjectList.</summary>
		public override object Clone()
		{
			ObjectList copy = new ObjectList(Count);
			copy.AddRange(this);
			return copy;
		}
	}

	public partial class TextBuilder
	{
		public TextBuilder AppendChar(char value) { return Append(value); }
		public TextBuilder AppendString(string value) { return Append(value); }
		public string Build() { return ToText(); }
		public string GetText() { return ToText(); }
		public int Length { get { return text.Length; } }
		public void SetLength(int length) { text.Length = length; }
	}

	public partial class StreamHelper
	{
		/// <summary>The stream a helper works over (an adapter when it has none).</summary>
		public Stream BaseStream { get { return ToStream(this); } }

		public static Stream Adapt(StreamHelper helper)
		{
			return ToStream(helper);
		}

		/// <summary>Everything left to read from input.</summary>
		public static byte[] ReadAll(StreamHelper input)
		{
			MemoryStream all = new MemoryStream();
			byte[] buffer = new byte[65536];
			int n;
			while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				all.Write(buffer, 0, n);
			}
			return all.ToArray();
		}

		public virtual void WriteRange(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		/// <summary>Skips count bytes; returns how many were skipped.</summary>
		public virtual long Skip(long count)
		{
			if (stream != null && stream.CanSeek)
			{
				long left = stream.Length - stream.Position;
				long step = Math.Min(count, left);
				stream.Position += step;
				return step;
			}
			byte[] buffer = new byte[8192];
			long done = 0;
			while (done < count)
			{
				int n = Read(buffer, 0, (int)Math.Min(buffer.Length, count - done));
				if (n <= 0)
				{
					break;
				}
				done += n;
			}
			return done;
		}
	}

	public partial class MemoryOutputStream
	{
		public byte[] ToByteArray() { return ToArray(); }
	}
}

namespace Ibe200.Database
{
	static partial class HashtableHelper
	{
		public static void Copy(byte[] source, int sourceIndex, byte[] target, int targetIndex, int count)
		{
			Array.Copy(source, sourceIndex, target, targetIndex, count);
		}

		public static IEnumerator Keys(Hashtable table)
		{
			return table.Keys.GetEnumerator();
		}

		/// <summary>Moves a file (replacing the target).</summary>
		public static void MoveFile(Core.FilePath source, Core.FilePath target)
		{
			source.MoveTo(target);
		}
	}

	partial class ConfigItem
	{
		/// <summary>The value text as given (for "Name=Value"), untouched.</summary>
		public string GetRawValue()
		{
			return value;
		}
	}

	partial class TextBuffer
	{
		public void AppendFormat(string format, object[] args)
		{
			Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args));
		}

		public void AppendFormatted(string format, object[] args) { AppendFormat(format, args); }

		public string GetText() { return ToString(); }
	}
}

namespace Core
{
	public partial class TextConverter
	{
		/// <summary>Text of bytes in charset (UTF-8 when empty); "" for null.</summary>
		public static string GetString(byte[] bytes, string charset)
		{
			return bytes == null ? "" : BytesToString(bytes, charset);
		}
	}
}
