/*
 * Holds a byte sequence either in an in-memory ByteBuffer or in a file, and exposes it through
 * write-only and read-only Stream adapters. The two-argument constructor creates a temp file in
 * the given directory, or stays in memory when that directory is empty. The one-argument
 * constructor opens an existing file read-only. WriteStream feeds bytes one at a time into
 * WriteByte, and ReadStream pulls them back through ReadByte, so both streams share the owner's
 * mode, data and read position. Write2 clears earlier content first, and CopyTo rewinds before
 * reading, so each sees the whole buffer.
 */
using System;
using System.IO;
using Core;

namespace Ibe200.Database
{
	internal class TempBackedBuffer
	{
		private ByteArraySource backingFile;
		/// <summary>
		/// Read offset into memory only; reads from the file move the file's own pointer instead,
		/// so this value is not advanced there.
		/// </summary>
		private long position;
		/// <summary>
		/// True only for files created by OpenBackingFile; Reset truncates those and Discard
		/// deletes them.
		/// </summary>
		private bool isTempFile;
		private ByteBuffer memory = new ByteBuffer();
		private bool inMemory = true;
		private TextBuffer directory = new TextBuffer();
		private TextBuffer fileName = new TextBuffer();
		/// <summary>
		/// Full path of the created temp file, used by Discard to delete it.
		/// </summary>
		private TextBuffer tempPath = new TextBuffer();
		public TempBackedBuffer(string e, string o)
		{
			directory.SetValue(e);
			fileName.SetValue(o);
			OpenBackingFile();
		}
		public TempBackedBuffer(string e)
		{
			inMemory = false;
			isTempFile = false;
			backingFile = new ByteArraySource(e, "r");
		}
		public void Rewind()
		{
			position = 0L;
			if (backingFile != null)
			{
				backingFile.Seek(0L);
			}
		}
		public void Reset()
		{
			if (inMemory)
			{
				memory.Clear();
				position = 0L;
				return;
			}
			if (isTempFile)
			{
				if (backingFile != null)
				{
					backingFile.SetLength(0L);
					return;
				}
			}
			else
			{
				if (backingFile != null)
				{
					try
					{
						backingFile.Close();
						backingFile = null;
					}
					catch (Exception)
					{
					}
				}
				// With no directory set, as after the read-only constructor, this switches the
				// buffer into memory mode.
				OpenBackingFile();
			}
		}
		public void Discard()
		{
			memory.Clear();
			position = 0L;
			if (backingFile != null)
			{
				try
				{
					backingFile.Close();
					if (isTempFile)
					{
						new FilePath(tempPath.GetValue()).Delete();
					}
				}
				catch (IOException)
				{
				}
			}
		}
		public bool IsEmpty()
		{
			if (inMemory)
			{
				return memory.Length() == 0;
			}
			if (backingFile == null)
			{
				return true;
			}
			bool result;
			if (isTempFile)
			{
				try
				{
					// A length that cannot be read counts as empty.
					result = (backingFile.Length == 0L);
					return result;
				}
				catch (IOException)
				{
					result = true;
					return result;
				}
			}
			// A file opened read-only is reported non-empty without checking its length.
			return false;
		}
		public void CopyTo(ByteBuffer e)
		{
			Rewind();
			StreamHelper @as = OpenReadStream();
			// Copies in chunks of 4096 bytes: for 10000 stored bytes the loop appends 4096, 4096
			// and 1808, then stops on a read of 0.
			byte[] array = new byte[4096];
			while (true)
			{
				int num = @as.Read(array);
				if (num <= 0)
				{
					break;
				}
				e.Append(array, 0, num);
			}
		}
		public void Write2(byte[] e, int o, int @as)
		{
			// Clears first, so each call replaces earlier content rather than appending to it.
			Reset();
			OpenWriteStream().Write(e, o, @as);
		}
		public void Write3(byte[] e)
		{
			Write2(e, 0, e.Length);
		}
		public void WriteByte(int e)
		{
			if (inMemory)
			{
				memory.AppendValue(e, 1);
				return;
			}
			backingFile.WriteByte(e);
		}
		public int ReadByte()
		{
			int result = -1;
			if (inMemory)
			{
				if (position < memory.Length())
				{
					// The mask keeps results in 0..255, so -1 alone signals end of data.
					result = (255 & memory.GetByte((int)position));
					position += 1L;
				}
			}
			else if (backingFile != null)
			{
				result = backingFile.ReadByte();
			}
			return result;
		}
		public long Length()
		{
			if (inMemory)
			{
				return memory.Length();
			}
			long result;
			if (backingFile != null)
			{
				try
				{
					result = backingFile.Length;
					return result;
				}
				catch (IOException)
				{
					// A file length that cannot be read is reported as 0.
					result = 0L;
					return result;
				}
			}
			return 0L;
		}
		private void OpenBackingFile()
		{
			if (directory.GetLength() == 0)
			{
				inMemory = true;
				return;
			}
			inMemory = false;
			isTempFile = true;
			if (fileName.GetLength() == 0)
			{
				// With no name given, a generated identifier becomes the temp file's prefix.
				fileName.SetValue(XmlSecurityUtil.GenerateIdentifier());
				tempPath.SetValue(fileName.ToString());
			}
			// Creates the file inside directory, with fileName as prefix and the given suffix,
			// then opens it for reading and writing.
			FilePath filePath = FilePath.CreateTempFile(fileName.ToString(), "as4temp", new FilePath(directory.ToString()));
			backingFile = new ByteArraySource(filePath, "rw");
			tempPath.SetValue(filePath.GetPath());
		}
		public void SetDirectory(string e)
		{
			directory.SetValue(e);
		}
		public StreamHelper OpenWriteStream()
		{
			return StreamHelper.Wrap(new TempBackedBuffer.WriteStream(this));
		}
		public StreamHelper OpenReadStream()
		{
			return StreamHelper.Wrap(new TempBackedBuffer.ReadStream(this));
		}
		public long GetPosition()
		{
			return position;
		}
		internal class WriteStream : Stream
		{
			private TempBackedBuffer buffer;
			public WriteStream(TempBackedBuffer e)
			{
				buffer = e;
			}
			public void PushByte(int e)
			{
				buffer.WriteByte(e);
			}
			public override void Write(byte[] e, int o, int @as)
			{
				for (int i = o; i < o + @as; i++)
				{
					PushByte(e[i]);
				}
			}
			public override bool CanRead => false;
			public override bool CanSeek => false;
			public override bool CanWrite => true;
			public override void Flush()
			{
			}
			public override long Length
			{
				get
				{
					return buffer.Length();
				}
			}
			public override long Position
			{
				get
				{
					// Writes always append, so the position is the current length.
					return buffer.Length();
				}
				set
				{
					throw new NotSupportedException();
				}
			}
			public override int Read(byte[] e, int o, int @as)
			{
				throw new NotSupportedException();
			}
			public override long Seek(long e, SeekOrigin o)
			{
				throw new NotSupportedException();
			}
			public override void SetLength(long e)
			{
				throw new NotSupportedException();
			}
		}
		internal class ReadStream : Stream
		{
			private TempBackedBuffer buffer;
			public ReadStream(TempBackedBuffer e)
			{
				buffer = e;
			}
			public int NextByte()
			{
				return buffer.ReadByte();
			}
			public int RemainingBytes()
			{
				return (int)(buffer.Length() - buffer.GetPosition());
			}
			public override int Read(byte[] e, int o, int @as)
			{
				int num = 0;
				for (int i = o; i < o + @as; i++)
				{
					int num2 = NextByte();
					// A negative value marks end of data; the count so far is returned, and a
					// count of 0 tells callers such as CopyTo to stop.
					if (num2 < 0)
					{
						break;
					}
					e[i] = (byte)num2;
					num++;
				}
				return num;
			}
			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override void Flush()
			{
			}
			public override long Length
			{
				get
				{
					return buffer.Length();
				}
			}
			public override long Position
			{
				get
				{
					return buffer.position;
				}
				set
				{
					throw new NotSupportedException();
				}
			}
			public override long Seek(long e, SeekOrigin o)
			{
				throw new NotSupportedException();
			}
			public override void SetLength(long e)
			{
				throw new NotSupportedException();
			}
			public override void Write(byte[] e, int o, int @as)
			{
				throw new NotSupportedException();
			}
		}
	}
}
