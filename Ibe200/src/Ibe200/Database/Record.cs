/*
 * Holds a label and a count that callers can read, change and copy with Clone.
 */
namespace Ibe200.Database {
  internal class Record :CloneableBase {
    private string label;
    private int count;
    internal const int ModeDefault = 0;
    internal const int ModeAlternate = 1;

    /// <summary>
    /// Chains to the two-argument constructor with an empty label and a zero count.
    /// </summary>
    public Record () : this("", 0) {
    }

    public Record (string e) : this(e, 0) {
    }

    public Record (string e, int o) {
      label = e;
      count = o;
    }

    public string GetLabel() {
      return label;
    }

    public int GetCount() {
      return count;
    }

    public void SetLabel(string e) {
      label = e;
    }

    public void SetCount(int e) {
      count = e;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, but both fields are a string or an int, so changing
    /// one copy never affects the other.
    /// </summary>
    public override object Clone() {
      return MemberwiseClone();
    }
  }
}
