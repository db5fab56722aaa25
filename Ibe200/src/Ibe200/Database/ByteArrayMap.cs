/*
 * Maps byte-array keys to byte-array values in two separate tables, primary and secondary, each
 * kept as parallel lists of keys and values. A lookup scans in insertion order and compares keys
 * with StringUtil.BytesEqual. With a duplicate key the value added first is returned. A missing
 * key gives null.
 */
using Core;
namespace Ibe200.Database {
internal class ByteArrayMap {
  private ObjectList primaryKeys = new ObjectList();
  private ObjectList primaryValues = new ObjectList();
  private ObjectList secondaryKeys = new ObjectList();
  private ObjectList secondaryValues = new ObjectList();
  private static byte[] Lookup(byte[] key, ObjectList keys, ObjectList values){
    for (int index = 0; index < keys.Size(); index += 1) {
      if (StringUtil.BytesEqual(key, (byte[])keys.Get(index))) {
        return (byte[])values.Get(index);
      }
    }
    return null;
  }

  internal void AddPrimaryMapping(byte[] key, byte[] value) {
    primaryKeys.AddItem(key);
    primaryValues.AddItem(value);
  }

  internal byte[] LookupPrimary(byte[] key) {
    return Lookup(key, primaryKeys, primaryValues);
  }

  internal void AddSecondaryMapping(byte[] key, byte[] value) {
    secondaryKeys.AddItem(key);
    secondaryValues.AddItem(value);
  }

  internal byte[] LookupSecondary(byte[] key) {
    return Lookup(key, secondaryKeys, secondaryValues);
  }
}
}
