/*
 * Static helpers for a file-transfer protocol layer: named numeric codes for commands, abort
 * reasons, file rejections, processing failures, exchange stages and certificate operations, plus
 * methods that turn those codes into padded two-digit strings or readable messages. The constants
 * and the switch cases in the message methods use the same numbers, so a code added to one group
 * usually needs a matching case in its message method. Callers also get a helper that reserves a
 * unique temporary path under a caller-supplied lock, a buffer-size resolver, and a delete that
 * never throws. None of the members keep state between calls.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Net.Sockets;
using System.Resources;
using Core;
namespace Ibe200.Database
{
	/// <summary>
	///  The OftpProtocol class provides a set of static fields and methods that
	///  can be used by other IPWorksEDI classes.
	/// </summary>
	internal class OftpProtocol
	{
		/// <summary>
		/// Command identifiers. GetCommandDescription matches on these values, and any other value
		/// comes back from it as its decimal number.
		/// </summary>
		private const int CommandSfpa = 50;
		private const int CommandSfna = 51;
		private const int CommandEfpa = 52;
		private const int CommandEfna = 53;
		private const int CommandAuch = 65;
		private const int CommandCdt = 67;
		private const int CommandData = 68;
		private const int CommandEerp = 69;
		private const int CommandEsid = 70;
		private const int CommandSfid = 72;
		private const int CommandSsrm = 73;
		private const int CommandSecd = 74;
		private const int CommandNerp = 78;
		private const int CommandRtr = 80;
		private const int CommandCd = 82;
		private const int CommandAurp = 83;
		private const int CommandEfid = 84;
		private const int CommandSsid = 88;
		
		/// <summary>
		/// A custom .NET date/time pattern: month before day, four-digit year and a 24-hour clock
		/// (HH), so afternoon times show as 13 to 23 with no AM/PM marker.
		/// </summary>
		public const string DateFormat = "MM/dd/yyyy HH:mm:ss";
		public const string TrustListUrl = "http://www.odette.org/TSL/TSL_OFTP2.XML";
		
	
		/// <summary>
		/// Certificate operation codes. ParseCertificateOperation and GetCertificateOperationName
		/// map these three values to and from their text names, so a new code needs a case in both.
		/// </summary>
		public const int CertificateRequestCode = 0;
		public const int CertificateReplaceCode = 1;
		public const int CertificateDeliverCode = 2;
		/// <summary>
		/// File rejection codes, matching the cases in GetFileRejectMessage. Every value here falls
		/// inside a range that FormatCodeSafe pads or passes through, and 99 is also its fallback.
		/// </summary>
		public const int FileRejectInvalidFileName = 1;
		public const int FileRejectInvalidDestination = 2;
		public const int FileRejectInvalidOrigin = 3;
		public const int FileRejectRecordFormatUnsupported = 4;
		public const int FileRejectRecordLengthUnsupported = 5;
		public const int FileRejectFileTooBig = 6;
		public const int FileRejectInvalidRecordCount = 10;
		public const int FileRejectInvalidByteCount = 11;
		public const int FileRejectAccessMethodFailure = 12;
		public const int FileRejectDuplicateFile = 13;
		public const int FileRejectDirectionRefused = 14;
		public const int FileRejectCipherSuiteUnsupported = 15;
		public const int FileRejectEncryptedNotAllowed = 16;
		public const int FileRejectUnencryptedNotAllowed = 17;
		public const int FileRejectCompressionNotAllowed = 18;
		public const int FileRejectSignedNotAllowed = 19;
		public const int FileRejectUnsignedNotAllowed = 20;
		public const int FileRejectUnspecified = 99;
		/// <summary>
		/// Abort reason codes, matching the cases in DescribeAbortReason.
		/// </summary>
		public const int AbortUserUnknown = 3;
		public const int AbortInvalidPassword = 4;
		public const int AbortUnspecifiedReason = 9;
		public const int AbortInvalidFileName = 11;
		public const int AbortInvalidDestination = 12;
		public const int AbortInvalidOrigin = 13;
		public const int AbortInvalidRecordFormat = 14;
		public const int AbortRecordLengthUnsupported = 15;
		public const int AbortFileTooBig = 16;
		public const int AbortInvalidRecordCount = 20;
		public const int AbortInvalidByteCount = 21;
		public const int AbortAccessMethodFailure = 22;
		public const int AbortDuplicateFile = 23;
		public const int AbortFileDirectionRefused = 24;
		public const int AbortCipherSuiteUnsupported = 25;
		public const int AbortEncryptedFileNotAllowed = 26;
		public const int AbortUnencryptedFileNotAllowed = 27;
		public const int AbortCompressionNotAllowed = 28;
		public const int AbortSignedFileNotAllowed = 29;
		public const int AbortUnsignedFileNotAllowed = 30;
		public const int AbortInvalidSignature = 31;
		public const int AbortDecompressionFailed = 32;
		public const int AbortDecryptionFailed = 33;
		public const int AbortProcessingFailed = 34;
		public const int AbortNotDelivered = 35;
		public const int AbortNotAcknowledged = 36;
		public const int AbortStoppedByOperator = 50;
		public const int AbortIncompatibleFileSize = 90;
		public const int AbortUnspecifiedCode = 99;
		/// <summary>
		/// Stage numbers 1 to 12 are exactly the values FormatTwoDigitCode formats.
		/// ExchangeStageUnspecified and any out-of-range stage come out of it as "99".
		/// </summary>
		public const int ProcessStep0 = 0;
		public const int ProcessStep1 = 1;
		public const int ProcessStep2 = 2;
		public const int ProcessStep3 = 3;
		public const int ProcessStep4 = 4;
		public const int ProcessStep5 = 5;
		public const int ProcessStep6 = 6;
		public const int ProcessStep7 = 7;
		public const int ProcessStep8 = 8;
		public const int ProcessStep9 = 9;
		public const int ExchangeStage1 = 1;
		public const int ExchangeStage2 = 2;
		public const int ExchangeStage3 = 3;
		public const int ExchangeStage4 = 4;
		public const int ExchangeStage5 = 5;
		public const int ExchangeStage6 = 6;
		public const int ExchangeStage7 = 7;
		public const int ExchangeStage8 = 8;
		public const int ExchangeStage9 = 9;
		public const int ExchangeStage10 = 10;
		public const int ExchangeStage11 = 11;
		public const int ExchangeStage12 = 12;
		public const int ExchangeStageUnspecified = 99;
		/// <summary>
		/// File processing codes, matching GetFileProcessMessage. They add 21 to 23 for signature,
		/// decryption and decompression failures.
		/// </summary>
		public const int FileProcessInvalidFileName = 1;
		public const int FileProcessInvalidDestination = 2;
		public const int FileProcessInvalidOrigin = 3;
		public const int FileProcessRecordFormatUnsupported = 4;
		public const int FileProcessRecordLengthUnsupported = 5;
		public const int FileProcessFileTooBig = 6;
		public const int FileProcessInvalidRecordCount = 10;
		public const int FileProcessInvalidByteCount = 11;
		public const int FileProcessAccessMethodFailure = 12;
		public const int FileProcessDuplicateFile = 13;
		public const int FileProcessDirectionRefused = 14;
		public const int FileProcessCipherSuiteUnsupported = 15;
		public const int FileProcessEncryptedNotAllowed = 16;
		public const int FileProcessUnencryptedNotAllowed = 17;
		public const int FileProcessCompressionNotAllowed = 18;
		public const int FileProcessSignedNotAllowed = 19;
		public const int FileProcessUnsignedNotAllowed = 20;
		public const int FileProcessInvalidSignature = 21;
		public const int FileProcessDecryptionFailure = 22;
		public const int FileProcessDecompressionFailure = 23;
		public const int FileProcessUnspecified = 99;
		public const int FlagClear = 0;
		public const int FlagSet = 1;
		public const int LevelNone = 0;
		public const int LevelOne = 1;
		public const int LevelTwo = 2;
		/// <summary>
		/// Convert a numeric code to a string.
		/// </summary>
		public static string FormatTwoDigitCode(int code)
		{
			// Values 1 to 9 get a leading zero so the result is always two characters: 7 gives
			// "07".
			if (code >= 1 && code <= 9)
			{
				return "0" + code;
			}
			else if (code >= 10 && code <= 12)
			{
				// 10 to 12 are already two digits. Zero, negatives and anything above 12 fall
				// through to "99".
				return code + "";
			}
			return "99";

		}
		
		/// <summary>
		/// Convert abort code to text.
		/// </summary>
		public static string GetAbortCodeMessage(int code, string text)
		{
			// A non-empty caller-supplied text always takes precedence over the built-in message
			// for the code.
			if (text != null && text.Length > 0)
			{
				return text;
			}
			// Codes 1 to 12 have their own message. 99 and every unlisted code share the same
			// fallback text.
			switch (code)
			{
			case 1:
				return "Command not recognised.";
			case 2:
				return "Protocol violation.";
			case 3:
				return "User code not known.";
			case 4:
				return "Invalid password.";
			case 5:
				return "Local site emergency close down.";
			case 6:
				return "Command contained invalid data.";
			case 7:
				return "Exchange Buffer size error.";
			case 8:
				return "Resources not available.";
			case 9:
				return "Time out.";
			case 10:
				return "Mode or capabilities incompatible.";
			case 11:
				return "Invalid challenge response.";
			case 12:
				return "Secure authentication requirements incompatible.";
			case 99:
				return "Unspecified Abort code.";
			default:
				return "Unspecified Abort code.";
			}
		}
		
		/// <summary>
		/// Convert an operation code to a string.
		/// </summary>
		public static string FormatCodeSafe(int code)
		{
			try
			{
				// Covers 1 to 6 and 10 to 20, which are the file rejection codes below 99. Values
				// 7 to 9 are outside both ranges, so 8 gives "99" rather than "08".
				if (code >= 1 && code <= 6)
				{
					return "0" + code;
				}
				else if (code >= 10 && code <= 20)
				{
					return code + "";
				}
				return "99";
			}
			catch (Exception)
			{
				return "99";
			}
		}
		
		/// <summary>
		/// Convert file rejection code to text.
		/// </summary>
		public static string ParseFileRejectMessage(string code)
		{
			// Missing text is treated as the unspecified code, so null or "" yields "Unspecified
			// reason.".
			if (code == null || code.Length == 0)
			{
				code = "99";
			}
			try
			{
				// A non-numeric string such as "abc" makes int.Parse throw, and the catch returns
				// the input unchanged. A number with no case, such as "7", parses and yields ""
				// from GetFileRejectMessage.
				return GetFileRejectMessage(int.Parse(code));
			}
			catch (Exception)
			{
				return code;
			}
		}
		
		/// <summary>
		/// Convert file rejection code to text.
		/// </summary>
		public static string GetFileRejectMessage(int code)
		{
			// Unknown codes, including 7 to 9, return an empty string rather than a fallback
			// message, so callers can test for "" to detect an unmapped code.
			switch (code)
			{
			case 1:
				return "Invalid filename.";
			case 2:
				return "Invalid destination.";
			case 3:
				return "Invalid origin.";
			case 4:
				return "Storage record format not supported.";
			case 5:
				return "Maximum record length not supported.";
			case 6:
				return "File size is too big.";
			case 10:
				return "Invalid record count.";
			case 11:
				return "Invalid byte count.";
			case 12:
				return "Access method failure.";
			case 13:
				return "Duplicate file.";
			case 14:
				return "File direction refused.";
			case 15:
				return "Cipher suite not supported.";
			case 16:
				return "Encrypted file not allowed.";
			case 17:
				return "Unencrypted file not allowed.";
			case 18:
				return "Compression not allowed.";
			case 19:
				return "Signed file not allowed.";
			case 20:
				return "Unsigned file not allowed.";
			case 99:
				return "Unspecified reason.";
			default:
				return "";
			}
		}
		
		/// <summary>
		/// Convert a file negative answer code to text.
		/// </summary>
		public static string GetFileProcessMessage(int code)
		{
			// Same mapping as GetFileRejectMessage with 21 to 23 added. Unmapped codes also return
			// "".
			switch (code)
			{
			case 1:
				return "Invalid filename.";
			case 2:
				return "Invalid destination.";
			case 3:
				return "Invalid origin.";
			case 4:
				return "Storage record format not supported.";
			case 5:
				return "Maximum record length not supported.";
			case 6:
				return "File size is too big.";
			case 10:
				return "Invalid record count.";
			case 11:
				return "Invalid byte count.";
			case 12:
				return "Access method failure.";
			case 13:
				return "Duplicate file.";
			case 14:
				return "File direction refused.";
			case 15:
				return "Cipher suite not supported.";
			case 16:
				return "Encrypted file not allowed.";
			case 17:
				return "Unencrypted file not allowed.";
			case 18:
				return "Compression not allowed.";
			case 19:
				return "Signed file not allowed.";
			case 20:
				return "Unsigned file not allowed.";
			case 21:
				return "Invalid file signature.";
			case 22:
				return "File decryption failure.";
			case 23:
				return "File decompression failure.";
			case 99:
				return "Unspecified reason.";
			default:
				return "";
			}
		}
		
		/// <summary>
		/// Convert EERP/NERP reason code to text.
		/// </summary>
		public static string DescribeAbortReason(int code)
		{
			// Unlike the other message methods, an unmapped code is kept in the text: 42 gives
			// "Unknown reason(42)".
			switch (code)
			{
			case 3:
				return "User code not known";
			case 4:
				return "Invalid password";
			case 9:
				return "Unspecified reason";
			case 11:
				return "Invalid file name";
			case 12:
				return "Invalid destination";
			case 13:
				return "Invalid origin";
			case 14:
				return "Invalid storage record format.";
			case 15:
				return "Maximum record length not supported.";
			case 16:
				return "File size too big.";
			case 20:
				return "Invalid record count.";
			case 21:
				return "Invalid byte count.";
			case 22:
				return "Access method failure.";
			case 23:
				return "Duplicate file.";
			case 24:
				return "File direction refused.";
			case 25:
				return "Cipher suite not supported.";
			case 26:
				return "Encrypted file not allowed.";
			case 27:
				return "Unencrypted file not allowed.";
			case 28:
				return "Compression not allowed.";
			case 29:
				return "Signed file not allowed.";
			case 30:
				return "Unsigned file not allowed";
			case 31:
				return "File signature not valid.";
			case 32:
				return "File decompression failed.";
			case 33:
				return "File decryption failed.";
			case 34:
				return "File processing failed.";
			case 35:
				return "Not delivered to recipient.";
			case 36:
				return "Not acknowledged by recipient.";
			case 50:
				return "Transmission stopped by the operator.";
			case 90:
				return "File size incompatible with recipient's protocol version.";
			case 99:
				return "Unspecified reason.";
			default:
				return "Unknown reason(" + code + ")";
			}
		}
		
		/// <summary>
		/// Convert certificate operation text to a value.
		/// </summary>
		public static int ParseCertificateOperation(string operation)
		{
			// The comparison uses string.Equals, which is exact and case-sensitive, so a lowercase
			// name does not match.
			if (operation.Equals("ODETTE_CERTIFICATE_REQUEST"))
			{
				return CertificateRequestCode;
			}
			else if (operation.Equals("ODETTE_CERTIFICATE_REPLACE"))
			{
				return CertificateReplaceCode;
			}
			else if (operation.Equals("ODETTE_CERTIFICATE_DELIVER"))
			{
				return CertificateDeliverCode;
			}
			// -1 is the not-found result and is never one of the certificate codes.
			// GetCertificateOperationName maps it to "".
			return -1;
		}

		/// <summary>
		/// Convert a certificate operation type to a string.
		/// </summary>
		public static string GetCertificateOperationName(int operation)
		{
			switch (operation)
			{
			case CertificateRequestCode:
				return "ODETTE_CERTIFICATE_REQUEST";
			case CertificateReplaceCode:
				return "ODETTE_CERTIFICATE_REPLACE";
			case CertificateDeliverCode:
				return "ODETTE_CERTIFICATE_DELIVER";
			default:
				return "";
			}
		}

		/// <summary>
		/// Convert a command to it's text name.
		/// </summary>
		public static string GetCommandDescription(int command)
		{
			// The decimal form of the command is the default, so a command with no case below is
			// still shown as its number.
			string description = command + "";
			switch (command)
			{
			case CommandSsrm:
				description = "SSRM (Start Session Ready Message)";
				break;
			case CommandSsid:
				description = "SSID (Start Session)";
				break;
			case CommandSfid:
				description = "SFID (Start File)";
				break;
			case CommandSfpa:
				description = "SFPA (Start File Positive Answer)";
				break;
			case CommandSfna:
				description = "SFNA (Start File Negative Answer)";
				break;
			case CommandData:
				description = "DATA (Data Exchange Buffer)";
				break;
			case CommandCdt:
				description = "CDT (Set Credit)";
				break;
			case CommandEfid:
				description = "EFID (End File)";
				break;
			case CommandEfpa:
				description = "EFPA (End File Positive Answer)";
				break;
			case CommandEfna:
				description = "EFNA (End File Negative Answer)";
				break;
			case CommandEsid:
				description = "ESID (End Session)";
				break;
			case CommandCd:
				description = "CD (Change Direction)";
				break;
			case CommandEerp:
				description = "EERP (End to End Response)";
				break;
			case CommandNerp:
				description = "NERP (Negative End Response)";
				break;
			case CommandRtr:
				description = "RTR (Ready To Receive)";
				break;
			case CommandSecd:
				description = "SECD (Security Change Direction)";
				break;
			case CommandAuch:
				description = "AUCH (Authentication Challenge)";
				break;
			case CommandAurp:
				description = "AURP (Authentication Response)";
				break;
			}
			return description;
		}

		/// <summary>
		/// Create a unique file name.
		/// </summary>
		public static string CreateUniqueTempName(string directory, string fileName, object syncRoot)
		{
			// All path creation and moving runs under the caller's lock. Only calls that pass the
			// same syncRoot object are serialized against each other.
			lock (syncRoot)
			{
				// A real temporary file is created first so the name is reserved. It is moved and
				// renamed below, then deleted before returning.
				FilePath tempFile = FilePath.CreateTempFile("ipw", "tmp");
				// With a target directory, the temporary file is moved there under the name
				// returned by GetName. If the move fails, the original temp file is deleted and
				// error 304 is thrown.
				if (directory.Length > 0)
				{
					FilePath movedFile = new FilePath(Path.Combine(directory, tempFile.GetName()));
					if (!HashtableHelper.MoveFile(tempFile, movedFile))
					{
						tempFile.Delete();
						throw new EngineException(304, "Failed to create the temporary file \"" + movedFile.GetName() + "\" in the directory \"" + directory + "\".");
					}
					tempFile = movedFile;
				}
				// With a requested file name, only the name from FilePath.GetName is kept, and the
				// file is renamed to it inside the folder now holding the temp file.
				if (fileName.Length > 0)
				{
					fileName = new FilePath(fileName).GetName();
					FilePath namedFile = new FilePath(Path.Combine(tempFile.GetParent(), fileName));
					// An existing file of that name is removed only when no directory was given,
					// and any error from that delete is ignored. When a directory was given, an
					// existing file is left in place and the move below decides the outcome.
					if (directory.Length == 0 && namedFile.Exists())
					{
						try
						{
							namedFile.Delete();
						}
						catch (Exception)
						{
						}
					}
					// A failed rename deletes the temporary file and throws error 304, naming the
					// target file and the directory argument, which may be empty.
					if (!HashtableHelper.MoveFile(tempFile, namedFile))
					{
						tempFile.Delete();
						throw new EngineException(304, "Failed to create the temporary file \"" + namedFile.GetName() + "\" in the directory \"" + directory + "\".");
					}
					tempFile = namedFile;
				}
				// The absolute path is read before the delete, and the file is deleted before
				// returning. The caller therefore receives a free path, not an open or existing
				// file.
				string path = tempFile.GetAbsolutePath();
				tempFile.Delete();
				// A requested file name is returned as is. Otherwise the temp path gets the suffix
				// from ArrayCopyHelper.GetUniqueSuffix appended.
				if (fileName.Length > 0)
				{
					return path;
				}
				return path + ArrayCopyHelper.GetUniqueSuffix();
			}
		}

		/// <summary>
		/// Returns the buffer size to use.
		/// </summary>
		public static int ResolveBufferSize(int mode, bool disabled, int bufferSize)
		{
			// Modes 0 and 1 always resolve to 0, whatever the other arguments are. The disabled
			// flag is checked next and also forces 0.
			if (mode == 0 || mode == 1)
			{
				return 0;
			}
			if (disabled)
			{
				return 0;
			}
			// Only modes 2 and 3 replace a zero size with 4096. For example, mode 2, not disabled,
			// size 0 gives 4096. Mode 4 with size 0 stays 0, and mode 3 with size 8192 stays 8192.
			if (mode == 2 || mode == 3)
			{
				if (bufferSize == 0)
				{
					return 4096;
				}
			}
			return bufferSize;
		}

		/// <summary>
		/// Delete a file.
		/// </summary>
		public static void DeleteFileQuietly(string path)
		{
			// Any exception from building the path or deleting the file is caught and discarded,
			// so the caller gets no signal whether the file was removed.
			try
			{
				FilePath file = new FilePath(path);
				file.Delete();
			}
			catch (Exception)
			{
			}
		}
	}
}
