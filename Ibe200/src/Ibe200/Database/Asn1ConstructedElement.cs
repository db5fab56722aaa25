/*
 * Decodes a constructed ASN.1 element in steps, building children through the subclass's
 * CreateChild. DecodeContent can be called again with more data, and it resumes a last child that
 * is still incomplete. TrackEndOfContents decides when the element is complete. It adds up the
 * lengths of finished children against a definite ContentLength. For an indefinite length it looks
 * for two zero bytes. The tag is 49 unless a subclass sets another.
 */
using Core;
namespace Ibe200.Database {
internal abstract class Asn1ConstructedElement : Asn1Element {
  internal ObjectList Children = new ObjectList();
  private int consumedLength;
  public Asn1ConstructedElement() {
    Tag = 49;
  }

  public void AddChild(Asn1Element child) {
    Children.Add(child);
  }

  public int GetChildCount() {
    return Children.Size();
  }

  public Asn1Element GetChild(int index) {
    return (Asn1Element)Children.Get(index);
  }

  protected internal override int DecodeContent(byte[] data, int offset) {
    while (IsComplete == false) {
      int count = Children.Size();
      Asn1Element child;
      // Only a complete last child allows a new one, and the end-of-contents check runs first so
      // that a closing marker is not parsed as a child.
      if (count > 0 &&
          !(GetChild(count - 1)).IsComplete) {
        child = GetChild(count - 1);
      } else {
        offset = TrackEndOfContents(0, data, offset);
        if (IsComplete) {
          return offset;
        }
        child = CreateChild();
        Children.Add(child);
      }
      child.SetConstructed(false);
      offset = child.Parse(data, offset);
      // Returning leaves the partial child in Children so that the next call continues it.
      if (child.IsComplete == false) {
        return offset;
      }
      child.FinishDecoding();
      offset = TrackEndOfContents(child.HeaderLength + child.ContentLength, data, offset);
    }
    return offset;
  }

  protected internal int TrackEndOfContents(int length, byte[] data, int offset) {
    // The total carries across calls: with ContentLength 10 and children of 4 and 6 bytes,
    // completion comes after the second child.
    consumedLength += length;
    if (IsIndefiniteLength) {
      if ((data.Length > offset + 1) &&
          (GetByte(data, offset) == 0) &&
          (GetByte(data, offset + 1) == 0)) {
        IsComplete = true;
        offset += 2;
      }
    } else {
      if (consumedLength >= ContentLength) {
        IsComplete = true;
      }
    }
    return offset;
  }

  public abstract override void Encode(Asn1Writer writer);
  protected internal abstract Asn1Element CreateChild();
}
}
