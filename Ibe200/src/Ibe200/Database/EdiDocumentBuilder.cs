/*
 * Converts EDI segment groups into an XML form and reads that form back. WriteNode renders one
 * SegmentGroup per call, using the slot names to tell envelope headers, trailers and ordinary
 * segments apart, and WriteComposite and WriteSimple render its elements with optional schema
 * descriptions and Code/Value pairs. ParseLine feeds XML text to a reused ElementTree whose start
 * and end events drive a three-state machine (envelope, transaction, segment). BuildSegment turns
 * finished XML subtrees into SegmentGroups, the Begin methods record headers and reset counters,
 * and closing envelope elements pass header, trailer and counts to the handler. Counters, headers
 * and the open transaction tag persist between calls, so an interchange must begin before any
 * group or transaction.
 */
using System;
using System.Text;
namespace Ibe200.Database {
    /// <summary>
    /// Plays two roles: a codec that forwards most work to an inner handler codec, and the event
    /// sink of its own XML reader.
    /// </summary>
    internal class EdiDocumentBuilder : RecordCodecBase, IXmlEventSink  {
  
  
  
      /// <summary>
      /// Format-specific codec picked by CreateHandler; most overrides forward to it and fall back
      /// to an empty result or base behaviour while it is null.
      /// </summary>
      private RecordCodecBase handler;
  
  
  
      /// <summary>
      /// Segments built in the segment state since the current transaction header; the transaction
      /// trailer receives this plus 2, so 5 body segments give 7.
      /// </summary>
      private int segmentCount;
  
  
  
      /// <summary>
      /// Transactions begun since the last group or interchange header; it feeds the group trailer,
      /// and the interchange trailer too when no group was seen.
      /// </summary>
      private int transactionCount;
  
  
  
      /// <summary>
      /// Groups begun in the current interchange; when it stays 0 the interchange trailer count
      /// falls back to transactionCount.
      /// </summary>
      private int groupCount;
  
  
  
      /// <summary>
      /// Header of the open interchange; BeginFunctionalGroup and BeginTransaction throw while it
      /// is null, and it is cleared when the Interchange element closes.
      /// </summary>
      private SegmentGroup interchangeHeader;
  
  
  
      /// <summary>
      /// Stays null outside a group; BeginTransaction uses null here to spot a transaction inside a
      /// FunctionalGroup element whose header was never built.
      /// </summary>
      private SegmentGroup groupHeader;
  
  
  
      private SegmentGroup transactionHeader;
  
  
  
      /// <summary>
      /// Trailer segment read from the XML before its envelope element closes; TakeTrailer uses it
      /// only if its name matches the trailer expected there.
      /// </summary>
      private SegmentGroup pendingTrailer;
  
  
  
      /// <summary>
      /// Set when the Interchange element carried a Delimiters attribute long enough to be parsed
      /// into the work buffer; BeginInterchange then clears the release character for X12 and DXS
      /// handlers.
      /// </summary>
      private bool hasUnaSegment;
  
  
  
      private bool formatted;
  
  
  
      /// <summary>
      /// Besides its own flag, CreateHandler passes this to the X12 handler as its space-trimming
      /// setting.
      /// </summary>
      private bool closeOnEnd;
  
  
  
      /// <summary>
      /// 0 writes schema descriptions as desc attributes, 1 writes them as XML comments before each
      /// element and also turns on code description lookup; any other value writes no descriptions.
      /// </summary>
      private int descriptionMode;
  
  
  
      /// <summary>
      /// Passed to SetPlaceholder and SetSchemaBound on each element and component before its value
      /// is read for output.
      /// </summary>
      private bool skipEmpty;
  
  
  
      /// <summary>
      /// Applied to every template parser and to the reader when it is first created; a reader
      /// already built keeps its setting until Initialize or Reset drops it.
      /// </summary>
      private bool strictParsing;
  
  
  
      /// <summary>
      /// Result of ParseLine: the header, segment or trailer most recently completed by the parse
      /// events.
      /// </summary>
      private SegmentGroup currentSegment;
  
  
  
      /// <summary>
      /// Set by OnStartElement for an unknown type attribute; ParseLine then returns null and
      /// reports this message.
      /// </summary>
      private string parseError;
  
  
  
      private bool writeDelimiters;
  
  
  
      /// <summary>
      /// Values of the state field: envelope level, inside a transaction, inside a segment element.
      /// </summary>
      private const int StateEnvelope = 0;
  
  
  
      private const int StateTransaction = 1;
  
  
  
      private const int StateSegment = 2;
  
  
  
      /// <summary>
      /// Created on first use by ParseXml with this builder as its sink and kept across ParseLine
      /// calls, so the state machine and tree carry over from one chunk of XML to the next.
      /// </summary>
      private ElementTree reader;
  
  
  
      private int state;
  
  
  
      /// <summary>
      /// Child elements opened inside the current segment element while in the segment state, so
      /// only the segment's own end tag leaves that state.
      /// </summary>
      private int nestingDepth;
  
  
  
      /// <summary>
      /// Schema-derived wrapper tag opened by WriteNode for a transaction header; the transaction
      /// trailer closes it and sets it back to empty.
      /// </summary>
      private string openTransactionTag = "";
  
  
  
      /// <summary>
      /// XML text whose root holds the header elements; when set, the header is built at the
      /// envelope's start tag instead of from its Meta child.
      /// </summary>
      private string interchangeTemplate = "";
  
  
  
      private string functionalGroupTemplate = "";
  
  
  
      private string transactionTemplate = "";
  
  
      /// <summary>
      /// InitializeSlots must run first because the Write methods and WriteNode read the slot
      /// names; the assignments after Initialize restate what Reset already set, and
      /// writeDelimiters is set only by the constructors.
      /// </summary>
      public EdiDocumentBuilder() {
        InitializeSlots();
        Initialize(false);
        segmentCount = 0;
        transactionCount = 0;
        groupCount = 0;
        hasUnaSegment = false;
        formatted = true;
        closeOnEnd = true;
        descriptionMode = 0;
        skipEmpty = false;
        strictParsing = false;
        writeDelimiters = true;
      }
  
  
  
      /// <summary>
      /// Same as the parameterless constructor except that the formatted flag comes from the
      /// argument.
      /// </summary>
      public EdiDocumentBuilder(bool formattedOutput) {
        InitializeSlots();
        Initialize(formattedOutput);
        segmentCount = 0;
        transactionCount = 0;
        groupCount = 0;
        hasUnaSegment = false;
        formatted = formattedOutput;
        closeOnEnd = true;
        descriptionMode = 0;
        skipEmpty = false;
        strictParsing = false;
        writeDelimiters = true;
      }
  
  
  
      /// <summary>
      /// Reset sets formatted to true, so the assignment from the argument must come after it;
      /// unlike Reset this also drops the handler, the envelope headers and the pending trailer.
      /// </summary>
      public void Initialize(bool formattedOutput) {
        base.ResetState();
        Reset();
        handler = null;
        interchangeHeader = null;
        groupHeader = null;
        transactionHeader = null;
        pendingTrailer = null;
        formatted = formattedOutput;
        closeOnEnd = true;
        descriptionMode = 0;
        skipEmpty = false;
        strictParsing = false;
        currentSegment = null;
        parseError = null;
        reader = null;
        state = 0;
        nestingDepth = 0;
      }
  
  
  
      public bool GetFormatted() {
        return formatted;
      }
  
  
  
      public void SetFormatted(bool value) {
        formatted = value;
      }
  
  
  
      public bool GetCloseOnEnd() {
        return closeOnEnd;
      }
  
  
  
      public void SetCloseOnEnd(bool value) {
        closeOnEnd = value;
      }
  
  
  
      /// <summary>
      /// Acts only on an actual change and mirrors it to the handler; handlers created later by
      /// CreateHandler copy the flag only for the X12 and EDIFACT kinds.
      /// </summary>
      public override void SetActive(bool value) {
        if (value != IsActive()) {
          base.SetActive(value);
          if (handler != null) {
            handler.SetActive(value);
          }
        }
      }
  
  
  
      public int GetDescriptionMode() {
        return descriptionMode;
      }
  
  
  
      public void SetDescriptionMode(int value) {
        descriptionMode = value;
      }
  
  
  
      public bool GetSkipEmpty() {
        return skipEmpty;
      }
  
  
  
      public void SetSkipEmpty(bool value) {
        skipEmpty = value;
      }
  
  
  
      public bool GetStrictParsing() {
        return strictParsing;
      }
  
  
  
      public void SetStrictParsing(bool value) {
        strictParsing = value;
      }
  
  
  
      public string GetInterchangeTemplate() {
        return interchangeTemplate;
      }
  
  
  
      public void SetInterchangeTemplate(string value) {
        interchangeTemplate = value;
      }
  
  
  
      public string GetFunctionalGroupTemplate() {
        return functionalGroupTemplate;
      }
  
  
  
      public void SetFunctionalGroupTemplate(string value) {
        functionalGroupTemplate = value;
      }
  
  
  
      public string GetTransactionTemplate() {
        return transactionTemplate;
      }
  
  
  
      public void SetTransactionTemplate(string value) {
        transactionTemplate = value;
      }
  
  
  
      public bool HasUnaSegment() {
        return hasUnaSegment;
      }
  
  
  
      /// <summary>
      /// Only a handler reporting depth 1 is cast to EdifactSyntax and updated; with any other
      /// handler, or none, the call does nothing.
      /// </summary>
      public void SetReleaseLevel(int value) {
        if (handler != null && handler.GetDepth() == 1) {
          ((EdifactSyntax) handler).SetSyntaxVersion(value);
        }
      }
  
  
  
      /// <summary>
      /// Falls back to 1 when there is no handler of that depth.
      /// </summary>
      public int GetReleaseLevel() {
        if (handler != null && handler.GetDepth() == 1) {
          return ((EdifactSyntax) handler).GetSyntaxVersion();
        }
        return 1;
      }
  
  
  
      /// <summary>
      /// Like SetReleaseLevel, ignored unless the handler reports depth 1.
      /// </summary>
      public void SetReleaseName(string value) {
        if (handler != null && handler.GetDepth() == 1) {
          ((EdifactSyntax) handler).SetServiceTag(value);
        }
      }
  
  
  
      public void SetWriteDelimiters(bool value) {
        writeDelimiters = value;
      }
  
  
  
      public override int GetDepth() {
        return 2;
      }
  
  
  
      /// <summary>
      /// Clears every delimiter of the given buffer to '\0' instead of filling in defaults.
      /// </summary>
      public override void ResetBuffer(Delimiters delimiters) {
        delimiters.SetSubElementSeparator('\0');
        delimiters.SetElementSeparator('\0');
        delimiters.SetSegmentTerminator('\0');
        delimiters.SetRepetitionSeparator('\0');
        delimiters.SetReleaseCharacter('\0');
      }
  
  
  
      /// <summary>
      /// This and the following Format methods forward to the handler and yield an empty string
      /// without one.
      /// </summary>
      public override string FormatValue(SegmentGroup segment) {
        if (handler != null) {
          return handler.FormatValue(segment);
        }
        return "";
      }
  
  
  
      public override string FormatDetail(SegmentGroup segment) {
        if (handler != null) {
          return handler.FormatDetail(segment);
        }
        return "";
      }
  
  
  
      public override string FormatText(SegmentGroup segment) {
        if (handler != null) {
          return handler.FormatText(segment);
        }
        return "";
      }
  
  
  
      public override string FormatFirst(SegmentGroup segment) {
        if (handler != null) {
          return handler.FormatFirst(segment);
        }
        return "";
      }
  
  
  
      /// <summary>
      /// Reads from the handler when present; otherwise from the base codec.
      /// </summary>
      public override string GetText() {
        if (handler != null) {
          return handler.GetText();
        }
        return base.GetText();
      }
  
  
  
      /// <summary>
      /// Stores the text in both places, so the base still holds it when the handler is null or
      /// replaced.
      /// </summary>
      protected internal override void SetText(string text) {
        if (handler != null) {
          handler.SetText(text);
        }
        base.SetText(text);
      }
  
  
  
      /// <summary>
      /// Without a handler no node can be created and null is returned.
      /// </summary>
      public override SegmentNode CreateNode(string name) {
        if (handler != null) {
          return handler.CreateNode(name);
        }
        return null;
      }
  
  
  
      public override string FormatIndent(SegmentGroup segment) {
        if (handler != null) {
          return handler.FormatIndent(segment);
        }
        return base.FormatIndent(segment);
      }
  
  
  
      public override bool IncludesValue() {
        if (handler == null) {
          return base.IncludesValue();
        }
        return handler.IncludesValue();
      }
  
  
  
      /// <summary>
      /// Hands out the handler itself, which may be null.
      /// </summary>
      public override RecordCodecBase CreateChild() {
        return handler;
      }
  
  
  
      public override void ClearRecord(SegmentGroup segment) {
        if (handler != null) {
          handler.ClearRecord(segment);
        }
      }
  
  
  
      /// <summary>
      /// The context is ignored; the text is parsed as XML with no error array, so an invalid type
      /// yields null without a message.
      /// </summary>
      public override SegmentGroup CreateRecord(ParseContext context, string text) {
        return ParseLine(text, null);
      }
  
  
  
      public override string GetSignature() {
        return "";
      }
  
  
  
      /// <summary>
      /// The handler fills the segment first, then the name is overwritten with this builder's
      /// first slot, which after BeginInterchange is the handler's own slot.
      /// </summary>
      public override void WriteFooter(SegmentGroup segment) {
        if (handler != null) {
          handler.WriteFooter(segment);
        }
        segment.SetDefinitionName(GetFirstSlot());
      }
  
  
  
      /// <summary>
      /// Same pattern as WriteFooter, naming the segment with the second slot.
      /// </summary>
      public override void WriteBody(SegmentGroup segment) {
        if (handler != null) {
          handler.WriteBody(segment);
        }
        segment.SetDefinitionName(GetSecondSlot());
      }
  
  
  
      /// <summary>
      /// Same pattern, naming the segment with the third slot.
      /// </summary>
      public override void WriteAttribute(DocumentNode node, string name, SegmentGroup segment) {
        if (handler != null) {
          handler.WriteAttribute(node, name, segment);
        }
        segment.SetDefinitionName(GetThirdSlot());
      }
  
  
  
      public override void FinishRecord(SegmentGroup segment) {
      }
  
  
  
      /// <summary>
      /// The handler fills the trailer from header and count, then the trailer is named with the
      /// sixth slot; WriteDetailRecord and WriteNamedRecord below use the fifth and fourth.
      /// </summary>
      public override void WriteValueRecord(SegmentGroup header, SegmentGroup trailer, int count) {
        if (handler != null) {
          handler.WriteValueRecord(header, trailer, count);
        }
        trailer.SetDefinitionName(GetSixthSlot());
      }
  
  
  
      public override void WriteDetailRecord(SegmentGroup header, SegmentGroup trailer, int count) {
        if (handler != null) {
          handler.WriteDetailRecord(header, trailer, count);
        }
        trailer.SetDefinitionName(GetFifthSlot());
      }
  
  
  
      public override void WriteNamedRecord(DocumentNode node, SegmentGroup header, SegmentGroup trailer, int count) {
        if (handler != null) {
          handler.WriteNamedRecord(node, header, trailer, count);
        }
        trailer.SetDefinitionName(GetFourthSlot());
      }
  
  
  
      /// <summary>
      /// Clears templates, counters, flags and parse state and drops the reader; the handler,
      /// headers, pending trailer, slots and writeDelimiters stay as they are.
      /// </summary>
      public override void Reset() {
        base.Reset();
        openTransactionTag = "";
        interchangeTemplate = "";
        transactionTemplate = "";
        functionalGroupTemplate = "";
        segmentCount = 0;
        transactionCount = 0;
        groupCount = 0;
        hasUnaSegment = false;
        formatted = true;
        closeOnEnd = true;
        descriptionMode = 0;
        skipEmpty = false;
        strictParsing = false;
        currentSegment = null;
        parseError = null;
        reader = null;
        state = 0;
        nestingDepth = 0;
      }
  
  
  
      /// <summary>
      /// Kind 0 gives X12, 1 EDIFACT, 3 batch, 4 flat file, 5 HL7 and 7 DXS; any other kind, such
      /// as the -1 BeginInterchange passes for an unknown first tag, clears the handler.
      /// </summary>
      public void CreateHandler(int kind) {
        if (kind == 0) {
          handler = new X12Format(formatted);
          handler.SetActive(IsActive());
          X12Format x12 = (X12Format) handler;
          x12.SetLengthValidated(false);
          x12.SetSpaceTrimmed(closeOnEnd);
        } else if (kind == 7) {
          handler = new DxsStandard();
        } else if (kind == 1) {
          handler = new EdifactSyntax();
          handler.SetActive(IsActive());
        } else if (kind == 3) {
          handler = new BatchFormat();
        } else if (kind == 4) {
          handler = new FlatFileFormat();
        } else if (kind == 5) {
          handler = new Hl7Syntax();
        } else {
          handler = null;
        }
      }
  
  
  
      /// <summary>
      /// Events raised while parsing update currentSegment, so the result is the last segment
      /// completed in this chunk; it is null when none completed, for example XML that only opens
      /// an envelope, or when an invalid type was met, in which case error[0] receives the message
      /// if the array has room.
      /// </summary>
      public SegmentGroup ParseLine(string xml, string[] error) {
        currentSegment = null;
        parseError = null;
        ParseXml(xml);
        if (parseError != null) {
          if (error != null && error.Length != 0) {
            error[0] = parseError;
          }
          return null;
        }
        return currentSegment;
      }
  
  
  
      /// <summary>
      /// Trailer slot names start with a slash, so writing "&lt;" + name + "&gt;" for the sixth
      /// slot "/Interchange" emits the closing tag "&lt;/Interchange&gt;"; trailers return at once
      /// and write no elements.
      /// </summary>
      public void WriteNode(SegmentGroup segment, string newLine, bool includeEmpty, bool writeCodes, StringBuilder output) {
        bool wroteMeta = false;
        string name = segment.GetDefinitionName();
        string tag = name;
        if (MatchesSixth(name) || MatchesFifth(name)) {
          output.Append('<');
          output.Append(name);
          output.Append('>');
          return;
        } else if (MatchesFourth(name)) {
          if (openTransactionTag.Length > 0) {
            output.Append("</");
            output.Append(openTransactionTag);
            output.Append('>');
            output.Append(newLine);
          }
          openTransactionTag = "";
          output.Append('<');
          output.Append(name);
          output.Append('>');
          return;
        } else if (MatchesFirst(name)) {
          output.Append('<');
          output.Append(name);
          AppendDelimiters(output);
          if (!Hl7Utilities.IsNullOrEmpty(GetProductUrl())) {
            output.Append(" xmlns=\"");
            output.Append(GetProductUrl());
            output.Append("\"");
          }
          output.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
          // When the handler cannot write a body, only the start tag is written, with no Meta
          // block and no elements.
          if (handler != null && !handler.CanWriteBody()) {
            return;
          }
          output.Append(newLine);
          output.Append('<');
          output.Append("Meta");
          output.Append('>');
          output.Append(newLine);
          wroteMeta = true;
        } else if (MatchesSecond(name)) {
          output.Append('<');
          output.Append(name);
          output.Append('>');
          output.Append(newLine);
          output.Append('<');
          output.Append("Meta");
          output.Append('>');
          output.Append(newLine);
          wroteMeta = true;
        } else if (MatchesThird(name)) {
          output.Append('<');
          output.Append(name);
          output.Append('>');
          output.Append(newLine);
          // The wrapper is named from the schema, for example "TX-" plus the version key, or
          // "TX-NoSchema" when no schema node is found.
          openTransactionTag = GetTransactionTag(segment.GetDefinition());
          if (openTransactionTag.Length > 0) {
            output.Append('<');
            output.Append(openTransactionTag);
            output.Append(" ");
            output.Append("type");
            output.Append("=\"");
            output.Append("TransactionSet");
            output.Append("\">");
            output.Append(newLine);
          }
          output.Append('<');
          output.Append("Meta");
          output.Append('>');
          output.Append(newLine);
          wroteMeta = true;
        } else {
          SegmentNode definition = segment.GetDefinition();
          if (definition != null && descriptionMode == 1) {
            AppendComment(definition.GetDescription2(), newLine, output);
          }
          // When the segment name is not usable as a tag, the identifier differs from the name and
          // the original is kept in the raw value so it appears as the SegmentName attribute,
          // which BuildSegment reads back to restore the name.
          tag = Hl7Utilities.ToIdentifierWith(name, 'S');
          if (Hl7Utilities.IsNullOrEmpty(segment.GetRawValue()) && !tag.Equals(name)) {
            segment.SetRawValue(name);
          }
          output.Append('<');
          output.Append(tag);
          output.Append(" ");
          output.Append("type");
          output.Append("=\"");
          output.Append("Segment");
          output.Append("\"");
          if (!Hl7Utilities.IsNullOrEmpty(segment.GetRawValue())) {
            output.Append(" ");
            output.Append("SegmentName");
            output.Append("=\"");
            output.Append(segment.GetRawValue());
            output.Append("\"");
          }
          if (definition != null && descriptionMode == 0) {
            AppendDescription(definition.GetDescription2(), output);
          }
          output.Append('>');
          output.Append(newLine);
        }
        // One-slot array shared with WriteSimple and WriteComposite so they can tell when an
        // element has the same name as the one written just before it.
        string[] lastName = new string[1];
        int count;
        // Without includeEmpty only the segment's effective count of elements is written.
        if (includeEmpty) {
          count = segment.SegmentCount();
        } else {
          count = segment.GetEffectiveCount();
        }
        int index = 0;
        while (index < count) {
          RepeatingElement element = segment.GetSegment(index);
          int repeats;
          if (includeEmpty) {
            repeats = element.GetRepeatCount();
          } else {
            // Without includeEmpty each element contributes only up to its last non-empty
            // repetition.
            repeats = element.GetLastNonEmptyIndex();
          }
          if (element.HasComposite()) {
            if (repeats > 0) {
              int repeat = 0;
              while (repeat < repeats) {
                WriteComposite(output, element, repeat, newLine, lastName, includeEmpty, writeCodes);
                repeat++;
              }
            } else {
              // No repetitions to walk: the element is written once with -1, which leaves its
              // repeat index untouched.
              WriteComposite(output, element, -1, newLine, lastName, includeEmpty, writeCodes);
            }
          } else if (repeats > 0) {
            int repeat = 0;
            while (repeat < repeats) {
              WriteSimple(output, element, repeat, newLine, lastName, writeCodes);
              repeat++;
            }
          } else {
            WriteSimple(output, element, -1, newLine, lastName, writeCodes);
          }
          index++;
        }
        // Headers close only their Meta block; the envelope or transaction element itself stays
        // open until the matching trailer is written.
        if (wroteMeta) {
          output.Append("</");
          output.Append("Meta");
          output.Append('>');
        } else {
          output.Append("</");
          output.Append(tag);
          output.Append('>');
        }
      }
  
  
  
      /// <summary>
      /// Always consumes the pending trailer; when it is missing or named differently, for example
      /// a "/FunctionalGroup" trailer pending when "/Interchange" is closed, a new empty trailer
      /// with the expected name is used instead.
      /// </summary>
      private SegmentGroup TakeTrailer(string name) {
        SegmentGroup trailer = pendingTrailer;
        pendingTrailer = null;
        if (trailer == null || !Hl7Utilities.EqualsNullSafe(trailer.GetDefinitionName(), name)) {
          trailer = new SegmentGroup();
          trailer.SetDefinitionName(name);
        }
        return trailer;
      }
  
  
      /// <summary>
      /// The first three names open envelopes and the last three, starting with a slash, close
      /// them; BeginInterchange replaces these with the handler's slots.
      /// </summary>
      private void InitializeSlots() {
        Slots = new string[]{
                "Interchange", 
                "FunctionalGroup", 
                "TransactionSet", 
                "/TransactionSet", 
                "/FunctionalGroup", 
                "/Interchange"};
      }
  
  
      /// <summary>
      /// Writes nothing for null or empty text; otherwise the escaped text goes inside an XML
      /// comment followed by newLine.
      /// </summary>
      private void AppendComment(string text, string newLine, StringBuilder output) {
        if (text != null && text.Length > 0) {
          output.Append("<!--");
          AppendEscaped(text, output);
          output.Append("-->");
          output.Append(newLine);
        }
      }
  
  
      /// <summary>
      /// The code arrives already escaped by the caller and the description is escaped here;
      /// without writeCodes only the code is written, after the comment in mode 1.
      /// </summary>
      private void AppendCodeValue(string code, string description, bool writeCodes, StringBuilder output) {
        if (descriptionMode == 1) {
          AppendComment(description, "", output);
        }
        if (writeCodes) {
          output.Append("<");
          output.Append("Code");
          output.Append(">");
          output.Append(code);
          output.Append("</");
          output.Append("Code");
          output.Append("><");
          output.Append("Value");
          output.Append(">");
          AppendEscaped(description, output);
          output.Append("</");
          output.Append("Value");
          output.Append(">");
        } else {
          output.Append(code);
        }
      }
  
  
      /// <summary>
      /// Writes nothing for null or empty text; otherwise adds the escaped text as a desc
      /// attribute.
      /// </summary>
      private void AppendDescription(string text, StringBuilder output) {
        if (text != null && text.Length > 0) {
          output.Append(" ");
          output.Append("desc");
          output.Append("=\"");
          AppendEscaped(text, output);
          output.Append("\"");
        }
      }
  
  
      /// <summary>
      /// Reverses WriteNode for one segment: the tag name without prefix, or the SegmentName
      /// attribute when present, becomes the name, and each child element becomes a
      /// RepeatingElement.
      /// </summary>
      private SegmentGroup BuildSegment(XmlNode node) {
        SegmentGroup segment = new SegmentGroup();
        segment.SetDefinitionName(StripPrefix(node.GetName()));
        string segmentName = node.GetAttribute("SegmentName");
        if (!Hl7Utilities.IsNullOrEmpty(segmentName)) {
          segment.SetDefinitionName(segmentName);
        }
        RepeatingElement previous = null;
        string previousName = "";
        bool previousComposite = false;
        bool isNew = true;
        XmlNode child = node.GetFirstChild();
        while (child != null) {
          RepeatingElement element = null;
          string elementName = StripPrefix(child.GetName());
          bool composite = Hl7Utilities.EqualsIgnoreCaseInvariant(child.GetAttribute("type"), "Composite");
          bool noRepeat = Hl7Utilities.EqualsIgnoreCaseInvariant(child.GetAttribute("repeat"), "false");
          // A child counts as composite if it says so or has children other than exactly a Code
          // then Value pair; <X><Code>AB</Code><Value>text</Value></X> stays simple with value
          // "AB".
          if (child.GetChildCount() > 0 && (child.GetChildCount() != 2 || !"Code".Equals(child.GetChild(0).GetName()) || !"Value".Equals(child.GetChild(1).GetName()))) {
            composite = true;
          }
          isNew = true;
          // Consecutive siblings with the same name and the same compositeness become repetitions
          // of one element, unless the later one carries repeat="false" as written by WriteSimple
          // and WriteComposite.
          if (!noRepeat && previous != null && previousName.Equals(elementName) && previousComposite == composite) {
            element = previous;
            element.AddRepetition();
            isNew = false;
          } else {
            element = new RepeatingElement();
            element.SetName(elementName);
            previous = element;
            previousName = elementName;
            previousComposite = composite;
          }
          // Each child of a composite becomes a component; a component with its own children
          // (other than a Code/Value pair) or typed Composite gets one sub-component per child.
          if (composite) {
            int index = 0;
            while (index < child.GetChildCount()) {
              XmlNode componentNode = child.GetChild(index);
              EdiElement component = new EdiElement();
              component.SetPrimaryName(StripPrefix(componentNode.GetName()));
              bool hasSubComponents = false;
              if (!Hl7Utilities.EqualsIgnoreCaseInvariant(componentNode.GetAttribute("type"), "Composite")) {
                if (componentNode.GetChildCount() > 0 && (componentNode.GetChildCount() != 2 || !"Code".Equals(componentNode.GetChild(0).GetName()) || !"Value".Equals(componentNode.GetChild(1).GetName()))) {
                  hasSubComponents = true;
                }
              } else {
                hasSubComponents = true;
              }
              if (hasSubComponents) {
                int subIndex = 0;
                while (subIndex < componentNode.GetChildCount()) {
                  XmlNode subNode = componentNode.GetChild(subIndex);
                  EdiElement subComponent = new EdiElement();
                  subComponent.SetPrimaryName(StripPrefix(subNode.GetName()));
                  subComponent.SetValue(subNode.GetText());
                  component.AddChildElement(subComponent);
                  subIndex++;
                }
              } else if (componentNode.GetChildCount() > 0) {
                // A Code/Value pair yields the Code text as the component's value.
                component.SetValue(componentNode.GetChild(0).GetText());
              } else {
                component.SetValue(componentNode.GetText());
              }
              element.AddComponent(component);
              index++;
            }
          } else {
            if (child.GetChildCount() > 0) {
              // For simple elements a Code/Value pair likewise yields the Code text.
              element.SetCurrentValue(child.GetChild(0).GetText());
            } else {
              element.SetCurrentValue(child.GetText());
            }
          }
          // Repetitions were added to an element already in the segment, so only new elements are
          // appended.
          if (isNew) {
            segment.AddSegment(element);
          }
          child = child.GetNextSibling();
        }
        return segment;
      }
  
  
      /// <summary>
      /// Writes one repetition of a composite: the outer element with type="Composite", then one
      /// child per component, nested one level deeper for components that are composite in the
      /// schema.
      /// </summary>
      private void WriteComposite(StringBuilder output, RepeatingElement element, int repeatIndex, string newLine, string[] lastName, bool includeEmpty, bool writeCodes) {
        SchemaNode3 definition = element.GetElement();
        element.SetPlaceholder(skipEmpty);
        StringBuilder value;
        StringBuilder subValue;
        string name = Hl7Utilities.ToIdentifier(element.GetName());
        if (definition != null && descriptionMode == 1) {
          AppendComment(definition.GetDescription(), newLine, output);
        }
        output.Append("<");
        output.Append(name);
        output.Append(" ");
        output.Append("type");
        output.Append("=\"");
        output.Append("Composite");
        output.Append("\"");
        // The first element with a new name just records it; a separate element repeating the
        // previous name at repeat -1 or 0 is marked repeat="false" so BuildSegment keeps the two
        // apart.
        if (!Hl7Utilities.EqualsNullSafe(lastName[0], name)) {
          lastName[0] = name;
        } else if (repeatIndex == -1 || repeatIndex == 0) {
          output.Append(" ");
          output.Append("repeat");
          output.Append("=\"");
          output.Append("false");
          output.Append("\"");
        }
        if (definition != null && descriptionMode == 0) {
          AppendDescription(definition.GetDescription(), output);
        }
        output.Append(">");
        output.Append(newLine);
        if (repeatIndex != -1) {
          element.SetRepeatIndex(repeatIndex);
        }
        int componentCount;
        if (includeEmpty) {
          componentCount = element.GetRepetitionCount();
        } else {
          componentCount = element.GetEffectiveCount();
        }
        int index = 0;
        while (index < componentCount) {
          EdiElement component = element.GetRepetitionAt(index);
          component.SetSchemaBound(skipEmpty);
          string componentName = Hl7Utilities.ToIdentifier(component.GetName());
          // Unnamed components get the composite name plus a 1-based position, so the second
          // unnamed component of X is X.2.
          if (componentName.Length <= 0) {
            componentName = name + "." + (index + 1);
          }
          SchemaNode3 componentDefinition = component.GetSchemaNode();
          bool isComposite = false;
          if (componentDefinition != null) {
            isComposite = componentDefinition.IsComposite();
          }
          if (componentDefinition != null && descriptionMode == 1) {
            AppendComment(componentDefinition.GetDescription(), newLine, output);
          }
          output.Append("<");
          output.Append(componentName);
          if (componentDefinition != null && descriptionMode == 0) {
            AppendDescription(componentDefinition.GetDescription(), output);
          }
          if (isComposite) {
            output.Append(" ");
            output.Append("type");
            output.Append("=\"");
            output.Append("Composite");
            output.Append("\"");
          }
          output.Append(">");
          value = new StringBuilder();
          if (!isComposite) {
            AppendEscaped(component.GetValue(), value);
            // When the schema has a description for the value, a Code/Value pair or comment
            // replaces the plain value, and value is set to null so it is not written twice.
            if (componentDefinition != null && (descriptionMode == 1 || writeCodes)) {
              string description = ((ElementDefinition) componentDefinition).GetAttribute(component.GetValue());
              if (!Hl7Utilities.IsNullOrEmpty(description)) {
                AppendCodeValue(value.ToString(), description, writeCodes, output);
                value = null;
              }
            }
          } else {
            int subCount;
            if (includeEmpty) {
              subCount = component.CountChildren();
            } else {
              subCount = component.GetEffectiveChildCount();
            }
            // A newline is written only when sub-components follow, so an empty composite
            // component stays on one line.
            if (subCount > 0) {
              output.Append(newLine);
            }
            int subIndex = 0;
            while (subIndex < subCount) {
              EdiElement subComponent = component.TryGetChild(subIndex);
              subComponent.SetSchemaBound(skipEmpty);
              string subName = Hl7Utilities.ToIdentifier(subComponent.GetName());
              // Unnamed sub-components follow the same rule, for example X.2.1 for the first one
              // inside X.2.
              if (subName.Length <= 0) {
                subName = componentName + "." + (subIndex + 1);
              }
              ElementDefinition subDefinition = (ElementDefinition) subComponent.GetSchemaNode();
              if (subDefinition != null && descriptionMode == 1) {
                AppendComment(subDefinition.GetDescription(), newLine, output);
              }
              output.Append("<");
              output.Append(subName);
              if (subDefinition != null && descriptionMode == 0) {
                AppendDescription(subDefinition.GetDescription(), output);
              }
              output.Append(">");
              subValue = new StringBuilder();
              AppendEscaped(subComponent.GetValue(), subValue);
              if (subDefinition != null && (descriptionMode == 1 || writeCodes)) {
                string description = subDefinition.GetAttribute(subComponent.GetValue());
                if (!Hl7Utilities.IsNullOrEmpty(description)) {
                  AppendCodeValue(subValue.ToString(), description, writeCodes, output);
                  subValue = null;
                }
              }
              if (subValue != null) {
                output.Append(subValue.ToString());
              }
              output.Append("</");
              output.Append(subName);
              output.Append(">");
              output.Append(newLine);
              subIndex++;
            }
          }
          if (value != null) {
            output.Append(value.ToString());
          }
          output.Append("</");
          output.Append(componentName);
          output.Append(">");
          output.Append(newLine);
          index++;
        }
        output.Append("</");
        output.Append(name);
        output.Append(">");
        output.Append(newLine);
      }
  
  
      /// <summary>
      /// Writes one repetition of a simple element as a single line, self-closing when its escaped
      /// value is empty.
      /// </summary>
      private void WriteSimple(StringBuilder output, RepeatingElement element, int repeatIndex, string newLine, string[] lastName, bool writeCodes) {
        if (repeatIndex != -1) {
          element.SetRepeatIndex(repeatIndex);
        }
        ElementDefinition definition = (ElementDefinition) element.GetElement();
        if (definition != null && descriptionMode == 1) {
          AppendComment(definition.GetDescription(), newLine, output);
        }
        element.SetPlaceholder(skipEmpty);
        string name = Hl7Utilities.ToIdentifier(element.GetName());
        output.Append("<");
        output.Append(name);
        // Same repeat="false" rule as WriteComposite: only a repeated name at repeat -1 or 0 is
        // marked.
        if (!name.Equals(lastName[0])) {
          lastName[0] = name;
        } else if (repeatIndex == -1 || repeatIndex == 0) {
          output.Append(" ");
          output.Append("repeat");
          output.Append("=\"");
          output.Append("false");
          output.Append("\"");
        }
        if (definition != null && descriptionMode == 0) {
          AppendDescription(definition.GetDescription(), output);
        }
        StringBuilder value = new StringBuilder();
        AppendEscaped(element.GetCurrentRaw(), value);
        if (value.Length <= 0) {
          // An empty value for a mandatory element with a minimum length above 0 is marked xsi:nil
          // so a validator accepts the missing value.
          if (definition != null && !definition.IsOptional() && definition.GetMinLength() > 0) {
            output.Append(" xsi:nil=\"true\"/>");
          } else {
            output.Append("/>");
          }
        } else {
          output.Append(">");
          // Code lookup is skipped for composite definitions; a found description replaces the
          // plain value.
          if (definition != null && (descriptionMode == 1 || writeCodes) && !definition.IsComposite()) {
            string description = definition.GetAttribute(element.GetCurrentRaw());
            if (!Hl7Utilities.IsNullOrEmpty(description)) {
              AppendCodeValue(value.ToString(), description, writeCodes, output);
              value = null;
            }
          }
          if (value != null) {
            output.Append(value.ToString());
          }
          output.Append("</");
          output.Append(name);
          output.Append(">");
        }
        output.Append(newLine);
      }
  
  
      /// <summary>
      /// Builds the Delimiters attribute from the work buffer: sub-element separator, element
      /// separator, '.', release character, repetition separator and, if set, the segment
      /// terminator.
      /// </summary>
      private void AppendDelimiters(StringBuilder output) {
        if (!writeDelimiters) {
          return;
        }
        Delimiters delimiters = GetWorkBuffer();
        if (delimiters != null && !delimiters.IsEmpty()) {
          // Handlers of depth 0 and 7 write a space instead of the release character, and a
          // missing repetition separator also becomes a space, so the fixed part is always 5
          // characters, for example ":+.? " plus an optional terminator.
          char release = handler.GetDepth() == 0 || handler.GetDepth() == 7 ? ' ' : delimiters.ReleaseCharacter();
          char repetition = delimiters.RepetitionSeparator();
          if (repetition == 0) {
            repetition = ' ';
          }
          string text = delimiters.SubElementSeparator().ToString() + delimiters.ElementSeparator().ToString() + "." + release.ToString() + repetition.ToString();
          char terminator = delimiters.SegmentTerminator();
          if (terminator != 0) {
            text += terminator.ToString();
          }
          output.Append(" ");
          output.Append("Delimiters");
          output.Append("=\"");
          AppendEscaped(text, output);
          output.Append("\"");
        }
      }
  
  
      /// <summary>
      /// Walks up from the segment's schema node to the first ancestor of kind 0 and names the
      /// wrapper after it; a null node or no such ancestor gives "TX-NoSchema".
      /// </summary>
      private string GetTransactionTag(SchemaNode2 node) {
        while (node != null) {
          if (node.GetKind() == 0) {
            return GetErrorCode((DocumentNode) node);
          }
          node = node.GetParent();
        }
        return "TX-NoSchema";
      }
  
  
      /// <summary>
      /// "ns:Tag" becomes "Tag"; a name with no colon, or whose colon is the first character, is
      /// returned unchanged.
      /// </summary>
      private string StripPrefix(string name) {
        int colon = name.IndexOf(':');
        if (colon > 0) {
          return StringUtil.Substring(name, colon + 1);
        }
        return name;
      }
  
  
  
      /// <summary>
      /// Escapes the five XML markup characters and every control character from U+0000 to U+001F,
      /// including tab and newline, as hex character references, copying the unescaped runs between
      /// them; "a&lt;b" becomes "a&amp;lt;b".
      /// </summary>
      public static void AppendEscaped(string text, StringBuilder output) {
        int start = 0;
        int index = 0;
        int length = text.Length;
        for (index = 0; index < length; index++) {
          char c = text[index];
          if (c == '<') {
            if (index > start) {
              output.Append(StringUtil.Substring(text, start, index));
            }
            output.Append("&lt;");
            start = index + 1;
          } else if (c == '>') {
            if (index > start) {
              output.Append(StringUtil.Substring(text, start, index));
            }
            output.Append("&gt;");
            start = index + 1;
          } else if (c == '&') {
            if (index > start) {
              output.Append(StringUtil.Substring(text, start, index));
            }
            output.Append("&amp;");
            start = index + 1;
          } else if (c == '\'') {
            if (index > start) {
              output.Append(StringUtil.Substring(text, start, index));
            }
            output.Append("&apos;");
            start = index + 1;
          } else if (c == '"') {
            if (index > start) {
              output.Append(StringUtil.Substring(text, start, index));
            }
            output.Append("&quot;");
            start = index + 1;
          } else if (c >= '\0' && c <= '\u001f') {
            if (index > start) {
              output.Append(StringUtil.Substring(text, start, index));
            }
            output.Append("&#x" + StringUtil.ToHex(c) + ";");
            start = index + 1;
          }
        }
        // start stays 0 only when nothing was escaped, so the whole text is appended in one call;
        // otherwise the tail after the last escaped character is appended.
        if (start > 0) {
          if (index > start) {
            output.Append(StringUtil.Substring(text, start, index));
          }
        } else {
          output.Append(text);
        }
      }
  
  
  
      private static string Unescape(string text) {
        StringBuilder output = new StringBuilder();
        int start = 0;
        int index = 0;
        for (; index < text.Length; index++) {
          if (text[index] == '&') {
            int end = text.IndexOf(";", index, StringComparison.Ordinal);
            if (end > index) {
              string entity = StringUtil.Substring(text, index, end + 1);
              if (entity.Equals("&lt;")) {
                if (index > start) {
                  output.Append(StringUtil.Substring(text, start, index));
                }
                output.Append("<");
                index = end;
                start = end + 1;
              } else if (entity.Equals("&gt;")) {
                if (index > start) {
                  output.Append(StringUtil.Substring(text, start, index));
                }
                output.Append(">");
                index = end;
                start = end + 1;
              } else if (entity.Equals("&amp;")) {
                if (index > start) {
                  output.Append(StringUtil.Substring(text, start, index));
                }
                output.Append("&");
                index = end;
                start = end + 1;
              } else if (entity.Equals("&apos;")) {
                if (index > start) {
                  output.Append(StringUtil.Substring(text, start, index));
                }
                output.Append("'");
                index = end;
                start = end + 1;
              } else if (entity.Equals("&quot;")) {
                if (index > start) {
                  output.Append(StringUtil.Substring(text, start, index));
                }
                output.Append("\"");
                index = end;
                start = end + 1;
              }
            }
          }
        }
        if (start == 0) {
          return text;
        }
        if (index > start) {
          output.Append(StringUtil.Substring(text, start, index));
        }
        return output.ToString();
      }
  
  
  
      /// <summary>
      /// Builds the transaction wrapper tag from the node's version key by prefixing "TX-".
      /// </summary>
      public static string GetErrorCode(DocumentNode node) {
        return "TX-" + node.GetVersionKey();
      }
  
  
      /// <summary>
      /// The reader builds a tree without validation or whitespace so the end-element handler can
      /// read the finished node through GetCurrentNode.
      /// </summary>
      private void ParseXml(string xml) {
        if (reader == null) {
          reader = new ElementTree(this, new object());
          reader.SetBuildTree(true);
          reader.SetValidate(false);
          reader.SetStrict(strictParsing);
          reader.SetKeepWhitespace(false);
        }
        reader.Parse(xml);
      }
  
  
      /// <summary>
      /// Inside a segment only the nesting depth grows; at envelope level the start tags of
      /// Interchange, FunctionalGroup and TransactionSet may begin an envelope from a template;
      /// inside a transaction the type attribute decides between a loop and a segment.
      /// </summary>
      public void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
        if (state == 2) {
          nestingDepth++;
          return;
        }
        switch (state)
        {
        case 0:
          localName = StripPrefix(localName);
          if (localName.Equals("Interchange")) {
            hasUnaSegment = false;
            string delimiterText = reader.GetAttribute("Delimiters");
            // The attribute needs at least 8 - 3 = 5 characters, the fixed part AppendDelimiters
            // always writes, before "UNA" is prefixed and the result parsed into the work buffer.
            if (delimiterText.Length >= 8 - "UNA".Length) {
              Delimiters buffer = GetWorkBuffer();
              EdifactSyntax.ParseUnaSegment("UNA" + delimiterText, buffer);
              LoadBuffer(buffer);
              hasUnaSegment = true;
            }
            // A handler that cannot write a body keeps its slots and the header is built at once
            // without a template; BeginInterchange relies on the handler being non-null here.
            bool skipTemplate = handler != null && !handler.CanWriteBody();
            // Without a template the header is built later, when the Interchange element's Meta
            // child ends.
            if (!skipTemplate && interchangeTemplate.Length <= 0) {
              return;
            }
            XmlNode template = null;
            if (!skipTemplate) {
              template = ParseTemplate(interchangeTemplate, strictParsing);
            }
            BeginInterchange(template, skipTemplate);
            if (template != null) {
              template.Release();
            }
            return;
          }
          // Without a group template nothing happens here and the group header comes from the Meta
          // end tag.
          if (functionalGroupTemplate.Length > 0 && localName.Equals("FunctionalGroup")) {
            XmlNode groupTemplate = ParseTemplate(functionalGroupTemplate, strictParsing);
            BeginFunctionalGroup(groupTemplate);
            groupTemplate.Release();
            return;
          }
          // The transaction start needs both a template and a case-insensitive type of
          // TransactionSet; otherwise the header waits for the Meta end tag.
          if (transactionTemplate.Length <= 0 || !Hl7Utilities.EqualsIgnoreCaseInvariant(reader.GetAttribute("type"), "TransactionSet")) {
            return;
          }
          XmlNode transaction = ParseTemplate(transactionTemplate, strictParsing);
          BeginTransaction(transaction, reader.GetCurrentNode());
          transaction.Release();
          // Entered only if BeginTransaction did not throw.
          state = 1;
          return;
        case 1:
          break;
        default:
          return;
        }
        string type = reader.GetAttribute("type");
        // An untyped element whose name contains "Loop", such as "N1Loop", counts as a loop; loops
        // leave the state at transaction level.
        if (type.Length == 0 && localName.Contains("Loop")) {
          type = "Loop";
        }
        if (!Hl7Utilities.EqualsIgnoreCaseInvariant(type, "Loop")) {
          if (type.Length > 0 && !Hl7Utilities.EqualsIgnoreCaseInvariant(type, "Segment")) {
            parseError = "Invalid type value (" + type + "), it must be TransactionSet, Loop, or Segment.";
            return;
          }
          // Anything typed Segment, or untyped and not a loop, starts a segment whose children are
          // counted by nestingDepth.
          state = 2;
          nestingDepth = 0;
        }
      }
  
  
  
      /// <summary>
      /// The decrement happens after the test: with two child elements, each child end sees 1 and
      /// returns while the depth goes back to 0, and the segment's own end sees 0 and falls through
      /// to build the segment.
      /// </summary>
      public void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
        if (state == 2) {
          if (nestingDepth-- > 0) {
            return;
          }
        }
        switch (state)
        {
        case 0:
          localName = StripPrefix(localName);
          SegmentGroup segment;
          // A Meta block ends the header of its parent envelope or transaction; without a
          // recognised parent it is built as a plain segment.
          if (Hl7Utilities.EqualsIgnoreCaseInvariant(localName, "Meta")) {
            XmlNode parent = reader.GetCurrentNode().GetParent();
            if (parent != null) {
              localName = StripPrefix(parent.GetName());
              if (localName.Equals("Interchange")) {
                BeginInterchange(reader.GetCurrentNode(), handler != null && !handler.CanWriteBody());
              } else if (localName.Equals("FunctionalGroup")) {
                BeginFunctionalGroup(reader.GetCurrentNode());
              } else if (Hl7Utilities.EqualsIgnoreCaseInvariant(parent.GetAttribute("type"), "TransactionSet")) {
                BeginTransaction(reader.GetCurrentNode(), parent);
                state = 1;
              } else {
                currentSegment = BuildSegment(reader.GetCurrentNode());
              }
            } else {
              currentSegment = BuildSegment(reader.GetCurrentNode());
            }
            reader.ClearCurrent(true);
            return;
          }
          // At envelope level a typed segment is accepted only as a group or interchange trailer,
          // or as TA1 under a depth-0 handler; any other incomplete segment throws.
          if (Hl7Utilities.EqualsIgnoreCaseInvariant(reader.GetCurrentNode().GetAttribute("type"), "Segment")) {
            segment = BuildSegment(reader.GetCurrentNode());
            if (localName.Equals(GetFifthSlot()) || localName.Equals(GetSixthSlot())) {
              pendingTrailer = segment;
              return;
            }
            if (handler != null && handler.GetDepth() == 0 && localName.Equals("TA1")) {
              currentSegment = segment;
              return;
            }
            throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
          }
          if (localName.Equals("TransactionSet")) {
            reader.ClearCurrent(true);
            return;
          }
          if (localName.Equals("FunctionalGroup")) {
            // The group trailer takes the pending trailer and the group's transaction count.
            currentSegment = TakeTrailer(GetFifthSlot());
            handler.WriteDetailRecord(groupHeader, currentSegment, transactionCount);
            reader.ClearCurrent(true);
            groupHeader = null;
            return;
          }
          if (localName.Equals("Interchange")) {
            currentSegment = TakeTrailer(GetSixthSlot());
            // With 2 groups the interchange trailer receives 2; with no groups and 3 transactions
            // it receives 3.
            handler.WriteValueRecord(interchangeHeader, currentSegment, groupCount == 0 ? transactionCount : groupCount);
            reader.ClearCurrent(true);
            interchangeHeader = null;
            return;
          }
          break;
        case 1:
          // Only the end of the element typed TransactionSet closes the transaction; loop ends
          // just clear the node and stay in the transaction state.
          if (Hl7Utilities.EqualsIgnoreCaseInvariant(reader.GetCurrentNode().GetAttribute("type"), "TransactionSet")) {
            currentSegment = TakeTrailer(GetFourthSlot());
            handler.WriteNamedRecord(null, transactionHeader, currentSegment, segmentCount + 2);
            state = 0;
            transactionHeader = null;
          }
          reader.ClearCurrent(true);
          return;
        case 2:
          SegmentGroup built = BuildSegment(reader.GetCurrentNode());
          // A segment named like any trailer slot is held as pending rather than counted, so it
          // fills the trailer when its envelope closes.
          if (built.GetDefinitionName().Equals(GetFourthSlot()) || built.GetDefinitionName().Equals(GetFifthSlot()) || built.GetDefinitionName().Equals(GetSixthSlot())) {
            pendingTrailer = built;
          } else {
            currentSegment = built;
            segmentCount++;
          }
          state = 1;
          reader.ClearCurrent(true);
          break;
        }
      }
  
  
  
      /// <summary>
      /// The remaining sink events are ignored; only element starts and ends drive the parse.
      /// </summary>
      public void OnComment(string text) {
      }
  
  
  
      public void OnProcessingInstruction(string text) {
      }
  
  
  
      public void OnDocumentType(string text) {
      }
  
  
  
      public void OnError(int code, string message) {
      }
  
  
  
      public void OnEntity(string name, string[] value) {
      }
  
  
  
      public void OnWhitespace(string text) {
      }
  
  
  
      public void OnCData(string text) {
      }
  
  
  
      public void OnDeclaration(string text) {
      }
  
  
  
      public void OnAttribute(string name, string value) {
      }
  
  
  
      public void OnNamespace(string prefix, string uri) {
      }
  
  
      /// <summary>
      /// Picks the handler from the header's first element name (ISA, DXS, UNB, STX or FHS), adopts
      /// its slot names and builds the interchange header; an unknown name or a handler whose first
      /// slot does not match leaves no header, so later groups and transactions throw.
      /// </summary>
      private void BeginInterchange(XmlNode template, bool skipTemplate) {
        if (!skipTemplate && template != null) {
          string firstTag = "";
          XmlNode firstChild = template.GetChild(0);
          if (firstChild != null) {
            firstTag = StripPrefix(firstChild.GetName());
          } else {
            // An empty template is accepted only when the current handler reports depth 5, in
            // which case "FHS" is assumed.
            if (handler != null && handler.GetDepth() == 5) {
              firstTag = "FHS";
            } else {
              throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
            }
          }
          if (firstTag.StartsWith("ISA", StringComparison.Ordinal)) {
            CreateHandler(0);
            Slots = handler.GetSlots();
            // For X12 and DXS the parsed delimiters are copied with the release character cleared,
            // leaving the shared work buffer object itself unchanged.
            if (hasUnaSegment) {
              Delimiters delimiters = new Delimiters();
              delimiters.CopyFrom(GetWorkBuffer());
              delimiters.SetReleaseCharacter('\0');
              LoadBuffer(delimiters);
            }
          } else if (firstTag.StartsWith("DXS", StringComparison.Ordinal)) {
            CreateHandler(7);
            Slots = handler.GetSlots();
            if (hasUnaSegment) {
              Delimiters delimiters = new Delimiters();
              delimiters.CopyFrom(GetWorkBuffer());
              delimiters.SetReleaseCharacter('\0');
              LoadBuffer(delimiters);
            }
          } else if (firstTag.StartsWith("UNB", StringComparison.Ordinal)) {
            CreateHandler(1);
            Slots = handler.GetSlots();
          } else if (firstTag.StartsWith("STX", StringComparison.Ordinal)) {
            CreateHandler(3);
            Slots = handler.GetSlots();
          } else if (firstTag.StartsWith("FHS", StringComparison.Ordinal)) {
            CreateHandler(5);
            Slots = handler.GetSlots();
          } else {
            CreateHandler(-1);
          }
          if (handler == null || !firstTag.StartsWith(handler.GetFirstSlot(), StringComparison.Ordinal)) {
            return;
          }
        } else if (skipTemplate) {
          // Here the template is null from a start tag or the Meta node from an end tag; the
          // existing handler's slots are used and an empty header is made when there is no
          // template.
          Slots = handler.GetSlots();
        } else {
          return;
        }
        interchangeHeader = template == null ? new SegmentGroup() : BuildSegment(template);
        interchangeHeader.SetDefinitionName(handler.GetFirstSlot());
        pendingTrailer = null;
        // For EDIFACT the second component of the first header element, when present, sets the
        // syntax version, so a value of "4" becomes 4.
        if (handler is EdifactSyntax) {
          RepeatingElement syntaxElement = interchangeHeader.GetSegment(0);
          if (syntaxElement != null && syntaxElement.HasComposite()) {
            string version = syntaxElement.GetRepetitionAt(1).GetValue();
            if (!StringUtil.IsNullOrEmpty(version)) {
              ((EdifactSyntax) handler).SetSyntaxVersion(Hl7Utilities.ParseInt(version));
            }
          }
        }
        // A new interchange restarts all three counters and its header becomes the parse result.
        groupCount = transactionCount = segmentCount = 0;
        currentSegment = interchangeHeader;
      }
  
  
      /// <summary>
      /// A null template does nothing; a template whose first element does not start with the
      /// handler's second slot is ignored without building a group header.
      /// </summary>
      private void BeginFunctionalGroup(XmlNode template) {
        if (interchangeHeader == null) {
          throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
        }
        if (template != null) {
          XmlNode firstChild = template.GetChild(0);
          if (firstChild == null) {
            throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
          }
          string firstTag = StripPrefix(firstChild.GetName());
          if (handler != null && firstTag.StartsWith(handler.GetSecondSlot(), StringComparison.Ordinal)) {
            groupHeader = BuildSegment(template);
            groupHeader.SetDefinitionName(handler.GetSecondSlot());
            pendingTrailer = null;
            groupCount++;
            transactionCount = segmentCount = 0;
            currentSegment = groupHeader;
          }
        }
      }
  
  
      private void BeginTransaction(XmlNode template, XmlNode context) {
        if (interchangeHeader == null) {
          throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
        }
        // Without a group header, any FunctionalGroup ancestor of the transaction means the group
        // never got a header, which is treated as incomplete input.
        if (groupHeader == null && context != null) {
          do {
            if ("FunctionalGroup".Equals(StripPrefix(context.GetName()))) {
              throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
            }
            context = context.GetParent();
          } while (context != null);
        }
        // A null template or handler leaves the transaction without a header and the counters
        // untouched.
        if (handler != null && template != null) {
          transactionHeader = BuildSegment(template);
          transactionHeader.SetDefinitionName(handler.GetThirdSlot());
          pendingTrailer = null;
          transactionCount++;
          segmentCount = 0;
          currentSegment = transactionHeader;
        }
      }
  
  
      /// <summary>
      /// Uses a separate tree with no sink so template events do not reach the main state machine;
      /// callers read the children of the node "/[1]" selects and release it when done.
      /// </summary>
      private static XmlNode ParseTemplate(string xml, bool strict) {
        ElementTree tree = new ElementTree(null, new object());
        tree.SetBuildTree(true);
        tree.SetValidate(false);
        tree.SetStrict(strict);
        tree.Parse(xml);
        return tree.SelectNode("/[1]");
      }
    }
}
