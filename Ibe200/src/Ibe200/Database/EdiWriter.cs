/*
 * Produces structured interchange output one segment at a time, and collects validation errors
 * raised while input is processed. EdiWriter walks a nested state of interchange, group and
 * transaction; each Start call closes deeper open levels first, and each End call writes a trailer
 * through the current codec strategy. Elements, components and repetitions are placed into a
 * pending SegmentGroup by index cursors, and FlushSegment encodes that group and sends the bytes
 * to the output stream and to listeners. ValidationErrorRecorder stores a capped list of
 * validation errors and forwards every one to a listener, while EventForwarder relays parser
 * events to that same listener; InterchangeMetadata holds interchange header values.
 */
namespace Ibe200.Database {
using Core;

using System;
using System.IO;
using System.Text;

/// <summary>
/// Parser subclass that keeps a capped list of validation errors and also passes each error on to
/// the listener given to its constructor.
/// </summary>
internal class ValidationErrorRecorder:EdiParser2, IEdiEvents{

 /// <summary>
 /// Upper bound on stored errors; the constructor sets it to 200 and the MaxValidationErrors
 /// property can change it.
 /// </summary>
 private int maxValidationErrors;
 /// <summary>
 /// Set only when the listener implements IEdiEvents; while it is null, FireValidationError neither
 /// records nor forwards anything.
 /// </summary>
 private IEdiEvents events;
 private Core.ObjectList errors = new Core.ObjectList();
    
 /// <summary>
 /// The base parser receives an EventForwarder around the same listener, so ordinary parse events
 /// and recorded errors reach one target.
 /// </summary>
 public ValidationErrorRecorder(object listener, object owner) :base(new EventForwarder((IEdiEvents)listener),owner){

 if (listener != null && listener is IEdiEvents) {this.events = (IEdiEvents) listener;}

   // Cross-field validation is switched on for every instance, so the recorder also sees errors
   // that span several fields.
   SetCrossFieldValidationEnabled(true);
   this.maxValidationErrors = 200;
  }

 /// <summary>
 /// Errors raised through the interface are routed into this class's own ReportError override
 /// rather than being handled here.
 /// </summary>
 void IEdiEvents.FireError(int errorCode, string description){ ReportError(errorCode, description); }

 /// <summary>
 /// Returns the live list itself, so later errors appear in a list the caller already holds.
 /// </summary>
 public Core.ObjectList GetErrors(){ return this.errors; }
  
 /// <summary>
 /// Empties the stored list first, then calls Parse, so that run's errors are collected into an
 /// empty list.
 /// </summary>
 public void ClearErrors(){  errors.Clear();
  Parse();} 
	
 /// <summary>
 /// A query returns the current limit as text; a set stores the new integer and returns an empty
 /// string; other property names go to the base class.
 /// </summary>
 protected internal override string ApplyProperty(ConfigItem item) 		
 {		
  if (item.Is("MaxValidationErrors")) {		
   if (item.IsQuery()) {return "" + this.maxValidationErrors;}		
   this.maxValidationErrors = item.GetInt();		
  }else {return base.ApplyProperty(item);}		
  return "";		
 }

 public override void OnSegmentError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementIndex, int line, int column)
   {  FireValidationError(errorCode, message, segmentNumber, segmentTag, technicalErrorCode, segmentErrorCode, elementErrorCode, elementIndex, line, column); }

 /// <summary>
 /// The listener receives every error, but only the first maxValidationErrors are stored. With the
 /// default of 200, the 201st error is forwarded and not added to the list.
 /// </summary>
 public void  FireValidationError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementIndex, int line, int column){

   if (events != null) {

    if (this.errors.Size() < this.maxValidationErrors){
     this.errors.Add(new NativeValidationErrorDetail(errorCode,message,segmentNumber,segmentTag,technicalErrorCode,segmentErrorCode,elementErrorCode,elementIndex,line,column));
    }

    this.events.FireValidationError(errorCode, message, segmentNumber, segmentTag, technicalErrorCode, segmentErrorCode, elementErrorCode, elementIndex, line, column);  
   }
  } 
}

/// <summary>
/// Adapter that relays each parser event unchanged to an IEdiEvents target.
/// </summary>
internal class EventForwarder:IEdiParserEvents{

 private IEdiEvents target;

 public EventForwarder(IEdiEvents target){
  this.target = target;
 }

 public void FireError(int errorCode, string description){ target.FireError(errorCode, description); }

 /// <summary>
 /// Warnings are not relayed; every call throws an EngineException.
 /// </summary>
 public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition){ throw new EngineException("Impossible."); }

 public void FireResolveSchema(string transactionCode, string standardVersion){ target.FireResolveSchema(transactionCode, standardVersion); }

 public void FireStartInterchange(string tag, string controlNumber, string fullSegment){ target.FireStartInterchange(tag, controlNumber, fullSegment); }

 public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment){ target.FireStartFunctionalGroup(tag, controlNumber, fullSegment); }

 public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment){ target.FireStartTransaction(tag, controlNumber, code, fullSegment); }

 public void FireStartLoop(string name){ target.FireStartLoop(name); }

 public void FireEndLoop(){ target.FireEndLoop(); }

 public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment){ target.FireEndTransaction(tag, controlNumber, count, fullSegment); }

 public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment){ target.FireEndFunctionalGroup(tag, controlNumber, count, fullSegment); }

 public void FireEndInterchange(string tag, string controlNumber, string fullSegment){ target.FireEndInterchange(tag, controlNumber, fullSegment); }

 public void FireSegment(string tag, string name, string loopName, string fullSegment){ target.FireSegment(tag, name, loopName, fullSegment); }
}
    
/// <summary>
/// Writer that builds output at four nested levels (none, interchange, group, transaction). The
/// codec returned by GetStrategy decides header and trailer content, and GetMode selects XML, JSON
/// or delimited encoding when a segment is flushed.
/// </summary>
internal class EdiWriter:EdiSchemaLoop{

 /// <summary>
 /// Levels are ordered integers, so CloseLevelsAbove can close everything deeper than a given level
 /// by comparing state against it.
 /// </summary>
 private const int  StateNone = 0;
 private const int  StateInterchange = 1; 
 private const int  StateGroup = 2;
 private const int  StateTransaction = 3;     
     
 private const int WriteModeCreate = 0;
 private const int WriteModeOverwrite = 1;
 private const int WriteModeAppend = 2; 

 private const int FormatEdifact = 1;
 private const int FormatXml = 2;
 private const int FormatHl7 = 5;
 private const int FormatJson = 6;

 /// <summary>
 /// 0 adds nothing after a segment, 1 adds a carriage return, 2 adds a line feed, and any other
 /// value adds CrLf.
 /// </summary>
 private int segmentSuffix = 0;	
 private int fileWriteMode = 0;
 private bool schemaWritten = false;
 /// <summary>
 /// Current nesting level; previousState records the level a transaction was opened from, so
 /// EndTransaction can return there.
 /// </summary>
 private int state = 0;
 private int previousState = 0;
 /// <summary>
 /// Counts groups in the current interchange. StartInterchange and ResetState set it to 0, and it
 /// then chooses which count goes into the interchange trailer.
 /// </summary>
 private int groupCount = -1;
 private int transactionCount = 0;
 private int segmentCount = 0;
 /// <summary>
 /// Running number given to each segment by BeginSegment. ResetState sets it to 0 only when a new
 /// output starts.
 /// </summary>
 private int segmentIndex = 0;
 /// <summary>
 /// Cursors into the pending segment. A component or subcomponent cursor of -1 means nothing has
 /// been written yet, so the pre-increment in WriteComponent or WriteSubComponent yields index 0.
 /// </summary>
 private int elementIndex = 0;
 private int componentIndex = 0;
 private int subComponentIndex = 0;
 /// <summary>
 /// True between BeginElement and EndElement; EndElement advances elementIndex only while this is
 /// set.
 /// </summary>
 private bool elementOpen = false;
 private string typeElement = "";
 private string fileName = "";
 /// <summary>
 /// Holds the bytes of a finished memory output, so GetOutputBytes still works after the memory
 /// stream has been closed.
 /// </summary>
 private TextBuffer outputBuffer = new TextBuffer();
 private Core.ObjectList loopStack;	
 private SegmentGroup currentSegment;
 private SegmentGroup interchangeHeader;
 private SegmentGroup groupHeader;
 private SegmentGroup transactionHeader;	
 private DocumentNode transactionSchema;
 private Core.StreamHelper outputStream;
 /// <summary>
 /// True when this writer created the stream or was told to close a caller's stream; FinishOutput
 /// closes and drops the stream only in that case.
 /// </summary>
 private bool ownsStream = false;
 private IWarningEvents events;
 private JsonParser jsonWriter;	
 private bool includeUna = true;
 private bool transactionOnly = false;
 private bool includeEmptyElements = true;
 private bool expandQualifierValues = false;
 private string controllingAgency = "UN";
 private string encoding = "ascii";
 private bool crossFieldValidation = false;
 private bool fieldDatatypeValidation = false;
 private bool closeStreamAfterInterchange = false;
 private bool disableMemoryOutput = false;
 
 /// <summary>
 /// The listener is kept only when it implements IWarningEvents; otherwise errors, warnings and
 /// output bytes are not reported to anyone.
 /// </summary>
 public EdiWriter(object listener, object owner):base(owner){

  if (listener != null && listener is IWarningEvents) {this.events = (IWarningEvents) listener;}  
  ResetAll(); 
}

 /// <summary>
 /// Only a call with finish set does anything, closing all open levels and finishing the output;
 /// any exception from that is discarded.
 /// </summary>
 public override void Flush(bool finish){
  try{
   if (finish) {
    FinishOutput();
    }
  }catch (System.Exception){}
 }

 public bool GetCrossFieldValidation(){ return crossFieldValidation; }

 public void SetCrossFieldValidation(bool value) {crossFieldValidation = value;}

 public bool GetFieldDatatypeValidation(){ return fieldDatatypeValidation; }

 public void SetFieldDatatypeValidation(bool value) {fieldDatatypeValidation = value;}

 public int GetFileWriteMode(){ return fileWriteMode; }

 /// <summary>
 /// Values outside 0 to 2 fall back to create mode; for example, 5 is stored as 0.
 /// </summary>
 public void SetFileWriteMode(int value) {
  fileWriteMode = value;
  if (fileWriteMode < 0 || fileWriteMode > 2) {fileWriteMode = 0;}
 }

 public bool GetTransactionOnly(){ return transactionOnly; }

 public void SetTransactionOnly(bool value) {transactionOnly = value;}

 public bool GetIncludeEmptyElements(){ return includeEmptyElements; }

 public void SetIncludeEmptyElements(bool value) {includeEmptyElements = value;}

 public bool GetExpandQualifierValues(){ return expandQualifierValues; }

 public void SetExpandQualifierValues(bool value) {expandQualifierValues = value;}

 public string GetControllingAgency(){ return controllingAgency; }

 public void SetControllingAgency(string value) {controllingAgency = value;}

 public string GetEncoding(){ return encoding; }

 public void SetEncoding(string value) {encoding = value;}

 public string GetFileName(){ return fileName; }

 /// <summary>
 /// Clearing schemaWritten makes the next interchange write the codec signature again at the top of
 /// the new file.
 /// </summary>
 public void SetFileName(string value){fileName = value; schemaWritten = false;}
  
 public int GetSegmentSuffix() { return segmentSuffix; }
  
 /// <summary>
 /// Ignored while any level is open, so the suffix cannot change inside an interchange.
 /// </summary>
 public void SetSegmentSuffix(int value) { if (state == 0){ segmentSuffix = value;}}
 
 public bool GetIncludeUna(){ return includeUna; }

 public void SetIncludeUna(bool value) {includeUna = value;}

 public void SetSchemaWritten(bool value) {schemaWritten = value;}

 /// <summary>
 /// In XML mode the flag goes to SetSkipEmpty on the document builder; in JSON mode it goes to
 /// SetCompact. Other modes ignore it.
 /// </summary>
 public void SetPrettyPrint(bool pretty) {
  if (GetMode() == FormatXml && GetStrategy() != null) {((EdiDocumentBuilder) GetStrategy()).SetSkipEmpty(pretty); }
  if (GetMode() == FormatJson && GetStrategy() != null) {((EdiWriter2) GetStrategy()).SetCompact(pretty); }
 }

 /// <summary>
 /// If a memory stream is still attached, for example when the interchange has not been finished,
 /// its current contents are copied into the buffer before the bytes are returned.
 /// </summary>
 public byte[] GetOutputBytes(){ 
  if (this.outputStream != null && this.outputStream is Core.MemoryOutputStream) {
   this.outputBuffer.SetBytes(((Core.MemoryOutputStream) outputStream).ToArray()); 
  }
  return outputBuffer.GetBytes(); 
 }

 public bool GetCloseStreamAfterInterchange(){ return closeStreamAfterInterchange; }

 public void SetCloseStreamAfterInterchange(bool value) {closeStreamAfterInterchange = value;}

 public bool GetDisableMemoryOutput(){ return disableMemoryOutput; }

 public void SetDisableMemoryOutput(bool value) {disableMemoryOutput = value;}
  
 public void Reset(){ ResetAll();}

 /// <summary>
 /// Writes any pending segment and flushes the stream, but leaves the stream open and the nesting
 /// state unchanged.
 /// </summary>
 public void Close(){
  if (currentSegment != null) {FlushSegment();}
  if (outputStream != null) {
   try{
    outputStream.Flush();
   }catch (IOException ex){
    throw Hl7Utilities.WrapException(ex);
   }    
  }
 }

 /// <summary>
 /// An EngineException from any step is reported to the listener and then rethrown. Other exception
 /// types pass through without being reported.
 /// </summary>
 public void StartInterchange(string text){

  RecordCodecBase codec = GetStrategy();
  EngineException error = null;

  // Any interchange still open is closed first, which writes its trailers and finishes its output
  // before a new one begins.
  CloseLevelsAbove(StateNone);

  if (GetMode() == FormatJson) {typeElement = ((EdiWriter2) codec).TypeElement;}

  try{

   PrepareOutput();

   // Segments would run together without any separator. For example, in EDIFACT mode with a zero
   // segment terminator, suffix 0 and no positive default width, error 1010 is raised.
   if (GetMode() != FormatXml && GetNode().SegmentTerminator() == 0 && segmentSuffix == 0 && codec.GetDefaultWidth() <= 0) {
    throw new EngineException(1010, "Suffix is required when segment delimiter is empty.");
   }

   codec.SetText(text);
   
   // The signature (for example an EDIFACT service string) is written only once per file or
   // stream, until SetFileName, SetOutputStream or a reset clears schemaWritten.
   if (includeUna && !schemaWritten) {
    schemaWritten = true;
    WriteText(codec.GetSignature());
   }

   state = StateInterchange;

   // The header is created and left open as the current segment, so later calls can add elements
   // before it is flushed.
   if (codec.CanWriteBody()) {
    interchangeHeader = new SegmentGroup();
    codec.WriteFooter(interchangeHeader);
    BeginSegment(interchangeHeader);
    }

   groupCount = 0;   
  }catch(EngineException ex){
   error = ex;
  } finally {
    if (error != null) {ReportError(error.GetCode(), error.GetDescription());}
   }

  if (error != null) {throw error;}
}

 public void StartGroup(){

  EngineException error = null;

  RecordCodecBase codec = GetStrategy();
  
  // An open transaction is closed first, so its trailer comes before the new group header.
  CloseLevelsAbove(StateInterchange);

  try{
   
   PrepareOutput();
   
   if (currentSegment != null) {
    // In HL7 mode an interchange header with no entries is not flushed here. BeginSegment then
    // replaces the current segment, while interchangeHeader still refers to that header for the
    // trailer.
    if (!(state == 1 && GetMode() == FormatHl7 && currentSegment.SegmentCount() <= 0)) {
     FlushSegment();
    }
   }

   state = StateGroup;
   groupHeader = new SegmentGroup();
   codec.WriteBody(groupHeader);
   BeginSegment(groupHeader);

   // Resetting transactionCount means the group trailer counts only this group's transactions.
   transactionCount = 0;
   groupCount++;    
  }catch (EngineException ex){
   error = ex;
  } finally {
    if (error != null) {ReportError(error.GetCode(), error.GetDescription());}
   }

  if (error != null) {throw error;}
}

 public void StartTransaction(string code){

  EngineException error = null;

  RecordCodecBase codec = GetStrategy();
  
  // Closes a transaction that is still open, but keeps an open group, so the new transaction
  // belongs to that group.
  CloseLevelsAbove(StateGroup);

  try{
   
   PrepareOutput();
   
   if (currentSegment != null) {
    if (!(state == 1 && GetMode() == FormatHl7 && currentSegment.SegmentCount() <= 0)) {
     FlushSegment();
    }
   }
   
   transactionSchema = FindSchemaComponent(code);

   // A missing schema is reported as error 1005 but not thrown. The transaction still opens, and
   // segments are then written by tag name without definitions.
   if (transactionSchema == null) {
    string message = "Could not find schema for transaction set " + code;
    ReportError(1005, message);}

   // Saves whether the transaction was opened inside a group, directly inside an interchange, or
   // at no level, so the End methods can return to that level.
   previousState = state;
   state = StateTransaction; 

   if (codec.CanWrite()) {
    transactionHeader = new SegmentGroup();    
    // The controlling agency goes to EDIFACT or XML strategies before the header is built, so the
    // header can include it.
    if (codec.GetDepth() == FormatEdifact) {((EdifactSyntax) codec).SetServiceTag(GetControllingAgency());}
    else if (codec.GetDepth() == FormatXml) {((EdiDocumentBuilder) codec).SetReleaseName(GetControllingAgency());}

    codec.WriteAttribute(transactionSchema, code, transactionHeader);
    BeginSegment(transactionHeader);

    // The header is counted as the first segment, so the trailer's count includes both the header
    // and the trailer.
    segmentCount = 1;
   } else {
    segmentCount = 0;
   }

   transactionCount++;
   // Each transaction starts with an empty loop stack; StartLoop and EndLoop rely on it existing.
   loopStack = new Core.ObjectList(); 
  }catch (EngineException ex){
   error = ex;
  } finally {
    if (error != null) {ReportError(error.GetCode(), error.GetDescription());}
   }

  if (error != null) {throw error;}
}

 public void StartSegmentWithTag(string tag)
  {  StartSegment(tag, null, null, false); }

 public void StartSegment(string tag, string name, string raw, bool outsideTransaction){

  // TA1 is accepted only directly inside an interchange. Any other tag needs an open transaction
  // unless outsideTransaction is set.
  if (tag.Equals("TA1")) {
   if (state != StateInterchange) {
    throw Hl7Utilities.ErrorWithMessage("Cannot create a new TA1 segment before creating a interchange first.");
   }
  }else if (state != StateTransaction && !outsideTransaction) {
   throw Hl7Utilities.ErrorWithMessage("Cannot create a new segment before creating a transaction first.");
  }
  
  if (currentSegment != null) {FlushSegment();}

  // With a schema, the segment definition is looked up by tag and, failing that, created by the
  // codec. If neither gives a definition, an undefined-segment error is thrown.
  if (transactionSchema != null) {
    SegmentNode definition = transactionSchema.FindSegment(tag);
   if (definition == null) {definition = GetStrategy().CreateNode(tag);}

   if (definition == null) {
    throw Hl7Utilities.UndefinedSegmentError(tag);
    }

   SegmentGroup segment = new SegmentGroup();
   segment.SetDefinition(definition);
   if (!Hl7Utilities.IsNullOrEmpty(name)) {
    segment.SetDefinitionName(name);
   }
   if (!Hl7Utilities.IsNullOrEmpty(raw)) {
    segment.SetRawValue(raw);
   }
   BeginSegment(segment);
  }else {
   SegmentGroup segment = new SegmentGroup();
   // Without a schema the segment is only named, using the explicit name when given and the tag
   // otherwise.
   segment.SetDefinitionName(Hl7Utilities.IsNullOrEmpty(name) ? tag : name);
   if (!Hl7Utilities.IsNullOrEmpty(raw)) {
    segment.SetRawValue(raw);
   }
   BeginSegment(segment);
  }
  // Counted for the transaction trailer; segments written outside a transaction are counted too.
  segmentCount++;
 }

 public void EndSegment(){ FlushSegment(); }

 /// <summary>
 /// May also be reached from EndGroup, EndInterchange or CloseCurrentLevel, so it first writes
 /// whatever segment is pending.
 /// </summary>
 public void EndTransaction(){

  FlushSegment();
  
  RecordCodecBase codec = GetStrategy();

  // segmentCount is raised before the trailer is written, so the trailer counts itself. For
  // example, header 1 plus 3 segments is 4, and the trailer makes it 5.
  if (state == StateTransaction && codec.CanPad()) {
   segmentCount++;
   currentSegment = new SegmentGroup();
   codec.WriteNamedRecord(transactionSchema, transactionHeader, currentSegment, segmentCount);
   FlushSegment();
  }

  transactionSchema = null;
  transactionHeader = null;

  // In transaction-only mode there is no enclosing level, so the output is finished right away
  // instead of returning to previousState.
  if (GetTransactionOnly()) {
   state = StateNone;
   FinishOutput();
   return;
  }
   
  state = previousState;  
 }

 public void EndGroup(){

  FlushSegment();

  // A transaction still open is closed first, so its trailer comes before the group trailer.
  if (state == StateTransaction) {
   EndTransaction();
    }  

    if (state != StateGroup) {
     throw Hl7Utilities.ErrorWithMessage("There is no open functional group");
    }

  RecordCodecBase codec = GetStrategy();

    // The codec depth is compared with the HL7 value; for any other depth a group trailer is
    // written with this group's transaction count.
    if (codec.GetDepth() != FormatHl7) {
     currentSegment = new SegmentGroup();
     codec.WriteDetailRecord(groupHeader, currentSegment, transactionCount);
     FlushSegment();
    }
   
   state = StateInterchange;
   groupHeader = null; 
 }

 public void EndInterchange(){

  FlushSegment();

  if (state == StateGroup) {
   EndGroup();
  }else if (state == StateTransaction) {
   // An open transaction is closed through EndGroup when it was opened inside a group, which also
   // writes the group trailer; otherwise EndTransaction returns directly to the interchange.
   if (previousState == StateGroup) {
    EndGroup();
   }else {
    EndTransaction();
   }
  }

  RecordCodecBase codec = GetStrategy();

  if (state == StateInterchange && codec.IsValid()) {
   currentSegment = new SegmentGroup();
   // The trailer count is the number of groups when there were any, and otherwise the number of
   // transactions. For example, 0 groups and 3 transactions give 3, while 2 groups give 2.
   codec.WriteValueRecord(interchangeHeader, currentSegment, groupCount == 0 ? transactionCount : groupCount);
   FlushSegment();
  }
  
  state = StateNone;
  interchangeHeader = null;
    
  FinishOutput();   
 }

 /// <summary>
 /// With previous set, the index is one less because EndElement has already moved past the element
 /// just written.
 /// </summary>
 public void SetElementValue(string name, bool previous){

  int index = (previous ? elementIndex - 1 : elementIndex);
  RepeatingElement element = null;
  
  if (index < currentSegment.SegmentCount()) {element = currentSegment.GetSegment(index);}

  // If no element exists yet at that position, ValidateSegmentExists is asked for the index before
  // the element is fetched again.
  if (element == null) {
   currentSegment.ValidateSegmentExists(index);
   element = currentSegment.GetSegment(index);}

  element.SetName(name);
 }

 /// <summary>
 /// Loops nest through loopStack. A loop named "*" is tracked but writes no XML or JSON markup, so
 /// start and end calls still pair up.
 /// </summary>
 public void StartLoop(string name){

  if (state != StateTransaction) {
   throw Hl7Utilities.ErrorWithMessage("Cannot start a loop before creating a transaction first.");
  }

  if (currentSegment != null) { FlushSegment();}

  // The name is pushed before any markup is written, so EndLoop can pop it and emit the matching
  // closing tag or JSON brackets.
  loopStack.Add(name);

  if (GetMode() == FormatXml && CompareText(name, "*") != 0) {
   string tag = "<" + name + " type=\"Loop\">"; WriteText(tag);
  }

  if (GetMode() == FormatJson && CompareText(name, "*") != 0) {
   jsonWriter.StartObject();
   // The JSON loop becomes an object with a type property set to "Loop" and a named array that
   // holds the loop's segments until EndLoop closes them.
   jsonWriter.WriteProperty(typeElement, "Loop", 2);
   jsonWriter.WriteName(name);
   jsonWriter.StartArray();
  }
 }

 public void EndLoop(){

  // The stack is created only by StartTransaction, so it must exist before this is called.
  if (loopStack.Size() == 0) {
   throw Hl7Utilities.ErrorWithMessage("No loop need to end.");
  }

  if (currentSegment != null) {FlushSegment();}

  string name = (string) loopStack.LastElement();
  loopStack.RemoveAt(loopStack.Size()-1);

  if (GetMode() == FormatXml && CompareText(name, "*") != 0) {
   WriteText("</" + name + ">");
  }

  if (GetMode() == FormatJson && CompareText(name, "*") != 0) {
   jsonWriter.EndArray();
   jsonWriter.EndObject();
  }
 }

 /// <summary>
 /// BeginElement closes any element still open, the value goes at the current index, and EndElement
 /// moves the index on by one.
 /// </summary>
 public void WriteElement(string value){
  EnsureSegment();

  BeginElement();
  currentSegment.SetValue(elementIndex, value);
  EndElement();
 }

 /// <summary>
 /// Advances past a position without setting a value, leaving that element empty.
 /// </summary>
 public void WriteEmptyElement(){
  EnsureSegment();
  BeginElement();
  EndElement();
 }
	
 public void StartElement(){
  EnsureSegment();
  componentIndex++;
  subComponentIndex = -1;
 }
	
 public void NextRepetition(){
  EnsureSegment();
  subComponentIndex++;
 }	

 /// <summary>
 /// Leaving the previous element open would put two values at one index, so it is ended first.
 /// </summary>
 public void BeginElement(){
  EnsureSegment();

  if (elementOpen) {
   EndElement();
  }

  // When the segment has a definition but that definition has no element at elementIndex, error
  // 1010 is thrown rather than writing past the schema.
  if (currentSegment.GetDefinitionElement(elementIndex) == null && currentSegment.GetDefinition() != null) {
   throw new EngineException(1010, "Transaction schema does not include a data element at position " + elementIndex);
  }
               
  componentIndex = -1;
  subComponentIndex = -1;
  elementOpen = true; 
 }

 public void EndElement(){ 
  EnsureSegment(); 
  if (elementOpen) {elementIndex++;
  elementOpen = false;}
 }

 /// <summary>
 /// Requires a codec that supports repeats and a non-zero repetition separator; both are checked
 /// before the segment is changed.
 /// </summary>
 public void StartRepetition(){ 
  EnsureSegment(); 
  if (!GetStrategy().CanWriteHeader()) {
   throw new EngineException(1010, "The current EDI standard/version does not support repeatable elements.");
  }

  if (GetNode().RepetitionSeparator() == 0) {
   throw new EngineException(1010, "A RepeatDelimiter must be set before starting a new document if repeated elements are used.");
  }

  // After EndElement the index has already moved on, so it is stepped back to add the repetition
  // to the element just written. For example, with elementIndex 3 after writing element 2, the
  // repetition goes to element 2, and the next WriteElement fills it and moves to 3 again.
  if (!elementOpen) {
   elementIndex--;
  }

  currentSegment.GetSegment(elementIndex).AddRepetition(); 
  componentIndex = -1;
  subComponentIndex = -1;
 }

 public void WriteComponent(string value){
  EnsureSegment();

  if (!elementOpen) {
   throw new EngineException(1010, "StartElement must be called before calling WriteComponentString.");
  }
      
  // Pre-increment turns the starting -1 into component 0. The subcomponent cursor is reset so that
  // subcomponents of this component start at 0.
  currentSegment.SetComponentValue(elementIndex, ++componentIndex, value);
  subComponentIndex = -1; 
 }

 public void WriteSubComponent(string value){
  EnsureSegment();

  if (!elementOpen) {
   throw new EngineException(1010, "StartElement must be called before calling WriteComponentString.");
  }

  // Subcomponents attach to the component last written by WriteComponent.
  currentSegment.SetSubValue(elementIndex, componentIndex, ++subComponentIndex, value); 
 }

 /// <summary>
 /// Writes caller-supplied text directly, followed by the segment suffix, and counts it as one
 /// transaction for the interchange trailer.
 /// </summary>
 public void WriteRawSegment(string text){
  FlushSegment();

  if (state == StateTransaction) {
   throw Hl7Utilities.ErrorWithMessage("Cannot write a new transaction until the previous one has been closed.");
  }

  transactionSchema = null;
  transactionHeader = null;
  WriteText(text);
  transactionCount++;
 }

 /// <summary>
 /// Replacing the stream also makes the next interchange write the signature again.
 /// </summary>
 public void SetOutputStream(Core.StreamHelper stream) {outputStream = stream; schemaWritten = false;}

 /// <summary>
 /// Only XML output gets these markers. A pending segment is flushed first, and only if it has
 /// entries, so the marker comes after it.
 /// </summary>
 public void WriteFunctionalGroupMarker(bool start){
  if (GetMode() == FormatXml) {
   if (currentSegment != null) {if (currentSegment.SegmentCount() > 0) {FlushSegment();}}
   WriteText("<" + (start ? "FunctionalGroup" : "/FunctionalGroup") + ">");
  }
 }

 /// <summary>
 /// Each recognised name returns the current value as text for a query, or applies the new value
 /// and returns an empty string. Boolean values are returned as "True" or "False". The delimiter
 /// setters ignore changes while any level is open.
 /// </summary>
 protected internal override string ApplyProperty(ConfigItem item) 		
 {		
  if (item.Is("ElementDelimiter")) {
   if (item.IsQuery()) {return "" + GetElementDelimiter();}
   SetElementDelimiter(ReadChar(item));
  } else if (item.Is("SegmentDelimiter")) {
   if (item.IsQuery()) {return "" + GetSegmentDelimiter();}
   SetSegmentDelimiter(ReadCharValue(item, true));
  } else if (item.Is("ComponentDelimiter")) {
   if (item.IsQuery()) {return "" + GetComponentDelimiter();}
   SetComponentDelimiter(ReadChar(item));
  } else if (item.Is("ReleaseChar")) {
   if (item.IsQuery()) {return "" + GetReleaseChar();}
   SetReleaseChar(ReadChar(item));
  } else if (item.Is("RepetitionChar")) {
   if (item.IsQuery()) {return "" + GetRepetitionChar();}
   SetRepetitionChar(ReadChar(item));
  } else if (item.Is("IncludeUNA")) {
   if (item.IsQuery()) {return "" + GetIncludeUna();}
   SetIncludeUna(item.GetBool());
  } else if (item.Is("EdifactSyntaxVersion")) {
   if (item.IsQuery()) {return "" + GetEdifactSyntaxVersion();}
   SetEdifactSyntaxVersion(item.GetInt());
  } else if (item.Is("SegmentSuffix")) {
   if (item.IsQuery()) {return "" + GetSegmentSuffix();}
   SetSegmentSuffix(item.GetInt());
  } else if (item.Is("encoding")) {
   if (item.IsQuery()) {return GetEncoding();}
   SetEncoding(item.GetValue());
  } else if (item.Is("CloseStreamAfterInterchange")) {
   if (item.IsQuery()) {return "" + GetCloseStreamAfterInterchange();}
   SetCloseStreamAfterInterchange(item.GetBool());
  } else if (item.Is("CrossFieldValidationEnabled")) {
   if (item.IsQuery()) {return "" + GetCrossFieldValidation();}
   SetCrossFieldValidation(item.GetBool());
  } else if (item.Is("FieldDatatypeValidationEnabled")) {
   if (item.IsQuery()) {return "" + GetFieldDatatypeValidation();}
   SetFieldDatatypeValidation(item.GetBool());
  } else if (item.Is("TransactionOnly")) {
   if (item.IsQuery()) {return "" + GetTransactionOnly();}
   SetTransactionOnly(item.GetBool());
  } else if (item.Is("IncludeEmptyElements")) {
   if (item.IsQuery()) {return "" + GetIncludeEmptyElements();}
   SetIncludeEmptyElements(item.GetBool());
  } else if (item.Is("ExpandQualifierValues")) {
   if (item.IsQuery()) {return "" + GetExpandQualifierValues();}
   SetExpandQualifierValues(item.GetBool());
  } else if (item.Is("UNH2ControllingAgency")) {
   if (item.IsQuery()) {return GetControllingAgency();}
   SetControllingAgency(item.GetValue());
  } else {return base.ApplyProperty(item);}
  return "";
  }
  
 /// <summary>
 /// Moves elementIndex forward until the definition element matches the schema element of the given
 /// element. Positions skipped this way stay empty. Going past the definition's element count
 /// throws an undefined-segment error.
 /// </summary>
 public void WriteElementDefinition(RepeatingElement element, string name){

  SegmentNode definition = currentSegment.GetDefinition();

  SchemaNode3 schemaElement = element.GetElement();

  if (schemaElement != null && definition != null) {
   SchemaNode3 current = currentSegment.GetDefinitionElement(elementIndex);

   while (!current.IsSameAs(schemaElement)) {
    elementIndex++;
    if (elementIndex >= definition.GetElementCount()) { throw Hl7Utilities.UndefinedSegmentError(element.GetName());}
    current = currentSegment.GetDefinitionElement(elementIndex);
   }
  }
 
  // A composite element is written as one element holding components. Each repeat after the first
  // opens a repetition on that still-open element.
  if (element.HasComposite()) {
   int repeatCount = element.GetRepeatCount();

   if (repeatCount > 0) {

    BeginElement();

    for (int repeat = 0; repeat < repeatCount; repeat++) {
     element.SetRepeatIndex(repeat);
     if (repeat > 0) {StartRepetition();}
     EdiElementCollection components = element.GetCurrentRepetition();
     // When a repetition has no parsed components, its raw text is written as a single component.
     if (components == null || components.GetChildCount() <= 0) {
      WriteComponent(element.GetCurrentRaw()); 
     }else {
      for (int c = 0; c < components.GetChildCount(); c++) {
       EdiElement component = components.GetChildAt(c);
       bool hasChildren = component.HasChildren();
            
       // A component that has children is written empty, and its content is then written as
       // subcomponents.
       WriteComponent(hasChildren ? "" : component.GetValue());
            
       if (hasChildren) {
        // If the component reports children but counts none, its own value is written as one
        // subcomponent.
        if (component.CountChildren() <= 0) {
         WriteSubComponent(component.GetValue());
        }else {
         for (int s = 0; s < component.GetChildCount(); s++) {
          EdiElement subComponent = component.GetChildAt(s);
          WriteSubComponent(subComponent.GetValue());
         }
        }
       }
      }
     }
    }
    EndElement();
   }else {
    BeginElement();
    EdiElementCollection components = element.GetCurrentRepetition();
    if (components == null || components.GetChildCount() <= 0) {
     WriteComponent(element.GetCurrentRaw()); 
    }else {
     for (int c = 0; c < components.GetChildCount(); c++) {
      EdiElement component = components.GetChildAt(c);
      bool hasChildren = component.HasChildren();
      
      WriteComponent(hasChildren ? "" : component.GetValue());
      
      if (hasChildren) {
       if (component.CountChildren() <= 0) {
        WriteSubComponent(component.GetValue());
       }else {
        for (int s = 0; s < component.GetChildCount(); s++) {
         EdiElement subComponent = component.GetChildAt(s);
         WriteSubComponent(subComponent.GetValue());
        }
       }
      }
     }
    }
    EndElement();
   }

  }else {
   int repeatCount = element.GetRepeatCount();
   if (repeatCount > 0) {

    for (int repeat = 0; repeat < repeatCount; repeat++) {
     element.SetRepeatIndex(repeat);
     // A simple element is written once per repeat. StartRepetition steps the closed index back,
     // so each later value lands in the same element.
     if (repeat > 0) {StartRepetition();}

     WriteElement(element.GetCurrentRaw());
    }
   }else {
    WriteElement(element.GetCurrentRaw());
   }
  }

  // The element just written is named at the previous index, because writing it already advanced
  // elementIndex.
  SetElementValue(name, true);
 }

 /// <summary>
 /// Returns position, file settings, state and cursors to their defaults, and closes any stream.
 /// Options such as includeUna, encoding and the validation flags keep their values.
 /// </summary>
 private void ResetAll(){
  this.segmentSuffix = 0;
  this.fileWriteMode = WriteModeCreate;
  this.schemaWritten = false;
  this.previousState = StateNone;
  this.transactionSchema = null;
  this.loopStack = null;
  this.fileName = "";

  this.outputBuffer.Clear();
  SetPosition(0);

  ResetState();

  // The stream is closed even when it was supplied by the caller; an IOException on close is
  // ignored.
  if (outputStream != null) {
   try{
    outputStream.Close();
   }catch (IOException){}
   outputStream = null;
  }

  // A new JSON writer is created each time, so JSON nesting left open by a previous run does not
  // carry over.
  jsonWriter = new JsonParser(events, syncRoot);	
 }
	
 /// <summary>
 /// Clears the level, counters, headers and cursors, but leaves configuration and the output stream
 /// alone.
 /// </summary>
 private void ResetState(){

  state = StateNone;
  segmentIndex = 0;
  segmentCount = 0;
  groupCount = 0;
  transactionCount = 0;

  currentSegment = null;
  groupHeader = null;
  interchangeHeader = null;
  transactionHeader = null;
	
  elementIndex = 0;
  componentIndex = 0;
  subComponentIndex = 0;
  elementOpen = false;
 }

 protected internal char GetComponentDelimiter() {return GetNode().SubElementSeparator();}

 /// <summary>
 /// Each delimiter setter has an effect only while no level is open; calls made later are silently
 /// ignored.
 /// </summary>
 protected internal void SetComponentDelimiter(char value){ if (state == StateNone){GetNode().SetSubElementSeparator(value);} }

 protected internal char GetElementDelimiter() {return GetNode().ElementSeparator();}

 protected internal void SetElementDelimiter(char value){ if (state == StateNone){GetNode().SetElementSeparator(value);} }

 protected internal char GetSegmentDelimiter() {return GetNode().SegmentTerminator();}

 protected internal void SetSegmentDelimiter(char value){ if (state == StateNone){GetNode().SetSegmentTerminator(value);} }

 protected internal char GetRepetitionChar(){ return GetNode().RepetitionSeparator();}

 protected internal void SetRepetitionChar(char value){ if (state == StateNone){GetNode().SetRepetitionSeparator(value);} }

 protected internal char GetReleaseChar(){ return GetNode().ReleaseCharacter();}

 protected internal void SetReleaseChar(char value){ if (state == StateNone){GetNode().SetReleaseCharacter(value);} }

 /// <summary>
 /// Returns 0 unless the current mode is EDIFACT; the setter likewise ignores other modes.
 /// </summary>
 private int GetEdifactSyntaxVersion(){ if (GetMode() == FormatEdifact) {return ((EdifactSyntax) GetStrategy()).GetSyntaxVersion();} return 0; }

 private void SetEdifactSyntaxVersion(int version){ if (GetMode() == FormatEdifact) {((EdifactSyntax) GetStrategy()).SetSyntaxVersion(version);} }
	  
 /// <summary>
 /// Runs only when no level is open, which means at the first Start call of a new output.
 /// </summary>
 private void PrepareOutput(){
  
  if (state != StateNone) {return;}

  // In create mode an existing file stops the write before anything is opened, with error
  // ErrorWriteFailed.
  if (fileName.Length > 0 && GetFileWriteMode() == WriteModeCreate && Hl7Utilities.IsValidDocument(fileName)) {
   throw new EngineException(ErrorWriteFailed, "File \"" + fileName + "\" exists and FileWriteMode is not set to overwrite or append.");
  }

  ResetState();
 
  ownsStream = false;

  if (outputStream == null) {

   if (fileName.Length > 0) {
    try{
     // The append flag is true only for append mode.
     outputStream = new FileOutputStream(fileName, GetFileWriteMode() == WriteModeAppend);
    }catch (FileNotFoundException ex){
     throw new EngineException(ErrorWriteFailed, "An I/O exception has occurred: " + EngineException.GetMessage(ex));
    }
   } else if (!disableMemoryOutput) {
    outputStream = new MemoryOutputStream();
   }

   // Streams created here belong to the writer; a caller's stream belongs to the writer only when
   // closeStreamAfterInterchange is set.
   ownsStream = true;

  }else {
   ownsStream = closeStreamAfterInterchange;
  }
 }

 /// <summary>
 /// Closes all levels, flushes, and releases a stream the writer owns. Streams the writer does not
 /// own are flushed and left open.
 /// </summary>
 private void FinishOutput(){

  CloseLevelsAbove(StateNone);
  
  try{

   if (outputStream != null) {
    outputStream.Flush();
    if (ownsStream) {
     // Memory contents are copied into outputBuffer before Close, so GetOutputBytes can still
     // return them afterwards.
     if (outputStream is MemoryOutputStream) {
      outputBuffer.SetBytes(((MemoryOutputStream) outputStream).ToArray());
     }
     outputStream.Close();
     // Clearing the field makes the next PrepareOutput open a new stream.
     outputStream = null;
    }
   }
  }catch (IOException){
   throw new EngineException(ErrorWriteFailed, "Error writing data.");
  }
 }

 /// <summary>
 /// Each CloseCurrentLevel call lowers state by at least one level, so the loop ends once state is
 /// at or below the given level.
 /// </summary>
 private void CloseLevelsAbove(int level) {while (state > level){CloseCurrentLevel();}}

 private void EnsureSegment(){ 
  if (currentSegment == null) {
   throw new EngineException(1010, "A new segment must be started before writing elements or components to it."); 
  }
 }

 private void CloseCurrentLevel(){
  FlushSegment();
  switch(state){
   case StateInterchange: EndInterchange(); break;
   case StateGroup: EndGroup(); break;
   case StateTransaction: EndTransaction();break;
  }
 }
				      
 /// <summary>
 /// Encodes the pending segment in the current mode and writes it to the stream and the listener.
 /// With no pending segment it only resets the cursors, which is why callers call it freely before
 /// starting new work.
 /// </summary>
 private void FlushSegment(){
	   
  StringBuilder text = new StringBuilder();
  string suffix = "";
  int headerMode = 0;
	try{	
 	 if (currentSegment != null) {
 	  // Header segments are completed by the codec before they are validated or encoded.
 	  FinishControlSegment(); 
	  // Validation runs only at a non-zero validation level. The datatype flag decides strict
	  // checking, and cross-field checks run only when that flag is also set.
	  if (GetValidationLevel() != 0) {
 	   currentSegment.SetStrict(GetFieldDatatypeValidation());
	   currentSegment.ValidateSegments(this, true);
   	   if (GetCrossFieldValidation()) {currentSegment.ValidateDefinition(this);}	   
 	  }

   if (GetMode() == FormatXml) {
    if (segmentSuffix == 1) {suffix = "\r";}
    else if (segmentSuffix == 2) {suffix = "\n";}
    else if (segmentSuffix != 0) {suffix = CrLf;}
    EdiDocumentBuilder builder = (EdiDocumentBuilder) GetStrategy();

    builder.SetDescriptionMode(GetXmlCommentLevel());
    builder.WriteNode(currentSegment, suffix, GetIncludeEmptyElements(), GetExpandQualifierValues(), text);    
   }else if (GetMode() == FormatJson) {
    ((EdiWriter2) GetStrategy()).WriteNode(currentSegment, GetIncludeEmptyElements(), GetExpandQualifierValues(), text, jsonWriter);
   }else {
    if (GetMode() == FormatHl7) {
     // In HL7 mode a FHS segment at interchange level, BHS at group level, or MSH at transaction
     // level is encoded in header mode 1.
     if ((state == StateInterchange && Hl7Utilities.EqualsNullSafe(currentSegment.GetDefinitionName(), "FHS")) || (state == StateGroup && Hl7Utilities.EqualsNullSafe(currentSegment.GetDefinitionName(), "BHS")) || (state == StateTransaction && Hl7Utilities.EqualsNullSafe(currentSegment.GetDefinitionName(), "MSH"))) {
      headerMode = 1;
     }
    }
    currentSegment.AppendSegments(GetNode(), headerMode, GetIncludeEmptyElements(), text);    
   }

   // Text is turned into bytes with the configured encoding, which is "ascii" by default.
   byte[] bytes = StringUtil.GetBytes(text.ToString(), GetEncoding());

   if (outputStream != null) {
    outputStream.Write(bytes);
   }
   RaiseOutput(bytes);

   currentSegment = null;
   // JSON output gets no segment suffix.
   if (GetMode() != FormatJson) {
    WriteSuffix();
   }
  } 
 }catch (IOException ex){
  throw Hl7Utilities.WrapException(ex);
 } finally {
 currentSegment = null;
 elementIndex = 0;
 componentIndex = -1;
 subComponentIndex = -1;      
 } 
}

 /// <summary>
 /// Only the three header segments are passed to FinishRecord; comparison is by reference.
 /// </summary>
 private void FinishControlSegment(){ if (currentSegment == interchangeHeader || currentSegment == groupHeader || currentSegment == transactionHeader) {GetStrategy().FinishRecord(currentSegment);} }

 /// <summary>
 /// Makes the given group the pending segment, resets the cursors and gives it the next running
 /// index.
 /// </summary>
 private void BeginSegment(SegmentGroup segment){
  currentSegment = segment;
  subComponentIndex = -1;
  componentIndex = -1;
  elementIndex = 0;
  elementOpen = false;

  segment.SetSegmentIndex(segmentIndex++);
 }

 private void WriteText(string text){ 
  byte[] bytes = StringUtil.GetBytes(text, GetEncoding());
  WriteBytes(bytes, 0, bytes.Length);
 }
	
 /// <summary>
 /// Empty or null data is skipped entirely, suffix included; any other write is followed by the
 /// segment suffix.
 /// </summary>
 private void WriteBytes(byte[] data, int offset, int length) {

  try{

   if (data != null && length > 0) {

    if (outputStream != null) {
     outputStream.Write(data, offset, length);
    }  
    RaiseOutput(data);
    WriteSuffix();
   }
  } catch (IOException ex) {
      throw Hl7Utilities.WrapException(ex);   
  }
 }
	  
 /// <summary>
 /// For example, segmentSuffix 1 gives a carriage return, 2 a line feed, 3 CrLf, and 0 nothing.
 /// </summary>
 private void WriteSuffix(){

  byte[] bytes;

  if (segmentSuffix == 1) {
   bytes = StringUtil.GetBytes("\r", GetEncoding());
  }else if (segmentSuffix == 2) {
   bytes = StringUtil.GetBytes("\n", GetEncoding());
  }else if (segmentSuffix != 0) {
   bytes = StringUtil.GetBytes(CrLf, GetEncoding());
  } else {return;}

  if (outputStream != null) {
   outputStream.Write(bytes);
  }
  RaiseOutput(bytes);
 }

 public override void ReportError(int errorCode, string description) {
  if (events != null) {
   events.FireError(errorCode, description);
  }
 }
 
 /// <summary>
 /// Validation errors from segments are passed to the listener as warnings. technicalErrorCode,
 /// line and column are dropped.
 /// </summary>
 public override void OnSegmentError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column)
   {  RaiseWarning(errorCode, message, segmentNumber, segmentTag, segmentErrorCode, elementErrorCode, elementPosition); }

 public virtual void RaiseWarning(int warnCode, string message, int segmentNumber, string segmentTag, string segmentErrorCode, string elementErrorCode, int elementPosition) {
  if (events != null) {
   events.FireWarning(warnCode, message, segmentNumber, segmentTag, segmentErrorCode, elementErrorCode, elementPosition);
  }
 }

 public virtual void RaiseOutput(byte[] data) {
  if (events != null) {
   events.FireOutput(data);
  }
 }
}

/// <summary>
/// Plain holder for values taken from an interchange header, plus the raw bytes they came from.
/// </summary>
internal class InterchangeMetadata:CloneableBase{

 private byte[] data;
 private string sender;
 private string receiver;
 private bool ackRequested;
 private string controlNumber;
 private string date;
 private string time;
 private string version;
 private string usageIndicator;
 private string appReference;
 private string priority;

 public byte[] GetData() {return data;}

 public void SetData(byte[] value) {data = value;}

 /// <summary>
 /// Stores the result of StringUtil.CopyRange for the given offset and length as the raw data.
 /// </summary>
 public void SetDataRange(byte[] value, int offset, int length) {SetData(StringUtil.CopyRange(value, offset, length));}

 public string GetSender() {return sender;}

 public void SetSender(string value) {sender = value;}

 public string GetReceiver() {return receiver;}

 public void SetReceiver(string value) {receiver = value;}

 public bool GetAckRequested() {return ackRequested;}

 public void SetAckRequested(bool value) {ackRequested = value;}

 public string GetControlNumber() {return controlNumber;}

 public void SetControlNumber(string value) {controlNumber = value;}

 public string GetDate() {return date;}

 public void SetDate(string value) {date = value;}

 public string GetTime() {return time;}

 public void SetTime(string value) {time = value;}

 public string GetVersion() {return version;}

 public void SetVersion(string value) {version = value;}

 public string GetUsageIndicator() {return usageIndicator;}

 public void SetUsageIndicator(string value) {usageIndicator = value;}

 public string GetAppReference() {return appReference;}

 public void SetAppReference(string value) {appReference = value;}

 public string GetPriority() {return priority;}

 public void SetPriority(string value) {priority = value;}

 public InterchangeMetadata(){}
}
}
