/*
 * Wraps a readable stream and copies everything read through it to an ILogSink under a fixed name.
 * The header text is sent first, as its own log entry, when the object is built. Available and
 * Flush pass straight to the inner stream. Logging happens only while the sink exists and reports
 * itself enabled, and that is checked again on each read.
 */
using System;

namespace Ibe200.Database
{
	internal class SmimeLogStream : Core.StreamHelper
	{
		public SmimeLogStream(Core.StreamHelper inner, ILogSink logger, string name, string headers)
		{
			_inner = inner;
			_logger = logger;
			if (name == null)
			{
				name = "";
			}
			_name = name;
			LogHeaders(headers);
		}

		public override int Available()
		{
			return _inner.Available();
		}

		public override int ReadByte()
		{
			int num = _inner.ReadByte();
			// End of stream (-1) is passed back without logging; otherwise the low byte is logged
			// as a one-byte block.
			if (num != -1)
			{
				byte[] data = new byte[]
				{
					(byte)(num & 255)
				};
				LogData(data, 0, 1);
			}
			return num;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// The count actually read replaces the requested one, so only bytes really filled in
			// are logged; a zero result logs nothing.
			count = _inner.Read(buffer, offset, count);
			if (count > 0)
			{
				LogData(buffer, offset, count);
			}
			return count;
		}

		public override void Flush()
		{
			_inner.Flush();
		}

		private void LogHeaders(string headers)
		{
			if (_logger != null && _logger.IsEnabled())
			{
				if (headers == null || headers.Length == 0)
				{
					return;
				}
				// Makes the logged headers end with a blank line: "A: b\r\n" gains one CRLF and
				// "A: b" gains two. Null or empty headers are not logged at all.
				if (!headers.EndsWith("\r\n\r\n", StringComparison.Ordinal))
				{
					if (headers.EndsWith("\r\n", StringComparison.Ordinal))
					{
						headers += "\r\n";
					}
					else
					{
						headers += "\r\n\r\n";
					}
				}
				byte[] array = StringUtil.GetBytes(headers);
				_logger.LogData(_name, array, 0, array.Length);
			}
		}

		private void LogData(byte[] buffer, int offset, int count)
		{
			if (_logger != null && _logger.IsEnabled())
			{
				_logger.LogData(_name, buffer, offset, count);
			}
		}

		private ILogSink _logger;

		private Core.StreamHelper _inner;

		private string _name = "";
	}
}
