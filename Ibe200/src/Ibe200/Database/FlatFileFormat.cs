/*
 * Describes a flat-file envelope in which every delimiter is switched off, so records are split by
 * field length. Four segment definitions (IXS, TXS, TXE and IXE) are built in the constructor and
 * shared through CreateNode and the Write methods. ClearRecord cuts a single-element record into
 * its defined fixed-width fields and tracks a version value through SetText. WriteAttribute fills
 * that version from the record text and copies it into the group's values.
 */
using Ibe200.Database;
using System;
using System.Text;
namespace Ibe200.Database {
internal class FlatFileFormat : RecordCodecBase {
private const int InterchangeStartIndex=0;
private const int TransactionStartIndex=1;
private const int TransactionEndIndex=2;
private const int InterchangeEndIndex=3;
private const string InterchangeStart="IXS";
private const string TransactionStart="TXS";
private const string TransactionEnd="TXE";
private const string InterchangeEnd="IXE";
private SegmentNode interchangeStartSegment=new SegmentNode();
private SegmentNode transactionStartSegment=new SegmentNode();
private SegmentNode transactionEndSegment=new SegmentNode();
private SegmentNode interchangeEndSegment=new SegmentNode();
public FlatFileFormat() {
InitSlots();
BuildSegments();
}
public override void ResetState() {
base.ResetState();
}
public override int GetDepth() {
return 4;
}
public override void ResetBuffer(Delimiters delimiters) {
// All five separators are set to the zero character, so no delimiter splits the input.
delimiters.SetElementSeparator((char)0);
delimiters.SetSegmentTerminator((char)0);
delimiters.SetSubElementSeparator((char)0);
delimiters.SetRepetitionSeparator((char)0);
delimiters.SetReleaseCharacter((char)0);
}
public override string FormatValue(SegmentGroup group) {
return "";
}
public override string FormatDetail(SegmentGroup group) {
return "";
}
public override string FormatText(SegmentGroup group) {
// Index 2 is the CtrlNum field in the TXS layout.
return group.GetSegmentValue(2);
}
public override string FormatIndent(SegmentGroup group) {
return "";
}
public override string FormatFirst(SegmentGroup group) {
return group.GetSegment(0).GetCurrentRaw();
}
public override void ClearRecord(SegmentGroup group) {
if(TransactionStart.Equals(group.GetDefinitionName())) {
// Element 1 is the TXS Version field; its raw text becomes the stored version, and a TXE record
// clears it again.
SetText(group.GetSegment(1).GetCurrentRaw());
}
else if(Hl7Utilities.EqualsNullSafe(group.GetDefinitionName(),TransactionEnd)) {
SetText("");
}
else if(InterchangeStart.Equals(group.GetDefinitionName())||TransactionEnd.Equals(group.GetDefinitionName())) {
return;
}
else {
SegmentNode definition=group.GetDefinition();
// A record is split only when it arrived as one element and its definition has several fields;
// other records keep their elements as they are.
if(definition!=null&&group.SegmentCount()==1&&definition.GetElementCount()>1) {
// Fields are cut from the front in order. With widths 3, 2 and 5 and the text ABC01, the fields
// become ABC, 01 and five spaces, because a short remainder is right-padded and every later field
// is padded from empty.
string remaining=group.GetSegment(0).GetCurrentValue();
for(int i=0;i<definition.GetElementCount();i++) {
ElementDefinition field=(ElementDefinition)definition.GetElement(i);
// A missing element slot is appended when the loop reaches it.
if(group.SegmentCount()==i) {
group.AddSegment(new RepeatingElement());
}
RepeatingElement element=group.GetSegment(i);
element.SetElement(field);
string value=remaining;
if(value.Length>field.GetMaxLength()) {
value=StringUtil.Substring(value,0,field.GetMaxLength());
remaining=StringUtil.Substring(remaining,field.GetMaxLength());
}
else {
StringBuilder padded=new StringBuilder(value);
AppendRepeated(field.GetMaxLength()-value.Length,' ',padded);
value=padded.ToString();
remaining="";
}
element.SetCurrentValue(value);
}
}
}
}
public override bool CanWriteHeader() {
return false;
}
public override bool CanWriteBody() {
return false;
}
public override bool IsValid() {
return false;
}
public override bool CanWrite() {
return false;
}
public override bool CanPad() {
return false;
}
public override bool IncludesValue() {
return false;
}
public override int GetDefaultWidth() {
return 3;
}
public override SegmentGroup CreateRecord(ParseContext context,string text) {
return null;
}
public override SegmentNode CreateNode(string tag) {
if(InterchangeStart.Equals(tag)) {
return interchangeStartSegment;
}
if(TransactionStart.Equals(tag)) {
return transactionStartSegment;
}
if(TransactionEnd.Equals(tag)) {
return transactionEndSegment;
}
if(InterchangeEnd.Equals(tag)) {
return interchangeEndSegment;
}
return null;
}
public override string GetSignature() {
return "";
}
public override void WriteFooter(SegmentGroup group) {
group.SetDefinition(interchangeStartSegment);
}
public override void WriteBody(SegmentGroup group) {
}
public override void WriteAttribute(DocumentNode document,string code,SegmentGroup group) {
if(group.SegmentCount()==1) {
RepeatingElement element=group.GetSegment(0);
string controlNumber="";
string value=element.GetCurrentValue();
int start=0;
// Leading carriage returns and line feeds are skipped before the fixed offsets are applied.
for(;start<value.Length&&(value[start]=='\r'||value[start]=='\n');start++) {
}
// The version is taken at offsets start+3 to start+5 and stored through SetText. The control
// number at start+28 to start+33 is kept only when the text reaches that far, and otherwise stays
// empty.
if(start>=0&&value.Length>=start+5) {
controlNumber=StringUtil.Substring(value,start+3,start+5);
SetText(controlNumber);
if(value.Length>=start+33) {
controlNumber=StringUtil.Substring(value,start+28,start+33);
}
else {
controlNumber="";
}
}
// Values 0, 1 and 2 receive the message code, the stored version and the control number.
group.SetValue(0,code);
group.SetValue(1,GetText());
group.SetValue(2,controlNumber);
}
else {
group.SetDefinition(transactionStartSegment);
}
// The TXS definition is linked to the given document on every call, whichever branch ran.
transactionStartSegment.SetParent(document);
}
public override void WriteNamedRecord(DocumentNode document,SegmentGroup header,SegmentGroup group,int count) {
group.SetDefinition(transactionEndSegment);
group.SetNumericValue(0,count);
}
public override void WriteValueRecord(SegmentGroup header,SegmentGroup group,int count) {
group.SetDefinition(interchangeEndSegment);
}
public override void FinishRecord(SegmentGroup group) {
}
private void InitSlots() {
// Positions line up with the six-entry slot lists of the other codecs; the empty entries at 1 and
// 4 stand where those lists hold a group start and a group end.
Slots=new string[]{InterchangeStart,"",TransactionStart,TransactionEnd,"",InterchangeEnd};
}
private void BuildSegments() {
interchangeStartSegment.Reset();
transactionStartSegment.Reset();
transactionEndSegment.Reset();
interchangeEndSegment.Reset();
DefineSegment(InterchangeStart,interchangeStartSegment);
DefineSegment(TransactionStart,transactionStartSegment);
DefineSegment(TransactionEnd,transactionEndSegment);
DefineSegment(InterchangeEnd,interchangeEndSegment);
}
private void DefineSegment(string tag,SegmentNode segment) {
segment.SetName(tag);
segment.SetName2(tag);
// Only TXS and TXE get fields; IXS and IXE stay without elements.
if(TransactionStart.Equals(tag)) {
segment.AddSimpleElementFull("Type",4,3,3,true,"Message Type");
segment.AddSimpleElementFull("Version",4,2,2,true,"Version Number");
segment.AddSimpleElementFull("CtrlNum",4,5,5,true,"Control Number");
}
else if(TransactionEnd.Equals(tag)) {
segment.AddSimpleElementFull("",4,1,10,false,"Number of Included Segments");
segment.AddSimpleElementFull("",4,1,5,true,"Number of Included Functional Groups");
}
}
}
}
