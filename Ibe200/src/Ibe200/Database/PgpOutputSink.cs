/*
 * Captures pipeline output into a caller-supplied TextBuffer. Setting a buffer turns capturing on,
 * and setting null turns it off. Each OnDataWritten call appends the whole data array, ignoring
 * its name, position and length.
 */
namespace Ibe200.Database
{
using System;

class PgpOutputSink : PgpFilterBase
{
   internal TextBuffer outputBuffer;

  
  public PgpOutputSink(Object owner, Object context) : base(owner, context)
  {
    outputBuffer = null;
  }

  public void SetOutputBuffer(TextBuffer buffer)
  {
    outputBuffer = buffer;
    SetCapturing(outputBuffer != null);
  }

  public void ResetOutput()
  {
    Reset();
    SetOutputBuffer(null);
  }

  protected internal override void OnDataWritten(byte[] data, String name, long position, int length)
  {
    if (outputBuffer != null)
      outputBuffer.AppendAll(data);
  }

}
}
