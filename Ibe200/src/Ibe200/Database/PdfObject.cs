/*
 * Models one PDF object (boolean, number, string, name, array, dictionary, stream, null or
 * indirect reference) as a single class whose objectType field decides which fields are in use;
 * each typed accessor calls CheckType first and throws error 3001 on a mismatch. ReadObject parses
 * objects from a FileTextReader with a recursive character-by-character state machine, and
 * WriteObject serializes them back to PDF syntax, wrapping indirect objects in obj/endobj. Streams
 * parsed from a file keep only the reader and byte offsets until their data is read or replaced
 * through SetRawData or SetFlateData. DecodeStreamData inflates FlateDecode data and undoes
 * predictor 12. A Stream can be switched into a private content mode with BeginContent, filled
 * with chained drawing operators, and must be closed with EndContent, which compresses the
 * collected text into the stream data.
 */
using System;
using System.Collections;
using System.IO;
namespace Ibe200.Database
{
	/// <summary>
	/// Dictionary keys are Name PdfObjects and this class overrides neither Equals nor GetHashCode,
	/// so the Hashtable compares keys by reference and every lookup by string below has to scan all
	/// keys.
	/// </summary>
	class PdfObject
	{
	   /// <summary>
	   /// Type codes returned by GetObjectType; Undefined is only seen while ReadObject has not yet
	   /// met the first significant character of an object.
	   /// </summary>
	   public const int Undefined = 0;
	   public const int Boolean = 1;
	   public const int Numeric = 2;
	   public const int String = 3;
	   public const int Name = 4;
	   public const int Array = 5;
	   public const int Dictionary = 6;
	   public const int Stream = 7;
	   public const int Null = 8;
	   public const int Reference = 9;
	   /// <summary>
	   /// Private mode entered by BeginContent; while it is set, CheckType rejects every Stream
	   /// accessor and only the content operators work.
	   /// </summary>
	   private const int ContentStream = 100;
	   /// <summary>
	   /// Terminal state of the ReadObject loop; any other state left when input runs out means the
	   /// object was incomplete.
	   /// </summary>
	   private const int Done = 65535;
	   private int objectType;
	   /// <summary>
	   /// Zero for direct objects; a positive value marks the object indirect (see IsIndirect) and
	   /// makes WriteObject emit the obj/endobj wrapper.
	   /// </summary>
	   private int objectNumber;
	   private int generationNumber;
	   private bool booleanValue;
	   private double numericValue;
	   /// <summary>
	   /// Target of a Reference object, written back as "number generation R".
	   /// </summary>
	   private int refObjectNumber;
	   private int refGeneration;
	   /// <summary>
	   /// Dictionary storage, created lazily by SetEntry or by ReadObject; maps Name key objects to
	   /// value objects.
	   /// </summary>
	   private System.Collections.Hashtable entries;
	   /// <summary>
	   /// Dictionary of a Stream object; kept direct (object number 0) so that WriteObject writes
	   /// it inline before the stream keyword.
	   /// </summary>
	   private PdfObject streamDictionary;
	   /// <summary>
	   /// Set only for streams parsed from a file; their bytes are re-read from it between
	   /// streamStart and streamEnd, which moves the reader's position that the parser also uses.
	   /// </summary>
	   private FileTextReader reader;
	   /// <summary>
	   /// In-memory stream bytes; when non-null they take precedence over the file range.
	   /// </summary>
	   private byte[] streamData;
	   private string nameValue;
	   private Core.ObjectList items;
	   /// <summary>
	   /// Raw bytes of a String object, possibly starting with the FE FF byte-order mark that marks
	   /// UTF-16BE text.
	   /// </summary>
	   private ByteBuffer stringBuffer;
	   private bool hexString;
	   /// <summary>
	   /// Collects operator text while in content mode; every constructor call creates one, so
	   /// GetContentBytes never sees null.
	   /// </summary>
	   private ByteBuffer contentBuffer;
	   /// <summary>
	   /// -1 means no file range; ReadObject sets start to the first byte after the stream line and
	   /// end to the start of the endstream line.
	   /// </summary>
	   private long streamStart = -1;
	   private long streamEnd = -1;
	   /// <summary>
	   /// Used by ReadObject and DeepCopy, which start from Undefined and fill in the type
	   /// themselves.
	   /// </summary>
	   private PdfObject() : this(0)
	   {
	   }
	   public PdfObject(int type)
	   {
		  objectType = type;
		  contentBuffer = new ByteBuffer();
		  contentBuffer.SetEncoding("UTF-8");
	   }
	   public int GetObjectType()
	   {
		  return objectType;
	   }
	   public int GetObjectNumber()
	   {
		  return objectNumber;
	   }
	   public int GetGenerationNumber()
	   {
		  return generationNumber;
	   }
	   /// <summary>
	   /// Direct objects, including values nested inside an indirect one, keep number 0.
	   /// </summary>
	   public bool IsIndirect()
	   {
		  return objectNumber > 0;
	   }
	   public string GetTextValue()
	   {
		  CheckType(Name);
		  return nameValue;
	   }
	   public void SetTextValue(string value)
	   {
		  CheckType(Name);
		  nameValue = value;
	   }
	   /// <summary>
	   /// Matches by name text rather than key identity, because keys are separate Name objects; a
	   /// null or empty key and an empty dictionary both give false.
	   /// </summary>
	   public bool HasEntry(string key)
	   {
		  CheckType(Dictionary);
		  if (StringUtil.IsNullOrEmpty(key) || entries == null || HashtableHelper.Count(entries) <= 0)
		  {
			 return false;
		  }
		  IEnumerator keys = HashtableHelper.GetKeys(entries);
		  while (keys.MoveNext())
		  {
			 string name = ((PdfObject) keys.Current).GetTextValue();
			 if (key.Equals(name))
			 {
				return true;
			 }
		  }
		  return false;
	   }
	   /// <summary>
	   /// Returns the value of the first key whose name matches in hashtable enumeration order; a
	   /// name repeated in parsed input leaves two entries, and which one is returned depends on
	   /// that order.
	   /// </summary>
	   public PdfObject GetEntry(string key)
	   {
		  CheckType(Dictionary);
		  if (StringUtil.IsNullOrEmpty(key) || entries == null || HashtableHelper.Count(entries) <= 0)
		  {
			 return null;
		  }
		  IEnumerator keys = HashtableHelper.GetKeys(entries);
		  while (keys.MoveNext())
		  {
			 string name = ((PdfObject) keys.Current).GetTextValue();
			 if (key.Equals(name))
			 {
				return (PdfObject) HashtableHelper.Get(entries, keys.Current);
			 }
		  }
		  return null;
	   }
	   /// <summary>
	   /// Returns the stored key object itself, so SetEntry and RemoveEntry can address the
	   /// hashtable entry by the reference it was stored under.
	   /// </summary>
	   public PdfObject FindKeyObject(string key)
	   {
		  CheckType(Dictionary);
		  if (StringUtil.IsNullOrEmpty(key) || entries == null || HashtableHelper.Count(entries) <= 0)
		  {
			 return null;
		  }
		  IEnumerator keys = HashtableHelper.GetKeys(entries);
		  while (keys.MoveNext())
		  {
			 string name = ((PdfObject) keys.Current).GetTextValue();
			 if (key.Equals(name))
			 {
				return (PdfObject) keys.Current;
			 }
		  }
		  return null;
	   }
	   /// <summary>
	   /// Names come out in hashtable enumeration order, not insertion or file order; an empty list
	   /// is returned when there are no entries.
	   /// </summary>
	   public Core.ObjectList GetKeyNames()
	   {
		  CheckType(Dictionary);
		  Core.ObjectList names = new Core.ObjectList();
		  if (entries == null || HashtableHelper.Count(entries) <= 0)
		  {
			 return names;
		  }
		  IEnumerator keys = HashtableHelper.GetKeys(entries);
		  while (keys.MoveNext())
		  {
			 names.Add(((PdfObject) keys.Current).GetTextValue());
		  }
		  return names;
	   }
	   /// <summary>
	   /// Reusing the existing key object replaces the value in place; a new Name for a key already
	   /// present would add a second entry, because keys compare by reference. A null value or
	   /// empty key throws 3001.
	   /// </summary>
	   public void SetEntry(string key, PdfObject value)
	   {
		  CheckType(Dictionary);
		  if (StringUtil.IsNullOrEmpty(key) || value == null)
		  {
			 throw new EngineException(3001, "Name or value of dictionary entity must not be empty.");
		  }
		  if (entries == null)
		  {
			 entries = new Hashtable();
		  }
		  PdfObject keyObject = FindKeyObject(key);
		  if (keyObject == null)
		  {
			 keyObject = CreateName(key);
		  }
		  HashtableHelper.Put(entries, keyObject, value);
	   }
	   /// <summary>
	   /// Removing an absent key, or removing from a dictionary with no entries, does nothing.
	   /// </summary>
	   public void RemoveEntry(string key)
	   {
		  CheckType(Dictionary);
		  if (StringUtil.IsNullOrEmpty(key))
		  {
			 throw new EngineException(3001, "Name or value of dictionary entity must not be empty.");
		  }
		  if (entries != null)
		  {
			 PdfObject keyObject = FindKeyObject(key);
			 if (keyObject != null)
			 {
				entries.Remove(keyObject);
			 }
		  }
	   }
	   /// <summary>
	   /// Only shortens: an in-memory array is cut to length bytes, a file range has its end pulled
	   /// in, e.g. start 200, end 500 and length 100 give end 300. A length at or above the current
	   /// size changes nothing, and the Length entry is left as it was.
	   /// </summary>
	   public void TruncateData(long length)
	   {
		  CheckType(Stream);
		  if (streamData != null)
		  {
			 if (length < streamData.Length)
			 {
				streamData = StringUtil.SubArray(streamData, 0, (int) length);
			 }
		  }
		  else if (streamStart >= 0 && streamEnd >= 0)
		  {
			 if (length < streamEnd - streamStart)
			 {
				streamEnd = streamStart + length;
			 }
		  }
	   }
	   public bool HasStreamEntry(string key)
	   {
		  CheckType(Stream);
		  return streamDictionary != null && streamDictionary.HasEntry(key);
	   }
	   public PdfObject GetStreamEntry(string key)
	   {
		  CheckType(Stream);
		  if (streamDictionary == null)
		  {
			 return null;
		  }
		  return streamDictionary.GetEntry(key);
	   }
	   public void RemoveStreamEntry(string key)
	   {
		  CheckType(Stream);
		  if (streamDictionary != null)
		  {
			 streamDictionary.RemoveEntry(key);
		  }
	   }
	   /// <summary>
	   /// Creates the stream dictionary on first use, so streams built in memory need no explicit
	   /// dictionary.
	   /// </summary>
	   public void SetStreamEntry(string key, PdfObject value)
	   {
		  CheckType(Stream);
		  if (streamDictionary == null)
		  {
			 streamDictionary = new PdfObject(Dictionary);
		  }
		  streamDictionary.SetEntry(key, value);
	   }
	   /// <summary>
	   /// Returns the in-memory array as it is; otherwise reads the file range, capped by the
	   /// resolved Length entry. Example: start 1000, end 1530 and Length 512 read 512 bytes,
	   /// dropping the line break before endstream that the range includes. With neither data nor
	   /// range an empty array is returned.
	   /// </summary>
	   public byte[] ReadRawStreamData(PdfDocument document, IMessageSink sink)
	   {
		  CheckType(Stream);
		  if (streamData != null)
		  {
			 return streamData;
		  }
		  Core.MemoryOutputStream output = new Core.MemoryOutputStream();
		  if (streamStart >= 0 && streamEnd >= 0 && reader != null)
		  {
			 try
			 {
				reader.Seek(streamStart);
				long remaining = streamEnd - streamStart;
				// Without a document the Length must already be a direct number, because an
				// unresolved reference fails the type check in GetLong.
				PdfObject lengthObject = GetStreamEntry("Length");
				if (document != null)
				{
				   lengthObject = document.ResolveReference(lengthObject, sink);
				}
				long declaredLength = lengthObject.GetLong();
				if (declaredLength < remaining)
				{
				   remaining = declaredLength;
				}
				// Reads in chunks of up to 1 MiB and stops early if the reader returns no bytes.
				byte[] buffer = new byte[1024 * 1024];
				int count = 0;
				while (remaining > 0 && (count = reader.ReadBytes(buffer, 0, buffer.Length < remaining ? buffer.Length : (int) remaining)) > 0)
				{
				   output.Write(buffer, 0, count);
				   remaining -= count;
				}
			 }
			 catch (IOException ex)
			 {
				throw new EngineException(ex, 3001, "Get stream data error.");
			 }
		  }
		  return output.ToArray();
	   }
	   /// <summary>
	   /// Only a single FlateDecode name is accepted as filter; any other filter value throws 3001.
	   /// After inflating, a numeric Predictor in DecodeParms sends the bytes through
	   /// ApplyPredictor, with Columns defaulting to 1; without a numeric Predictor the inflated
	   /// bytes are returned unchanged. Empty raw data skips all filter handling.
	   /// </summary>
	   public byte[] DecodeStreamData(PdfDocument document, IMessageSink sink)
	   {
		  CheckType(Stream);
		  Core.MemoryOutputStream output = new Core.MemoryOutputStream();
		  Core.StreamHelper input = new Core.MemoryReadStream(ReadRawStreamData(document, sink));
		  try
		  {
			 if (input.Available() > 0)
			 {
				PdfObject filter = GetStreamEntry("Filter");
				if (document != null)
				{
				   filter = document.ResolveReference(filter, sink);
				}
				if (filter != null)
				{
				   if (filter.GetObjectType() != Name || !"FlateDecode".Equals(filter.nameValue))
				   {
					  throw new EngineException(3001, "Do not support array filter for stream object.");
				   }
				   // Wraps the raw input so the read loop below pulls inflated bytes instead of
				   // compressed ones.
				   input = new InflateStream(input);
				}
				int count = 0;
				byte[] buffer = new byte[1024 * 1024];
				while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
				{
				   output.Write(buffer, 0, count);
				}
				PdfObject decodeParms = GetStreamEntry("DecodeParms");
				if (document != null)
				{
				   decodeParms = document.ResolveReference(decodeParms, sink);
				}
				if (decodeParms != null)
				{
				   PdfObject predictor = decodeParms.GetEntry("Predictor");
				   if (document != null)
				   {
					  predictor = document.ResolveReference(predictor, sink);
				   }
				   if (predictor != null && predictor.GetObjectType() == Numeric)
				   {
					  PdfObject columns = decodeParms.GetEntry("Columns");
					  if (document != null)
					  {
						 columns = document.ResolveReference(columns, sink);
					  }
					  return ApplyPredictor(predictor.GetInt(), columns == null ? 1 : columns.GetInt(), output.ToArray());
				   }
				   return output.ToArray();
				}
				return output.ToArray();
			 }
		  }
		  catch (IOException ex)
		  {
			 throw new EngineException(ex, 3001, "Get stream data error.");
		  }
		  return output.ToArray();
	   }
	   /// <summary>
	   /// Compresses data with zlib, sets Filter to FlateDecode and stores the result through
	   /// SetRawData, which also sets Length to the compressed size. Null or empty data is stored
	   /// raw as zero bytes and leaves any existing Filter entry untouched.
	   /// </summary>
	   public void SetFlateData(byte[] data)
	   {
		  CheckType(Stream);
		  if (data == null || data.Length == 0)
		  {
			 SetRawData(data);
			 return;
		  }
		  Core.MemoryOutputStream output = new Core.MemoryOutputStream();
		  Core.StreamHelper deflater = new ZlibOutputStream(output);
		  try
		  {
			 deflater.Write(data);
			 // Closing before ToArray flushes the deflater, so output holds the complete
			 // compressed stream.
			 deflater.Close();
			 SetStreamEntry("Filter", CreateName("FlateDecode"));
			 SetRawData(output.ToArray());
		  }
		  catch (IOException ex)
		  {
			 throw new EngineException(ex, 3001, "Get stream data error.");
		  }
	   }
	   /// <summary>
	   /// Stores a copy, drops the file range and reader so later reads and writes use this array,
	   /// and sets Length to its byte count; null becomes an empty array.
	   /// </summary>
	   public void SetRawData(byte[] data)
	   {
		  CheckType(Stream);
		  if (data == null)
		  {
			 data = new byte[0];
		  }
		  streamData = StringUtil.CopyBytes(data);
		  streamStart = streamEnd = -1;
		  reader = null;
		  SetStreamEntry("Length", CreateInteger(data.Length));
	   }
	   public double GetDouble()
	   {
		  CheckType(Numeric);
		  return numericValue;
	   }
	   /// <summary>
	   /// Both conversions truncate toward zero, so 3.9 gives 3 and -3.9 gives -3.
	   /// </summary>
	   public long GetLong()
	   {
		  return ((long) GetDouble());
	   }
	   public int GetInt()
	   {
		  return ((int) GetDouble());
	   }
	   public void SetInt(int value)
	   {
		  CheckType(Numeric);
		  numericValue = value;
	   }
	   public void SetDouble(double value)
	   {
		  CheckType(Numeric);
		  numericValue = value;
	   }
	   public int GetRefObjectNumber()
	   {
		  CheckType(Reference);
		  return refObjectNumber;
	   }
	   public int GetRefGeneration()
	   {
		  CheckType(Reference);
		  return refGeneration;
	   }
	   public void SetRefObjectNumber(int number)
	   {
		  CheckType(Reference);
		  refObjectNumber = number;
	   }
	   public void SetRefGeneration(int generation)
	   {
		  CheckType(Reference);
		  refGeneration = generation;
	   }
	   public int GetItemCount()
	   {
		  CheckType(Array);
		  if (items == null)
		  {
			 return 0;
		  }
		  return items.Size();
	   }
	   public PdfObject GetItem(int index)
	   {
		  CheckType(Array);
		  if (index > GetItemCount())
		  {
			 throw new EngineException(3001, "Out of index.");
		  }
		  return (PdfObject) items.Get(index);
	   }
	   public void AddItem(PdfObject item)
	   {
		  CheckType(Array);
		  if (items == null)
		  {
			 items = new Core.ObjectList();
		  }
		  items.Add(item);
	   }
	   public void InsertItem(PdfObject item, int index)
	   {
		  CheckType(Array);
		  if (items == null)
		  {
			 items = new Core.ObjectList();
		  }
		  items.Insert(item, index);
	   }
	   /// <summary>
	   /// A null item removes the entry at index instead of storing null.
	   /// </summary>
	   public void SetItem(int index, PdfObject item)
	   {
		  CheckType(Array);
		  if (items == null)
		  {
			 items = new Core.ObjectList();
		  }
		  if (item == null)
		  {
			 items.RemoveAt(index);
			 return;
		  }
		  items.Set(item, index);
	   }
	   /// <summary>
	   /// Drops the list itself, so ToString then reports null while WriteObject still writes [].
	   /// </summary>
	   public void ClearItems()
	   {
		  CheckType(Array);
		  if (items != null)
		  {
			 items.Clear();
			 items = null;
		  }
	   }
	   public bool IsHexString()
	   {
		  CheckType(String);
		  return hexString;
	   }
	   /// <summary>
	   /// Strings starting with FE FF are decoded as UTF-16BE after skipping those two bytes, so a
	   /// bare mark yields an empty string; other bytes go through StringUtil.BytesToText. A String
	   /// with no buffer returns null.
	   /// </summary>
	   public string DecodeText()
	   {
		  CheckType(String);
		  if (HasUnicodeBom())
		  {
			 byte[] bytes = stringBuffer.ToArray();
			 if (bytes.Length <= 2)
			 {
				return "";
			 }
			 return StringUtil.GetString(bytes, 2, bytes.Length - 2, "UTF-16BE");
		  }
		  if (stringBuffer == null)
		  {
			 return null;
		  }
		  return StringUtil.BytesToText(stringBuffer.ToArray());
	   }
	   /// <summary>
	   /// Empty text clears any existing buffer and leaves it null if none existed. Unicode text
	   /// gets FE FF followed by UTF-16BE, so "Ab" becomes FE FF 00 41 00 62; otherwise ISO-8859-1
	   /// is used. The hexString flag is kept, so a string parsed in hex form is written back in
	   /// hex form.
	   /// </summary>
	   public void SetText(string text, bool unicode)
	   {
		  CheckType(String);
		  if (StringUtil.IsNullOrEmpty(text))
		  {
			 if (stringBuffer != null)
			 {
				stringBuffer.Clear();
			 }
		  }
		  else
		  {
			 if (stringBuffer == null)
			 {
				stringBuffer = new ByteBuffer();
				stringBuffer.SetEncoding("ISO-8859-1");
			 }
			 else
			 {
				stringBuffer.Clear();
			 }
			 if (unicode)
			 {
				stringBuffer.AppendBytes(new byte[]
				   {
					  0xfe, 0xff
				   });
			 }
			 stringBuffer.AppendBytes(StringUtil.GetBytes(text, unicode ? "UTF-16BE" : "ISO-8859-1"));
		  }
	   }
	   public byte[] GetStringBytes()
	   {
		  CheckType(String);
		  if (stringBuffer == null)
		  {
			 return null;
		  }
		  return stringBuffer.ToArray();
	   }
	   /// <summary>
	   /// True only when at least two bytes exist and they are FE FF; masking with 0xff compares
	   /// them as values 0 to 255.
	   /// </summary>
	   public bool HasUnicodeBom()
	   {
		  CheckType(String);
		  if (stringBuffer == null || stringBuffer.GetLength() < 2)
		  {
			 return false;
		  }
		  int first = stringBuffer.GetByte(0) & 0xff;
		  int second = stringBuffer.GetByte(1) & 0xff;
		  return first == 0xfe && second == 0xff;
	   }
	   public void SetBooleanValue(bool value)
	   {
		  CheckType(Boolean);
		  booleanValue = value;
	   }
	   /// <summary>
	   /// SetRawData runs before the mode switch because it needs the Stream type; it empties the
	   /// data and file range and sets Length to 0. Until EndContent the object reports type 100
	   /// and every Stream-only method throws.
	   /// </summary>
	   public PdfObject BeginContent()
	   {
		  CheckType(Stream);
		  SetRawData(null);
		  contentBuffer = new ByteBuffer();
		  contentBuffer.SetEncoding("UTF-8");
		  objectType = ContentStream;
		  return this;
	   }
	   /// <summary>
	   /// Switching back to Stream first is needed because SetFlateData checks for Stream; the
	   /// collected operators are then compressed into the stream data. The content buffer is kept,
	   /// so GetContentBytes still returns the uncompressed text afterwards.
	   /// </summary>
	   public PdfObject EndContent()
	   {
		  CheckType(ContentStream);
		  objectType = Stream;
		  SetFlateData(contentBuffer.ToArray());
		  return this;
	   }
	   /// <summary>
	   /// No type check: works in any mode and returns whatever operators were last collected.
	   /// </summary>
	   public byte[] GetContentBytes()
	   {
		  return contentBuffer.ToArray();
	   }
	   /// <summary>
	   /// Appends raw bytes with no separator; spacing and line ends must come with the bytes.
	   /// </summary>
	   public PdfObject AppendBytes(byte[] bytes)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendBytes(bytes);
		  return this;
	   }
	   /// <summary>
	   /// This and the operator methods below append a PDF content operator with its operands and a
	   /// CRLF, then return this for chaining.
	   /// </summary>
	   public PdfObject SaveGraphicsState()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("q\r\n");
		  return this;
	   }
	   public PdfObject RestoreGraphicsState()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("Q\r\n");
		  return this;
	   }
	   public PdfObject BeginText()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("BT\r\n");
		  return this;
	   }
	   public PdfObject EndText()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("ET\r\n");
		  return this;
	   }
	   public PdfObject ShowText(string text)
	   {
		  return ShowEncodedText(text, null);
	   }
	   /// <summary>
	   /// The text is encoded with a charset picked from the upper-cased encoding name and written
	   /// as a hex string followed by Tj; empty text appends nothing. A missing encoding becomes
	   /// IDENTITY-H, which matches none of the tests and so uses ISO-8859-1: "A" then gives
	   /// &lt;41&gt;Tj.
	   /// </summary>
	   public PdfObject ShowEncodedText(string text, string encoding)
	   {
		  CheckType(ContentStream);
		  if (!StringUtil.IsNullOrEmpty(text))
		  {
			 encoding = StringUtil.IsNullOrEmpty(encoding) ? "IDENTITY-H" : encoding.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			 string charset = "ISO-8859-1";
			 if (encoding.IndexOf("UTF16", System.StringComparison.Ordinal) >= 0)
			 {
				charset = "UTF-16BE";
			 }
			 else if (encoding.IndexOf("UTF8", System.StringComparison.Ordinal) >= 0 || encoding.IndexOf("UTF-8", System.StringComparison.Ordinal) >= 0)
			 {
				charset = "UTF-8";
			 }
			 else if (encoding.IndexOf("UCS2", System.StringComparison.Ordinal) >= 0)
			 {
				charset = "utf-16";
			 }
			 else if (encoding.StartsWith("GBK", System.StringComparison.Ordinal))
			 {
				charset = "GBK";
			 }
			 else if (encoding.StartsWith("GB", System.StringComparison.Ordinal))
			 {
				charset = "GB2312";
			 }
			 contentBuffer.AppendText("<").AppendText(StringUtil.ToHex(StringUtil.GetBytes(text, charset))).AppendText(">");
			 contentBuffer.AppendText("Tj\r\n");
		  }
		  return this;
	   }
	   public PdfObject SetTextLeading(int leading)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.IntToString(leading)).AppendText(" TL\r\n");
		  return this;
	   }
	   public PdfObject NextLine()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("T*\r\n");
		  return this;
	   }
	   public PdfObject SetCharacterSpacing(double spacing)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.DoubleToString(spacing)).AppendText(" Tc\r\n");
		  return this;
	   }
	   /// <summary>
	   /// Operands a to f are written in that order before cm; SetTextMatrix below writes the same
	   /// six operands before Tm.
	   /// </summary>
	   public PdfObject ConcatMatrix(double a, double b, double c, double d, double e, double f)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.DoubleToString(a)).AppendText(" ").AppendText(PdfConvert.DoubleToString(b)).AppendText(" ").AppendText(PdfConvert.DoubleToString(c)).AppendText(" ").AppendText(PdfConvert.DoubleToString(d)).AppendText(" ").AppendText(PdfConvert.DoubleToString(e)).AppendText(" ").AppendText(PdfConvert.DoubleToString(f)).AppendText(" ").AppendText("cm\r\n");
		  return this;
	   }
	   public PdfObject SetTextMatrix(double a, double b, double c, double d, double e, double f)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.DoubleToString(a)).AppendText(" ").AppendText(PdfConvert.DoubleToString(b)).AppendText(" ").AppendText(PdfConvert.DoubleToString(c)).AppendText(" ").AppendText(PdfConvert.DoubleToString(d)).AppendText(" ").AppendText(PdfConvert.DoubleToString(e)).AppendText(" ").AppendText(PdfConvert.DoubleToString(f)).AppendText(" ").AppendText("Tm\r\n");
		  return this;
	   }
	   public PdfObject MoveTextPosition(double x, double y)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.DoubleToString(x)).AppendText(" ").AppendText(PdfConvert.DoubleToString(y)).AppendText(" ").AppendText("Td\r\n");
		  return this;
	   }
	   /// <summary>
	   /// Components are written unscaled as integers: (1, 0, 0) appends "1 0 0 rg".
	   /// </summary>
	   public PdfObject SetFillColorRgb(int red, int green, int blue)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.IntToString(red)).AppendText(" ").AppendText(PdfConvert.IntToString(green)).AppendText(" ").AppendText(PdfConvert.IntToString(blue)).AppendText(" ").AppendText("rg\r\n");
		  return this;
	   }
	   public PdfObject AppendRectangle(double x, double y, double width, double height)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.DoubleToString(x)).AppendText(" ").AppendText(PdfConvert.DoubleToString(y)).AppendText(" ").AppendText(PdfConvert.DoubleToString(width)).AppendText(" ").AppendText(PdfConvert.DoubleToString(height)).AppendText(" ").AppendText("re\r\n");
		  return this;
	   }
	   public PdfObject FillPath()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("f\r\n");
		  return this;
	   }
	   public PdfObject FillAndStrokePath()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("B\r\n");
		  return this;
	   }
	   public PdfObject StrokePath()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("S\r\n");
		  return this;
	   }
	   public PdfObject SetTextRenderMode(int mode)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.IntToString(mode)).AppendText(" Tr\r\n");
		  return this;
	   }
	   public PdfObject MoveTo(double x, double y)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.DoubleToString(x)).AppendText(" ").AppendText(PdfConvert.DoubleToString(y)).AppendText(" m\r\n");
		  return this;
	   }
	   public PdfObject LineTo(double x, double y)
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText(PdfConvert.DoubleToString(x)).AppendText(" ").AppendText(PdfConvert.DoubleToString(y)).AppendText(" l\r\n");
		  return this;
	   }
	   public PdfObject ClosePath()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("h\r\n");
		  return this;
	   }
	   public PdfObject EndPath()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("n\r\n");
		  return this;
	   }
	   public PdfObject ClipPath()
	   {
		  CheckType(ContentStream);
		  contentBuffer.AppendText("W\r\n");
		  return this;
	   }
	   /// <summary>
	   /// A positive number makes the object indirect; number 0 turns it back into a direct object.
	   /// </summary>
	   public void SetObjectIdentity(int number, int generation)
	   {
		  objectNumber = number;
		  generationNumber = generation;
	   }
	   /// <summary>
	   /// Deep-copies the string buffer, stream data, stream dictionary, dictionary keys and
	   /// values, and array items. The file reader is shared rather than copied, so file-backed
	   /// copies read through the same reader and its position. Content text is not copied; the
	   /// copy starts with the empty buffer made by its constructor. Object number and generation
	   /// carry over, so a copied indirect object keeps the same identity.
	   /// </summary>
	   public PdfObject DeepCopy()
	   {
		  PdfObject copy = new PdfObject();
		  copy.objectType = objectType;
		  copy.objectNumber = objectNumber;
		  copy.generationNumber = generationNumber;
		  copy.booleanValue = booleanValue;
		  copy.numericValue = numericValue;
		  copy.refObjectNumber = refObjectNumber;
		  copy.refGeneration = refGeneration;
		  copy.nameValue = nameValue;
		  copy.streamStart = streamStart;
		  copy.streamEnd = streamEnd;
		  copy.hexString = hexString;
		  copy.reader = reader;
		  if (streamData != null)
		  {
			 copy.streamData = StringUtil.CopyBytes(streamData);
		  }
		  if (stringBuffer != null)
		  {
			 copy.stringBuffer = new ByteBuffer(stringBuffer.ToArray());
			 copy.stringBuffer.SetEncoding("ISO-8859-1");
		  }
		  if (streamDictionary != null)
		  {
			 copy.streamDictionary = streamDictionary.DeepCopy();
		  }
		  if (entries != null)
		  {
			 copy.entries = new System.Collections.Hashtable();
			 IEnumerator keys = HashtableHelper.GetKeys(entries);
			 while (keys.MoveNext())
			 {
				PdfObject key = (PdfObject) keys.Current;
				HashtableHelper.Put(copy.entries, key.DeepCopy(), ((PdfObject) HashtableHelper.Get(entries, key)).DeepCopy());
			 }
		  }
		  if (items != null)
		  {
			 copy.items = new Core.ObjectList();
			 for (int index = 0; index < items.Size(); ++index)
			 {
				copy.items.Add(((PdfObject) items.Get(index)).DeepCopy());
			 }
		  }
		  return copy;
	   }
	   /// <summary>
	   /// Builds JSON-like debug text; nested objects are rendered through AppendValue.
	   /// </summary>
	   public override string ToString()
	   {
		  Core.TextBuilder text = new Core.TextBuilder();
		  text.Append("{");
		  if (IsIndirect())
		  {
			 text.Append("\"id\": \"").AppendValue(objectNumber).Append(" ").AppendValue(generationNumber).Append(" obj\", ");
		  }
		  text.Append("\"type\": \"").Append(TypeName(objectType)).Append("\"");
		  switch (objectType)
		  {
			 case Boolean:
				text.Append(", \"value\": ").AppendValue(booleanValue);
			   break;
			 case Numeric:
				text.Append(", \"value\": ").AppendValue(numericValue);
			   break;
			 case String:
				text.Append(", \"value\": ");
				if (stringBuffer == null)
				{
				   text.Append("null");
				}
				else
				{
				   text.Append("\"");
				   byte[] bytes = stringBuffer.ToArray();
				   if (HasUnicodeBom())
				   {
					  text.Append(bytes.Length > 2 ? StringUtil.GetString(bytes, 2, bytes.Length - 2, "UTF-16BE") : "");
				   }
				   else if (hexString)
				   {
					  for (int index = 0; index < bytes.Length; ++index)
					  {
						 text.Append("\\u00");
						 text.Append(StringUtil.BytesToString(Base64Encoder.Encode(bytes, index, 1, true)));
					  }
				   }
				   else
				   {
					  text.Append(StringUtil.EscapeBytes(stringBuffer.ToArray()));
				   }
				   text.Append("\"");
				}
			   break;
			 case Name:
				text.Append(", \"value\": \"").Append(nameValue).Append("\"");
			   break;
			 case Array:
				text.Append(", \"value\": ");
				if (items == null)
				{
				   text.Append("null");
				}
				else
				{
				   text.Append("[");
				   for (int index = 0; index < items.Size(); ++index)
				   {
					  text.AppendValue(items.Get(index));
					  if (index < items.Size() - 1)
					  {
						 text.Append(", ");
					  }
				   }
				   text.Append("]");
				}
			   break;
			 case Dictionary:
				text.Append(", \"value\": ");
				if (entries == null)
				{
				   text.Append("null");
				}
				else
				{
				   text.Append("{");
				   IEnumerator keys = HashtableHelper.GetKeys(entries);
				   bool separate = false;
				   while (keys.MoveNext())
				   {
					  if (separate)
					  {
						 text.Append(", ");
					  }
					  else
					  {
						 separate = true;
					  }
					  text.Append("\"");
					  text.Append(((PdfObject) keys.Current).nameValue);
					  text.Append("\"");
					  text.Append(": ");
					  text.AppendValue(HashtableHelper.Get(entries, keys.Current));
				   }
				   text.Append("}");
				}
			   break;
			 case Stream:
				text.Append(", \"dic\": ");
				if (streamDictionary == null)
				{
				   text.Append("null");
				}
				else
				{
				   text.AppendValue(streamDictionary);
				}
				// In-memory stream data is shown as a byte dump; a file-backed stream shows only
				// its byte range.
				if (streamData != null)
				{
				   text.Append(", \"stream\": \"").Append(StringUtil.BytesToString(StringUtil.DumpBytes(8, streamData, true))).Append("\"");
				}
				else
				{
				   if (streamStart >= 0)
				   {
					  text.Append(", \"start\": ").AppendValue(streamStart);
				   }
				   if (streamEnd >= 0)
				   {
					  text.Append(", \"end\": ").AppendValue(streamEnd);
				   }
				}
			   break;
			 case Null:
				text.Append(", \"value\": null");
			   break;
			 case Reference:
				text.Append(", \"value\": \"");
				text.AppendValue(refObjectNumber).Append(" ").AppendValue(refGeneration).Append(" R\"");
			   break;
		  }
		  text.Append("}");
		  return text.GetText();
	   }
	   /// <summary>
	   /// Every typed accessor calls this; the message names both types, e.g. "Object type is NAME
	   /// not DICTIONARY.".
	   /// </summary>
	   private void CheckType(int expected)
	   {
		  if (objectType != expected)
		  {
			 throw new EngineException(3001, "Object type is " + TypeName(objectType) + " not " + TypeName(expected) + ".");
		  }
	   }
	   public static PdfObject CreateName(string name)
	   {
		  PdfObject result = new PdfObject(Name);
		  result.SetTextValue(name);
		  return result;
	   }
	   public static PdfObject CreateInteger(int value)
	   {
		  PdfObject result = new PdfObject(Numeric);
		  result.SetInt(value);
		  return result;
	   }
	   public static PdfObject CreateDouble(double value)
	   {
		  PdfObject result = new PdfObject(Numeric);
		  result.SetDouble(value);
		  return result;
	   }
	   /// <summary>
	   /// Every list element is cast to PdfObject, so any other element type throws on the cast.
	   /// </summary>
	   public static PdfObject CreateArray(Core.ObjectList list)
	   {
		  PdfObject result = new PdfObject(Array);
		  for (int index = 0; index < list.Size(); ++index)
		  {
			 result.AddItem((PdfObject) list.Get(index));
		  }
		  return result;
	   }
	   public static PdfObject CreateReference(int number, int generation)
	   {
		  PdfObject result = new PdfObject(Reference);
		  result.SetRefObjectNumber(number);
		  result.SetRefGeneration(generation);
		  return result;
	   }
	   public static PdfObject CreateBoolean(bool value)
	   {
		  PdfObject result = new PdfObject(Boolean);
		  result.SetBooleanValue(value);
		  return result;
	   }
	   public static PdfObject CreateString(string text, bool unicode)
	   {
		  PdfObject result = new PdfObject(String);
		  result.SetText(text, unicode);
		  return result;
	   }
	   /// <summary>
	   /// Writes obj in PDF syntax, recursing into arrays, dictionaries and stream dictionaries; an
	   /// indirect object gets "number generation obj" before it and "endobj" after it. A nested
	   /// object with a positive number would be wrapped as well, so children must be direct
	   /// objects or References.
	   /// </summary>
	   public static void WriteObject(PdfObject obj, CountingWriter writer, IMessageSink sink)
	   {
		  if (obj == null)
		  {
			 throw new EngineException(3001, "Object is null. Should not happen.");
		  }
		  if (obj.IsIndirect())
		  {
			 writer.WriteInt(obj.objectNumber).WriteSpace().WriteInt(obj.generationNumber).WriteSpace().WriteString("obj").WriteLineBreak();
		  }
		  switch (obj.objectType)
		  {
			 case Boolean:
				writer.WriteString(obj.booleanValue ? "true" : "false");
			   break;
			 case Numeric:
				writer.WriteDouble(obj.numericValue);
			   break;
			 case String:
				if (obj.stringBuffer == null)
				{
				   writer.WriteString("()");
				}
				else
				{
				   byte[] bytes = obj.stringBuffer.ToArray();
				   // Hex strings are written between angle brackets through
				   // PdfConvert.DecodeBytes; literal strings escape the characters that would end
				   // or break the parenthesized form.
				   if (obj.hexString)
				   {
					  writer.WriteString("<").WriteString(PdfConvert.DecodeBytes(bytes)).WriteString(">");
				   }
				   else
				   {
					  writer.WriteString("(");
					  for (int index = 0; index < bytes.Length; ++index)
					  {
						 // Casting the byte to char keeps its code 0 to 255, so control bytes and
						 // delimiters are matched directly; every other byte, including non-ASCII
						 // ones, is written unchanged.
						 switch ((char) bytes[index])
						 {
							case '\n':
							   writer.WriteString("\\n");
							   break;
							case '\r':
							   writer.WriteString("\\r");
							   break;
							case '\t':
							   writer.WriteString("\\t");
							   break;
							case '\b':
							   writer.WriteString("\\b");
							   break;
							case '\f':
							   writer.WriteString("\\f");
							   break;
							case '\\':
							   writer.WriteString("\\\\");
							   break;
							case '(':
							   writer.WriteString("\\(");
							   break;
							case ')':
							   writer.WriteString("\\)");
							   break;
							default:
							   writer.WriteByte(bytes[index]);
							   break;
						 }
					  }
					  writer.WriteString(")");
				   }
				}
			   break;
			 case Name:
				if (StringUtil.IsNullOrEmpty(obj.nameValue))
				{
				   throw new EngineException(3001, "Name object should not be empty.");
				}
				writer.WriteString("/").WriteString(PdfConvert.EscapeName(obj.nameValue));
			   break;
			 case Array:
				writer.WriteString("[");
				if (obj.items != null)
				{
				   for (int index = 0; index < obj.items.Size(); ++index)
				   {
					  WriteObject((PdfObject) obj.items.Get(index), writer, sink);
					  if (index < obj.items.Size() - 1)
					  {
						 writer.WriteSpace();
					  }
				   }
				}
				writer.WriteString("]");
			   break;
			 case Dictionary:
				// No separator is written between entries; each key starts with a slash, so output
				// such as <</A 1/B 2>> still parses.
				writer.WriteString("<<");
				if (obj.entries != null)
				{
				   IEnumerator keys = HashtableHelper.GetKeys(obj.entries);
				   while (keys.MoveNext())
				   {
					  WriteObject((PdfObject) keys.Current, writer, sink);
					  writer.WriteSpace();
					  WriteObject((PdfObject) HashtableHelper.Get(obj.entries, keys.Current), writer, sink);
				   }
				}
				writer.WriteString(">>");
			   break;
			 case Stream:
				// Streams can only appear as indirect objects, so a direct stream throws 3001.
				if (!obj.IsIndirect())
				{
				   throw new EngineException(3001, "Stream object must be indirect object.");
				}
				if (obj.streamDictionary == null)
				{
				   writer.WriteString("<<>>");
				}
				else
				{
				   WriteObject(obj.streamDictionary, writer, sink);
				}
				writer.WriteLineBreak();
				writer.WriteString("stream").WriteLineBreak();
				// In-memory data wins; otherwise the whole file range from start to end is copied
				// through the reader in 1 MiB chunks, including any bytes beyond the Length entry.
				if (obj.streamData != null)
				{
				   writer.WriteByteRange(obj.streamData, 0, obj.streamData.Length);
				}
				else if (obj.streamStart >= 0 && obj.streamEnd >= 0)
				{
				   if (obj.reader == null)
				   {
					  throw new EngineException(3001, "Stream data is missing. Should not happen.");
				   }
				   obj.reader.Seek(obj.streamStart);
				   long remaining = obj.streamEnd - obj.streamStart;
				   byte[] buffer = new byte[1024 * 1024];
				   int count = 0;
				   while (remaining > 0 && (count = obj.reader.ReadBytes(buffer, 0, buffer.Length < remaining ? buffer.Length : (int) remaining)) > 0)
				   {
					  writer.WriteByteRange(buffer, 0, count);
					  remaining -= count;
				   }
				}
				writer.WriteLineBreak().WriteString("endstream");
			   break;
			 case Null:
				writer.WriteString("null");
			   break;
			 case Reference:
				writer.WriteInt(obj.refObjectNumber).WriteSpace().WriteInt(obj.refGeneration).WriteSpace().WriteString("R");
			   break;
			 default:
				throw new EngineException(3001, "Unsupported object type " + TypeName(obj.objectType) + ".");
		  }
		  if (obj.IsIndirect())
		  {
			 writer.WriteLineBreak().WriteString("endobj").WriteLineBreak();
		  }
	   }
	   /// <summary>
	   /// Parses one object starting at the reader's current position. The result starts Undefined;
	   /// the first significant character fixes its type, after which each loop pass handles one
	   /// character for that type, and arrays and dictionaries recurse for their members. On
	   /// success the reader sits just after the object, or after endobj for an indirect one, and
	   /// sink.Notify receives every parsed object, inner ones before their container.
	   /// </summary>
	   public static PdfObject ReadObject(FileTextReader input, IMessageSink sink)
	   {
		  PdfObject result = new PdfObject();
		  int state = 0;
		  int depth = 0;
		  try
		  {
			 int current = input.Read();
			 while (current != -1 && state != Done)
			 {
				if (result.objectType == Undefined)
				{
				   if (!PdfConvert.IsWhitespace(current))
				   {
					  // 116, 102 and 110 are the ASCII codes of t, f and n; the rest of the
					  // keyword must follow exactly or ExpectText throws.
					  if (current == 116 || current == 102)
					  {
						 result.objectType = Boolean;
						 result.booleanValue = current == 116;
						 ExpectText(input, result.booleanValue ? "rue" : "alse");
						 state = Done;
					  }
					  else if (current == 110)
					  {
						 result.objectType = Null;
						 ExpectText(input, "ull");
						 state = Done;
					  }
					  else if (current == '+' || current == '-' || current == '.')
					  {
						 // Steps back one so ReadNumber sees the sign or point as part of the
						 // number.
						 input.Seek(input.GetPosition() - 1);
						 result.objectType = Numeric;
						 result.numericValue = PdfConvert.ParseDouble(input.ReadNumber(), 0d);
						 state = Done;
					  }
					  else if (current >= '0' && current <= '9')
					  {
						 // A leading digit may start a plain number, a reference such as "12 0 R"
						 // or an object header such as "12 0 obj". Both longer forms need exactly
						 // one space between their parts; anything else falls back to parsing only
						 // the first number.
						 input.Seek(input.GetPosition() - 1);
						 string first = input.ReadNumber();
						 long afterFirst = input.GetPosition();
						 current = input.Read();
						 if (current == ' ')
						 {
							string second = input.ReadNumber();
							current = input.Read();
							if (current == ' ')
							{
							   current = input.Read();
							   if (current == 'R')
							   {
								  result.objectType = Reference;
								  result.refObjectNumber = PdfConvert.ParseInt(first, 0);
								  result.refGeneration = PdfConvert.ParseInt(second, 0);
								  state = Done;
							   }
							   else if (current == 'o')
							   {
								  string keyword = "o" + input.ReadChars(2);
								  if ("obj".Equals(keyword))
								  {
									 result.objectNumber = PdfConvert.ParseInt(first, 0);
									 result.generationNumber = PdfConvert.ParseInt(second, 0);
									 current = input.Read();
									 // Header consumed: the identity is recorded and the loop
									 // continues with the type still Undefined, so the next
									 // significant character starts the body. continue skips the
									 // read at the bottom because the next character is already in
									 // current.
									 continue;
								  }
							   }
							}
						 }
						 // Not a reference or header, e.g. the 1 in "[1 2 3]": the reader returns
						 // to just after the first number, the result becomes 1, and 2 is left for
						 // the array's next element.
						 if (state != Done)
						 {
							if (input.GetPosition() != afterFirst)
							{
							   input.Seek(afterFirst);
							}
							result.objectType = Numeric;
							result.numericValue = PdfConvert.ParseDouble(first, 0d);
							state = Done;
						 }
					  }
					  else if (current == '<')
					  {
						 // One character of lookahead: << opens a dictionary; otherwise the reader
						 // steps back to just after the < so the first hex digit is read in the
						 // string state.
						 long position = input.GetPosition();
						 current = input.Read();
						 if (current == '<')
						 {
							result.objectType = Dictionary;
							result.entries = new System.Collections.Hashtable();
						 }
						 else
						 {
							result.objectType = String;
							result.hexString = true;
							result.stringBuffer = new ByteBuffer();
							result.stringBuffer.SetEncoding("ISO-8859-1");
							input.Seek(position);
						 }
					  }
					  else if (current == '[')
					  {
						 result.objectType = Array;
						 result.items = new Core.ObjectList();
					  }
					  else if (current == '(')
					  {
						 result.objectType = String;
						 result.hexString = false;
						 result.stringBuffer = new ByteBuffer();
						 result.stringBuffer.SetEncoding("ISO-8859-1");
						 // depth counts open parentheses so nested ( ) pairs stay inside the
						 // string.
						 depth = 1;
					  }
					  else if (current == '/')
					  {
						 result.objectType = Name;
						 result.nameValue = "";
					  }
				   }
				}
				else if (result.objectType == Dictionary)
				{
				   // A > also consumes the next character; only >> ends the dictionary.
				   if (current == '>' && input.Read() == '>')
				   {
					  // An indirect dictionary may be a stream header; the next one or two lines
					  // are checked for the stream keyword, the first being the rest of the line
					  // after >>.
					  if (result.IsIndirect())
					  {
						 long position = input.GetPosition();
						 string line = PdfConvert.TrimPdfWhitespace(input.ReadLine());
						 if (!"stream".Equals(line))
						 {
							line = PdfConvert.TrimPdfWhitespace(input.ReadLine());
						 }
						 if ("stream".Equals(line))
						 {
							// The stream takes over the object identity and the dictionary becomes
							// direct, so WriteObject writes it inline. Data begins right after the
							// stream line; streamEnd is updated before each line read, ending at
							// the start of the endstream line, so the range includes the line
							// break before it. Reaching the end of input first throws 3004.
							PdfObject stream = new PdfObject();
							stream.objectType = Stream;
							stream.objectNumber = result.objectNumber;
							stream.generationNumber = result.generationNumber;
							result.objectNumber = 0;
							result.generationNumber = 0;
							stream.streamDictionary = result;
							stream.reader = input;
							stream.streamStart = input.GetPosition();
							while (!"endstream".Equals(line))
							{
							   stream.streamEnd = input.GetPosition();
							   line = input.ReadLine();
							   if (line == null)
							   {
								  throw new EngineException(3004, "Incomplete stream object.");
							   }
							}
							result = stream;
						 }
						 else
						 {
							// Not a stream: restores the position so the following lines are left
							// for the endobj search.
							input.Seek(position);
						 }
					  }
					  state = Done;
				   }
				   if (state != Done && !PdfConvert.IsWhitespace(current))
				   {
					  // Steps back so the recursive call sees the key's first character, its
					  // slash.
					  input.Seek(input.GetPosition() - 1);
					  PdfObject key = ReadObject(input, sink);
					  if (key.objectType != Name)
					  {
						 throw new EngineException(3004, "Dictionary key must be Name object.");
					  }
					  // The value is read right after its key; a key name seen twice becomes a
					  // second entry because keys compare by reference.
					  HashtableHelper.Put(result.entries, key, ReadObject(input, sink));
				   }
				}
				else if (result.objectType == Name)
				{
				   // Delimiters end the name and are pushed back for the caller to read; the
				   // leading slash is not stored in nameValue.
				   if (PdfConvert.IsWhitespace(current) || current == '<' || current == '/' || current == '[' || current == ']' || current == '(' || current == '>')
				   {
					  input.Seek(input.GetPosition() - 1);
					  state = Done;
				   }
				   else if (current == '#')
				   {
					  // A # escape takes the next two characters and converts them with
					  // PdfConvert.EncodeString.
					  result.nameValue += StringUtil.BytesToString(PdfConvert.EncodeString(input.ReadChars(2)));
				   }
				   else
				   {
					  result.nameValue += StringUtil.BytesToString(new byte[]
						 {
							(byte) (current & 0xff)
						 });
				   }
				}
				else if (result.objectType == Array)
				{
				   if (current == ']')
				   {
					  state = Done;
				   }
				   else if (!PdfConvert.IsWhitespace(current))
				   {
					  input.Seek(input.GetPosition() - 1);
					  result.items.Add(ReadObject(input, sink));
				   }
				}
				else if (result.objectType == String)
				{
				   if (result.hexString)
				   {
					  // Whitespace between digit pairs is skipped, but the second digit of a pair
					  // is taken as read, so "<48 65>" gives the bytes 0x48 and 0x65.
					  if (!PdfConvert.IsWhitespace(current))
					  {
						 if (current == '>')
						 {
							state = Done;
						 }
						 else
						 {
							byte[] hex = new byte[2];
							hex[0] = (byte) (current & 0xff);
							hex[1] = input.ReadByte();
							PdfConvert.WriteByte(result.stringBuffer, (int) StringUtil.ParseLong(StringUtil.BytesToString(hex), 16));
						 }
					  }
				   }
				   else if (current == '(')
				   {
					  depth++;
					  PdfConvert.WriteByte(result.stringBuffer, current);
				   }
				   else if (current == ')')
				   {
					  depth--;
					  if (depth <= 0)
					  {
						 state = Done;
					  }
					  else
					  {
						 PdfConvert.WriteByte(result.stringBuffer, current);
					  }
				   }
				   else if (current == '\\')
				   {
					  // Standard escapes map to their byte; an unknown escape keeps the character
					  // and drops the backslash.
					  current = input.Read();
					  if (current == 'n')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, '\n');
					  }
					  else if (current == 'r')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, '\r');
					  }
					  else if (current == 't')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, '\t');
					  }
					  else if (current == 'b')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, '\b');
					  }
					  else if (current == 'f')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, '\f');
					  }
					  else if (current == '(')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, '(');
					  }
					  else if (current == ')')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, ')');
					  }
					  else if (current == '\\')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, '\\');
					  }
					  else if (current == '\r')
					  {
						 current = input.Read();
						 if (current != '\n')
						 {
							PdfConvert.WriteByte(result.stringBuffer, current);
						 }
					  }
					  else if (current >= '0' && current <= '7')
					  {
						 byte[] octal = new byte[3];
						 octal[0] = (byte) (current & 0xff);
						 octal[1] = input.ReadByte();
						 octal[2] = input.ReadByte();
						 PdfConvert.WriteByte(result.stringBuffer, (int) StringUtil.ParseLong(StringUtil.BytesToString(octal), 8));
					  }
					  else if (current != '\n')
					  {
						 PdfConvert.WriteByte(result.stringBuffer, current);
					  }
				   }
				   else
				   {
					  PdfConvert.WriteByte(result.stringBuffer, current);
				   }
				}
				// Once Done, no further character is read, so the reader stays just after the
				// object for the caller.
				if (state != Done)
				{
				   current = input.Read();
				}
			 }
		  }
		  catch (Exception ex)
		  {
			 throw new EngineException(ex, 3004, "Cannot read object. File pointer is " + input.GetPosition());
		  }
		  // Input that ends before the object closes is reported as incomplete.
		  if (state != Done)
		  {
			 throw new EngineException(3004, "Incomplete object. File pointer is " + input.GetPosition());
		  }
		  // Indirect objects skip whole lines until one trims to endobj; anything else on those
		  // lines is ignored.
		  if (result.IsIndirect())
		  {
			 string line = "";
			 do
			 {
				line = PdfConvert.TrimPdfWhitespace(input.ReadLine());
				if (line == null)
				{
				   throw new EngineException(3004, "Cannot find endobj keyword.");
				}
			 }
			 while (!line.Equals("endobj"));
		  }
		  // Called for every parsed object, nested ones included, with null as the first argument.
		  sink.Notify(null, result);
		  return result;
	   }
	   /// <summary>
	   /// Reads exactly expected.Length characters and throws 3004 if they differ; an empty
	   /// expectation reads nothing.
	   /// </summary>
	   private static void ExpectText(FileTextReader input, string expected)
	   {
		  if (StringUtil.IsNullOrEmpty(expected))
		  {
			 return;
		  }
		  string actual = input.ReadChars(expected.Length);
		  if (StringUtil.IsNullOrEmpty(actual) || !actual.Equals(expected))
		  {
			 throw new EngineException(3004, "Unknown object. Expect string is " + expected + ". File pointer is " + input.GetPosition() + ".");
		  }
	   }
	   /// <summary>
	   /// Names used in error and debug messages; a Reference is reported as IDENTIFIER and content
	   /// mode as UNKNOWN.
	   /// </summary>
	   private static string TypeName(int type)
	   {
		  switch (type)
		  {
			 case Boolean:
				return "BOOLEAN";
			 case Numeric:
				return "NUMERIC";
			 case String:
				return "STRING";
			 case Name:
				return "NAME";
			 case Array:
				return "ARRAY";
			 case Dictionary:
				return "DICTIONARY";
			 case Stream:
				return "STREAM";
			 case Null:
				return "NULL";
			 case Reference:
				return "IDENTIFIER";
			 default:
				return "UNKNOWN";
		  }
	   }
	   /// <summary>
	   /// Undoes PNG Up prediction (predictor 12), the only value supported; any other value throws
	   /// 3005. Data is split into rows of one filter-type byte plus columns bytes; the filter byte
	   /// is skipped, the first row is copied as is, and each later row's bytes are added modulo
	   /// 256 to the previous decoded row. Columns 2 and data 02 01 02 02 03 04 give rows 01 02 and
	   /// 04 06. A trailing partial row is dropped.
	   /// </summary>
	   private static byte[] ApplyPredictor(int predictor, int columns, byte[] data)
	   {
		  if (predictor == 12)
		  {
			 if (columns <= 0)
			 {
				throw new EngineException(3005, "Invalid predictor columns " + columns + ".");
			 }
			 Core.MemoryOutputStream output = new Core.MemoryOutputStream();
			 byte[] row = new byte[Math.Min(columns, data.Length)];
			 // Long arithmetic keeps the bound test from overflowing; the loop runs only while a
			 // whole row fits.
			 for (int offset = 0; (long) offset + columns + 1 <= data.Length; offset += columns + 1)
			 {
				if (offset > 0)
				{
				   for (int column = 0; column < columns; ++column)
				   {
					  // + binds tighter than &, so the sum is masked to a byte: 200 + 100 gives
					  // 44.
					  row[column] = (byte) (row[column] + data[offset + column + 1] & 0xff);
				   }
				}
				else
				{
				   HashtableHelper.Copy(data, 1, row, 0, columns);
				}
				output.Write(row);
			 }
			 return output.ToArray();
		  }
		  throw new EngineException(3005, "Unsupported predictor " + predictor + ".");
	   }
	}
}
