/*
 * Writes log output to files named from a directory template and a file-name template, and
 * forwards each write to an event object through RaiseLog. CreateLogFile must run first: it
 * expands the %...% tokens, creates the directory, reserves a unique "<base>.log" file and stores
 * the base path. Until then _logFilePath is empty, so AppendToFile writes nothing, but
 * notifications still go out. Each write appends to "<base><extension>", opening and closing the
 * file every time. A static lock serializes file reservation across all instances in the process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;


namespace Ibe200.Database
{
	class LogFileTarget : ILogSink
	{
		/// <summary>
		/// Static, so two instances cannot both pass the Exists/CreateNewFile check for the same
		/// name at once.
		/// </summary>
		private static object _fileLock = new object();

		private const string TimestampFormat = "yyyy-MM-dd-HH-mm-ss-fff";

		private bool _suppressed;
		/// <summary>
		/// When true, CreateLogFile deletes the reserved .log file right after reserving it.
		/// IsAppending reports this flag.
		/// </summary>
		private bool _createOnOpen;

		/// <summary>
		/// Receives RaiseLog notifications and gets the chance to expand template tokens that
		/// ExpandTemplate does not know.
		/// </summary>
		private ISignatureVerifier _events;

		public static string GetTimestamp()
		{
			return DateStamper.FormatNow("yyyy-MM-dd-HH-mm-ss-fff");
		}

		public static string GetDefaultTimestamp()
		{
			return DateStamper.FormatNow("yyyyMMddHHmmss");
		}

		/// <summary>
		/// A null or whitespace-only format falls back to the compact yyyyMMddHHmmss form.
		/// </summary>
		public static string FormatTimestamp(string format)
		{
			if (format == null || format.Trim().Length == 0)
			{
				return DateStamper.FormatNow("yyyyMMddHHmmss");
			}
			return DateStamper.FormatNow(format);
		}

		/// <summary>
		/// Base path without extension. Empty means no file has been reserved. Only CreateLogFile
		/// sets it, and ResetLogFilePath clears it.
		/// </summary>
		private string _logFilePath = "";
		private string _resolvedDirectory = "";
		private string _directoryTemplate = "";
		private string _fileNameTemplate = "%Timestamp%";

		public LogFileTarget(ISignatureVerifier events)
		{
			_events = events;
		}

		public void ResetLogFilePath()
		{
			_logFilePath = "";
		}
		public bool HasLogFilePath() => !_logFilePath.Equals("");

		public bool IsDirectoryEmpty()
		{
			return _directoryTemplate.Length == 0;
		}

		public string GetLogFilePath() => _logFilePath;

		/// <summary>
		/// The expanded directory is reported only after a file has been reserved; before that, the
		/// raw template is returned.
		/// </summary>
		public string GetResolvedDirectory() => HasLogFilePath() ? _resolvedDirectory : _directoryTemplate;

		public void SetResolvedDirectory(string directory)
		{
			_resolvedDirectory = directory;
		}

		public string GetDirectoryTemplate() => _directoryTemplate;

		public void SetDirectoryTemplate(string template)
		{
			_directoryTemplate = template;
		}

		public string GetFileNameTemplate() => _fileNameTemplate;

		public void SetFileNameTemplate(string template)
		{
			_fileNameTemplate = template;
		}

		public bool IsAppending() => _createOnOpen;

		public void SetCreateOnOpen(bool value)
		{
			_createOnOpen = value;
		}

		/// <summary>
		/// Null or empty text is ignored. Unlike byte writes, the notification for text has leading
		/// and trailing line-break pairs trimmed.
		/// </summary>
		public void WriteString(string extension, string text)
		{
			if (text == null || text.Length == 0)
			{
				return;
			}
			byte[] data = StringUtil.GetBytes(text);
			AppendToFile(extension, data, 0, data.Length);
			NotifyLog(extension, data, 0, data.Length, true);
		}

		public void WriteBytes(string extension, byte[] data)
		{
			WriteBytesRange(extension, data, 0, data.Length);
		}

		public void WriteBytesRange(string extension, byte[] data, int offset, int count)
		{
			if (data == null || offset >= data.Length || count <= 0)
			{
				return;
			}
			// Clamps count to the bytes available after offset. For example, length 10, offset 8
			// and count 5 give 2.
			count = Math.Min(data.Length - offset, count);
			if (count <= 0)
			{
				return;
			}
			AppendToFile(extension, data, offset, count);
			NotifyLog(extension, data, offset, count, false);
		}

		public void CreateLogFile()
		{
			// Expands the directory template, makes it absolute with a trailing separator and
			// creates it, then reserves a .log file inside it. Any failure becomes EngineException
			// 701.
			_resolvedDirectory = ExpandTemplate(_events, _directoryTemplate);
			string text = _resolvedDirectory;
			try
			{
				text = new Core.FilePath(text).GetAbsolutePath();
				// Without the trailing separator, appending the file name would produce a sibling
				// path instead of a path inside the directory.
				if (!text.EndsWith(Core.FilePath.SeparatorChar.ToString() ?? "", StringComparison.Ordinal))
				{
					text += Core.FilePath.SeparatorChar.ToString();
				}
				Core.FilePath directory = new Core.FilePath(text);
				directory.MakeDirectories();
			}
			catch (Exception ex)
			{
				string message = "Cannot create log directory \"" + text + "\": " + EngineException.GetMessage(ex);
				throw new EngineException(701, message);
			}
			string basePath = _fileNameTemplate;
			// A null or empty file-name template falls back to the timestamp token.
			if (basePath == null || basePath.Length <= 0)
			{
				basePath = "%Timestamp%";
			}
			basePath = text + ExpandTemplate(_events, basePath);
			lock (_fileLock)
			{
				Core.FilePath file = new Core.FilePath(basePath + ".log");
				try
				{
					// If "<base>.log" exists or cannot be created, names "<base>-2.log" up to
					// "<base>-2000.log" are probed. The first newly created one wins, and its
					// suffix is appended to basePath so that every extension shares it. For
					// example, if x.log and x-2.log exist, x-3.log is created and the base becomes
					// "x-3".
					if (file.Exists() || !file.CreateNewFile())
					{
						int suffix = 2;
						bool created = false;
						while (suffix <= 2000)
						{
							file = new Core.FilePath(string.Concat(new object[]
							{
								basePath,
								"-",
								suffix,
								".log"
							}));
							if (!file.Exists() && file.CreateNewFile())
							{
								created = true;
								break;
							}
							suffix++;
						}
						if (!created)
						{
							string message = "Cannot create log file in directory \"" + text + "\": access denied or too many duplicate logs detected.";
							throw new EngineException(701, message);
						}
						basePath = string.Concat(new object[]
						{
							basePath,
							"-",
							suffix
						});
					}
				}
				catch (IOException ex)
				{
					string message = "Cannot create log file in directory \"" + text + "\": " + EngineException.GetMessage(ex);
					throw new EngineException(701, message);
				}
			}
			// Stored only after a successful reservation; when an exception is thrown, the
			// previous value remains.
			_logFilePath = basePath;
			// The reserved empty .log file is removed again while the base path is kept; a later
			// ".log" write recreates it through append mode. Delete errors are ignored.
			if (_createOnOpen)
			{
				try
				{
					new Core.FilePath(_logFilePath + ".log").Delete();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// With no reserved file, the path falls back to the temp directory, named by the current
		/// millisecond timestamp plus the extension.
		/// </summary>
		public string BuildFilePath(string extension)
		{
			if (!_logFilePath.Equals(""))
			{
				return _logFilePath + extension;
			}
			return Path.Combine(Path.GetTempPath(), GetTimestamp() + extension);
		}

		/// <summary>
		/// Text between a pair of % signs is a token. Timestamp, Date and date:&lt;format&gt; are
		/// matched case-insensitively, and any other token is offered to events. An unknown token
		/// is written back as "%name" and token mode stays on, so its closing % opens the next
		/// token. For example, with foo unknown, "a%foo%b" ends as "a%foo%b". Null templates and
		/// templates of one character or fewer are returned unchanged.
		/// </summary>
		private string ExpandTemplate(ISignatureVerifier events, string template)
		{
			if (template == null || template.Length <= 1)
			{
				return template;
			}
			Core.TextBuilder result = new Core.TextBuilder();
			Core.TextBuilder token = new Core.TextBuilder();
			bool inToken = false;
			char[] array = template.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				char c = array[i];
				if (inToken)
				{
					if (c == '%')
					{
						inToken = false;
						string name = token.GetText();
						token.SetLength(0);
						if (StringUtil.EqualsIgnoreCase(name, "Timestamp"))
						{
							result.AppendString(GetTimestamp());
						}
						else if (StringUtil.EqualsIgnoreCase(name, "Date"))
						{
							result.AppendString(DateStamper.FormatNow("yyyy-MM-dd"));
						}
						else if (name.ToLower(CultureInfo.InvariantCulture).StartsWith("date:", StringComparison.Ordinal))
						{
							// The prefix is tested on a lowercased copy, but the format is taken
							// from the original name, so its case is kept (MM and mm differ).
							string format = StringUtil.Substring(name, 5);
							result.AppendString(DateStamper.FormatNow(format));
						}
						else if (!events.TryAddTransactionId(result, name))
						{
							result.AppendString("%" + name);
							inToken = true;
						}
					}
					else
					{
						token.AppendChar(c);
					}
				}
				else if (c == '%')
				{
					inToken = true;
				}
				else
				{
					result.AppendChar(c);
				}
			}
			// An unterminated token is emitted literally, so "%abc" stays "%abc".
			if (inToken)
				result.AppendChar('%');
			if (token.Length > 0)
				result.AppendString(token.GetText());
			return result.GetText();
		}

		/// <summary>
		/// Strips one leading dot and uppercases the rest; for example, ".dat.x12" becomes
		/// "DAT.X12".
		/// </summary>
		private string GetLogType(string extension)
		{
			if (extension[0] == '.')
			{
				return StringUtil.Substring(extension, 1).ToUpper(CultureInfo.InvariantCulture);
			}
			return extension.ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Does nothing until a file is reserved. Each call opens the file in append mode and
		/// closes it in finally, ignoring close errors; write errors become EngineException 701.
		/// </summary>
		private void AppendToFile(string extension, byte[] data, int offset, int count)
		{
			if (_logFilePath.Length == 0)
			{
				return;
			}
			Core.FileOutputStream stream = null;
			try
			{
				stream = new Core.FileOutputStream(_logFilePath + extension, true);
				stream.Write(data, offset, count);
				return;
			}
			catch (Exception ex)
			{
				string message = "Unable to write log file " + _logFilePath + ": " + EngineException.GetMessage(ex);
				throw new EngineException(701, message);
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// With trimming on, whole pairs matching the first two bytes of ProcessorBase.NewLineBytes
		/// are removed, first from the front and then from the end; for example, N+"AB"+N+N becomes
		/// "AB". The original array is passed when nothing was trimmed; otherwise the remaining
		/// range is copied.
		/// </summary>
		private void NotifyLog(string extension, byte[] data, int offset, int count, bool trimLineBreaks)
		{
			if (_events != null)
			{
				if (trimLineBreaks)
				{
					while (count >= 2)
					{
						if (data[offset] == ProcessorBase.NewLineBytes[0] && data[offset + 1] == ProcessorBase.NewLineBytes[1])
						{
							offset += 2;
							count -= 2;
						}
						else
						{
							if (data[offset + count - 2] != ProcessorBase.NewLineBytes[0] || data[offset + count - 1] != ProcessorBase.NewLineBytes[1])
							{
								break;
							}
							count -= 2;
						}
					}
					// Input made only of line-break pairs raises no event.
					if (count <= 0)
					{
						return;
					}
				}
				if (offset == 0 && count == data.Length)
				{
					_events.RaiseLog(GetLogType(extension), data);
					return;
				}
				byte[] part = new byte[count];
				Core.ArrayCopyHelper.Copy(data, offset, part, 0, count);
				_events.RaiseLog(GetLogType(extension), part);
			}
		}

		/// <summary>
		/// The ".dat" prefix means extension ".x12" writes to "&lt;base&gt;.dat.x12" and reports
		/// log type "DAT.X12".
		/// </summary>
		public void LogData(string extension, byte[] data, int offset, int count)
		{
			WriteBytesRange(".dat" + extension, data, offset, count);
		}

		public void WriteRaw(string extension, byte[] data, int offset, int count)
		{
			WriteBytesRange(extension, data, offset, count);
		}

		public bool IsEnabled() => _suppressed;

		public void SetSuppressed(bool value)
		{
			_suppressed = value;
		}

		/// <summary>
		/// Always 0, and Log ignores its arguments.
		/// </summary>
		public int GetLogLevel()
		{
			return 0;
		}

		public void Log(int slot, string name, string caller)
		{
		}
	}
}
