using System;
using System.IO;

namespace Core
{
	/// <summary>
	/// Byte stream in the engine's style: reads return -1 at the end, writes go straight through.
	/// The base class works over a System.IO.Stream; subclasses that produce or filter data
	/// override the virtual members.
	/// </summary>
	public partial class StreamHelper
	{
		protected internal Stream stream;

		public StreamHelper()
		{
		}

		public StreamHelper(Stream stream)
		{
			this.stream = stream;
		}

		public static StreamHelper Wrap(Stream stream)
		{
			if (stream == null)
			{
				return null;
			}
			return new StreamHelper(stream);
		}

		/// <summary>
		/// The stream a helper works over, or an adapter over the helper itself when it has none.
		/// </summary>
		public static Stream ToStream(StreamHelper helper)
		{
			if (helper == null)
			{
				return null;
			}
			if (helper.stream != null && helper.GetType() == typeof(StreamHelper))
			{
				return helper.stream;
			}
			return new HelperStream(helper);
		}

		/// <summary>
		/// Reads up to count bytes, blocking until that many arrive or the data ends. Returns -1 at
		/// the end of the data.
		/// </summary>
		public virtual int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				int n = stream.Read(buffer, offset + total, count - total);
				if (n <= 0)
				{
					break;
				}
				total += n;
			}
			return total == 0 ? -1 : total;
		}

		public virtual int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		/// <summary>The next byte, or -1 at the end; a subclass without a stream reads it through Read.</summary>
		public virtual int ReadByte()
		{
			if (stream != null)
			{
				return stream.ReadByte();
			}
			byte[] one = new byte[1];
			return Read(one, 0, 1) <= 0 ? -1 : one[0];
		}

		/// <summary>
		/// Bytes that can be read without blocking; for a stream of unknown length, 0.
		/// </summary>
		public virtual int Available()
		{
			if (stream != null && stream.CanSeek)
			{
				return (int)Math.Max(0, stream.Length - stream.Position);
			}
			return 0;
		}

		public virtual void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public virtual void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public virtual void WriteByte(int value)
		{
			stream.WriteByte((byte)value);
		}

		public virtual void Flush()
		{
			if (stream != null)
			{
				stream.Flush();
			}
		}

		public virtual void Close()
		{
			if (stream != null)
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Presents a helper as a System.IO.Stream, for readers and writers of the framework.
		/// </summary>
		private class HelperStream : Stream
		{
			private readonly StreamHelper helper;

			public HelperStream(StreamHelper helper)
			{
				this.helper = helper;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

			public override int Read(byte[] buffer, int offset, int count)
			{
				int n = helper.Read(buffer, offset, count);
				return n < 0 ? 0 : n;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				helper.Write(buffer, offset, count);
			}

			public override void Flush()
			{
				helper.Flush();
			}

			public override void Close()
			{
				helper.Close();
				base.Close();
			}

			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
		}
	}

	/// <summary>Reads a file.</summary>
	public class FileInputStream : StreamHelper
	{
		public FileInputStream(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}

		public FileInputStream(FilePath path) : this(path.GetPath())
		{
		}
	}

	/// <summary>Writes a file, replacing it or appending to it.</summary>
	public class FileOutputStream : StreamHelper
	{
		public FileOutputStream(string path) : this(path, false)
		{
		}

		public FileOutputStream(FilePath path) : this(path.GetPath(), false)
		{
		}

		public FileOutputStream(string path, bool append) : base(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
		{
		}

		public FileOutputStream(FilePath path, bool append) : this(path.GetPath(), append)
		{
		}
	}

	/// <summary>Collects written bytes in memory.</summary>
	public partial class MemoryOutputStream : StreamHelper
	{
		public MemoryOutputStream() : base(new MemoryStream())
		{
		}

		public byte[] ToArray()
		{
			return ((MemoryStream)stream).ToArray();
		}
	}

	/// <summary>Reads from a byte array.</summary>
	public class MemoryReadStream : StreamHelper
	{
		public MemoryReadStream(byte[] data) : base(new MemoryStream(data, false))
		{
		}

		public MemoryReadStream(byte[] data, int offset, int count) : base(new MemoryStream(data, offset, count, false))
		{
		}
	}
}
