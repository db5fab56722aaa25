/*
 * Shared numeric codes and PDF syntax tokens for the database layer's PDF reading and writing
 * code. They are grouped into error codes, mode values, read states and keyword strings.
 * PdfConvert reads WhitespaceChars for its whitespace tests and trimming, and maps the mode values
 * to names.
 */
namespace Ibe200.Database {

using System;

internal class PdfConstants {
  public const int ErrorCodeGeneric = 3000;
  public const int ErrorCodeParse = 3001;
  public const int ErrorCodeRead = 3002;
  public const int ErrorCodeWrite = 3003;
  public const int ErrorCodeFilter = 3004;
  public const int ErrorCodeEncoding = 3005;

  /// <summary>
  /// PdfConvert.GetModeName names only 1 to 3 and returns "Unknown" for ModeUnknown and any other
  /// value.
  /// </summary>
  public const int ModeUnknown = 0;
  public const int ModeDefault = 1;
  public const int ModeSteam = 2;
  public const int ModeCompatibility = 3;

  public const int ReadStateNone = 0;
  public const int ReadStateBuffered = 1;
  public const int ReadStateStreaming = 2;
  public const int ReadStateClosed = 3;

  /// <summary>
  /// Holds the same six characters as WhitespaceString, in a different order. It is a public field
  /// that is not readonly, so changing it changes every IsWhitespace check and TrimPdfWhitespace
  /// call.
  /// </summary>
  public static char[] WhitespaceChars = { (char)0x00, (char)0x09, (char)0x0A, (char)0x0C, (char)0x0D, (char)0x20 };
  public const String WhitespaceString = "\u0009\u000A\u000C\u000D\u0020\u0000";
  public const String ObjectKeyword = "obj";
  public const String EndObjectKeyword = "endobj";
  public const String StreamKeyword = "stream";
  public const String EndStreamKeyword = "endstream";
  public const char CommentChar = '%';
  public const String PdfHeader = "%PDF-";
  public const String EofMarker = "%%EOF";
  public const String XrefKeyword = "xref";
  public const String TrailerKeyword = "trailer";
  public const String InUseFlag = "n";
  public const String FreeFlag = "f";
  public const String StartXrefKeyword = "startxref";
  public const String FlateDecodeFilter = "FlateDecode";
  public const String XRefStreamKey = "XRefStm";
  public const String IdentityHEncoding = "IDENTITY-H";
}
}
