/*
 * Base processor that adds one abstract callback, OnNotify, which subclasses must implement to
 * receive two strings and a string array.
 */
namespace Ibe200.Database
{
using System;

using Core;

abstract class PgpNotifyingStream : ProcessorBase
{
  public PgpNotifyingStream(Object owner) : base(owner)
  {
  }

  public abstract void OnNotify(String p0, String p1, String[] p2);

}
}
