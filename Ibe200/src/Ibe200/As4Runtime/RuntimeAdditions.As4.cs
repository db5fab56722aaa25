using System;
using System.Globalization;
using System.IO;
using System.Text;
using Core;

namespace Ibe200.Database
{
	partial class TextBuffer
	{
		/// <summary>Adds bytes after the content; the buffer then holds bytes (binary MIME data stays as it is).</summary>
		public void AppendBytes(byte[] data)
		{
			AppendBytes(data, data == null ? 0 : data.Length);
		}

		public void AppendBytes(byte[] data, int count)
		{
			byte[] head = GetBytes();
			byte[] all = new byte[head.Length + count];
			Array.Copy(head, all, head.Length);
			if (count > 0)
			{
				Array.Copy(data, 0, all, head.Length, count);
			}
			SetBytes(all);
		}

		/// <summary>The first count bytes of data become the content.</summary>
		public void SetBytes(byte[] data, int count)
		{
			SetBytes(StringUtil.CopyRange(data, 0, count));
		}

		public void CopyFrom(TextBuffer other)
		{
			if (other.bytes != null)
			{
				SetBytes((byte[])other.bytes.Clone());
			}
			else
			{
				SetValue(other.GetValue());
			}
		}

		public void AppendInt(int value)
		{
			Append(value.ToString(CultureInfo.InvariantCulture));
		}

		public void Trim()
		{
			SetValue(GetValue().Trim());
		}

		/// <summary>The content read as base64 is replaced by the bytes it stands for.</summary>
		public void DecodeBase64()
		{
			SetBytes(StringUtil.DecodeBase64(GetValue()));
		}

		public bool StartsWith(string value)
		{
			return GetValue().StartsWith(value, StringComparison.Ordinal);
		}

		public bool EndsWith(string value)
		{
			return GetValue().EndsWith(value, StringComparison.Ordinal);
		}

		public void RemoveFirst(int count)
		{
			SetValue(GetValue().Substring(count));
		}

		public void SetLength(int length)
		{
			SetValue(GetValue().Substring(0, length));
		}
	}

	partial class ByteBuffer
	{
		public void AppendText(string text)
		{
			Append(encoding.GetBytes(text ?? ""));
		}

		/// <summary>Appends value as count bytes, most significant first.</summary>
		public void AppendValue(int value, int count)
		{
			for (int i = count - 1; i >= 0; i--)
			{
				Append((byte)(value >> (8 * i)));
			}
		}

		/// <summary>The content becomes the text (in the buffer's encoding).</summary>
		public void SetText(string text)
		{
			Clear();
			AppendText(text);
		}

		public bool StartsWith(byte[] prefix)
		{
			return StartsWith(ToArray(), prefix);
		}
	}

	partial class Base64Encoder
	{
		/// <summary>Sets target to count random bytes (keys and initialization vectors).</summary>
		public static void FillRandom(TextBuffer target, int count)
		{
			target.SetBytes(CipherFactory.RandomBytes(count));
		}

		public static void DecodeText(string text, TextBuffer target)
		{
			target.SetBytes(StringUtil.DecodeBase64(text));
		}

		public static void EncodeBytes(byte[] data, int count, TextBuffer target)
		{
			target.SetValue(Convert.ToBase64String(data, 0, count));
		}
	}

	static partial class CipherFactory
	{
		public static byte[] RandomBytes(int count)
		{
			byte[] data = new byte[count];
			FillRandom(data);
			return data;
		}
	}

	static partial class KeyIdentifierHelper
	{
		public static byte[] GetEncoded(CertificateHandle certificate)
		{
			return certificate.GetEncoded();
		}

		/// <summary>A DER certificate as PEM text (what CertificateHandle reads as an encoded certificate).</summary>
		public static byte[] ToPem(byte[] der)
		{
			return Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\r\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END CERTIFICATE-----\r\n");
		}
	}

	static partial class StringUtil
	{
		public static byte[] DecodeBase64(string text)
		{
			return Convert.FromBase64String((text ?? "").Trim());
		}
	}

	/// <summary>Header decoding of a MIME part's header block (lenient or strict).</summary>
	partial class StringUtilities
	{
		private readonly bool strict;

		public StringUtilities(bool strict)
		{
			this.strict = strict;
		}

		/// <summary>A header value with its encoded words decoded.</summary>
		public string DecodeValue(string value)
		{
			return DecodeHeaderValue(value);
		}

		/// <summary>Header bytes as text: ASCII, and Latin-1 for other bytes unless strict.</summary>
		public string DecodeHeaderBytes(byte[] data)
		{
			if (strict)
			{
				for (int i = 0; i < data.Length; i++)
				{
					if (data[i] > 127)
					{
						throw new EngineException(1224, "Invalid character in MIME headers.");
					}
				}
			}
			return Encoding.GetEncoding("ISO-8859-1").GetString(data);
		}
	}

	partial class DateStamper
	{
		public static DateStamper UtcNow()
		{
			return new DateStamper(DateTime.UtcNow);
		}

		public DateStamper AddSeconds(int seconds)
		{
			return new DateStamper(time.AddSeconds(seconds));
		}
	}

	partial class ContentTypeParser
	{
		/// <summary>Takes the part's headers from parsed header fields.</summary>
		public void LoadHeaders(ObjectList fields, bool decode, bool strict)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < fields.Size(); i++)
			{
				KeyValueText field = (KeyValueText)fields.Get(i);
				text.Append(field.GetKey()).Append(": ").Append(field.GetValue()).Append("\r\n");
			}
			SetHeaders(text.ToString());
		}

		public ObjectList GetHeaderFields()
		{
			ObjectList fields = new ObjectList();
			HeaderEncoder2.ParseHeaders(fields, headers);
			return fields;
		}
	}

	partial class HeaderEncoder2
	{
		/// <summary>Joins folded values into one line.</summary>
		public void Unfold()
		{
			for (int i = 0; i < fields.Size(); i++)
			{
				KeyValueText field = (KeyValueText)fields.Get(i);
				field.SetValue(field.GetValue().Replace("\r\n", "").Replace("\n", ""));
			}
		}

		/// <summary>A header value with non-ASCII text as an RFC 2047 encoded word.</summary>
		public static string EncodeHeader(string value)
		{
			value = value ?? "";
			foreach (char c in value)
			{
				if (c > 127)
				{
					return "=?UTF-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "?=";
				}
			}
			return value;
		}
	}

	partial class ReferenceBase
	{
		public const string DefaultCharset = "UTF-8";
	}

	partial class ProcessorBase
	{
		/// <summary>Decodes the header blocks of incoming MIME parts.</summary>
		protected internal StringUtilities HeaderDecoder = new StringUtilities(false);
	}

	partial class SenderBase
	{
		/// <summary>The post data set as bytes (what a request written to a file carries when no stream is given).</summary>
		public byte[] GetPostData()
		{
			return postData ?? ProcessorBase.EmptyBytes;
		}

		/// <summary>A cookie the server set (ReadResponse reports each Set-Cookie header here).</summary>
		public virtual void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
		}
	}

	partial class EbmsEdiComponent
	{
		/// <summary>Name of the setting that holds the response headers read with ResponseFile.</summary>
		protected internal const string MessageOptionName = "Message";

		/// <summary>With BufferRequest off the message is streamed to the server instead of buffered first.</summary>
		protected internal bool UseDirectStream()
		{
			return !BufferRequest;
		}
	}
}

namespace Core
{
	public partial class FilePath
	{
		public FilePath[] ListFiles()
		{
			if (!Directory.Exists(path))
			{
				return new FilePath[0];
			}
			string[] entries = Directory.GetFiles(path);
			FilePath[] files = new FilePath[entries.Length];
			for (int i = 0; i < entries.Length; i++)
			{
				files[i] = new FilePath(entries[i]);
			}
			return files;
		}

		/// <summary>A new empty file named prefix + unique + suffix in directory.</summary>
		public static FilePath CreateTempFile(string prefix, string suffix, FilePath directory)
		{
			string dir = directory == null || string.IsNullOrEmpty(directory.path) ? Path.GetTempPath() : directory.path;
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, prefix + Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(suffix) ? "" : "." + suffix));
			File.WriteAllBytes(file, new byte[0]);
			return new FilePath(file);
		}
	}

	public partial class ObjectList
	{
		public ObjectList(ObjectList items) : base(items)
		{
		}
	}
}
