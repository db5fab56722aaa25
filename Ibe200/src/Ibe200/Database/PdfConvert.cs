/*
 * Static helpers that turn PDF bytes and text into values and back: byte tests for whitespace and
 * line breaks, invariant-culture number formatting, parsing with defaults, name escaping, zero
 * padding and reading a whole file into a byte array. The number parsers return the caller's
 * default on null or empty input and throw EngineException with ErrorCodeParse on text they cannot
 * parse. The int-taking byte tests and WriteByte keep only the low eight bits, so int values can
 * be passed in directly.
 */
namespace Ibe200.Database {
using System;
using System.Globalization;


internal class PdfConvert {
  private static CultureInfo invariantCulture = CultureInfo.InvariantCulture;

  public static bool IsLineBreak(int b) {
    // Only the low byte counts: 0x10A masks to 0x0A and is a line break.
    return IsLineBreakByte((byte)(b & 0x00FF));
  }

  public static bool IsLineBreakByte(byte b) {
    return (b == 10) || (b == 13);
  }

  public static bool IsWhitespace(int b) { return IsWhitespaceByte((byte)(b & 0x00FF)); }

  public static bool IsWhitespaceByte(byte b) {
    // Linear scan of PdfConstants.WhitespaceChars, so NUL counts as whitespace as well as tab, LF,
    // FF, CR and space.
    for (int i = 0; i < PdfConstants.WhitespaceChars.Length; i++) {
      if (b == PdfConstants.WhitespaceChars[i]) {
        return true;
      }
    }
    return false;
  }

  // Null- and empty-safe versions of trim funcs.  Will NOT null pointer.

  public static String TrimPdfWhitespace(String s) {
    if (StringUtil.IsNullOrEmpty(s)) {
      return s;
    }
    return StringUtil.Trim(s, PdfConstants.WhitespaceChars);
  }

  /// <summary>
  /// The int default widens to long, and TryParse gets no culture argument here, so it uses the
  /// current culture, unlike ParseDouble.
  /// </summary>
  public static long ParseLong(String s, int inDefault) {
    if (StringUtil.IsNullOrEmpty(s)) {
      return inDefault;
    }
    long rc;
    if (!long.TryParse(s, out rc)) { throw new EngineException(PdfConstants.ErrorCodeParse, "Error parsing long value [" + s + "]."); }
    return rc;
  }

  public static double ParseDouble(String s, double inDefault) {
    if (StringUtil.IsNullOrEmpty(s)) {
      return inDefault;
    }
    double rc;
    // With the invariant culture, '.' is the decimal separator whatever the machine's locale.
    if (!Double.TryParse(s, NumberStyles.Any, PdfConvert.invariantCulture, out rc)) { throw new EngineException(PdfConstants.ErrorCodeParse, "Error parsing double value [" + s + "]."); }
    return rc;
  }

  public static int ParseInt(String s, int inDefault) {
    if (StringUtil.IsNullOrEmpty(s)) {
      return inDefault;
    }
    int rc;
    if (!int.TryParse(s, out rc)) { throw new EngineException(PdfConstants.ErrorCodeParse, "Error parsing int value [" + s + "]."); }
    return rc;
  }

  public static bool ParseBool(String s, bool inDefault) {
    if (StringUtil.IsNullOrEmpty(s)) {
      return inDefault;
    }
    // Trimming comes after the empty check, so a string of spaces passes that check, trims to
    // nothing, matches neither list and throws.
    s = s.Trim();
    // Words match case-insensitively. "-1" also counts as true, and anything outside both lists
    // throws an EngineException with no error code.
    if (s.Equals("1") || StringUtil.EqualsIgnoreCase(s, "true") || StringUtil.EqualsIgnoreCase(s, "y") || StringUtil.EqualsIgnoreCase(s, "yes") || StringUtil.EqualsIgnoreCase(s, "t") || StringUtil.EqualsIgnoreCase(s, "on") || s.Equals("-1")) {
      return true;
    }
    if (s.Equals("0") || StringUtil.EqualsIgnoreCase(s, "false") || StringUtil.EqualsIgnoreCase(s, "n") || StringUtil.EqualsIgnoreCase(s, "no") || StringUtil.EqualsIgnoreCase(s, "f") || StringUtil.EqualsIgnoreCase(s, "off")) {
      return false;
    }

    throw new EngineException("Error parsing boolean value [" + s + "].");
  }

  /// <summary>
  /// Keeps only the low eight bits, so 0x1FF is written as 0xFF.
  /// </summary>
  public static void WriteByte(ByteBuffer outputStream, int b) { outputStream.WriteByte((byte)(b & 0x00FF)); }

  public static byte[] EncodeString(String s) {
    return StringUtil.Encode(8, StringUtil.ToCharArray(s));
  }

  public static String DecodeBytes(byte[] data) {
    return StringUtil.FromCharArray(StringUtil.Decode(8, data, true));
  }

  public static String PadLong(long val, int width) {
    // Left-pads with zeros, then keeps the last width characters: 42 with width 5 gives "00042",
    // while 123456 with width 4 gives "3456".
    String s = "" + val;
    while (s.Length < width) { s = "0" + s; }
    return StringUtil.Substring(s, s.Length - width);
  }

  public static String IntToString(int val) {
    return val.ToString(invariantCulture);
  }

  public static String LongToString(long val) {
    return val.ToString(invariantCulture);
  }

  public static String DoubleToString(double val) {
    return val.ToString(invariantCulture);
  }

  public static String EscapeName(String name) {
    if (StringUtil.IsNullOrEmpty(name)) {
      return "";
    }
    Core.TextBuilder enc = new Core.TextBuilder();
    for (int i = 0; i < name.Length; i++) {
      char ch = name[i];
      // Only ASCII letters and digits pass through. Every other char, including '#' itself,
      // becomes '#' followed by StringUtil.ToHex of the char.
      if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9')) {
        enc.Append(ch);
      } else {
        enc.Append('#').Append(StringUtil.ToHex(ch));
      }
    }
    return enc.ToString();
  }

  public static String GetModeName(int val) {
    // The cases match PdfConstants.ModeDefault, ModeSteam and ModeCompatibility.
    switch (val) {
    case 1: return "Default";
    case 2: return "Steam";
    case 3: return "Compatibility";
    default: return "Unknown";
    }
  }

  public static byte[] ReadFileBytes(String fileName) {
    Core.FilePath file = new Core.FilePath(fileName);
    // A missing file yields the shared empty array instead of an error, so callers cannot tell it
    // from an empty file.
    if (!file.Exists()) { return ProcessorBase.EmptyBytes; }
    Core.FileInputStream istream = null;
    try {
      istream = new Core.FileInputStream(file);
      return ReadAllBytes(istream);
    } catch (Exception) {
      // Any failure while opening or reading, including the EngineException from ReadAllBytes, is
      // replaced by one that carries code 305 and the file path.
      throw new EngineException(305, "Could not read file (" + file.GetPath() + ").");
    } finally {
      // Errors from Close are swallowed so they cannot replace the returned bytes or the read
      // exception.
      if (istream != null) { try { istream.Close(); } catch (Exception) { } }
    }
  }

  public static byte[] ReadAllBytes(Core.StreamHelper istream) {
    if (istream == null) { return ProcessorBase.EmptyBytes; }
    ByteBuffer outputStream = new ByteBuffer();
    byte[] buf = new byte[64 * 1024];
    int firstLen = 0;
    try {
      // Reads in 64 KiB chunks until Read returns zero or less, appending only the bytes each call
      // actually filled.
      while ((firstLen = istream.Read(buf)) > 0) { outputStream.Write(buf, 0, firstLen); }
    } catch (Exception) {
      throw new EngineException(305, "Could not read file.");
    }
    return outputStream.ToArray();
  }
}
}
