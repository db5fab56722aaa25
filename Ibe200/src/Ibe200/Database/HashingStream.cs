/*
 * Passes every written byte to an inner stream and feeds the same bytes into a hash, so GetHash
 * can return the digest of everything written. The hash is finished once, by Close or by the first
 * GetHash call, and the done flag stops a second finish.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Core;

namespace Ibe200.Database {
internal class HashingStream : StreamHelper
{
  private HashAlgorithm hash;
  private StreamHelper inner;
  private bool done;
  internal HashingStream(String algorithm, StreamHelper outStream) : this(CipherFactory.CreateHash(algorithm), outStream)
  {
  }
  internal HashingStream(HashAlgorithm algorithm, StreamHelper outStream)
  {
    hash = algorithm;
    inner = outStream;
  }
  public override void WriteByte(int b)
  {
    WriteRange(new byte[] {(byte) b}, 0, 1);
  }
  public override void WriteBytes(byte[] b)
  {
    WriteRange(b, 0, b.Length);
  }
  public override void WriteRange(byte[] b, int off, int len)
  {
    // Bytes reach the inner stream before hashing, so a hash failure leaves them already written.
    inner.WriteRange(b, off, len);
    try
    {
      hash.TransformBlock(b, off, len, b, off);
    }
    catch (CryptoException)
    {
      throw new IOException("Could not compute hash.");
    }
  }
  private void FinishHash()
  {
    try
    {
      hash.TransformFinalBlock(ReferenceBase.EmptyBytes, 0, 0);
    }
    catch (CryptoException)
    {
      throw new EngineException(751, "Could not compute hash.");
    }
    finally
    {
      // Set in finally, so a finish that failed is not attempted again.
      done = true;
    }
  }
  public byte[] GetHash()
  {
    if (!done)
    {
      FinishHash();
    }
    return CipherFactory.GetHashValue(hash);
  }
  public override void Flush()
  {
    inner.Flush();
  }
  public override void Close()
  {
    Flush();
    inner.Close();
    if (!done)
    {
      FinishHash();
    }
  }
}
}
