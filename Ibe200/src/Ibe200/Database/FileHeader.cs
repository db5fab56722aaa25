/*
 * Holds the fields of a file header record and converts them to and from a fixed-width layout
 * whose shape depends on a version argument. Version 2 and above use an 8-character date and a
 * 10-character time, and version 3 adds sizes, security, cipher and description fields. The object
 * can also hash content incrementally, which needs InitHasher, then HashUpdate calls, then
 * FinishHash. It also expands file-name templates from its fields, and a lock shared by all
 * instances makes every %CurrentTime% value differ from the one before it.
 */
using System;
using System.Globalization;
using System.Text;

namespace Ibe200.Database
{
	class FileHeader
	{
		public const int SecurityNone = 0;
		public const int SecurityBasic = 1;
		public const int SecurityEnhanced = 2;
		public const int SecurityMaximum = 3;
		/// <summary>
		/// Static, so the uniqueness of %CurrentTime% values holds across all FileHeader instances,
		/// not just one.
		/// </summary>
		private static object timeLock = new object();
		private static string lastTimestamp = "";
		public const int FileFormatUnstructured = 0;
		public const int FileFormatText = 1;
		public const int FileFormatFixed = 2;
		public const int FileFormatVariable = 3;
		private string virtualFileName;
		private string fileDate;
		private string fileTime;
		private string formattedDate;
		private string dateFormat;
		private string userData;
		private string originator;
		private string destination;
		private string fileFormat;
		private string fileDescription;
		/// <summary>
		/// Empty until FinishHash runs; GetHashText returns "" while it is empty.
		/// </summary>
		private byte[] hashBytes;
		private string signedRequest;
		private int maxRecordSize;
		private int fileSize;
		private int originalFileSize;
		private int restartPosition;
		private int securityLevel;
		private int cipherSuite;
		private int compressionAlgorithm;
		private int envelopingFormat;
		private HashProvider hasher;
		public FileHeader()
		{
			Reset();
		}
		/// <summary>
		/// Only the string fields, the hash state and cipherSuite are cleared. Sizes, restart
		/// position, security level, compression, enveloping and fileDescription keep their
		/// previous values.
		/// </summary>
		public void Reset()
		{
			virtualFileName = "";
			fileDate = "";
			fileTime = "";
			formattedDate = "";
			dateFormat = "MM/dd/yyyy HH:mm:ss";
			userData = "";
			originator = "";
			destination = "";
			fileFormat = "U";
			hashBytes = new byte[0];
			hasher = null;
			signedRequest = "";
			cipherSuite = 0;
		}
		public string GetVirtualFileName()
		{
			return virtualFileName;
		}
		public string GetFileDate()
		{
			return fileDate;
		}
		public string GetFileTime()
		{
			return fileTime;
		}
		public string GetUserData()
		{
			return userData;
		}
		public string GetOriginator()
		{
			return originator;
		}
		public string GetDestination()
		{
			return destination;
		}
		public string GetFileFormatCode()
		{
			return fileFormat;
		}
		public string GetFileDescription()
		{
			return fileDescription;
		}
		public string GetSignedRequest()
		{
			return signedRequest;
		}
		public byte[] GetHashBytes()
		{
			return hashBytes;
		}
		public string GetHashText()
		{
			if (hashBytes.Length == 0)
			{
				return "";
			}
			return StringUtil._maf(hashBytes);
		}
		public int GetFileFormatIndex()
		{
			// Letters map to the FileFormat constants: U=0, T=1, F=2 and V=3. Any other code reads
			// as 0.
			if (fileFormat.Equals("U"))
			{
				return 0;
			}
			if (fileFormat.Equals("T"))
			{
				return 1;
			}
			if (fileFormat.Equals("V"))
			{
				return 3;
			}
			if (fileFormat.Equals("F"))
			{
				return 2;
			}
			return 0;
		}
		public int GetMaxRecordSize()
		{
			return maxRecordSize;
		}
		public int GetFileSize()
		{
			return fileSize;
		}
		public int GetOriginalFileSize()
		{
			return originalFileSize;
		}
		public int GetRestartPosition()
		{
			return restartPosition;
		}
		public int GetSecurityLevel()
		{
			return securityLevel;
		}
		public int GetCipherSuite()
		{
			return cipherSuite;
		}
		public string GetHashAlgorithmName()
		{
			// Cipher suites 1–2, 3–4 and 5–6 select sha1, sha256 and sha512. Suite 0 or any other
			// value gives "", which InitHasher passes on to HashProvider.
			if (cipherSuite == 1 || cipherSuite == 2)
			{
				return "sha1";
			}
			if (cipherSuite == 3 || cipherSuite == 4)
			{
				return "sha256";
			}
			if (cipherSuite == 5 || cipherSuite == 6)
			{
				return "sha512";
			}
			return "";
		}
		public int GetCompressionAlgorithm()
		{
			return compressionAlgorithm;
		}
		public int GetEnvelopingFormat()
		{
			return envelopingFormat;
		}
		public void SetVirtualFileName(string value)
		{
			virtualFileName = value;
		}
		public void SetFileDate(string value)
		{
			fileDate = value;
			// Setting the date or time clears the cached result of FormatDate, so the next call
			// rebuilds it.
			formattedDate = "";
		}
		public void SetFileTime(string value)
		{
			fileTime = value;
			formattedDate = "";
		}
		public void SetUserData(string value)
		{
			userData = value;
		}
		public void SetOriginator(string value)
		{
			originator = value;
		}
		public void SetDestination(string value)
		{
			destination = value;
		}
		public void SetFileFormatCode(string value)
		{
			fileFormat = value;
		}
		public void SetFileDescription(string value)
		{
			fileDescription = value;
		}
		public void SetSignedRequest(string value)
		{
			signedRequest = value;
		}
		public void SetFileFormatIndex(int value)
		{
			// An index outside 0..3 leaves the current format code unchanged.
			switch (value)
			{
				case 0:
					fileFormat = "U";
					return;
				case 1:
					fileFormat = "T";
					return;
				case 2:
					fileFormat = "F";
					return;
				case 3:
					fileFormat = "V";
					return;
			}
		}
		public void SetMaxRecordSize(int value)
		{
			maxRecordSize = value;
		}
		public void SetFileSize(int value)
		{
			fileSize = value;
		}
		public void SetOriginalFileSize(int value)
		{
			originalFileSize = value;
		}
		public void SetRestartPosition(int value)
		{
			restartPosition = value;
		}
		public void SetSecurityLevel(int value)
		{
			securityLevel = value;
		}
		public void SetCipherSuite(int value)
		{
			cipherSuite = value;
		}
		public void SetCompressionAlgorithm(int value)
		{
			compressionAlgorithm = value;
		}
		public void SetEnvelopingFormat(int value)
		{
			envelopingFormat = value;
		}
		public string FormatDate(string format)
		{
			// The cache is valid only for the last format used, so a different format clears it
			// first. An empty result is never cached and is recomputed on every call.
			if (!format.Equals(dateFormat))
			{
				formattedDate = "";
				dateFormat = format;
			}
			if (formattedDate.Length == 0)
			{
				formattedDate = FormatTimestamp(fileDate, fileTime, format);
			}
			return formattedDate;
		}
		public string GetSafeFileName()
		{
			string text = "";
			// Keeps letters, digits (including non-ASCII letters) and the listed punctuation, and
			// drops everything else. For example, "A/B:C.txt" becomes "ABC.txt".
			for (int i = 0; i < virtualFileName.Length; i++)
			{
				char c = virtualFileName[i];
				switch (c)
				{
					case ' ':
					case '!':
					case '#':
					case '$':
					case '%':
					case '&':
					case '\'':
					case '(':
					case ')':
					case '+':
					case ',':
					case '-':
					case '.':
					case ';':
					case '=':
					case '@':
					case '[':
					case ']':
					case '^':
					case '_':
					case '`':
					case '{':
					case '}':
					case '~':
						text += c.ToString();
						break;
					default:
						if (char.IsLetterOrDigit(c))
						{
							text += c.ToString();
						}
						break;
				}
			}
			return text;
		}
		public string ExpandTemplate(string template)
		{
			// Placeholders match case-insensitively. "%VirtualFileDate%" differs from the
			// "%VirtualFileDate:" prefix at the colon, so replacing it here leaves the formatted
			// form for later.
			string text = ReplaceIgnoreCase(template, "%VirtualFileName%", GetSafeFileName());
			text = ReplaceIgnoreCase(text, "%VirtualFileDate%", fileDate + fileTime);
			text = ReplaceIgnoreCase(text, "%Originator%", originator);
			text = ReplaceIgnoreCase(text, "%Destination%", destination);
			text = ReplaceIgnoreCase(text, "%UserData%", userData);
			if (ContainsIgnoreCase(text, "%CurrentTime%"))
			{
				string text2 = "";
				// Spins until the 18-character timestamp differs from the last one handed out. Two
				// expansions, even on different threads, therefore never get the same value.
				lock (timeLock)
				{
					text2 = CurrentTimestamp();
					while (text2.Equals(lastTimestamp))
					{
						text2 = CurrentTimestamp();
					}
					lastTimestamp = text2;
				}
				text = ReplaceIgnoreCase(text, "%CurrentTime%", text2);
			}
			if (ContainsIgnoreCase(text, "%GUID%"))
			{
				// StringUtil._Dgf's result has its hyphens removed and is upper-cased with the
				// invariant culture.
				text = ReplaceIgnoreCase(text, "%GUID%", StringUtil._Dgf().Replace("-", "").ToUpper(CultureInfo.InvariantCulture));
			}
			string text3 = "%VirtualFileDate:";
			if (ContainsIgnoreCase(text, text3))
			{
				// Only the first "%VirtualFileDate:format%" is replaced. In
				// "out_%VirtualFileDate:yyyyMMdd%.dat", num is the index of the opening '%' and
				// num2 is just past the colon. num3 is the closing '%', so the format is
				// "yyyyMMdd". The result joins the text before num, the formatted date and the
				// text after num3.
				int num = text.ToLower(CultureInfo.InvariantCulture).IndexOf(text3.ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal);
				int num2 = num + text3.Length;
				int num3 = text.IndexOf("%", num2, StringComparison.Ordinal);
				// An empty format such as "%VirtualFileDate:%" gives num3 == num2, so it is left
				// in place.
				if (num3 > num2 && num >= 0)
				{
					string format = StringUtil._hyB(text, num2, num3);
					string text4 = FormatTimestamp(fileDate, fileTime, format);
					text = StringUtil._hyB(text, 0, num) + text4 + StringUtil._3VA(text, num3 + 1);
				}
			}
			return text;
		}
		private static string CurrentTimestamp()
		{
			return new DateStamper()._O9e("yyyyMMddHHmmssffff");
		}
		private static bool ContainsIgnoreCase(string text, string value)
		{
			return text != null && value != null && text.ToLower(CultureInfo.InvariantCulture).Contains(value.ToLower(CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Match indexes are found in a lower-cased copy, but the pieces are cut from the original
		/// text, which keeps its casing outside the matches. For example, ("a%X%b", "%x%", "1")
		/// gives "a1b".
		/// </summary>
		private static string ReplaceIgnoreCase(string text, string oldValue, string newValue)
		{
			if (text == null || text.Length == 0 || oldValue == null || oldValue.Length == 0 || newValue == null)
			{
				return text;
			}
			string lowerText = text.ToLower(CultureInfo.InvariantCulture);
			string value = oldValue.ToLower(CultureInfo.InvariantCulture);
			int startIndex = lowerText.IndexOf(value, StringComparison.Ordinal);
			if (startIndex < 0)
			{
				return text;
			}
			StringBuilder stringBuilder = new StringBuilder();
			int num = 0;
			while (startIndex >= 0)
			{
				if (startIndex > num)
				{
					stringBuilder.Append(StringUtil._hyB(text, num, startIndex));
				}
				stringBuilder.Append(newValue);
				num = startIndex + oldValue.Length;
				startIndex = lowerText.IndexOf(value, num, StringComparison.Ordinal);
			}
			// The remaining tail after the last match is appended only when at least one match
			// ended before the end of the text.
			if (num > 0 && num < text.Length)
			{
				stringBuilder.Append(StringUtil._3VA(text, num));
			}
			return stringBuilder.ToString();
		}
		public void SetDateFromDateTime(DateStamper stamp, int version)
		{
			// From version 2 the 18-character stamp splits into an 8-character date and a
			// 10-character time (HHmmssffff). Earlier versions split the 12-character yyMMddHHmmss
			// stamp 6 and 6.
			if (version >= 2)
			{
				string text = null;
				text = stamp._O9e("yyyyMMddHHmmssffff");
				fileDate = StringUtil._hyB(text, 0, 8);
				fileTime = StringUtil._3VA(text, 8);
				return;
			}
			string text2 = stamp._O9e("yyMMddHHmmss");
			fileDate = StringUtil._hyB(text2, 0, 6);
			fileTime = StringUtil._3VA(text2, 6);
		}
		public void SetDateFromText(string text, int version)
		{
			// Splits already-formatted text at the same points as SetDateFromDateTime, without
			// parsing or checking it.
			if (version >= 2)
			{
				fileDate = StringUtil._hyB(text, 0, 8);
				fileTime = StringUtil._3VA(text, 8);
				return;
			}
			fileDate = StringUtil._hyB(text, 0, 6);
			fileTime = StringUtil._3VA(text, 6);
		}
		public void InitHasher()
		{
			// Any failure while building or starting the HashProvider, such as an unknown
			// algorithm name, is rethrown as EngineException ErrorCode220.
			try
			{
				hasher = new HashProvider(GetHashAlgorithmName());
				hasher._h2c();
			}
			catch (Exception ex)
			{
				throw new EngineException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + EngineException._jNc(ex));
			}
		}
		public void HashUpdate(byte[] data)
		{
			// InitHasher must have run since the last Reset, because Reset sets hasher to null.
			hasher._3cA(data);
		}
		public void FinishHash()
		{
			// A null digest is stored as an empty array, so GetHashBytes never returns null after
			// this call.
			hashBytes = hasher._uxA();
			if (hashBytes == null)
			{
				hashBytes = new byte[0];
			}
		}
		public bool HasFileIndex()
		{
			// NumberFormatter._1He returns -1 for a name with no index.
			return NumberFormatter._1He(virtualFileName) != -1;
		}
		public int GetFileIndex()
		{
			return NumberFormatter._1He(virtualFileName);
		}
		public static string FormatTimestamp(string date, string time, string format)
		{
			try
			{
				string text = date + time;
				// A 12-character pre-version-2 date and time becomes 20yyMMddHHmmss0000 so that it
				// has the 18-character form. Any parse or format failure becomes EngineException
				// 680.
				if (text.Length == 12)
				{
					text = "20" + text + "0000";
				}
				DateStamper stamp = new DateStamper(DateStamper._Uob(text, false));
				return stamp._O9e(format);
			}
			catch (Exception)
			{
				throw new EngineException(680, "Invalid date timestamp.");
			}
		}

		public static string FormatTimestampText(string text, int version)
		{
			// Null or empty text returns "" without parsing. Otherwise the text is reformatted to
			// the stamp width for the given version.
			if (text == null || text.Length == 0)
			{
				return "";
			}
			DateStamper stamp = new DateStamper(DateStamper._Uob(text, false));
			if (version >= 2)
			{
				return stamp._O9e("yyyyMMddHHmmssffff");
			}
			return stamp._O9e("yyMMddHHmmss");
		}
		/// <summary>
		/// The byte at offset is skipped and the virtual file name is 26 characters. Date and time
		/// end at offset 48 in both layouts: before version 2 at 36 (6) and 42 (6), from version 2
		/// at 30 (8) and 38 (10). The numeric fields go through int.Parse, which throws on
		/// non-digits and on values beyond int range, a range the 13- and 17-digit version-3 fields
		/// can exceed.
		/// </summary>
		public void ReadHeader(byte[] data, int offset, int version)
		{
			Reset();
			virtualFileName = StringUtil._gVC(data, offset + 1, 26).Trim();
			if (version < 2)
			{
				fileDate = StringUtil._gVC(data, offset + 36, 6);
				fileTime = StringUtil._gVC(data, offset + 42, 6);
			}
			else
			{
				fileDate = StringUtil._gVC(data, offset + 30, 8);
				fileTime = StringUtil._gVC(data, offset + 38, 10);
			}
			userData = StringUtil._gVC(data, offset + 48, 8).Trim();
			destination = StringUtil._gVC(data, offset + 56, 25).Trim();
			originator = StringUtil._gVC(data, offset + 81, 25).Trim();
			fileFormat = StringUtil._gVC(data, offset + 106, 1);
			maxRecordSize = int.Parse(StringUtil._gVC(data, offset + 107, 5));
			// Only version 3 reads the extended fields. The description length at 162 gives the
			// byte count of the description, which starts at 165.
			if (version == 3)
			{
				fileSize = int.Parse(StringUtil._gVC(data, offset + 112, 13));
				originalFileSize = int.Parse(StringUtil._gVC(data, offset + 125, 13));
				restartPosition = int.Parse(StringUtil._gVC(data, offset + 138, 17));
				securityLevel = int.Parse(StringUtil._gVC(data, offset + 155, 2));
				cipherSuite = int.Parse(StringUtil._gVC(data, offset + 157, 2));
				compressionAlgorithm = int.Parse(StringUtil._gVC(data, offset + 159, 1));
				envelopingFormat = int.Parse(StringUtil._gVC(data, offset + 160, 1));
				signedRequest = StringUtil._gVC(data, offset + 161, 1);
				int num = int.Parse(StringUtil._gVC(data, offset + 162, 3));
				fileDescription = ((num > 0) ? StringUtil._niA(data, offset + 165, num) : "");
				return;
			}
			// Other versions carry a 7-digit file size at 112 and a 9-digit restart position at
			// 119.
			fileSize = int.Parse(StringUtil._gVC(data, offset + 112, 7));
			restartPosition = int.Parse(StringUtil._gVC(data, offset + 119, 9));
		}
		public void WriteHeader(PacketBuffer packet, int version)
		{
			packet.WriteString("H");
			packet.WriteFixedString(virtualFileName, 26, "Virtual Filename");
			// Reserved padding of 3 or 9 spaces places the date and time so that both layouts
			// reach user data at offset 48, matching ReadHeader.
			if (version >= 2)
			{
				packet.WriteFixedString("", 3, "Reserved");
				packet.WriteFixedString(fileDate, 8, "Viatual File Date");
				packet.WriteFixedString(fileTime, 10, "Viatual File Time");
			}
			else
			{
				packet.WriteFixedString("", 9, "Reserved");
				packet.WriteFixedString(fileDate, 6, "Viatual File Date");
				packet.WriteFixedString(fileTime, 6, "Viatual File Time");
			}
			packet.WriteFixedString(userData, 8, "User Data");
			packet.WriteFixedString(destination, 25, "Destination");
			packet.WriteFixedString(originator, 25, "Originator");
			packet.WriteFixedString(fileFormat, 1, "File Format");
			packet.WriteFixedNumber((long)maxRecordSize, 5, "Maximum Record Size");
			// Below version 3 the record ends after restart position. Otherwise the wider sizes,
			// the security fields and a length-prefixed description follow.
			if (version < 3)
			{
				packet.WriteFixedNumber((long)fileSize, 7, "File Size, 1K blocks");
				packet.WriteFixedNumber((long)restartPosition, 9, "Restart Position");
				return;
			}
			packet.WriteFixedNumber((long)fileSize, 13, "File Size, 1K blocks");
			packet.WriteFixedNumber((long)originalFileSize, 13, "Original File Size, 1K blocks");
			packet.WriteFixedNumber((long)restartPosition, 17, "Restart Position");
			packet.WriteFixedNumber((long)securityLevel, 2, "Security Level");
			packet.WriteFixedNumber((long)cipherSuite, 2, "Cipher Suite Selection");
			packet.WriteFixedNumber((long)compressionAlgorithm, 1, "File compression algorithm");
			packet.WriteFixedNumber((long)envelopingFormat, 1, "File enveloping format.");
			packet.WriteFixedString(signedRequest, 1, "Signed EERP request.");
			// The length field counts encoded bytes, not characters, and a description over 999
			// bytes throws.
			byte[] array = StringUtil._XFA(fileDescription);
			packet.WriteFixedNumber((long)array.Length, 3, "Virtual File Description Length");
			packet.WriteBytes(array);
		}
	}
}
