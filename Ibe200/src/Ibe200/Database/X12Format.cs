/*
 * Describes the X12 envelope: the ISA, GS, GE and IEA segment definitions, the default separators,
 * and the checks applied when the interchange header is read. CreateRecord takes the element
 * separator and terminator from the ISA text itself and parses ISA with a private SchemaParser2.
 * It then reads the component separator, the version and an optional repetition separator from the
 * parsed fields and loads them into the work buffer. The version from ISA12 or GS08 is kept
 * through SetText; it decides CanWriteHeader and is written into GS by WriteBody.
 */
using Ibe200.Database;
using System;
namespace Ibe200.Database {
internal class X12Format : RecordCodecBase {
private const int IsaControlNumberIndex=12;
private const int GsControlNumberIndex=5;
private const int ModeDefault=0;
private const int ModeAlternate=1;
/// <summary>
/// Both constructors and Initialize set validateLength true, allowShort false and spaceTrimmed
/// true.
/// </summary>
private bool useRepetition;
private bool validateLength;
private bool allowShort;
private bool spaceTrimmed;
private SchemaParser2 parser=new SchemaParser2();
private SegmentNode isaSegment=new SegmentNode();
private SegmentNode gsSegment=new SegmentNode();
private SegmentNode geSegment=new SegmentNode();
private SegmentNode ieaSegment=new SegmentNode();
public X12Format() {
useRepetition=false;
validateLength=true;
allowShort=false;
spaceTrimmed=true;
InitSlots();
BuildSegments();
}
public X12Format(bool repetition) {
useRepetition=repetition;
validateLength=true;
allowShort=false;
spaceTrimmed=true;
InitSlots();
BuildSegments();
}
public void Initialize(bool repetition) {
base.ResetState();
parser.Initialize(null);
useRepetition=repetition;
validateLength=true;
allowShort=false;
spaceTrimmed=true;
}
public bool IsRepetitionEnabled() {
return useRepetition;
}
public void SetUseRepetition(bool value) {
useRepetition=value;
}
public bool IsLengthValidated() {
return validateLength;
}
public void SetLengthValidated(bool value) {
validateLength=value;
}
public bool IsShortAllowed() {
return allowShort;
}
public void SetShortAllowed(bool value) {
allowShort=value;
}
public bool IsSpaceTrimmed() {
return spaceTrimmed;
}
public void SetSpaceTrimmed(bool value) {
spaceTrimmed=value;
}
public override void SetActive(bool active) {
// Segments are rebuilt only on a real change, because AddField attaches descriptions only while
// the codec is active.
if(active!=IsActive()) {
base.SetActive(active);
BuildSegments();
}
}
public override int GetDepth() {
return 0;
}
public override void ResetBuffer(Delimiters delimiters) {
delimiters.SetElementSeparator('*');
delimiters.SetSegmentTerminator('~');
delimiters.SetSubElementSeparator('>');
delimiters.SetRepetitionSeparator('^');
delimiters.SetReleaseCharacter((char)0);
}
public override void Reset() {
base.Reset();
parser.Reset();
useRepetition=false;
allowShort=false;
spaceTrimmed=true;
}
public override string FormatValue(SegmentGroup group) {
// Index 12 is ISA13, the interchange control number, in the ISA layout built below.
return group.GetSegmentValue(IsaControlNumberIndex);
}
public override string FormatDetail(SegmentGroup group) {
return group.GetSegmentValue(5);
}
public override string FormatText(SegmentGroup group) {
return group.GetSegmentValue(1);
}
public override string FormatFirst(SegmentGroup group) {
return group.GetSegmentValue(0);
}
public override void ClearRecord(SegmentGroup group) {
if("GS".Equals(group.GetDefinitionName())) {
// GS08 sits at index 7, so at least eight elements are required before the version can be stored.
if(group.SegmentCount()<=7) {
throw new EngineException(1101,"Invalid segment: Missing elements in GS. Cannot parse version value.");
}
SetText(group.GetSegment(7).GetCurrentValue());
}
else if("ISA".Equals(group.GetDefinitionName())) {
if(group.SegmentCount()<16) {
throw new EngineException(1102,"Invalid segment: Missing elements in ISA or ISA too short.");
}
string value;
// With validation on, each element that has a definition must fit its bounds. An ISA02 of 9
// characters fails the 10-character minimum unless allowShort is set, and one of 11 characters
// always fails.
if(validateLength) {
for(int i=0;i<group.SegmentCount();i++) {
RepeatingElement element=group.GetSegment(i);
ElementDefinition field=(ElementDefinition)element.GetElement();
if(field!=null) {
string text=element.GetCurrentValue();
if(text.Length>field.GetMaxLength()||!allowShort&&text.Length<field.GetMinLength()) {
string message="Value for field "+field.GetName()+" has length ("+text.Length+") outside of range ["+field.GetMinLength()+","+field.GetMaxLength()+"].";
throw new EngineException(1099,message);
}
}
}
}
value=group.GetSegment(8).GetCurrentValue();
// The date and time checks on ISA09 and ISA10 run whether or not length validation is on.
if(value.Length!=6||!Hl7Utilities.IsAllDigits(value)||!Hl7Utilities.IsValidDate(value,"yyMMdd")) {
throw new EngineException(1103,"ISA09 contains invalid date.");
}
value=group.GetSegment(9).GetCurrentValue();
if(value.Length!=4||!Hl7Utilities.IsAllDigits(value)||!Hl7Utilities.IsValidDate(value,"HHmm")) {
throw new EngineException(1104,"ISA10 contains invalid time.");
}
}
}
public override bool CanWriteHeader() {
string version=GetText();
if(Hl7Utilities.IsNullOrEmpty(version)) {
return false;
}
// A version that cannot be parsed falls back to 401, so only a parsed value of 402 or more, such
// as 501, enables header writing.
int number=401;
try {
number=Hl7Utilities.ParseInt(version);
}
catch(Exception) {
}
return number>=402;
}
public override SegmentGroup CreateRecord(ParseContext context,string text) {
if(!text.StartsWith("ISA",System.StringComparison.Ordinal)) {
throw new EngineException(1003,"Did not find ISA segment");
}
// Index 3 is the character right after the ISA tag, which the data itself uses as its element
// separator.
char elementSeparator=text[3];
Delimiters delimiters=new Delimiters();
// The last character of the text is taken as the segment terminator; a trailing carriage return or
// line feed becomes the zero character instead.
char terminator=text[text.Length-1];
if(terminator=='\r'||terminator=='\n') {
terminator='\0';
}
delimiters.CopyFrom(GetWorkBuffer());
delimiters.SetElementSeparator(elementSeparator);
delimiters.SetSegmentTerminator(terminator);
// Sub-element and repetition separators are cleared for this parse, because their values are read
// afterwards from fields inside ISA.
delimiters.SetSubElementSeparator('\0');
delimiters.SetRepetitionSeparator('\0');
SegmentNode definition=CreateNode("ISA");
parser.ClearCurrent();
parser.SetDelimiters(delimiters);
parser.SetCurrentSegment(definition);
parser.ParseText(context,text);
parser.Flush();
SegmentGroup group=parser.GetLastEntry();
// At least 16 elements are needed to reach ISA16. A shorter result is returned with only its
// definition name set, and the work buffer is left unchanged.
if(group.SegmentCount()>=16) {
RepeatingElement element=group.GetSegment(group.SegmentCount()-1);
string value=element.GetCurrentValue();
char componentSeparator=value.Length>0?value[0]:(char)0;
// When spaceTrimmed is false, a space separator becomes the zero character; when it is true, a
// space is kept as it is.
if(!spaceTrimmed&&componentSeparator==' ') {
componentSeparator='\0';
}
delimiters.SetSubElementSeparator(componentSeparator);
element=group.GetSegment(11);
SetText(element.GetCurrentValue());
// The ISA12 version stored by SetText falls back to 401 if it cannot be parsed. ISA11 then
// supplies the repetition separator only for versions of 404 or higher with useRepetition set, and
// the letter U there leaves the separator unset.
int version=401;
try {
version=Hl7Utilities.ParseInt(GetText());
}
catch(Exception) {
}
if(version>=404&&useRepetition) {
element=group.GetSegment(10);
if(element.GetFirstChar()!='U') {
delimiters.SetRepetitionSeparator(element.GetFirstChar());
}
}
// The delimiters are loaded only after all three separator values are settled.
LoadBuffer(delimiters);
}
else {
group.SetDefinitionName("ISA");
}
return group;
}
public override SegmentNode CreateNode(string tag) {
if("ISA".Equals(tag)) {
return isaSegment;
}
if("GS".Equals(tag)) {
return gsSegment;
}
if("GE".Equals(tag)) {
return geSegment;
}
if("IEA".Equals(tag)) {
return ieaSegment;
}
return null;
}
public override string GetSignature() {
return "";
}
public override void WriteFooter(SegmentGroup group) {
group.SetDefinition(CreateNode("ISA"));
// The current component separator is written into ISA16, and U into ISA11.
group.SetValue(15,GetWorkBuffer().SubElementSeparator().ToString()??"");
group.SetValue(10,"U");
}
public override void WriteBody(SegmentGroup group) {
group.SetDefinition(CreateNode("GS"));
// GS08 receives the version stored by the last header that was read.
group.SetValue(7,GetText());
}
public override void WriteAttribute(DocumentNode document,string code,SegmentGroup group) {
if(document!=null) {
group.SetDefinition(document.GetChildAsElement(0));
}
else {
group.SetDefinitionName("ST");
}
group.SetValue(0,code);
}
public override void FinishRecord(SegmentGroup group) {
// Each matching group must carry its control number at index 12, 5 or 1, depending on which of the
// three checks its definition name passes; otherwise a missing-field error is thrown.
if(MatchesFirst(group.GetDefinitionName())) {
if(!group.IsSegmentPresent(IsaControlNumberIndex)) {
throw Hl7Utilities.MissingFieldValueError(group.GetName(),"Control Number");
}
}
else if(MatchesSecond(group.GetDefinitionName())) {
if(!group.IsSegmentPresent(5)) {
throw Hl7Utilities.MissingFieldValueError(group.GetName(),"Control Number");
}
}
else if(MatchesThird(group.GetDefinitionName())&&!group.IsSegmentPresent(1)) {
throw Hl7Utilities.MissingFieldValueError(group.GetName(),"Control Number");
}
}
private void DefineSegment(string tag,SegmentNode segment) {
segment.SetName(tag);
segment.SetName2(tag);
if(Hl7Utilities.EqualsNullSafe(tag,"ISA")) {
AddField(segment,"ISA01",1,2,2,false,"Authorization Information Qualifier");
AddField(segment,"ISA02",3,10,10,false,"Authorization Information");
AddField(segment,"ISA03",1,2,2,false,"Security Information Qualifer");
AddField(segment,"ISA04",3,10,10,false,"Security Information");
AddField(segment,"ISA05",1,2,2,false,"Interchange ID Qualifier");
AddField(segment,"ISA06",1,15,15,false,"Interchange Sender ID");
AddField(segment,"ISA07",1,2,2,false,"Interchange ID Qualifier");
AddField(segment,"ISA08",1,15,15,false,"Interchange Receiver ID");
AddField(segment,"ISA09",5,6,6,false,"Interchange Date");
AddField(segment,"ISA10",6,4,4,false,"Interchange Time");
AddField(segment,"ISA11",1,1,1,false,"Interchange Control Standards Identifier");
AddField(segment,"ISA12",1,5,5,false,"Interchange Control Version Number Code");
AddField(segment,"ISA13",4,9,9,false,"Inter Control Number");
AddField(segment,"ISA14",1,1,1,false,"Acknowlegment Requested Code");
AddField(segment,"ISA15",1,1,1,false,"Interchange Usage Indicator Code");
AddField(segment,"ISA16",1,1,1,false,"Component Element Separator");
}
else if(Hl7Utilities.EqualsNullSafe(tag,"GS")) {
AddField(segment,"GS01",1,2,2,false,"Functional Identifier Code");
AddField(segment,"GS02",1,2,15,false,"Application Sender's Code");
AddField(segment,"GS03",1,2,15,false,"Application Receiver's Code");
AddField(segment,"GS04",5,8,8,false,"Date");
AddField(segment,"GS05",6,4,8,false,"Time");
AddField(segment,"GS06",4,1,9,false,"Group Control Number");
AddField(segment,"GS07",1,1,2,false,"Responsible Agency Code");
AddField(segment,"GS08",1,1,IsaControlNumberIndex,false,"Version / Release / Industry Identifier Code");
}
else if(Hl7Utilities.EqualsNullSafe(tag,"GE")) {
AddField(segment,"GE01",4,1,6,false,"Number of Transaction Sets Included");
AddField(segment,"GE02",4,1,9,false,"Group Control Number");
}
else if(Hl7Utilities.EqualsNullSafe(tag,"IEA")) {
AddField(segment,"IEA01",4,1,5,false,"Number of Included Functional Groups");
AddField(segment,"IEA02",4,9,9,false,"Interchange Control Number");
}
}
private void AddField(SegmentNode segment,string name,int type,int minLength,int maxLength,bool optional,string description) {
segment.AddSimpleElementFull(name,type,minLength,maxLength,optional,description);
// The description is passed to Tracer only while the codec is active, for the element that was
// just appended.
if(IsActive()) {
Tracer.Describe(0,(ElementDefinition)segment.GetElement(segment.GetElementCount()-1),description);
}
}
private void InitSlots() {
Slots=new string[]{"ISA","GS","ST","SE","GE","IEA"};
}
private void BuildSegments() {
isaSegment.Reset();
gsSegment.Reset();
geSegment.Reset();
ieaSegment.Reset();
DefineSegment("ISA",isaSegment);
DefineSegment("GS",gsSegment);
DefineSegment("GE",geSegment);
DefineSegment("IEA",ieaSegment);
}
}
}
