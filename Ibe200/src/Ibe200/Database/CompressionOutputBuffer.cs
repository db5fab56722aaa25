/*
 * Collects the bytes a compressor writes into a 131072-byte buffer and hands them to the owning
 * PgpCompressedData through WritePartial. The handover happens when the buffer fills, on
 * FlushBuffer and on CloseBuffer. Every write path ends in WriteByte, so the owner receives blocks
 * of at most the buffer size.
 */
namespace Ibe200.Database
{
using System;
using System.Text;

using Core;

class CompressionOutputBuffer : StreamHelper
{
  private PgpCompressedData owner;
  protected internal int count;
  protected internal byte[] buffer = new byte[131072];

  
  internal CompressionOutputBuffer(PgpCompressedData owner)
  {
    this.owner = owner;
  }

  public override void WriteByte(int value)
  {
    // The buffer is sent only when another byte arrives after it is full. For example, the
    // 131073rd byte sends the first 131072 bytes, and count then starts again at 0.
    if(count>= buffer.Length)
    {
      FlushToOwner();
    }
    buffer[count++]= (byte) (value & 255); //0xFF;
  }

  public override void WriteBytes(byte[] bytes)
  {
    WriteRange(bytes, 0, bytes.Length);
  }

  public override void WriteRange(byte[] bytes, int offset, int length)
  {
    if (bytes == null)
    {
      throw new System.NullReferenceException();
    }
    if ((offset < 0) || (offset > bytes.Length) || (length < 0) ||
        ((offset + length) > bytes.Length) || ((offset + length) < 0))
    {
      throw new System.Exception();
    }
    if (length == 0)
    {
      return;
    }
    for (int i = 0; i < length; i++)
    {
      WriteByte(bytes[offset + i]);
    }
  }

  public override void WriteString(String text)
  {
    WriteBytes(StringUtil.GetBytes(text));
  }

  public override void WriteLong(long value)
  {
    // Only the low 8 bits reach the buffer, so 0x1234 is written as 0x34; WriteChar truncates the
    // same way.
    WriteByte((int) value);
  }

  public override void WriteChar(char value)
  {
    WriteByte(value);
  }

  public override void FlushBuffer()
  {
    FlushToOwner();
  }

  public override void CloseBuffer()
  {
    FlushToOwner();
  }

  protected internal void FlushToOwner()
  {
    if (owner == null)
      throw new EngineException(106, PgpHelper.GetErrorDescription(106));
    // count is cleared after the handover so the same block is never passed twice. A flush with
    // nothing buffered still calls WritePartial, with a count of 0.
    owner.WritePartial(buffer, count);
    count = 0;
  }

}
}
