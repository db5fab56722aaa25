/*
 * Static helpers for the HL7 code: null-aware and case-insensitive string comparison, conversion
 * between data type names and the numeric type codes used in segment definitions, normalization of
 * hash algorithm names, small string builders for padding, splitting and identifier cleanup, and
 * factories for EngineException values with fixed error codes. Two methods write whole files,
 * closing their streams whatever happens and ignoring errors from Close. No state is kept apart
 * from the cached invariant culture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using Core;

namespace Ibe200.Database {
internal class Hl7Utilities
{
  private static CultureInfo invariantCulture = CultureInfo.InvariantCulture;
  public static bool IsNullOrEmpty(String value)
  {
    return value == null || value.Length <= 0;
  }
  /// <summary>
  /// Null equals only null; otherwise this is an ordinal, case-sensitive String.Equals.
  /// </summary>
  public static bool EqualsNullSafe(String a, String b)
  {
    if (a == null)
    {
      return b == null;
    }
    return a.Equals(b);
  }
  public static bool EqualsIgnoreCase(String a, String b)
  {
    return EqualsWithCulture(a, b, null);
  }
  public static bool EqualsIgnoreCaseInvariant(String a, String b)
  {
    return EqualsWithCulture(a, b, invariantCulture);
  }
  /// <summary>
  /// Null matches only null, and strings of different length are unequal, checked before any
  /// culture comparison. A null culture defers to StringUtil.EqualsIgnoreCase.
  /// </summary>
  public static bool EqualsWithCulture(String a, String b, CultureInfo culture)
  {
    if (a == null || b == null)
    {
      return a == b;
    }
    if (a.Length != b.Length)
    {
      return false;
    }
    if (culture == null)
    {
      return StringUtil.EqualsIgnoreCase(a, b);
    }
    return culture.CompareInfo.Compare(a, b, CompareOptions.IgnoreCase) == 0;
  }
  public static String ToLowerInvariant(String value)
  {
    // Null passes through as null instead of throwing.
    if (value != null)
    {
      return invariantCulture.TextInfo.ToLower(value);
    }
    return null;
  }
  public static int ParseInt(String value)
  {
    // Convert.ToInt32 returns 0 for null and throws FormatException for non-numeric text or
    // OverflowException beyond the int range.
    return Convert.ToInt32(value);
  }
  public static String IntToString(int value)
  {
    return value.ToString();
  }
  public static int ParseDataTypeCode(String code)
  {
    // Matching is case-insensitive after invariant upper-casing, and code must not be null. Exact
    // codes are checked first, then any code starting with N maps to 4, so "N", "N0" and "N2" all
    // give 4; anything else gives 0.
    code = code.ToUpper(CultureInfo.InvariantCulture);
    if (code.Equals("DT"))
    {
      return 5;
    }
    if (code.Equals("TM"))
    {
      return 6;
    }
    if (code.Equals("R"))
    {
      return 7;
    }
    if (code.Equals("ID"))
    {
      return 1;
    }
    if (code.Equals("AN"))
    {
      return 3;
    }
    if (code.Equals("A"))
    {
      return 2;
    }
    if (code.Equals("B"))
    {
      return 8;
    }
    if (code.StartsWith("N", StringComparison.Ordinal))
    {
      return 4;
    }
    return 0;
  }
  public static String DataTypeCodeToString(int code)
  {
    // Inverse of ParseDataTypeCode for codes 1 to 8; 0 gives "None", 9 gives "Composite" and any
    // other code an empty string.
    switch (code)
    {
      case 2:
        return "A";
      case 3:
        return "AN";
      case 1:
        return "ID";
      case 4:
        return "N";
      case 7:
        return "R";
      case 5:
        return "DT";
      case 6:
        return "TM";
      case 8:
        return "B";
      case 0:
        return "None";
      case 9:
        return "Composite";
      default:
        return "";
    }
  }
  public static String NormalizeHashAlgorithmName(String name)
  {
    String result = null;
    // Null is treated as empty and yields an empty result instead of an error.
    if (name == null)
    {
      name = "";
    }
    // Lower-cased first, so "SHA-256" and "Sha256" match. Each accepted name or dotted identifier
    // maps to one canonical form, with SHA-1 written "sha1" and the SHA-2 names with a hyphen;
    // anything else throws EngineException 1099.
    name = ToLowerInvariant(name);
    if (name.Equals(""))
    {
      result = "";
    }
    else if (name.Equals("sha1") || name.Equals("sha-1") || name.Equals("1.3.14.3.2.26"))
    {
      result = "sha1";
    }
    else if (name.Equals("md5") || name.Equals("1.2.840.113549.2.5"))
    {
      result = "md5";
    }
    else if (name.Equals("sha-256") || name.Equals("sha256") || name.Equals("2.16.840.1.101.3.4.2.1"))
    {
      result = "sha-256";
    }
    else if (name.Equals("sha-384") || name.Equals("sha384") || name.Equals("2.16.840.1.101.3.4.2.2"))
    {
      result = "sha-384";
    }
    else if (name.Equals("sha-512") || name.Equals("sha512") || name.Equals("2.16.840.1.101.3.4.2.3"))
    {
      result = "sha-512";
    }
    else if (name.Equals("sha-224") || name.Equals("sha224") || name.Equals("2.16.840.1.101.3.4.2.4"))
    {
      result = "sha-224";
    }
    else
    {
      throw new EngineException(1099, "Unsupported hash algorithm.");
    }
    return result;
  }
  /// <summary>
  /// Splits on every separator: consecutive separators give empty pieces, a leading one gives an
  /// empty first piece and a trailing one adds nothing, so "a||b|" gives "a", "", "b". Empty input
  /// gives an empty array, and null throws.
  /// </summary>
  public static String[] SplitOn(String value, char separator)
  {
    String[] empty = new String[0];
    int length = value.Length;
    if (length <= 0)
    {
      return empty;
    }
    ArrayList parts = new ArrayList();
    int start = 0;
    for (int i = 0; i < length; i++)
    {
      if (value[i] == separator)
      {
        // StringUtil.Substring takes a start and an end index here, as the final call with length
        // shows.
        parts.Add(StringUtil.Substring(value, start, i));
        start = i + 1;
      }
    }
    // Text after the last separator is added only when it is non-empty.
    if (start < length)
    {
      parts.Add(StringUtil.Substring(value, start, length));
    }
    return (String[])parts.ToArray(typeof(String));
  }
  public static String AppendTwoDigitNumber(String prefix, int number)
  {
    String digits = IntToString(number);
    // Only a one-character result is padded: 7 gives "07", while 123 and -5 are left as they are.
    if (digits.Length == 1)
    {
      digits = "0" + digits;
    }
    return prefix + digits;
  }
  public static bool IsAsciiDigit(char c)
  {
    return c >= '0' && c <= '9';
  }
  public static bool IsAllDigits(String value)
  {
    // An empty string passes, since no character fails the check; only '0' to '9' count, unlike
    // IsDigitChar, which accepts any Unicode decimal digit.
    for (int i = 0; i < value.Length; i++)
    {
      if (!IsAsciiDigit(value[i]))
      {
        return false;
      }
    }
    return true;
  }
  public static bool IsWhitespaceChar(char c)
  {
    return char.IsWhiteSpace(c);
  }
  /// <summary>
  /// names maps each base name to its next counter. With alwaysNumber, successive calls for "seg"
  /// return "seg1", "seg2" and so on. Without it, the first call returns "seg" unchanged and stores
  /// 2, so later calls return "seg_2", "seg_3"; "_1" appears only if an alwaysNumber call stored 1
  /// earlier.
  /// </summary>
  public static String GenerateUniqueName(Hashtable names, String name, bool alwaysNumber)
  {
    int count = 0;
    String result = name;
    object stored = HashtableHelper.Get(names, name);
    if (stored != null)
    {
      count = (int)stored;
    }
    if (alwaysNumber)
    {
      count++;
      result = name + count;
    }
    else
    {
      if (count != 0)
      {
        result = name + "_" + count;
      }
      else
      {
        count = 1;
      }
      count++;
    }
    HashtableHelper.Put(names, name, count);
    return result;
  }
  public static String ReadSourceText(String path)
  {
    return new FilePath(path).ReadText();
  }
  public static String PadNumber(int value, char pad, int width)
  {
    return PadLeftWithChar(value.ToString(), pad, width);
  }
  /// <summary>
  /// Never truncates: a value already at or over width is returned as is; otherwise pad is repeated
  /// on the left, so PadNumber(5, '0', 3) gives "005".
  /// </summary>
  public static String PadLeftWithChar(String value, char pad, int width)
  {
    int length = value.Length;
    if (length >= width)
    {
      return value;
    }
    String padding = "";
    for (int i = 0; i < width - length; i++)
    {
      padding += pad.ToString();
    }
    return padding + value;
  }
  public static String AppendTwoDigits(String prefix, int number)
  {
    return prefix + PadNumber(number, '0', 2);
  }
  public static String ToThreeDigits(int number)
  {
    return PadNumber(number, '0', 3);
  }
  public static String ToIdentifier(String value)
  {
    return ToIdentifierWith(value, '_');
  }
  /// <summary>
  /// The first character is always kept, and if it is neither a letter nor '_', prefix is put
  /// before it. Later characters other than letters, digits, '-', '_' and '.' become '_', so "9 a"
  /// gives "_9_a". Null or empty input gives an empty string.
  /// </summary>
  public static String ToIdentifierWith(String value, char prefix)
  {
    if (IsNullOrEmpty(value))
    {
      return "";
    }
    StringBuilder sb = new StringBuilder();
    char c = value[0];
    if (c != '_' && !IsLetterChar(c))
    {
      sb.Append(prefix);
    }
    sb.Append(c);
    int length = value.Length;
    for (int i = 1; i < length; i++)
    {
      c = value[i];
      if (IsLetterChar(c) || IsDigitChar(c) || c == '-' || c == '_' || c == '.')
      {
        sb.Append(c);
      }
      else
      {
        sb.Append('_');
      }
    }
    return sb.ToString();
  }
  public static bool IsValidDate(String value, String format)
  {
    try
    {
      // A null provider means the current culture's format rules; any exception, including one
      // from null arguments, is reported as false.
      DateTime.ParseExact(value, format, null);
      return true;
    }
    catch (Exception)
    {
      return false;
    }
  }
  /// <summary>
  /// The factories below only build exceptions, and callers throw them. Several share a code: 1011
  /// for a missing element, component or field value, and 1020 for both composite mismatches.
  /// </summary>
  public static EngineException UnexpectedEndOfFileWithCounts(int charsRead, int segmentsRead)
  {
    return new EngineException(1002, "Unexpected end of file found. Chars read " + charsRead + ", Segments Read: " + segmentsRead);
  }
  public static EngineException UnexpectedEndOfFile()
  {
    return new EngineException(1002, "Unexpected end of file found");
  }
  public static EngineException SchemaNotFoundError(String version, String transactionCode)
  {
    return new EngineException(1005, "Could not find schema for spec version " + version + " and transaction code " + transactionCode);
  }
  public static EngineException UndefinedSegmentError(String tag)
  {
    return new EngineException(1004, "The segment with tag " + tag + " is not defined in the specified schema.");
  }
  public static EngineException ErrorWithMessage(String message)
  {
    return new EngineException(1010, message);
  }
  public static EngineException MissingElementError(String segment, int position)
  {
    return new EngineException(1011, "Segment " + segment + " does not have an element at position " + position);
  }
  public static EngineException CompositeElementError(String segment, int position)
  {
    return new EngineException(1020, "Element at position " + position + " in segment " + segment + " is a composite structure.");
  }
  public static EngineException NotCompositeElementError(String segment, int position)
  {
    return new EngineException(1020, "Element at position " + position + " in segment " + segment + " is not a composite structure.");
  }
  public static EngineException MissingComponentError(String element, int position)
  {
    return new EngineException(1011, "Element " + element + " does not have a component at position " + position);
  }
  public static EngineException MissingFieldValueError(String segment, String field)
  {
    return new EngineException(1011, "Segment " + segment + " does not have a value for field " + field);
  }
  public static EngineException CreateValidationError(String message)
  {
    return new EngineException(1044, message);
  }
  public static bool IsValidDocument(String path)
  {
    return new FilePath(path).Exists();
  }
  public static bool IsLetterChar(char c)
  {
    return char.IsLetter(c);
  }
  public static bool IsDigitChar(char c)
  {
    return char.IsDigit(c);
  }
  internal static void SkipWhitespace(TextBuffer buffer)
  {
    // Repeats passes over the four whitespace characters until a whole pass leaves the position
    // unchanged, so they are skipped in any order or mix; starting at -1 guarantees at least one
    // pass.
    int position = -1;
    while (position != buffer.GetPosition())
    {
      position = buffer.GetPosition();
      buffer.SkipChar(' ');
      buffer.SkipChar('\t');
      buffer.SkipChar('\r');
      buffer.SkipChar('\n');
    }
  }
  /// <summary>
  /// Throws directly despite the return type: IOException becomes code 1000 and everything else
  /// 1099, with the original kept as the inner exception.
  /// </summary>
  public static EngineException WrapException(Exception ex)
  {
    if (ex is IOException)
    {
      throw new EngineException(ex, 1000, ex.Message);
    }
    throw new EngineException(ex, 1099, ex.Message);
  }
  /// <summary>
  /// Writes prefix when writePrefix is set, then either copies all of source or, when source is
  /// null, writes data. The method owns source and closes it in every case, along with the output
  /// file.
  /// </summary>
  public static void WriteBytesToFile(byte[] prefix, bool writePrefix, StreamHelper source, byte[] data, String path)
  {
    FileOutputStream output = null;
    try
    {
      output = new FileOutputStream(new FilePath(path));
      if (writePrefix)
      {
        output.Write(prefix);
      }
      if (source != null)
      {
        byte[] buffer = new byte[4096];
        int read = 0;
        // Copies in 4096-byte chunks until Read returns 0 or less.
        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
        {
          output.Write(buffer, 0, read);
        }
      }
      else
      {
        output.Write(data);
      }
    }
    catch (Exception ex)
    {
      // Any failure while opening or writing is rethrown as EngineException 1000 carrying the
      // original message.
      throw new EngineException(1000, EngineException.GetMessage(ex));
    }
    finally
    {
      // Close errors are ignored so they cannot replace an earlier exception, and a failure
      // closing source still lets output be closed.
      try
      {
        if (source != null)
        {
          source.Close();
        }
      }
      catch (IOException)
      {
      }
      try
      {
        if (output != null)
        {
          output.Close();
        }
      }
      catch (IOException)
      {
      }
    }
  }
  /// <summary>
  /// Writes headers and a line break when headers are given, then a Content-Length line with the
  /// byte count of content, the header terminator and finally the body; the Content-Length line is
  /// written even for empty content, and content must not be null.
  /// </summary>
  public static void WriteHttpContent(String headers, byte[] content, String path)
  {
    StreamHelper output = null;
    try
    {
      output = new FileOutputStream(path);
      if (!StringUtil.IsNullOrEmpty(headers))
      {
        output.Write(StringUtil.GetBytes(headers));
        output.Write(ReferenceBase.NewLine);
      }
      output.Write(StringUtil.GetBytes("Content-Length: " + content.Length));
      output.Write(ReferenceBase.HeaderEnd);
      if (content.Length != 0)
      {
        output.Write(content);
      }
    }
    catch (FileNotFoundException ex)
    {
      throw new EngineException(ex);
    }
    catch (IOException ex)
    {
      throw new EngineException(ex);
    }
    finally
    {
      if (output != null)
      {
        try
        {
          output.Close();
        }
        catch (IOException)
        {
        }
      }
    }
  }
  public static void TruncateBuilder(StringBuilder sb, int length)
  {
    // Shortening drops trailing characters, a longer length pads with '\0' characters, and a
    // negative length throws ArgumentOutOfRangeException.
    sb.Length = length;
  }
}
}
