using System.Collections;
using Core;

namespace Ibe200.Database {
/*
 * SchemaBuilder Class
 *
 * Purpose: Holds a labelled, titled list of entries and a
 * lookup table of results.
 */
internal class CodeList : CloneableBase {

  public CodeList() : base() {}

  public string GetLabel() {
    return label;
  }

  public void SetLabel(string value) {
    label = value;
  }

  public string GetTitle() {
    return title;
  }

  public void SetTitle(string value) {
    title = value;
  }

  /// <summary>
  /// Unlike SchemaGroup.GetChild there is no range check here, so an out-of-range index goes
  /// straight to the list.
  /// </summary>
  public EntryDefinition GetEntry(int index) {
    return (EntryDefinition)entries.Get(index);
  }

  public int GetEntryCount() {
    return entries.Size();
  }

  public void SetEntries(ObjectList value) {
    entries = value;
  }

  //hashtable of lookup results
  public void SetLookupTable(Hashtable value) {
    lookupTable = value;
  }

  /// <summary>
  /// Looks the key up in the table set by SetLookupTable; that table stays null until it is set.
  /// </summary>
  public LookupResult FindResult(string key){
    return (LookupResult)HashtableHelper.GetValue(lookupTable, key);
  }

  private string label = "";
  private string title = "";

  //! List of entries
  private ObjectList entries = new ObjectList();
  private Hashtable lookupTable;
}
}
