/*
 * Describes one HL7-style framing with six segment definitions (FHS, BHS, MSH, TXE, BTS, FTS),
 * built in the constructor and held as shared SegmentNode instances that CreateNode hands out by
 * name. CreateRecord reads the delimiters from fixed positions after a header tag, parses the rest
 * of the header with segHelper, and installs those delimiters through LoadBuffer. fieldSep
 * remembers the tag of the first header parsed since the last Reset, and IsValid depends on it.
 * The Write* overrides only attach one of the shared definitions to a group, and the Format*
 * overrides read fixed element positions.
 */
using System;
using System.IO;
using System.Text;

namespace Ibe200.Database {
internal class Hl7Syntax : RecordCodecBase
{
  /// <summary>
  /// Zero-based element positions read by FormatValue, FormatDetail and FormatText; value and
  /// detail share position 10.
  /// </summary>
  private const int ValueElementIndex = 10;
  private const int DetailElementIndex = 10;
  private const int TextElementIndex = 9;
  private const String TxeTag = "TXE";
  /// <summary>
  /// Parser reused for every header in CreateRecord; Reset and ResetState3 clear it between inputs.
  /// </summary>
  private SchemaParser2 segHelper = new SchemaParser2();
  /// <summary>
  /// One shared definition per segment tag, filled in by InitSegments and returned by CreateNode,
  /// so every record of a tag refers to the same instance.
  /// </summary>
  private SegmentNode fhsSep  = new SegmentNode();
  private SegmentNode bhsSep  = new SegmentNode();
  private SegmentNode mshSep  = new SegmentNode();
  private SegmentNode txeSep  = new SegmentNode();
  private SegmentNode btsSep  = new SegmentNode();
  private SegmentNode ftsSep  = new SegmentNode();
  /// <summary>
  /// Tag of the first header seen by CreateRecord since construction or Reset; empty until then.
  /// </summary>
  private String fieldSep = "";
  public Hl7Syntax() : base()
  {
    InitSlots();
    InitSegments();
  }
  /// <summary>
  /// Resets the base state and re-initializes the parser with no input, but leaves fieldSep
  /// unchanged.
  /// </summary>
  public void ResetState3()
  {
    base.ResetState();
    segHelper.Initialize(null);
  }
  public override int GetDepth()
  {
    return 5;
  }
  /// <summary>
  /// Fills d with fixed default delimiters; CreateRecord replaces all but the terminator with the
  /// characters found in each header.
  /// </summary>
  public override void ResetBuffer(Delimiters d)
  {
    d.SetSegmentTerminator('\r');
    d.SetElementSeparator('|');
    d.SetSubElementSeparator('^');
    d.SetRepetitionSeparator('~');
    d.SetReleaseCharacter('\\');
    d.SetAlternateSubSeparator('&');
  }
  public override void Reset()
  {
    base.Reset();
    segHelper.Reset();
    // Clearing fieldSep lets the next CreateRecord record a new first header tag.
    fieldSep = "";
  }
  public override String FormatValue(SegmentGroup data)
  {
    // Guarded so a group with 10 or fewer elements gives an empty string instead of reading past
    // the end.
    if (data.SegmentCount() > ValueElementIndex)
    {
      return data.GetSegmentValue(ValueElementIndex);
    }
    return "";
  }
  public override String FormatDetail(SegmentGroup data)
  {
    if (data.SegmentCount() > DetailElementIndex)
    {
      return data.GetSegmentValue(DetailElementIndex);
    }
    return "";
  }
  public override String FormatText(SegmentGroup data)
  {
    // No count check here, so the group must hold at least 10 elements.
    return data.GetSegmentValue(TextElementIndex);
  }
  public override String FormatIndent(SegmentGroup s)
  {
    return "";
  }
  /// <summary>
  /// Builds a key from element 8: its first value, joined by '_' to the second when there is one;
  /// values "ADT" and "A01" give "ADT_A01", a single "ORU" gives "ORU", and none gives an empty
  /// string. Values after the second are ignored.
  /// </summary>
  public override String FormatFirst(SegmentGroup d)
  {
    RepeatingElement elem = d.GetSegment(8);
    String transCode = "";
    if (elem.GetRepetitionCount() > 0)
    {
      transCode = elem.GetValueAt(0);
      if (elem.GetRepetitionCount() > 1)
      {
        transCode = transCode + "_" + elem.GetValueAt(1);
      }
    }
    return transCode;
  }
  public override void ClearRecord(SegmentGroup s)
  {
    // Only MSH groups are handled; any other tag leaves the text unchanged.
    if ("MSH".Equals(s.GetDefinitionName()))
    {
      // Index 11 must exist; in the MSH definition built below it is the twelfth element, Version
      // ID.
      if (s.SegmentCount() < 12)
      {
        throw new EngineException(1102, "Invalid segment: Missing elements in MSH or MSH too short.");
      }
      RepeatingElement elem = s.GetSegment(11);
      // With no repetitions the element's current value is used instead of its first repetition.
      if (elem.GetRepetitionCount() > 0)
      {
                SetText(elem.GetValueAt(0));
      }
      else
      {
                SetText(elem.GetCurrentValue());
      }
    }
  }
  public override bool CanWriteHeader()
  {
    return false;
  }
  public override bool IsValid()
  {
    // True only when the first header seen since the last Reset was FHS, not BHS or MSH.
    return "FHS".Equals(fieldSep);
  }
  public override bool CanPad()
  {
    return false;
  }
  public override bool IsSpecialRecord(SegmentGroup s)
  {
    // Any group holding at least one element counts; only empty groups return false.
    return s.SegmentCount() > 0;
  }
  public override bool IncludesValue()
  {
    return false;
  }
  protected internal override void LoadBuffer(Delimiters separators)
  {
    // The terminator is forced to carriage return before the base class takes the delimiters.
    separators.SetSegmentTerminator('\r');
    base.LoadBuffer(separators);
  }
  public override SegmentGroup CreateRecord(ParseContext startLoc, String data)
  {
    if ((!data.StartsWith("FHS", System.StringComparison.Ordinal)) && (!data.StartsWith("BHS", System.StringComparison.Ordinal)) && (!data.StartsWith("MSH", System.StringComparison.Ordinal)))
    {
      throw new EngineException(1003, "Did not find MSH segment.");
    }
    // At least 10 characters are required so that indices 3 to 7 and the substring from index 8
    // exist.
    if (data.Length < 10)
    {
      throw new EngineException(1102, "Invalid segment: Missing elements in MSH or MSH too short.");
    }
    // Delimiters come from the header itself: for "MSH|^~\&|APP|FAC", index 3 gives '|' and
    // indices 4 to 7 give '^', '~', '\' and '&'. The copy starts from the current work buffer so
    // its other settings carry over.
    Delimiters ss = new Delimiters();
    ss.CopyFrom(GetWorkBuffer());
    ss.SetSegmentTerminator('\r');
    ss.SetElementSeparator(data[3]);
    ss.SetSubElementSeparator(data[4]);
    ss.SetRepetitionSeparator(data[5]);
    ss.SetReleaseCharacter(data[6]);
    ss.SetAlternateSubSeparator(data[7]);
    String segName = StringUtil.Substring(data, 0, 3);
    // Only the first header since Reset is remembered, so a file that opens with FHS stays marked
    // that way through its later BHS and MSH headers.
    if (fieldSep.Length <= 0)
    {
      fieldSep = segName;
    }
    // Order matters: the parser is cleared, given the new delimiters and bound to the shared
    // definition for this tag before any text is fed in.
    segHelper.ClearCurrent();
    segHelper.SetDelimiters(ss);
    segHelper.SetCurrentSegment(CreateNode(segName));
    // The encoding characters would be split as delimiters if parsed, so the text is rebuilt as
    // tag, two empty elements and everything from index 8: "MSH|^~\&|APP|FAC" becomes
    // "MSH||APP|FAC".
    segName = segName + ss.ElementSeparator();
    segName = segName + ss.ElementSeparator();
    segName = segName + StringUtil.Substring(data, 8);
    segHelper.ParseText(startLoc, segName);
    // Flush completes the pending segment so that GetLastEntry returns it.
    segHelper.Flush();
    // Makes this header's delimiters the active set for the segments that follow.
    LoadBuffer(ss);
    SegmentGroup sData = segHelper.GetLastEntry();
    // The two empty leading elements are filled after parsing: element 0 gets the element
    // separator as text and element 1 the four encoding characters, such as "|" and "^~\&".
    sData.GetSegment(0).SetCurrentValue(ss.ElementSeparator().ToString() + "");
    RepeatingElement f2 = sData.GetSegment(1);
    String val = ss.SubElementSeparator().ToString() + ss.RepetitionSeparator() + ss.ReleaseCharacter() + ss.EffectiveSubSeparator();
    f2.SetCurrentValue(val);
    return sData;
  }
  /// <summary>
  /// Returns the shared definition for one of the six tags, or null for any other name, so callers
  /// must handle null.
  /// </summary>
  public override SegmentNode CreateNode(String name)
  {
    if ("FHS".Equals(name))
    {
      return fhsSep;
    }
    if ("BHS".Equals(name))
    {
      return bhsSep;
    }
    if ("MSH".Equals(name))
    {
      return mshSep;
    }
    if (TxeTag.Equals(name))
    {
      return txeSep;
    }
    if ("BTS".Equals(name))
    {
      return btsSep;
    }
    if ("FTS".Equals(name))
    {
      return ftsSep;
    }
    return null;
  }
  public override String GetSignature()
  {
    return "";
  }
  /// <summary>
  /// The Write* overrides only attach a shared definition: this one FHS, WriteBody BHS,
  /// WriteAttribute MSH, WriteNamedRecord TXE, WriteDetailRecord BTS and WriteValueRecord FTS;
  /// their other arguments are unused here.
  /// </summary>
  public override void WriteFooter(SegmentGroup data)
  {
    data.SetDefinition(fhsSep);
  }
  public override void WriteBody(SegmentGroup data)
  {
    data.SetDefinition(bhsSep);
  }
  public override void WriteAttribute(DocumentNode startLoc, String delimStr, SegmentGroup hBuf)
  {
    hBuf.SetDefinition(mshSep);
    // Because mshSep is shared, each call re-parents the one MSH definition to the latest
    // startLoc.
    mshSep.SetParent(startLoc);
  }
  public override void WriteNamedRecord(DocumentNode startLoc, SegmentGroup pBuf, SegmentGroup hBuf, int transFlags)
  {
    hBuf.SetDefinition(txeSep);
  }
  public override void WriteDetailRecord(SegmentGroup pBuf, SegmentGroup hBuf, int transFlags)
  {
    hBuf.BindDefinition(btsSep);
  }
  public override void WriteValueRecord(SegmentGroup pBuf, SegmentGroup hBuf, int transFlags)
  {
    hBuf.BindDefinition(ftsSep);
  }
  public override void FinishRecord(SegmentGroup data)
  {

  }
  /// <summary>
  /// Adds one simple element and, when tracing is active, describes it at level 0; the description
  /// must follow the add because it reads the last element by count.
  /// </summary>
  private void AddElement(SegmentNode s, String segTag, int datatype, int minOc, int maxOc, bool req, String name)
  {
    s.AddSimpleElementFull(segTag, datatype, minOc, maxOc, req, name);
    if (IsActive())
    {
      Tracer.Describe(0, s.GetElement(s.GetElementCount() - 1), name);
    }
  }
  /// <summary>
  /// Same pattern as AddElement for a component inside a composite, traced at level 1.
  /// </summary>
  private void AddComponent(CompositeNode f, int eType, int minOcc, int maxOcc, bool req, String desc)
  {
    f.AddNamedElement(eType, minOcc, maxOcc, req, desc);
    if (IsActive())
    {
      Tracer.Describe(1, f.GetChild(f.GetChildCount() - 1), desc);
    }
  }
  /// <summary>
  /// Adds a composite and then its components by type code: HD gets three, TS two, MSG three, PT
  /// two, VID one and CDE six, while any other code gets none. The composite is named after segTag
  /// last.
  /// </summary>
  private void AddComposite(SegmentNode segSchema, String segTag, bool req, String desc, String comp)
  {
    segSchema.AddCompositeElementFull(comp, req, desc);
    CompositeNode f = segSchema.GetCompositeElement(segSchema.GetElementCount() - 1);
    if (Hl7Utilities.EqualsNullSafe(comp, "HD"))
    {
      // Type numbers follow Hl7Utilities.ParseDataTypeCode: 1 is ID, 3 is AN and 6 is TM.
      AddComponent(f, 3, 1, 20, false, "Namespace ID");
      AddComponent(f, 3, 1, 199, true, "Universal ID");
      AddComponent(f, 3, 1, 6, true, "Universal ID Type");
    }
    else if (Hl7Utilities.EqualsNullSafe(comp, "TS"))
    {
      AddComponent(f, 6, 1, 24, false, "Time");
      AddComponent(f, 1, 1, 1, true, "Degree Of Precision");
    }
    else if (Hl7Utilities.EqualsNullSafe(comp, "MSG"))
    {
      AddComponent(f, 1, 1, 3, false, "Message Code");
      AddComponent(f, 1, 0, 3, false, "Trigger Event");
      AddComponent(f, 1, 1, 7, true, "Message Structure");
    }
    else if (Hl7Utilities.EqualsNullSafe(comp, "PT"))
    {
      AddComponent(f, 1, 1, 3, false, "Processing Id");
      AddComponent(f, 1, 1, 3, true, "Processing Mode");
    }
    else if (Hl7Utilities.EqualsNullSafe(comp, "VID"))
    {
      AddComponent(f, 1, 1, 8, false, "Version ID");
    }
    else if (Hl7Utilities.EqualsNullSafe(comp, "CDE"))
    {
      AddComponent(f, 1, 1, 20, false, "Identifier");
      AddComponent(f, 1, 1, 199, true, "Text");
      AddComponent(f, 1, 1, 20, true, "Name Of Coding System");
      AddComponent(f, 1, 1, 20, true, "Alternate Identifier");
      AddComponent(f, 1, 1, 199, true, "Alternate Text");
      AddComponent(f, 1, 1, 20, true, "Name Of Alternate Coding System\n");
    }
    f.SetName(segTag);
  }
  private void InitSlots()
  {
    // Slot order matches the order in which InitSegments defines the six segments.
    Slots = new String[]{"FHS", "BHS",
         "MSH", TxeTag,
         "BTS", "FTS"};
  }
  private void InitSegments()
  {
    // Each shared node is reset before it is filled, so no elements from an earlier definition
    // remain.
    fhsSep.Reset();
    bhsSep.Reset();
    mshSep.Reset();
    txeSep.Reset();
    btsSep.Reset();
    ftsSep.Reset();
    DefineSegment("FHS", fhsSep);
    DefineSegment("BHS", bhsSep);
    DefineSegment("MSH", mshSep);
    DefineSegment(TxeTag, txeSep);
    DefineSegment("BTS", btsSep);
    DefineSegment("FTS", ftsSep);
  }
  /// <summary>
  /// Sets both name fields of the node and adds the elements for a known tag; any other tag gets
  /// names but no elements.
  /// </summary>
  private void DefineSegment(String s, SegmentNode aSS)
  {
    aSS.SetName(s);
    aSS.SetName2(s);
    if (Hl7Utilities.EqualsNullSafe(s, "FHS"))
    {
      // FHS and BHS share one layout apart from tag prefixes and labels: 14 entries, of which 3,
      // 4, 5, 6, 13 and 14 are HD composites.
      AddElement(aSS, "FHS.1", 3, 1, 1, false, "File Field Separator");
      AddElement(aSS, "FHS.2", 1, 4, 4, false, "File Encoding Characters");
      AddComposite(aSS, "FHS.3", true, "File Sending Application", "HD");
      AddComposite(aSS, "FHS.4", true, "File Sending Facility", "HD");
      AddComposite(aSS, "FHS.5", true, "File Receiving Application", "HD");
      AddComposite(aSS, "FHS.6", true, "File Receiving Facility", "HD");
      AddElement(aSS, "FHS.7", 6, 1, 24, true, "File Creation Date/Time");
      AddElement(aSS, "FHS.8", 1, 0, 40, true, "File Security");
      AddElement(aSS, "FHS.9", 1, 0, 20, true, "File Name/ID");
      AddElement(aSS, "FHS.10", 1, 0, 80, true, "File Header Comment");
      AddElement(aSS, "FHS.11", 1, 0, 20, true, "File Control ID");
      AddElement(aSS, "FHS.12", 1, 0, 20, true, "Reference File Control ID");
      AddComposite(aSS, "FHS.13", true, "File Sending Network Address", "HD");
      AddComposite(aSS, "FHS.14", true, "File Receiving Network Address", "HD");
    }
    else if (Hl7Utilities.EqualsNullSafe(s, "BHS"))
    {
      AddElement(aSS, "BHS.1", 3, 1, 1, false, "Batch Field Separator");
      AddElement(aSS, "BHS.2", 1, 4, 4, false, "Batch Encoding Characters");
      AddComposite(aSS, "BHS.3", true, "Batch Sending Application", "HD");
      AddComposite(aSS, "BHS.4", true, "Batch Sending Facility", "HD");
      AddComposite(aSS, "BHS.5", true, "Batch Receiving Application", "HD");
      AddComposite(aSS, "BHS.6", true, "Batch Receiving Facility", "HD");
      AddElement(aSS, "BHS.7", 6, 1, 24, true, "Batch Creation Date/Time");
      AddElement(aSS, "BHS.8", 1, 0, 40, true, "Batch Security");
      AddElement(aSS, "BHS.9", 1, 0, 20, true, "Batch Name/ID");
      AddElement(aSS, "BHS.10", 1, 0, 80, true, "Batch Header Comment");
      AddElement(aSS, "BHS.11", 1, 0, 20, true, "Batch Control ID");
      AddElement(aSS, "BHS.12", 1, 0, 20, true, "Reference Batch Control ID");
      AddComposite(aSS, "BHS.13", true, "Batch Sending Network Address", "HD");
      AddComposite(aSS, "BHS.14", true, "Batch Receiving Network Address", "HD");
    }
    else if (Hl7Utilities.EqualsNullSafe(s, "MSH"))
    {
      // MSH holds 19 entries: 3 to 6 are HD composites, 7 is TS, 9 MSG, 11 PT, 12 VID and 19 CDE.
      AddElement(aSS, "MSH.1", 3, 1, 1, false, "Field Separator");
      AddElement(aSS, "MSH.2", 1, 4, 4, false, "Encoding Characters");
      AddComposite(aSS, "MSH.3", true, "Sending Application", "HD");
      AddComposite(aSS, "MSH.4", true, "Sending Facility", "HD");
      AddComposite(aSS, "MSH.5", true, "Receiving Application", "HD");
      AddComposite(aSS, "MSH.6", true, "Receiving Facility", "HD");
      AddComposite(aSS, "MSH.7", true, "Date/Time Of Message", "TS");
      AddElement(aSS, "MSH.8", 3, 0, 40, true, "Security");
      AddComposite(aSS, "MSH.9", false, "Message Type", "MSG");
      AddElement(aSS, "MSH.10", 3, 0, 20, false, "Message Control ID");
      AddComposite(aSS, "MSH.11", false, "Processing ID", "PT");
      AddComposite(aSS, "MSH.12", false, "Version ID", "VID");
      AddElement(aSS, "MSH.13", 4, 0, 15, true, "Sequence Number");
      AddElement(aSS, "MSH.14", 1, 0, 180, true, "Continuation Pointer");
      AddElement(aSS, "MSH.15", 1, 0, 2, true, "Accept Acknowledgment Type");
      AddElement(aSS, "MSH.16", 1, 0, 2, true, "Application Acknowledgment Type");
      AddElement(aSS, "MSH.17", 1, 0, 2, true, "Country Code");
      AddElement(aSS, "MSH.18", 1, 0, 6, true, "Character Set");
      AddComposite(aSS, "MSH.19", true, "Principal Language Of Message", "CDE");
    }
    else if (Hl7Utilities.EqualsNullSafe(s, TxeTag))
    {
      // TXE elements carry empty tags, unlike those of the other segments.
      AddElement(aSS, "", 4, 1, 10, false, "Number of Included Segments");
      AddElement(aSS, "", 4, 1, 5, false, "Number of Included Functional Groups");
    }
    else if (Hl7Utilities.EqualsNullSafe(s, "BTS"))
    {
      // Type 4 maps to N in Hl7Utilities.ParseDataTypeCode.
      AddElement(aSS, "BTS.1", 4, 1, 10, false, "Batch Message Count");
      AddElement(aSS, "BTS.2", 1, 1, 80, false, "Batch Comment");
      AddElement(aSS, "BTS.3", 4, 1, 100, false, "Batch Totals");
    }
    else if (Hl7Utilities.EqualsNullSafe(s, "FTS"))
    {
      AddElement(aSS, "FTS.1", 4, 1, 10, false, "File Batch Count");
      AddElement(aSS, "FTS.2", 1, 1, 80, false, "File Trailer Comment");
    }
  }
}
}
