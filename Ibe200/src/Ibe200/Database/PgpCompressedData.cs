/*
 * Models an OpenPGP compressed data packet (tag 8), whose body is one algorithm byte followed by
 * the compressed bytes. The algorithm numbers follow the OpenPGP registry: 0 none, 1 ZIP (raw
 * deflate), 2 ZLIB, 3 BZip2. Held in memory, the body lives in data, and Compress and Decompress
 * convert between it and plain bytes. When streamed, FillBuffer and FlushBuffer put a decompressor
 * or compressor on top of CompressionInputBuffer and CompressionOutputBuffer, which call back into
 * this packet through ReadFromSource and WritePartial. Those streams are built on first use and
 * kept. FlushHeader closes the compressor so its final block is written.
 */
namespace Ibe200.Database
{
using System;

using Core;

class PgpCompressedData : BufferedPacketStream
{
  private byte algorithm;
  private int level;
  /// <summary>
  /// Both are built lazily on the first FillBuffer or FlushBuffer, using the algorithm at that
  /// moment. Later calls reuse them, even if SetAlgorithm has changed the value since.
  /// </summary>
  internal StreamHelper decompressStream;
  internal StreamHelper compressStream;
  private TextBuffer data = new TextBuffer();

  
  public PgpCompressedData()
  {
    SetTag(8);
    algorithm = 1;
    level = 4;
    decompressStream = null;
    compressStream = null;
  }

  public byte GetAlgorithm()
  {
    ProcessBody();
    return algorithm;
  }

  /// <summary>
  /// BeginWriting runs only when the value actually changes; setting the same algorithm again does
  /// nothing.
  /// </summary>
  public void SetAlgorithm(byte value)
  {
    if (algorithm != value)
    {
      algorithm = value;
      BeginWriting();
    }
  }

  public byte[] GetData()
  {
    ProcessBody();
    return data.ToBytes();
  }

  public int GetDataLength()
  {
    ProcessBody();
    return data.GetLength();
  }

  public void SetData(byte[] bytes, int length)
  {
    data.SetBytes(bytes, length);
    BeginWriting();
  }

  /// <summary>
  /// level is not part of the packet body, since WriteBody writes only the algorithm and data, so
  /// it needs no ProcessBody call and is never filled in by parsing.
  /// </summary>
  public int GetLevel()
  {
    return level;
  }

  public void SetLevel(int value)
  {
    level = value;
  }

  public override int GetFixedHeaderLength()
  {
    return 1;
  }

  /// <summary>
  /// Any algorithm other than 1, 2 or 3, including 0, leaves input unwrapped, so the stored bytes
  /// are copied unchanged. The loop ends when ReadRange returns 0 or -1.
  /// </summary>
  public void Decompress(TextBuffer output)
  {
    StreamHelper input = new MemoryReadStream(GetData());
    try
    {
      switch (GetAlgorithm())
      {
        case 1:
          input = new RawInflateStream(input);
          break;
        case 2:
          input = new InflateStream(input);
          break;
        case 3:
          input = new BZip2InputStream(input, new BZip2Context(), 4096, 0, false);
          break;
      }
      int read = 0;
      byte[] chunk = new byte[65536];
      while ((read = input.ReadRange(chunk, 0, chunk.Length)) > 0)
      {
        output.AppendBytes(chunk, read);
      }
    }
    catch (System.IO.IOException ex)
    {
      throw new EngineException(ex, 132, "Decompress data failed.");
    }
  }

  /// <summary>
  /// A null array or a length of zero or less returns without touching data. Algorithm 0 or any
  /// unknown value stores the bytes verbatim through SetData.
  /// </summary>
  public void Compress(byte[] bytes, int length)
  {
    if (bytes == null || length <= 0)
      return;
    MemoryOutputStream sink = new MemoryOutputStream();
    StreamHelper output = null;
    try
    {
      switch (GetAlgorithm())
      {
        case 1:
          output = new DeflaterStream((StreamHelper)sink);
          ((DeflaterStream) output).SetLevel(level);
          break;
        case 2:
          output = new ZlibOutputStream((StreamHelper)sink);
          ((ZlibOutputStream) output).SetLevel(level);
          break;
        case 3:
          output = new BZip2OutputStream(sink, level, null);
          break;
        default:
          //Uncompressed method.
          SetData(bytes, length);
          return;
      }
      output.WriteRange(bytes, 0, length);
      // The compressor must be closed before sink.ToArray so that its final block and trailer are
      // in the copied bytes.
      output.CloseBuffer();
      byte[] compressed = sink.ToArray();
      SetData(compressed, compressed.Length);
    }
    catch (System.IO.IOException ex)
    {
      throw new EngineException(ex, 133, "Decompress data failed.");
    }
  }

  /// <summary>
  /// Unlike Decompress, an unknown algorithm here throws 132, and 0 uses the CompressionInputBuffer
  /// itself, so raw body bytes pass straight through.
  /// </summary>
  protected internal override void FillBuffer()
  {
    try
    {
      if (decompressStream == null)
      {
        CompressionInputBuffer source = new CompressionInputBuffer(this);
        switch (GetAlgorithm())
        {
          case 1:
            decompressStream = new RawInflateStream((StreamHelper)source);
            break;
          case 2:
            decompressStream = new InflateStream((StreamHelper)source);
            break;
          case 3:
            decompressStream = new BZip2InputStream(source, new BZip2Context(), 4096, 0, false);
            break;
          case 0:
            decompressStream = source;
            break;
          default:
            //It should't be here.
            throw new EngineException(132, "Unsupported compression algorithm.");
        }
      }

      // When the decompressor returns 0 or -1, WriteIndex stays 0 and the buffer is left empty.
      // This tells the base class that no data is left.
      ReadIndex = 0;
      WriteIndex = 0;
      int read = decompressStream.ReadRange(DataBuffer, 0, 131072);
      if (read > 0)
      {
        WriteIndex = read;
      }
    }
    catch (System.IO.IOException ex)
    {
      throw new EngineException(ex, 132, "Decompress data failed.");
    }
  }

  /// <summary>
  /// The first WriteIndex bytes of DataBuffer go through the compressor, which pushes its output
  /// into CompressionOutputBuffer and from there to WritePartial. WriteIndex is then cleared for
  /// the next fill.
  /// </summary>
  protected internal override void FlushBuffer()
  {
    try
    {
      if (compressStream == null)
      {
        CompressionOutputBuffer target = new CompressionOutputBuffer(this);
        switch (GetAlgorithm())
        {
          case 1:
            compressStream = new DeflaterStream((StreamHelper)target);
            ((DeflaterStream) compressStream).SetLevel(level);
            break;
          case 2:
            compressStream = new ZlibOutputStream((StreamHelper)target);
            ((ZlibOutputStream) compressStream).SetLevel(level);
            break;
          case 3:
            compressStream = new BZip2OutputStream(target, level, null);
            break;
          case 0:
            compressStream = target;
            //initialized once
            break;
          default:
            //It should't be here.
            throw new EngineException(133, "Unsupported compression algorithm.");
        }
      }

      compressStream.WriteRange(DataBuffer, 0, WriteIndex);
      WriteIndex = 0;
    }
    catch (System.IO.IOException ex)
    {
      throw new EngineException(ex, 133, "Decompress data failed.");
    }
  }

  /// <summary>
  /// compressStream is created only in FlushBuffer, so FlushBuffer must have run at least once
  /// before this call.
  /// </summary>
  protected internal override void FlushHeader()
  {
    try
    {
      compressStream.CloseBuffer();
    }
    catch (System.IO.IOException ex)
    {
      throw new EngineException(ex, 133, "Decompress data failed.");
    }
  }

  /// <summary>
  /// The algorithm byte is always written. The stored body follows only when no output stream is
  /// attached, and in that case an empty body throws 131.
  /// </summary>
  protected internal override void WriteBody(TextBuffer output)
  {
    Packet.WriteNumber(output, algorithm, 1);
    if (!HasOutputStream())
    {
      if (data.GetLength() <= 0)
        throw new EngineException(131, PgpHelper.GetErrorDescription(131));
      output.AppendBytes(data.ToBytes(), data.GetLength());
    }
  }

  /// <summary>
  /// The first body byte becomes the algorithm. data is then cleared and refilled with the rest of
  /// the body.
  /// </summary>
  protected internal override void ParseBody()
  {
    algorithm = ((byte)ReadNumber(1));
    data.Clear();
    AppendBytes(data, -1);
  }

  /// <summary>
  /// Streamed packets show "[Dynamic Data]", and only an input stream adds its partial length.
  /// Otherwise the stored body is formatted through AppendKeyId.
  /// </summary>
  public override String ToString()
  {
    base.ToString();
    DisplayBuffer.AppendText("\r\n\tCompression Algorithm: ");
    DisplayBuffer.AppendText(PgpHelper.GetCompressionAlgorithmName(GetAlgorithm()));
    DisplayBuffer.AppendText("\r\n\tCompressed Data: ");
    
	if (HasInputStream() || HasOutputStream())
	{
		DisplayBuffer.AppendText("[Dynamic Data]");
		if (HasInputStream())
		{
			DisplayBuffer.AppendText(", len = ");
			DisplayBuffer.AppendNumber(GetPartialLength());
		}
	}
	else
	{
		PgpHelper.AppendKeyId(GetData(), GetDataLength(), DisplayBuffer);
	}
	
    return DisplayBuffer.GetText();
  }

}
}
