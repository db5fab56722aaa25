/*
 * Turns a character stream, fed one character at a time, into segment groups, tracks envelope
 * nesting (interchange, group, message) and reports structure events to a handler. While state is
 * NEW_STREAM, TryCollectSegment buffers characters and cuts segments by the dialect's format code.
 * After the first segment, characters go to segmentParser, which Initialize binds to this parser.
 * ProcessSegment sorts each segment with the dialect's tag tests, generates headers and trailers
 * the input leaves out, keeps per-level counts and control numbers, and checks them at trailers.
 * MatchSchema walks a NodeCursor over the schema chosen in BeginSchemaSegment to bind definitions.
 * SetDialect must come before parsing, and Flush closes whatever is still open.
 */
using System;
using System.Text;
using Core;

namespace Ibe200.Database {
/*
 * InputMessageParser Class
 *
 * Purpose: Parses streams of characters into messages and segments
 * (depending upon the type of filestream).
 */
internal class EdiParser : IStructureEvents
{
  /// <summary>
  /// NEW_STREAM sends characters to TryCollectSegment; INSIDE_FILE sends them to segmentParser. It
  /// goes back to NEW_STREAM after an interchange end and when an HL7 header tag restarts
  /// collection.
  /// </summary>
  private int state = State_NEW_STREAM;
  private const int State_NEW_STREAM = 0;
  private const int State_INSIDE_FILE = 1;
  /// <summary>
  /// segmentBuffer holds the segment being collected in NEW_STREAM. rawBuffer holds every character
  /// since the last processed segment; ProcessSegment clears it at its end.
  /// </summary>
  private System.Text.StringBuilder segmentBuffer = new System.Text.StringBuilder();
  private System.Text.StringBuilder rawBuffer = new System.Text.StringBuilder();

  /// <summary>
  /// Pre-incremented in ProcessSegment and used as each group's segment index, so the first segment
  /// gets 1. Only ResetState sets it back to zero.
  /// </summary>
  private int segmentDepth = 0;	//segment depth
  /// <summary>
  /// For EDIFACT it stays false until the first nine characters have been checked for UNA; after
  /// that, segments are cut at the terminator. For XML and JSON the dialect's builder sets it.
  /// </summary>
  private bool delimiterSeen;

  // Control numbers read from the file. Used for validation.
  private string interchangeControlNumber;	// interchange control number
  private string groupControlNumber;	// group control number
  private string messageControlNumber;	// message control number
  /// <summary>
  /// Indexed by the kLevel constants. kLevelIc counts segments within the current message, kLevelMg
  /// counts messages in the current group and kLevelGp counts groups in the current interchange, as
  /// the resets and increments in ProcessSegment show.
  /// </summary>
  private int[] counts = new int[3]; // counts
  private const int kLevelIc = 0;
  private const int kLevelMg = 1;
  private const int kLevelGp = 2;

  // Input formats.
  private const int FormatX12 = 0;
  private const int FormatEdifact = 1;
  private const int FormatXml = 2;
  private const int FormatEscaped = 3;
  private const int FormatHl7 = 5;
  private const int FormatJson = 6;
  private const int FormatLineBased = 7;

  // Byte order mark, skipped before the first segment.
  private const char ByteOrderMark = (char) 65279;

  /// <summary>
  /// inInterchange and inMessage decide when ProcessSegment and Flush must generate a missing
  /// trailer.
  /// </summary>
  private bool inInterchange;	//inside an interchange
  private bool inMessage;	//inside a message
  private bool acknowledgeRequested;	//also validate segment definitions
  /// <summary>
  /// Passed to SetStrict on every group before its segments are validated.
  /// </summary>
  private bool lastSegmentMarked;
  /// <summary>
  /// When set, an X12 header may end early on CR, LF or the first character of segmentTerminator.
  /// </summary>
  private bool newlineTerminated;
  private string segmentTerminator = "";
  private RecordCodecBase dialect;
  private DocumentNode schema;
  /// <summary>
  /// Null when the current message has no schema, or after MatchSchema has popped past the root.
  /// MatchSchema then returns at once.
  /// </summary>
  private NodeCursor cursor = null;
  private IRecordSink errorReporter;
  private IStructureEvents handler;
  /// <summary>
  /// Zero turns off count, control number and segment validation. The constructor leaves it at 0;
  /// ResetState sets it to 1.
  /// </summary>
  private int reportLevel;		//validation level, 0 = none
  private ParseContext context;
  private SchemaParser2 segmentParser = new SchemaParser2();
  /// <summary>
  /// A reusable scratch group that lets a tag be matched against the schema before any data for it
  /// arrives.
  /// </summary>
  private SegmentGroup lookupGroup = new SegmentGroup();
  private bool shouldReport = true;

  /// <summary>
  /// Sets the same state as ResetState, except that reportLevel stays 0 and the control numbers
  /// stay null. segmentParser stays a SchemaParser2 until SetDialect picks one.
  /// </summary>
  public EdiParser(IStructureEvents handler) {
    this.handler = handler;
    segmentParser.Initialize(this);
    dialect = null;
    errorReporter = null;
    schema = null;
    state = State_NEW_STREAM;
    segmentDepth = 0;
    context = new ParseContext();
    delimiterSeen = false;
    inInterchange = false;
    inMessage = false;
    acknowledgeRequested = false;
    lastSegmentMarked = false;
    newlineTerminated = false;
    segmentTerminator = "";
    shouldReport = true;
    cursor = null;
    ResetCount(kLevelIc);
    ResetCount(kLevelMg);
    ResetCount(kLevelGp);
  }

  /// <summary>
  /// Drops the dialect and error reporter, so SetDialect must be called again before parsing.
  /// ResetState runs first, so the old segmentParser is reset before it is initialized again.
  /// </summary>
  public void Reset(IStructureEvents newHandler)
  {
    ResetState();
    segmentParser.Initialize(this);
    dialect = null;
    errorReporter = null;
    handler = newHandler;
    shouldReport = true;
  }

  /// <summary>
  /// Returns the interchange control number that FormatValue read at the interchange header. It
  /// becomes empty again at the interchange end.
  /// </summary>
  public string GetTransactionType()
  {
    return interchangeControlNumber;
  }

  /// <summary>
  /// Returns the message control number that FormatText read at the message header.
  /// </summary>
  public string GetGroupCode()
  {
    return messageControlNumber;
  }

  public bool IsDelimiterSeen()
  {
    return delimiterSeen;
  }

  public void SetDelimiterSeen(bool value)
  {
    delimiterSeen = value;
  }

  /// <summary>
  /// Replaces segmentParser, so any partial segment in the old one is dropped. A batch dialect
  /// (default width above zero) gets a NewlineSegmentBuilder; any other dialect gets a new
  /// SchemaParser2.
  /// </summary>
  public void SetDialect(RecordCodecBase value)
  {
    dialect = value;
    if (IsBatch())
    {
      segmentParser = new NewlineSegmentBuilder(dialect);
    }
    else
    {
      segmentParser = new SchemaParser2();
    }
    segmentParser.Initialize(this);

  }

  public DocumentNode GetSchema()
  {
    return schema;
  }

  public void SetSchema(DocumentNode value)
  {
    schema = value;
  }

  public void SetErrorReporter(IRecordSink value)
  {
    errorReporter = value;
  }

  public bool IsAcknowledgeRequested()
  {
    return acknowledgeRequested;
  }

  public void SetAcknowledgeRequested(bool value)
  {
    acknowledgeRequested = value;
  }

  public bool IsLastSegmentMarked()
  {
    return lastSegmentMarked;
  }

  public void SetLastSegmentMarked(bool value)
  {
    lastSegmentMarked = value;
  }

  public bool IsNewlineTerminated()
  {
    return newlineTerminated;
  }

  public void SetNewlineTerminated(bool value)
  {
    newlineTerminated = value;
  }

  public string GetSegmentTerminator()
  {
    return segmentTerminator;
  }

  public void SetSegmentTerminator(string value)
  {
    segmentTerminator = value;
  }

  public bool ShouldReport()
  {
    return shouldReport;
  }

  public void SetShouldReport(bool value)
  {
    shouldReport = value;
  }

  /// <summary>
  /// Holds what has been read since the last processed segment. It is empty right after each
  /// segment is processed.
  /// </summary>
  public string GetRawText()
  {
    //check for null
    if (rawBuffer.Length > 0)
    {
      return rawBuffer.ToString();
    }
    return "";

  }

  public int GetReportLevel()
  {
    return reportLevel;
  }

  public void SetReportLevel(int value)
  {
    reportLevel = value;
  }

  /// <summary>
  /// Clears the per-stream state but keeps the handler, dialect, error reporter,
  /// acknowledgeRequested and shouldReport. reportLevel goes back to 1, which turns validation on.
  /// </summary>
  public void ResetState()
  {
    schema = null;
    state = State_NEW_STREAM;
    segmentDepth = 0;
    context = new ParseContext();
    delimiterSeen = false;
    inInterchange = false;
    inMessage = false;
    lastSegmentMarked = false;
    newlineTerminated = false;
    segmentTerminator = "";
    cursor = null;
    reportLevel = 1;
    segmentParser.Reset();
    Hl7Utilities.TruncateBuilder(segmentBuffer, 0);
    Hl7Utilities.TruncateBuilder(rawBuffer, 0);
    ResetCount(kLevelIc);
    ResetCount(kLevelMg);
    ResetCount(kLevelGp);
    interchangeControlNumber = "";
    groupControlNumber = "";
    messageControlNumber = "";
  }

  /// <summary>
  /// At the start of a stream, when the dialect cannot write a body, it generates an interchange
  /// header and moves to INSIDE_FILE. Later characters then skip header collection.
  /// </summary>
  public void EnsureEnvelopeStarted()
  {
    if (state == State_NEW_STREAM)
    { //only for first time
      if (!this.dialect.CanWriteBody())
      {
        InsertInterchangeHeader();
        state = State_INSIDE_FILE;
      }
    }
  }

  /// <summary>
  /// segmentParser is flushed first so that a pending segment is processed before the envelope is
  /// closed. Only one trailer is generated here, and an open interchange takes precedence over an
  /// open message.
  /// </summary>
  public void Flush()
  {
    segmentParser.Flush();
    //done - close whatever is still open
    if (inInterchange && !this.dialect.IsValid())
    { //open interchange
      InsertInterchangeTrailer(); //force end-interchange
    }
    else if (inMessage && !this.dialect.CanPad())
    { //a message never closed
      InsertMessageTrailer(); //force end-msg
    }
  }

  //string parser to allow string-based testing
  public void ParseText(string text)
  {
    for (int i = 0; i < text.Length; i++)
    {
      ParseChar(text[i]);
    }
  }

  /// <summary>
  /// Offset counts LF characters, so it is the line number. Length counts the characters on the
  /// current line, leaving out CR and LF. For example, after "AB\r\nC", Offset is 1 and Length is
  /// 1.
  /// </summary>
  public void ParseChar(char c)
  {
    if (c == '\n')
    { //new line
      context.Offset++;
      context.Length = 0;
    }
    else
    {
      switch (c)
      {
      case '\n':
      case '\r':
        break;
      default: context.Length++;
        break;
      }
    }

    // Every character goes into rawBuffer before dispatch, so a generated message header can carry
    // the raw text that came before it.
    rawBuffer.Append(c);
    switch (state)
    {
    case State_NEW_STREAM:
      {
        // ProcessSegment may already have set state during this call. Even so, a completed segment
        // here always leaves the parser INSIDE_FILE.
        if (TryCollectSegment(context, c)){
          state = State_INSIDE_FILE;
        }
        break;
      }
    case State_INSIDE_FILE:
      {
        // XML and JSON dialects are cast to their concrete builder types for tag-end and brace-end
        // parsing. Any other format is parsed one character at a time.
        if (dialect.GetDepth() == FormatXml){
          segmentParser.ParseTagEnd(context, c, (EdiDocumentBuilder)dialect);
        }
        else if (dialect.GetDepth() == FormatJson){
          segmentParser.ParseBraceEnd(context, c, (EdiWriter2)dialect);
        }
        else{
          segmentParser.ParseChar(context, c);
        }
        break;
      }
    } //switch
  }

  /// <summary>
  /// Returns true only when a segment was completed and processed. Whitespace and byte order marks
  /// before the first real character are skipped, and the character is not buffered.
  /// </summary>
  public bool TryCollectSegment(ParseContext position, char c) {
    // First check for whitespace preceding non-whitespace
    if (segmentBuffer.Length == 0) {
      if (char.IsWhiteSpace(c) || c == ByteOrderMark) return false;
    }
    segmentBuffer.Append(c);
    if (dialect.GetDepth() == FormatX12){
      //fixed-length header complete
      if (segmentBuffer.Length >= 106)
      {
        EmitSegment(position);
        Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
        return true;
      }
      else if (IsNewlineTerminated() && (c == '\r' || c == '\n' || (segmentTerminator.Length > 0 && c == segmentTerminator[0])))
      { //handling stream of non terminated segments without any message separator
        if (dialect.GetDepth() == FormatX12)
        {
          ((X12Format)dialect).SetShortAllowed(true);
        }
        // The terminator character stays in the segment, but a CR or LF is cut off. For example, a
        // 50-character buffer ending in LF is cut to 49 before it is emitted.
        Hl7Utilities.TruncateBuilder(segmentBuffer, segmentBuffer.Length - ((segmentTerminator.Length > 0 && c == segmentTerminator[0]) ? 0 : 1));//drop a line end
        EmitSegment(position);
        Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
        return true;
      }
    }
    else
      if (dialect.GetDepth() == FormatLineBased)
      {
        // The terminator, CR or LF ends the segment and is passed to CreateRecord as part of its
        // text.
        if (c == dialect.GetWorkBuffer().SegmentTerminator() || c == '\r' || c == '\n')
        {
          EmitSegment(position);
          Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
          return true;
        }
      }
      else if (dialect.GetDepth() == FormatEdifact)
      {
        if (delimiterSeen)
        { //look for data separator
          // A terminator right after the release character does not end the segment. For example,
          // with release R, "xR" followed by the terminator keeps collecting.
          if (dialect.GetWorkBuffer().IsSegmentTerminator(c) && !(segmentBuffer.Length > 1 && dialect.GetWorkBuffer().IsReleaseChar(segmentBuffer[segmentBuffer.Length - 2])))
          {
            SegmentGroup group = dialect.CreateRecord(position, segmentBuffer.ToString());
            ProcessSegment(group);
            segmentParser.SetDelimiters(dialect.GetWorkBuffer());
            Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
            return true;
          }
        }
        else
        {
          // At nine characters, a buffer that starts with UNA goes to CreateRecord only to set
          // delimiters, and is dropped, not processed. Any other nine characters stay as the start
          // of the first segment. In both cases splitting at the terminator starts with the next
          // character.
          if (segmentBuffer.Length == 9)
          { //length 'UNA' + 6 = 9
            if (segmentBuffer.ToString().IndexOf("UNA", System.StringComparison.Ordinal) == 0)
            {
              dialect.CreateRecord(position, segmentBuffer.ToString());
              Hl7Utilities.TruncateBuilder(segmentBuffer, 0); //consume 'UNA'
            }
            delimiterSeen = true;
          }
          //do nothing more
          return false;
        }
      }
      else if (dialect.GetDepth() == FormatEscaped)
      {
        // previous is the character before c. A terminator as the first buffered character gets
        // previous '\0' and never ends a segment.
        char previous = (segmentBuffer.Length <= 1) ? '\0' : segmentBuffer[segmentBuffer.Length - 2];
        Delimiters delimiters = dialect.GetWorkBuffer();
        if (delimiters.IsSegmentTerminator(c) && previous != '\0' && !delimiters.IsReleaseChar(previous))
        {
          SegmentGroup group = dialect.CreateRecord(position, segmentBuffer.ToString());
          ProcessSegment(group);
          segmentParser.SetDelimiters(dialect.GetWorkBuffer());
          Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
          return true;
        }
        return false;
      }
      else if (dialect.GetDepth() == FormatHl7)
      {
        // CR ends an HL7 segment. If no interchange is open and the segment is not an interchange
        // header, one is generated first, so the message sits inside an interchange.
        if (c == '\r'){
          SegmentGroup group = dialect.CreateRecord(position, segmentBuffer.ToString());
          if (!inInterchange && !dialect.MatchesFirst(group.GetDefinitionName()))
          {
            InsertInterchangeHeader();
          }

          ProcessSegment(group);
          segmentParser.SetDelimiters(dialect.GetWorkBuffer());
          segmentParser.ClearCurrent();
          Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
          return true;
        }
      }
      else if (dialect.GetDepth() == FormatXml)
      {
        // The buffer is cleared on every '>', even when CreateRecord returns null. Text up to a
        // '>' that yields no record is therefore dropped.
        if (c == '>')
        {
          SegmentGroup group = dialect.CreateRecord(position, segmentBuffer.ToString());
          Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
          if (group != null)
          {//start new message
            EdiDocumentBuilder builder = (EdiDocumentBuilder)dialect;
            SetDelimiterSeen(builder.HasUnaSegment());
            ProcessSegment(group);
            return true;
          }
        }
      }
      else if (dialect.GetDepth() == FormatJson)
      {
        // Works like the XML case, with '}' as the end character and the JSON writer's
        // pending-data state as delimiterSeen.
        if (c == '}')
        {
          SegmentGroup group = dialect.CreateRecord(position, segmentBuffer.ToString());
          Hl7Utilities.TruncateBuilder(segmentBuffer, 0);	//start new string
          if (group != null)
          {//start new message
            EdiWriter2 writer = (EdiWriter2)dialect;
            SetDelimiterSeen(writer.HasPendingData());
            ProcessSegment(group);
            return true;
          }
        }
      }

    return false;
  }

  /// <summary>
  /// After the segment is processed, the dialect's current delimiters go to segmentParser, so
  /// delimiters defined in a header apply to the rest of the stream.
  /// </summary>
  private void EmitSegment(ParseContext position)
  {
    SegmentGroup group = dialect.CreateRecord(position, segmentBuffer.ToString());
    ProcessSegment(group);
    segmentParser.SetDelimiters(dialect.GetWorkBuffer());
  }

  /// <summary>
  /// Clearing schema first means BeginSchemaSegment creates a cursor only if the handler calls
  /// SetSchema during the callback. Otherwise cursor ends null.
  /// </summary>
  private void BeginMessageSchema(SegmentGroup group)
  {
    schema = null;
    string messageType = dialect.FormatFirst(group); //msg type
    BeginSchemaSegment(dialect, messageType);	//handler may set the schema
  }

  /// <summary>
  /// Advances cursor until its current node matches group. A node that can still repeat has its
  /// children searched for a match. Otherwise, required-element checks run and the cursor moves to
  /// the next sibling, popping up a level (with a loop-end event) when siblings run out. A second
  /// loop then descends into matched loop or segment containers, announcing each one. If the cursor
  /// pops past the root, the position is reported and cursor stays null.
  /// </summary>
  private void MatchSchema(SegmentGroup group)
  {
    //pull off all optionals , will stop at 1st segment
    if (cursor == null)
    {
      return;
    }
    NodeCursor option = null;
    while (!cursor.TryMatch(group))
    {
      // A maximum of zero or less means unlimited. For example, with maximum 2 and repeat count 2,
      // the children are not searched.
      if (cursor.CurrentIsSegment() && (cursor.CurrentMaxOccurs() <= 0 || cursor.GetRepeatCount() < cursor.CurrentMaxOccurs()))
      {
        option = cursor.EnterChild();
        while (!option.TryMatch(group))
        {
          if (!option.MoveToNextSibling()) //if segment, get out and move on
          {
            option = null;
            break;
          }
        } //while
        if (option != null)
        {
          break; //found option match
        }
      }
      if (!cursor.IsSegment() && GetReportLevel() != 0)
      {
        cursor.ValidateRequired(errorReporter, segmentDepth + 1, group);	//log error
      }
      if (!cursor.MoveToNextSibling())
      {//no further sibling - pop out of the loop or group
        if (cursor.IsLoop() || cursor.IsSegment()) //end of loop or end of group
        {
          NotifyLoopEnded();
        }
        // A null parent means the root was passed. The group gets no definition, and later
        // segments are not matched until a message header builds a new cursor.
        cursor = cursor.GetParentCursor(); //up a level
        if (cursor == null)
        {
          ReportInvalidPosition(group);
          return;
        }
      }
    }//while

    while (cursor.CurrentIsLoop() || cursor.CurrentIsSegment())
    { //signal structures
      NotifyText(cursor.CurrentIsLoop() ? cursor.CurrentLoopName() : cursor.CurrentSegmentName()); //structure boundary

      cursor.IncrementRepeat(); //must reset in case we restart
      if (GetReportLevel() != 0)
      {
        cursor.ValidateCount(errorReporter, segmentDepth + 1, cursor.CurrentTag(), group.GetLineNumber(0), group.GetOffset(0));
      }
      // When a match was found inside a child, the cursor jumps straight to that option. It is not
      // re-entered from the child's first node, and the option is used only once.
      if (option == null)
      {
        cursor = cursor.EnterChild();
      }
      else
      {
        cursor = option;
        option = null;
      }
    } //while signal

    //match found
    SegmentNode definition = cursor.GetCurrentElement();
    group.BindDefinition(definition);
    // Counting the match means a second occurrence of the same segment is checked against the
    // repeat limits.
    cursor.IncrementRepeat();
  }

  /// <summary>
  /// Null groups are ignored. Dialect errors with codes 1101, 1103 and 1104 are reported, and
  /// processing goes on only when errorReporter is set; otherwise they are rethrown. Code 1102 is
  /// reported, still opens a transaction and is then rethrown. After that, the tag decides which
  /// branch runs, and validation and clearing of rawBuffer follow.
  /// </summary>
  private void ProcessSegment(SegmentGroup group)
  {
    if (group == null)
    {
      return;
    }
    group.SetSegmentIndex(++segmentDepth);

    try
    {
      if (group.GetDefinition() == null)
      {	//no definition found yet
        group.BindDefinition(dialect.CreateNode(group.GetDefinitionName()));
      }
      dialect.ClearRecord(group);
    }
    catch (EngineException ex)
    {
      if (ex.GetCode() == 1101 && errorReporter != null)
      {
        // The element position passed is SegmentCount() + 1, one past the group's last element.
        errorReporter.ReportError(10, EngineException.GetMessage(ex), group.GetSegmentIndex(), group.GetDefinitionName(),
                 "024", "8", "1", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
      }
      else
      {
        if (ex.GetCode() == 1103 && errorReporter != null)
        {
          errorReporter.ReportError(12, EngineException.GetMessage(ex), group.GetSegmentIndex(), group.GetDefinitionName(),
                   "014", "8", "8", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
        }
        else
        {
          if (ex.GetCode() == 1104 && errorReporter != null)
          {
            errorReporter.ReportError(12, EngineException.GetMessage(ex), group.GetSegmentIndex(), group.GetDefinitionName(),
                     "015", "8", "9", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
          }
          else
          {
            //if delimiter error, need to send rest - don't know what is delimiting...
            if (ex.GetCode() == 1102)
            {
              try
              {
                if (errorReporter != null)
                {
                  errorReporter.ReportError(10, EngineException.GetMessage(ex), group.GetSegmentIndex(), group.GetDefinitionName(),
                           "022", "8", "1", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
                }
                // Any exception from the handler here is swallowed, so the original exception is
                // the one rethrown.
                NotifyTransactionOpened(group);
              }
              catch (System.Exception) {
              }
            }
            throw ex; //rethrow
          }
        }
      }
    }//catch

    // Tags are tested in this order: interchange start, interchange end, group start, group end,
    // message header, message trailer. Anything else is an ordinary segment.
    string tag = group.GetDefinitionName(); //cached for convenience
    if (dialect.MatchesFirst(tag))
    {	//start interchange
      // A new interchange header while one is open closes the old one with a generated trailer,
      // unless the dialect reports IsValid.
      if (inInterchange && !dialect.IsValid())
      { //wasn't ended
        InsertInterchangeTrailer(); //close interchange
      }
      inInterchange = true;
      NotifyTransactionOpened(group);
      ResetCount(kLevelMg);
      ResetCount(kLevelGp);

      interchangeControlNumber = dialect.FormatValue(group);
    }
    else if (dialect.MatchesSixth(tag))
    {//end interchange
      // An interchange end closes an open message and checks the group count and control number.
      // It then sets state to NEW_STREAM, so the next interchange header is collected by
      // TryCollectSegment.
      if (inMessage && !dialect.CanPad())
      {
        InsertMessageTrailer(); //close message
      }
      inInterchange = false;
      NotifyTransactionClosed(group);

      if (GetReportLevel() != 0)
      {
        ValidateTotalCount(3, group, kLevelGp); //validate counts
        ValidateControlNumber(4, group, interchangeControlNumber); //validate control numbers
      }
      interchangeControlNumber = "";
      groupControlNumber = "";
      messageControlNumber = "";
      state = State_NEW_STREAM;
    }
    else if (dialect.MatchesSecond(tag))
    {//start group
      NotifyHeaderStarted(group);
      ResetCount(kLevelMg);
      IncrementCount(kLevelGp);
      // When no group control number can be read (code 1011), the error is reported and
      // groupControlNumber stays empty, so the group-end check compares against "".
      groupControlNumber = ""; //not required

      try
      {
        groupControlNumber = dialect.FormatDetail(group);
      }
      catch (EngineException ex)
      {
        if (ex.GetCode() == 1011 && errorReporter != null)
        {
          errorReporter.ReportError(10, EngineException.GetMessage(ex), group.GetSegmentIndex(), group.GetDefinitionName(),
                   "024", "8", "1", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
        }
        else
        {
          throw ex;
        }
      }
    }
    else if (dialect.MatchesFifth(tag))
    { //end group
      if (inMessage && !dialect.CanPad())
      {
        InsertMessageTrailer(); //end message if missing
      }
      NotifyTrailerStarted(group);
      if (GetReportLevel() != 0)
      {
        ValidateTotalCount(2, group, kLevelMg);
        ValidateControlNumber(5, group, groupControlNumber);
      }
    }
    else if (dialect.MatchesThird(tag))
    { //message header
      // A new message header closes an unclosed previous message first. The schema is then looked
      // up. If the header still has no definition, it takes the cursor's current element.
      if (inMessage && !this.dialect.CanPad())
      {
        InsertMessageTrailer(); //close missing message
      }
      inMessage = true; //in message
      BeginMessageSchema(group); //look up the schema for the message type
      if (cursor != null && group.GetDefinition() == null)
      {
        group.BindDefinition(cursor.GetCurrentElement());
        cursor.Advance();
      }
      NotifyGroupOpened(group);
      //start segment count for msg
      ResetCount(kLevelIc);
      IncrementCount(kLevelMg);
      // The segment count is reset, and the header counts as 1 when CanWrite holds for the child
      // dialect (or for the dialect when CreateChild is null). For example: header 1, two body
      // segments 3, then the trailer adds 1 under CanPad, giving 4 to compare with the trailer.
      if ((dialect.CreateChild() != null ? dialect.CreateChild() : dialect).CanWrite())
      {
        IncrementCount(kLevelIc);
      }
      messageControlNumber = dialect.FormatText(group);
    }
    else if (dialect.MatchesFourth(tag))
    { //message trailer
      // Pops every open loop or segment level, sending a loop-end event for each, until the cursor
      // is null or at neither.
      while (cursor != null && (cursor.IsLoop() || cursor.IsSegment()))
      {
        NotifyLoopEnded();
        cursor = cursor.GetParentCursor();
      }
      inMessage = false;
      NotifyGroupClosed(group);
      if (dialect.CanPad())
      {
        IncrementCount(kLevelIc);
      }
      if (GetReportLevel() != 0)
      {
        ValidateTotalCount(1, group, kLevelIc);
        ValidateControlNumber(6, group, messageControlNumber);
      }

    }
    else
    {
      // An ordinary segment outside a message, when the dialect cannot write, gets a generated
      // message header. The header holds the raw text so far and is filled by WriteAttribute from
      // this segment's tag. Processing that header starts the schema and cursor before this
      // segment is counted.
      if (!inMessage && !this.dialect.CanWrite())
      {
        //segment before any message header - insert one
        SegmentGroup header = new SegmentGroup(context.Offset, context.Length); //faux header
        header.SetValue(0, rawBuffer.ToString());
        dialect.WriteAttribute(null, group.GetDefinitionName(), header); //find msg type for header
        header.SetDefinitionName(dialect.GetThirdSlot()); //generated notify
        ProcessSegment(header);
        // The header started a new cursor, so the segment is matched even when the look-ahead in
        // BeginSchemaSegment already gave it its definition.
        if (cursor != null)
        {
          MatchSchema(group);
          dialect.ClearRecord(group);
        }
      }

      // The segment is counted toward the message total and passed to the handler's Accept.
      IncrementCount(kLevelIc);
      NotifyDefaultSegment(group); //tag
      if (cursor != null && GetReportLevel() != 0)
      {
        cursor.ValidateCount(errorReporter, group.GetSegmentIndex(), group.GetDefinitionName(), group.GetLineNumber(0), group.GetOffset(0)); //check for unexpected segments
      }
      // When the schema has more than two children and its last child is of kind 1 with no
      // children, a segment with that child's tag is taken as the message's end, and a trailer is
      // generated.
      if (inMessage && !dialect.CanPad() && schema != null && schema.GetChildCount() > 2)
      {
        SchemaNode2 last = schema.GetChild(schema.GetChildCount() - 1);
        if (last.GetKind() == 1 && last.GetChildCount() <= 0)
        { //no subelements
          if (Hl7Utilities.EqualsNullSafe(last.GetTag(), tag))
          { //last segment of the message
            InsertMessageTrailer(); //close the msg
          }
        }
      }

    }
    // A generated HL7 header or trailer holds no elements (IsSpecialRecord is false); it stands
    // for one the input left out, so it is not checked.
    if (GetReportLevel() != 0 && (dialect.GetDepth() != FormatHl7 || dialect.IsSpecialRecord(group)))
    {
      // Validation runs for every segment when reporting is on. For HL7 it runs only where
      // IsSpecialRecord holds.
      group.SetStrict(lastSegmentMarked);
      group.ValidateSegments(errorReporter, shouldReport);
      if (acknowledgeRequested)
      {
        group.ValidateDefinition(errorReporter);
      }
    }

    // Nested calls for generated segments also clear rawBuffer. That is why a generated message
    // header copies rawBuffer before it is processed.
    Hl7Utilities.TruncateBuilder(rawBuffer, 0);
  }

  private void IncrementCount(int level)
  {
    counts[level] = counts[level] + 1;
  }

  private void ResetCount(int level)
  {
    counts[level] = 0;
  }

  private int GetCount(int level)
  {
    return counts[level];
  }

  /// <summary>
  /// The expected total is the integer in the trailer's first element, and groups with no elements
  /// are skipped. At the interchange level with no groups, the message count is used. For example,
  /// two messages and a trailer total of 2 pass.
  /// </summary>
  private void ValidateTotalCount(int errorType, SegmentGroup group, int level)
  {
    if (group.SegmentCount() <= 0)
    {
      return;
    }
    RepeatingElement element = group.GetSegment(0);
    int expected = element.GetCurrentInt();
    int actual = GetCount(level);
    if (level == kLevelGp && GetCount(kLevelGp) == 0)
    { //groups optional - count messages if there are no groups
      actual = GetCount(kLevelMg);
    }
    if (expected != actual)
    {
      string message = element.GetName() + " has an invalid total count number. Actual count was " + GetCount(level);
      ReportValidationError(errorType, group, message, "000", "8", "7");
    }
  }

  private void ValidateControlNumber(int errorType, SegmentGroup group, string expected)
  {
    // The check runs only when IncludesValue holds for the child dialect, or for the dialect
    // itself when CreateChild is null.
    if (!(this.dialect.CreateChild() != null ? dialect.CreateChild() : dialect).IncludesValue())
    {
      return;
    }
    string actual = ""; //actual
    RepeatingElement element = null;
    try
    {
      // If the trailer's control number cannot be read, actual stays "". It then matches only an
      // empty expected number.
      actual = dialect.FormatIndent(group);
      element = group.GetSegment(1);
    }
    catch (System.Exception) {
      //no control number element - let it through
    }

    if (!expected.Equals(actual))
    {
      string message;
      message = (element == null ? group.GetName() : element.GetName()) + " has an invalid control number. Expected value was: " + expected;
      // Interchange-level mismatches (errorType 4) use code "001"; all others use "000".
      ReportValidationError(errorType, group, message, (errorType == 4) ? "001" : "000", "8", "7");
    }
  }

  /// <summary>
  /// Reports at element position 0 with the group's first line and offset. Nothing is reported when
  /// no reporter is set.
  /// </summary>
  private void ReportValidationError(int errorType, SegmentGroup group, string message, string code, string severity, string category)
  {
    if (errorReporter != null)
    {
      //0 is a altType for tags
      errorReporter.ReportError(errorType, message, group.GetSegmentIndex(), group.GetDefinitionName(), code, severity, category, 0, group.GetLineNumber(0), group.GetOffset(0));
    }
  }

  /// <summary>
  /// False while no dialect is set. Otherwise a default width above zero marks a batch dialect.
  /// </summary>
  private bool IsBatch()
  {
    return (dialect != null) && (dialect.GetDefaultWidth() > 0); //batch
  }

  //! Insert a terminating message segment into the input stream.
  //! This function is used when a missing message
  //! terminator is detected.
  private void InsertMessageTrailer()
  {
    // The trailer is placed at the current read position and carries the current segment count. It
    // goes through ProcessSegment like one read from input.
    SegmentGroup trailer = new SegmentGroup(context.Offset, context.Length);
    dialect.WriteNamedRecord(null, trailer, trailer, GetCount(kLevelIc));
    trailer.SetDefinitionName(dialect.GetFourthSlot()); //generated notify
    ProcessSegment(trailer);
  }

  //! Insert a starting interchange segment into the input stream.
  //! This function is used when a missing
  //! starting segment is detected.
  private void InsertInterchangeHeader()
  {
    SegmentGroup header = new SegmentGroup(context.Offset, context.Length);
    dialect.WriteFooter(header);
    header.SetDefinitionName(dialect.GetFirstSlot()); //generated notify
    ProcessSegment(header);
  }

  //! Insert a terminating interchange segment into the input stream.
  //! This function is used when a missing
  //! terminating segment is detected.
  private void InsertInterchangeTrailer()
  {
    SegmentGroup trailer = new SegmentGroup(context.Offset, context.Length);
    // Passes the group count, or the message count when no group was seen. This matches the
    // fallback in ValidateTotalCount.
    dialect.WriteValueRecord(trailer, trailer, ((GetCount(kLevelGp) == 0) ? GetCount(kLevelMg) : GetCount(kLevelGp)));
    trailer.SetDefinitionName(dialect.GetSixthSlot()); //generated notify
    ProcessSegment(trailer);
  }

  /// <summary>
  /// Searches the whole schema from its root, depth first, to tell an out-of-order segment apart
  /// from an undefined one. The message is attached to the group as an EngineException with code
  /// 1004.
  /// </summary>
  private void ReportInvalidPosition(SegmentGroup group)
  {	//not in valid position or not found...
    string message = "The " + (this.segmentDepth + 1) +
                           "th segment with tag " + group.GetDefinitionName();
    if (schema != null)
    {
      bool found = false;
      NodeCursor search = new NodeCursor(null, schema, 0);
      while (search != null && !(found = search.TryMatch(group)))
      {
        if (search.CurrentIsLoop() || search.CurrentIsSegment()) //may have multiple loops, etc...
        {
          search = search.EnterChild();
          continue;
        }
        // When a node has no next sibling, the search climbs until some parent has one. Running
        // out of parents ends the search with found false.
        while (search != null && !search.MoveToNextSibling())
        {
          search = search.GetParentCursor(); //up the stack
        }
      }//while
      if (found)
      {
        message += " is not in a valid position in the specified schema (" + schema.GetVersion() + " " + schema.GetDocType() + "). This may indicate that the input file contains segments that are out of order.";
      }
      else
      {
        message += " is not defined in the specified schema (" + schema.GetVersion() + " " + schema.GetDocType() + ").";
      }
    }
    else
    {
      message += " is not defined in the specified schema.";
    }
    group.SetParent(new EngineException(1004, message));
  }

  /// <summary>
  /// This and the following Notify methods forward to the handler only when one is set.
  /// NotifyDefaultSegment forwards through the handler's Accept.
  /// </summary>
  public void NotifyTransactionOpened(SegmentGroup group)
  {
    if (handler != null)
    {
      handler.NotifyTransactionOpened(group);
    }
  }

  public void NotifyTransactionClosed(SegmentGroup group)
  {
    if (handler != null)
    {
      handler.NotifyTransactionClosed(group);
    }
  }

  public void NotifyHeaderStarted(SegmentGroup group)
  {
    if (handler != null)
    {
      handler.NotifyHeaderStarted(group);
    }
  }

  public void NotifyTrailerStarted(SegmentGroup group)
  {
    if (handler != null)
    {
      handler.NotifyTrailerStarted(group);
    }
  }

  public void NotifyGroupOpened(SegmentGroup group)
  {
    if (handler != null)
    {
      handler.NotifyGroupOpened(group);
    }
  }

  public void NotifyGroupClosed(SegmentGroup group)
  {
    if (handler != null)
    {
      handler.NotifyGroupClosed(group);
    }
  }

  public void NotifyText(string text)
  {
    if (handler != null)
    {
      handler.NotifyText(text);
    }
  }

  public void NotifyLoopEnded()
  {
    if (handler != null)
    {
      handler.NotifyLoopEnded();
    }
  }

  public void NotifyDefaultSegment(SegmentGroup group)
  {
    if (handler != null)
    {
      handler.Accept(group);
    }
  }

  /// <summary>
  /// Takes a segment completed elsewhere and runs it through the same ProcessSegment path as
  /// segments collected here.
  /// </summary>
  public void Accept(SegmentGroup group)
  {
    ProcessSegment(group);
  }

  /// <summary>
  /// The handler goes first and may set the schema. When a schema exists, a new root cursor is
  /// made. Outside a message, when the dialect cannot write, the header tag is matched ahead
  /// through lookupGroup, so segmentParser already has its definition.
  /// </summary>
  public void BeginSchemaSegment(RecordCodecBase codec, string name)
  {
    if (handler != null)
    {
      handler.BeginSchemaSegment(codec, name);
    }

    cursor = null; //null to find out if there is a schema
    if (schema != null)
    {
      cursor = new NodeCursor(null, schema, 0);
      if (!inMessage && !this.dialect.CanWrite())
      { //say what we are about to say
        lookupGroup.SetDefinition(null);
        lookupGroup.SetDefinitionName(name);
        MatchSchema(lookupGroup);
        segmentParser.SetCurrentSegment(lookupGroup.GetDefinition()); //to pass detection
      }
    }
  }

  /// <summary>
  /// In HL7, a header tag restarts collection. Otherwise segmentParser gets the dialect's
  /// definition for the tag. If there is none, a batch dialect with a schema looks the tag up in
  /// the schema; failing that, the current segment is cleared.
  /// </summary>
  public void ProcessServiceString(string tag)
  {
    if (dialect.GetDepth() == FormatHl7)
    {
      // An HL7 header inside the stream restarts header collection. The buffer is seeded with the
      // tag and its field separator and the state goes back to NEW_STREAM.
      if (Hl7Utilities.EqualsNullSafe(tag, "FHS") || Hl7Utilities.EqualsNullSafe(tag, "BHS") || Hl7Utilities.EqualsNullSafe(tag, "MSH"))
      { //header segment - restart with its delimiters
        Delimiters delimiters = dialect.GetWorkBuffer();
        Hl7Utilities.TruncateBuilder(rawBuffer, 0);
        Hl7Utilities.TruncateBuilder(segmentBuffer, 0);
        // For example, tag "MSH" leaves the buffer as "MSH" plus the element separator, and the
        // following characters are added by TryCollectSegment.
        segmentBuffer.Append(tag);
        segmentBuffer.Append(delimiters.ElementSeparator()); //add the tag end
        state = State_NEW_STREAM; //start a new stream
        return;
      }
    }
    //normal flow
    SegmentNode definition = dialect.CreateNode(tag);
    if (definition != null)
    {
      segmentParser.SetCurrentSegment(definition);
    }
    else if (cursor != null && dialect.GetDefaultWidth() > 0)
    { //have schema, batch, no tag match
      lookupGroup.SetDefinition(null);
      lookupGroup.SetDefinitionName(tag);
      MatchSchema(lookupGroup);
      segmentParser.SetCurrentSegment(lookupGroup.GetDefinition()); //schema created now
    }
    else
    {
      segmentParser.SetCurrentSegment(null);
    }
  }

  /// <summary>
  /// Schema matching runs only for a group that neither the dialect nor the look-ahead has already
  /// bound.
  /// </summary>
  public void FinishSegment(SegmentGroup group)
  {
    if (group.GetDefinition() == null)
    {
      MatchSchema(group);
    }
  }

}
}
