/*
 * Turns a PgpCompressedData packet into a byte source that a decompressor can read. Bytes are
 * pulled from the owner in blocks of up to 131072 through ReadFromSource and handed out one at a
 * time. ReadBytes and ReadRange are built on ReadByte, which refills the buffer whenever
 * readPosition reaches validLength. A return of -1 marks the end of the data.
 */
namespace Ibe200.Database
{
using System;

using Core;

class CompressionInputBuffer : StreamHelper
{
  private PgpCompressedData owner;
  protected internal int readPosition;
  protected internal int validLength;
  protected internal byte[] buffer = new byte[131072];

  
  internal CompressionInputBuffer(PgpCompressedData owner)
  {
    this.owner = owner;
  }

  public override int ReadByte()
  {
    int value = -1;
    if (readPosition >= validLength)
    {
      RefillBuffer();
      if (validLength == 0)
        return value;
    }
    value = buffer[readPosition++]& 255; //0xFF
    return value;
  }

  public override int ReadBytes(byte[] bytes)
  {
    return ReadRange(bytes, 0, bytes.Length);
  }

  public override int ReadRange(byte[] bytes, int offset, int length)
  {
    if (bytes == null)
    {
      throw new System.NullReferenceException();
    }
    if ((offset < 0) || (length < 0) || (length > (bytes.Length - offset)))
    {
      throw new System.Exception();
    }
    if (length == 0)
    {
      return 0;
    }
    // The first byte is read on its own so that an exhausted source returns -1 while a zero-length
    // request returns 0. After that, reaching the end only shortens the count: asking for 10 bytes
    // with 3 left returns 3.
    int value = ReadByte();
    if (value == -1)
    {
      return -1;
    }
    bytes[offset] = (byte) value;
    int read = 1;
    try
    {
      for (; read < length; read++)
      {
        value = ReadByte();
        if (value == -1)
        {
          break;
        }
        bytes[offset + read] = (byte) value;
      }
    }
    catch (System.IO.IOException)
    {
    }
    return read;
  }

  protected internal void RefillBuffer()
  {
    if (owner == null)
      throw new EngineException(105, PgpHelper.GetErrorDescription(105));
    readPosition = 0;
    validLength = 0;
    // Both indices are reset before the read, so a read that returns zero or less leaves
    // validLength at 0, and the calling ReadByte then reports -1.
    int read = owner.ReadFromSource(buffer, 131072);
    if (read > 0)
    {
      validLength = read;
    }
  }

}
}
