/*
 * Adds to PgpNotifyingStream a set of abstract callbacks that a concrete PGP operation must
 * implement. Most are void notifications carrying file, key, user, signer, stream and packet
 * details. FindKey is the only one that returns a value, mapping a string to a PgpKey. All
 * behavior comes from subclasses.
 */
namespace Ibe200.Database
{
using System;

using Core;

abstract class PgpOperationBase : PgpNotifyingStream
{
  public PgpOperationBase(Object owner) : base(owner)
  {
  }

  public abstract void OnFileStart(String p0);

  public abstract void OnKeyInfo(String p0, String p1, String p2, int p3, String p4, 
      int p5, String p6, String p7, String p8, bool p9);

  public abstract PgpKey FindKey(String p0);

  public abstract void OnKeyDetails(String p0, String p1, String p2, String p3, String p4, 
      String p5, String p6, int p7, int p8);

  public abstract void OnUserId(String p0);

  public abstract void OnSubkey(String p0);

  public abstract void OnSignerId(String p0);

  public abstract void OnStreamReady(ObjectList p0);

  public abstract void OnPacketWritten(Packet p0);

  public abstract void OnKeyRingSelected(PgpKey p0, bool p1, bool p2);

}
}
