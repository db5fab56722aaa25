/*
 * Describes a batch interchange layout whose envelope is built from STX, BAT, EOB and END segment
 * definitions and whose delimiters are fixed by ResetBuffer rather than read from the data. The
 * constructor defines those four segments once, and CreateNode returns the same instances
 * afterwards, so the Write methods and the header parser share one definition per tag.
 * CreateRecord runs the STX header text through a private SchemaParser2 using the work buffer's
 * delimiters. ClearRecord takes a value out of MHD groups and stores it through SetText.
 */
using Ibe200.Database;
namespace Ibe200.Database {
internal class BatchFormat : RecordCodecBase {
private SchemaParser2 parser=new SchemaParser2();
private SegmentNode stxSegment=new SegmentNode();
private SegmentNode batSegment=new SegmentNode();
private SegmentNode eobSegment=new SegmentNode();
private SegmentNode endSegment=new SegmentNode();
public BatchFormat() {
parser.Initialize(null);
// Six envelope tags; MHD and MTR get no definition here, so CreateNode returns null for them.
Slots=new string[]{"STX","BAT","MHD","MTR","EOB","END"};
DefineSegment("STX",stxSegment);
DefineSegment("BAT",batSegment);
DefineSegment("EOB",eobSegment);
DefineSegment("END",endSegment);
}
public override void ResetState() {
base.ResetState();
parser.Initialize(null);
}
public override int GetDepth() {
return 3;
}
public override void Reset() {
base.Reset();
parser.Reset();
}
public override void ResetBuffer(Delimiters delimiters) {
delimiters.SetElementSeparator('+');
delimiters.SetSegmentTerminator('\'');
delimiters.SetSubElementSeparator(':');
// The zero character leaves repetition separation switched off for this layout.
delimiters.SetRepetitionSeparator((char)0);
delimiters.SetReleaseCharacter('?');
delimiters.SetTrailerSeparator('=');
}
public override string FormatValue(SegmentGroup group) {
return "";
}
public override string FormatDetail(SegmentGroup group) {
return "";
}
public override string FormatText(SegmentGroup group) {
return group.GetSegmentValue(0);
}
public override string FormatFirst(SegmentGroup group) {
// Element 1 yields its first repetition when any repetitions exist, otherwise its raw text.
RepeatingElement element=group.GetSegment(1);
if(element.GetRepetitionCount()>0) {
return element.GetRepetitionAt(0).GetValue();
}
return element.GetCurrentRaw();
}
public override void ClearRecord(SegmentGroup group) {
string name=group.GetDefinitionName();
if("MHD".Equals(name)) {
RepeatingElement element=group.GetSegment(1);
// At least two repetitions are needed; the second one's value is stored through SetText, and
// groups with fewer repetitions are left unchanged.
if(element.GetRepetitionCount()>=2) {
SetText(element.GetRepetitionAt(1).GetValue());
}
}
}
public override string GetSignature() {
return "";
}
public override SegmentGroup CreateRecord(ParseContext context,string text) {
return ParseHeader(context,text);
}
/// <summary>
/// The shared field instances are returned, so a change made to a returned definition is seen by
/// every group that uses it.
/// </summary>
public override SegmentNode CreateNode(string tag) {
if("STX".Equals(tag)) {
return stxSegment;
}
if("BAT".Equals(tag)) {
return batSegment;
}
if("EOB".Equals(tag)) {
return eobSegment;
}
if("END".Equals(tag)) {
return endSegment;
}
return null;
}
public override string FormatIndent(SegmentGroup group) {
return "";
}
public override bool IncludesValue() {
return false;
}
public override void WriteFooter(SegmentGroup group) {
group.SetDefinition(CreateNode("STX"));
}
public override void WriteBody(SegmentGroup group) {
group.SetDefinition(CreateNode("BAT"));
}
public override void WriteAttribute(DocumentNode document,string code,SegmentGroup group) {
if(document!=null) {
group.SetDefinition(document.GetChildAsElement(0));
}
else {
group.SetDefinitionName("MHD");
}
}
public override void FinishRecord(SegmentGroup group) {
}
private SegmentGroup ParseHeader(ParseContext context,string text) {
// This is an ordinal check, so the header text must begin with the exact STX tag, or error 1099 is
// thrown before any parsing.
if(!text.StartsWith("STX",System.StringComparison.Ordinal)) {
throw new EngineException(1099,"Could not locate STX segment. Make sure the Encoding set matches the document encoding.");
}
// The work buffer itself is handed to the parser, not a copy, so parsing uses whatever delimiters
// ResetBuffer or earlier loading left there.
Delimiters delimiters=GetWorkBuffer();
// Clearing the parser and seeding it with the STX definition makes the text read against that
// layout; Flush must run before GetLastEntry returns the finished group.
parser.ClearCurrent();
parser.SetDelimiters(delimiters);
parser.SetCurrentSegment(CreateNode("STX"));
parser.ParseText(context,text);
parser.Flush();
return parser.GetLastEntry();
}
private void DefineSegment(string tag,SegmentNode segment) {
segment.SetName(tag);
segment.SetName2(tag);
if("STX".Equals(tag)) {
segment.AddCompositeElement("STX1",false);
CompositeNode first=segment.GetCompositeElement(0);
first.AddSimpleElement(1,0,-1,false);
first.AddSimpleElement(3,1,1,false);
segment.AddCompositeElement("STX2",false);
CompositeNode second=segment.GetCompositeElement(1);
second.AddSimpleElement(3,0,-1,true);
second.AddSimpleElement(3,0,-1,true);
segment.AddCompositeElement("STX3",false);
CompositeNode third=segment.GetCompositeElement(2);
third.AddSimpleElement(3,0,-1,false);
third.AddSimpleElement(3,0,-1,true);
segment.AddCompositeElement("STX4",false);
CompositeNode fourth=segment.GetCompositeElement(3);
fourth.AddSimpleElement(5,6,6,false);
fourth.AddSimpleElement(6,6,6,true);
segment.AddSimpleElementFlagged("STX5",3,0,-1,false);
segment.AddSimpleElementFlagged("STX6",3,0,-1,true);
segment.AddSimpleElementFlagged("STX7",3,0,-1,true);
segment.AddSimpleElementFlagged("STX8",3,1,1,true);
}
else if(!Hl7Utilities.EqualsNullSafe(tag,"BAT")&&!Hl7Utilities.EqualsNullSafe(tag,"EOB")&&Hl7Utilities.EqualsNullSafe(tag,"END")) {
segment.AddSimpleElement("END1",4,1,5);
}
}
}
}
