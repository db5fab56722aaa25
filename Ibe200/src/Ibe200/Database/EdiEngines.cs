using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Runtime;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;

namespace Ibe200.Database {
#if EDI_TRANSPORT || EDI_AS4
/// <summary>
/// Streams a multipart body one byte at a time. Each part is preceded by "--", the boundary and a
/// CRLF, and followed by a CRLF. After the last part the boundary is written again and closed with
/// "--" and a CRLF. With boundary "b1", a current part "X" and no entries in GetAllParts, the
/// output is "--b1\r\nX\r\n--b1--\r\n".
/// </summary>
internal class MessageStreamSource : Stream {
    /// <summary>
    /// NextByte switches on the same numbers as literals, so renumbering a constant means changing
    /// the switch too.
    /// </summary>
    private const int StateBoundary = 0;
    private const int StateBoundaryCr = 1;
    private const int StateBoundaryLf = 2;
    private const int StatePartBody = 3;
    private const int StatePartCr = 4;
    private const int StatePartLf = 5;
    private const int StateEndCr = 6;
    private const int StateEndLf = 7;
    private const int StateDone = 8;

    private MimeAttachment _currentPart;
    private int _state;
    private WsSecurityMessageBuilder _message;
    private string _boundary;
    private int _boundaryIndex;
    /// <summary>
    /// -1 while the part from GetCurrentBodyPart is written; entries of GetAllParts follow from
    /// index 0.
    /// </summary>
    private int _partIndex = -1;
    
    public MessageStreamSource (WsSecurityMessageBuilder message) {
        _message = message;
        _currentPart = _message.GetCurrentBodyPart();
        _partIndex = -1;
        _boundaryIndex = 0;
        _boundary = "--" + _message.GetMimeBoundary();
    }
    
    /// <summary>
    /// Returns the next byte, or -1 once the final CRLF is out; every later call also returns -1.
    /// Each recursive call moves to a state that returns a byte directly, so the recursion is one
    /// level deep.
    /// </summary>
    public int NextByte () {
        int result = -1;
        switch (_state) {
        case 0:
            // Read casts every value to byte, so boundary characters above 255 would be cut to
            // their low byte.
            if (_boundaryIndex >= 0 && _boundaryIndex < _boundary.Length) {
                result = _boundary[_boundaryIndex];
                _boundaryIndex++;
                }
            else {
                // The boundary is finished, so the index is reset for the next delimiter and this
                // same call returns the first byte of the next state.
                _boundaryIndex = 0;
                _state++;
                result = NextByte ();
                }
            break;
        case 1:
            // CR and LF when another part follows, "--" to close the message when none does.
            if (_currentPart != null)
                result = 13;
            else
                result = 45;
            _state++;
            break;
        case 2:
            if (_currentPart != null) {
                result = 10;
                _state++;
                }
            else {
                result = 45;
                // Skips the part states and finishes with the final CRLF.
                _state = 6;
                }
            break;
        case 3:
            // Reached only when _currentPart is non-null, since state 2 comes here only in that
            // case. A negative value ends the part.
            result = _currentPart.ReadEncodedByte ();
            if (result < 0) {
                _state = 4;
                result = NextByte ();
                }
            break;
        case 4:
            result = 13;
            _state++;
            break;
        case 5:
            result = 10;
            _state = 0;
            // Past the end of GetAllParts, _currentPart becomes null, so the next delimiter is
            // written as the closing one.
            _partIndex++;
            if (_partIndex >= 0 && _partIndex < _message.GetAllParts ().Size ())
                _currentPart = (MimeAttachment)_message.GetAllParts ().Get (_partIndex);
            else
                _currentPart = null;
            break;
        case 6:
            result = 13;
            _state++;
            break;
        case 7:
            result = 10;
            _state = 8;
            break;
        default:
            result = -1;
            break;
            }
        return result;
        }

	/// <summary>
	/// Fills at most count bytes and returns how many it wrote. It returns fewer than count only at
	/// the end of the message, and then 0 on later calls.
	/// </summary>
	public override int Read (byte[] buffer, int offset, int count) {
        int total = 0;
        for (int i = offset; i < offset + count; i++) {
            int value = NextByte ();
            if (value < 0)
                break;
            buffer[i] = (byte)value;
            total++;
            }
        return total;
        }

	public override bool CanRead => true;
	public override bool CanSeek => false;
	public override bool CanWrite => false;
	public override void Flush () {}
	public override long Length => 0;
	public override long Position { get => 0; set => throw new NotSupportedException (); }
	public override long Seek (long offset, SeekOrigin origin) { throw new NotSupportedException (); }
	public override void SetLength (long value) { throw new NotSupportedException (); }
	public override void Write (byte[] buffer, int offset, int count) { throw new NotSupportedException (); }
}
#endif

#if EDI_TRANSPORT || EDI_AS4
/// <summary>
/// Every byte goes to the output first and then to the log sink under the channel name. The header
/// block is logged in the constructor, ahead of any body bytes.
/// </summary>
internal class LoggingOutputStream : Stream {
    private ILogSink _logSink;
    private Core.StreamHelper _output;
    private string _channel = "";
    public LoggingOutputStream (Core.StreamHelper output, ILogSink logSink, string channel, string headers) {
        _output = output;
        _logSink = logSink;
        _channel = channel;
        LogHeaders (headers);
        }

    /// <summary>
    /// Only the low 8 bits are logged, so 0x141 is logged as 0x41.
    /// </summary>
    public void WriteOneByte (int value) {
        _output.WriteByte (value);
        byte[] data = new byte [1];
        data[0] = (byte)(value & 255);
        _logSink.LogData (_channel, data, 0, 1);
        }

    public override void Write (byte[] buffer, int offset, int count) {
        _output.Write (buffer, offset, count);
        _logSink.LogData (_channel, buffer, offset, count);
        }

	public override bool CanRead => false;
	public override bool CanSeek => false;
	public override bool CanWrite => true;
	public override void Flush () {}
	public override long Length => throw new NotSupportedException ();
	public override long Position { get => throw new NotSupportedException (); set => throw new NotSupportedException (); }
	public override int Read (byte[] buffer, int offset, int count) { throw new NotSupportedException (); }
	public override long Seek (long offset, SeekOrigin origin) { throw new NotSupportedException (); }
	public override void SetLength (long value) { throw new NotSupportedException (); }

    /// <summary>
    /// Nothing is logged when the sink is missing or disabled, or when headers is null or empty.
    /// </summary>
    private void LogHeaders (string headers) {
        if (_logSink != null && _logSink.IsEnabled ()) {
            if (headers == null || headers.Length == 0) return;
            // The logged headers always end with a blank line that separates them from the body.
            // "A: b\r\n" gets one more CRLF, "A: b" gets two, and text already ending in CRLFCRLF
            // is left alone.
            if (!headers.EndsWith ("\r\n\r\n", StringComparison.Ordinal)) {
                if (headers.EndsWith ("\r\n", StringComparison.Ordinal))
                    headers += "\r\n";
                else
                    headers += "\r\n\r\n";
                }
            byte[] data = StringUtil.GetBytes (headers);
            _logSink.LogData (_channel, data, 0, data.Length);
            }
        }
}
#endif

internal class ComponentEngine : EdiParser2 {
    public ComponentEngine(object owner, object context): base(owner, context) {
        SetMode(3);
    }
}

internal class EngineCore2 : EdiTranslator {
    public EngineCore2(object owner, object context): base(owner, context) {
        SetComponentType(2);
    }

    /// <summary>
    /// The component type is set again after the base reset, so the instance has type 2 after a
    /// reset as after construction.
    /// </summary>
    public override void ResetAll() {
        base.ResetAll();
        SetComponentType(2);
    }
}

internal class ValidatorEngine : ValidationErrorRecorder {
    public ValidatorEngine(object owner, object context): base(owner, context) {
        SetMode(3);
    }
}

internal class EngineCore : EdiWriter {
    public EngineCore(object owner, object context): base(owner, context) {
        SetMode(3);
    }
}

/// <summary>
/// Read-only record of one validation error; only a constructor sets the fields. The parameterless
/// constructor gives empty strings and zeros, not null. The other one stores its arguments as
/// given, nulls included.
/// </summary>
internal class NativeValidationErrorDetail : CloneableBase {
    private int _id;
    private string _name;
    private int _index;
    private string _type;
    private string _description;
    private string _reference;
    private string _code;
    private int _minLength;
    private int _maxLength;
    private int _occurs;
    
    public NativeValidationErrorDetail () {
        _id = 0;
        _name = "";
        _index = 0;
        _type = "";
        _description = "";
        _reference = "";
        _code = "";
        _minLength = 0;
        _maxLength = 0;
        _occurs = 0;
        }

    public NativeValidationErrorDetail (int id, string name, int index, string type, string description, string reference, string code, int minLength, int maxLength, int occurs) {
        _id = id;
        _name = name;
        _index = index;
        _type = type;
        _description = description;
        _reference = reference;
        _code = code;
        _minLength = minLength;
        _maxLength = maxLength;
        _occurs = occurs;
        }

    public int Id () {
        return _id;
        }

    public string Name () {
        return _name;
        }

    public string Type () {
        return _type;
        }

    public string Description () {
        return _description;
        }

    public string Reference () {
        return _reference;
        }

    public string Code () {
        return _code;
        }

    public int Index () {
        return _index;
        }

    public int MinLength () {
        return _minLength;
        }

    public int MaxLength () {
        return _maxLength;
        }

    public int Occurs () {
        return _occurs;
        }
}

internal class ReaderEngine : EdiParser2 {
    public ReaderEngine(object owner, object context): base(owner, context) {
        SetMode(4);
    }
}

internal class TranslatorCore : EdiTranslator {
    public TranslatorCore(object owner, object context): base(owner, context) {
        SetComponentType(3);
    }

    /// <summary>
    /// The component type is set again after the base reset, so it is 3 after a reset as after
    /// construction.
    /// </summary>
    public override void ResetAll() {
        base.ResetAll();
        SetComponentType(3);
    }
}

internal class ValidatorEngine2 : ValidationErrorRecorder {
    public ValidatorEngine2(object owner, object context): base(owner, context) {
        SetMode(4);
    }
}

internal class EdiWriterEngine : EdiWriter {
    public EdiWriterEngine(object owner, object context): base(owner, context) {
        SetMode(4);
    }
}

#if EDI_TRANSPORT || EDI_RNIF
/// <summary>
/// Headers and whole body of one HTTP request, either read by Load or set with SetHeaders and
/// SetBodyBytes.
/// </summary>
internal class HttpMessage {
    private HttpWrappers.HttpRequestData _request;
    /// <summary>
    /// Taken once when the object is created. SetContext can replace it but never sets it to null.
    /// </summary>
    private HttpWrappers.HttpEnvironment _environment = HttpWrappers.HttpEnvironment.Current;
    private byte[] _body;
    private HeaderCollection _headers = new HeaderCollection ();
    private string _workingDirectory = "";
    private bool _loaded;
    private bool _normalizeLineEndings;

    public void SetContext (HttpWrappers.HttpEnvironment environment) {
        if (environment != null) {
            _environment = environment;
            }
        }

    /// <summary>
    /// Clear runs first so nothing from an earlier request survives. _loaded becomes true only
    /// after headers and body were both read, and it stays false if reading throws.
    /// </summary>
    public void Load (bool normalizeLineEndings) {
        Clear ();
        _normalizeLineEndings = normalizeLineEndings;
        _request = GetRequest ();
        _workingDirectory = _request.WorkingDirectory;
        ReadHeaders ();
        ReadBody ();
        _loaded = true;
        }

    private HttpWrappers.HttpRequestData GetRequest () {
        HttpWrappers.HttpEnvironment environment = _environment;
        if (environment == null) {
            // Reached only when HttpEnvironment.Current was null at construction and SetContext
            // never got a non-null environment.
            throw new EngineException (4002, "Cannot obtain HTTP request context;");
            }
        return environment.Request;
        }

    private void Clear () {
        _request = null;
        _body = null;
        _headers.Clear ();
        _loaded = false;
        _workingDirectory = "";
        }

    public bool HasBody () {
        return _loaded;
        }

    /// <summary>
    /// With normalizeLineEndings the body is wrapped in CrLfStream. Only IOException becomes error
    /// 4001; other exceptions pass through.
    /// </summary>
    public Core.StreamHelper OpenInputStream () {
        try {
            if (_normalizeLineEndings) {
                return new CrLfStream (Core.StreamHelper.Wrap(_request.Body));
                }
            return new Core.StreamHelper (_request.Body);
            }
        catch (IOException) {
            throw new EngineException (4001, "Cannot obtain HTTP request input stream;");
            }
        }

    /// <summary>
    /// Each value of a multi-valued header is added separately under the same key.
    /// </summary>
    private void ReadHeaders () {
        _headers.Clear ();
        System.Collections.Specialized.NameValueCollection headers = _request.Headers;
        foreach (string key in headers.AllKeys) {
            foreach (string value in headers.GetValues (key)) {
                _headers.Add (key, value);
                }
            }
        }

    /// <summary>
    /// The body is read to the end into memory in 4096-byte chunks, and a read of 0 ends the loop.
    /// An empty body gives an empty array, not null. An EngineException from OpenInputStream is not
    /// an IOException and passes through as 4001.
    /// </summary>
    private void ReadBody () {
        try {
            ByteBuffer buffer = new ByteBuffer ();
            Core.StreamHelper input = OpenInputStream ();
            byte[] chunk = new byte [4096];
            int read = 0;
            while ((read = input.Read (chunk, 0, chunk.Length)) > 0) {
                buffer.Write (chunk, 0, read);
                }
            _body = buffer.ToArray ();
            }
        catch (IOException) {
            throw new EngineException (305, "Cannot read data from HTTP request.");
            }
        }

    public string GetWorkingDirectory () {
        return _workingDirectory;
        }

    public byte[] GetBodyBytes () {
        // With no request loaded, an empty array is returned instead of null.
        if (_body == null) {
            if (_request == null)
                return ProcessorBase.EmptyBytes;
            ReadBody ();
            }
        return _body;
        }

    public HeaderCollection GetHeaderCollection () {
        return _headers;
        }

    public void SetBodyBytes (byte[] body) {
        // A setter called after Load drops the loaded request with its headers and body, so both
        // must be set again. SetHeaders does the same.
        if (_request != null) {
            Clear ();
            }
        // An empty array is stored as null, so HasBody stays false for it.
        if (body == null || body.Length == 0) {
            _body = null;
            }
        else {
        _body = body;
            }
        // HasBody is true only with a non-empty body and at least one header. Either setter may
        // come first, since both recompute this.
        _loaded = (_body != null) && (_body.Length != 0) && (_headers.GetKeyOrder ().Size () > 0);
        }

    public void SetHeaders (Core.ObjectList headers) {
        if (_request != null) {
            Clear ();
            }
        _headers.Clear ();
        if (headers != null) {
            for (int i = 0; i < headers.Size (); i++) {
                KeyValueText entry = (KeyValueText)headers.Get (i);
                _headers.Add (entry.GetKey (), entry.GetValue ());
                }
            }
        _loaded = (_body != null) && (_body.Length != 0) && (_headers.GetKeyOrder ().Size () > 0);
        }

    /// <summary>
    /// Only the first value of each key is exported, in key order; later values of a multi-valued
    /// header are dropped.
    /// </summary>
    public Core.ObjectList ExportHeaders () {
        Core.ObjectList result = new Core.ObjectList ();
        Core.ObjectList keys = _headers.GetKeyOrder ();
        for (int i = 0; i < keys.Size (); i++) {
            string key = (string)keys.Get (i);
            result.Add(new KeyValueText (key, _headers.GetFirstValue (key)));
            }
        return result;
        }
}
#endif

internal class EdiReaderCore : EdiParser2 {
    public EdiReaderCore(object owner, object context) : base(owner, context) {
        SetMode(0);
    }
}

internal class DepthOneOverrideNode : EdiTranslator {
    public DepthOneOverrideNode(object owner, object context): base(owner, context) {
        SetComponentType(1);
    }

    /// <summary>
    /// The component type is set again after the base reset, so it is 1 after a reset as after
    /// construction.
    /// </summary>
    public override void ResetAll() {
        base.ResetAll();
        SetComponentType(1);
    }
}

internal class Engine : ValidationErrorRecorder {
    public Engine(object owner, object context): base(owner, context) {
        SetMode(0);
    }
}

internal class WriterCore : EdiWriter {
    public WriterCore(object owner, object context): base(owner, context) {
        SetMode(0);
    }
}

/// <summary>
/// Base for schema nodes. Remaining and Capacity start at 1 and return to 1 on Reset, and the node
/// counts as exhausted once Remaining is 0 or less.
/// </summary>
internal abstract class SchemaNode3 : CloneableBase {
    private int _remaining;
    private string _code = "";
    private int _capacity;
    private string _alias = "";
    private string _value = "";

    public SchemaNode3 () {
        _remaining = 1;
        _capacity = 1;
        }

    public virtual void Reset () {
        _remaining = 1;
        _capacity = 1;
        _value = "";
        _code = "";
        _alias = "";
        }

    public int GetMaxOccurs () {
        return _capacity;
        }

    public void SetMaxOccurs (int value) {
        _capacity = value;
        }

    public int GetMinOccurs () {
        return _remaining;
        }

    public void SetMinOccurs (int value) {
        _remaining = value;
        }

    public string GetId () {
        return _code;
        }

    public void SetId (string value) {
        _code = value;
        }

    public string Alias () {
        return _alias;
        }

    public void SetName (string value) {
        _alias = value;
        }

    public override string GetDescription () {
        return _value;
        }

    public void SetDescription (string value) {
        _value = value;
        }

    public bool IsOptional () {
        return (GetMinOccurs () <= 0);
        }

    /// <summary>
    /// The alias wins when non-empty; otherwise the code is returned, even if empty.
    /// </summary>
    public string GetName () {
        if (_alias != null && _alias.Length > 0) {
            return _alias;
            }
        return _code;
        }

    /// <summary>
    /// other must not be null, and base-class fields are not compared.
    /// </summary>
    public virtual bool IsSameAs (SchemaNode3 other) {
        return _code.Equals (other._code) && _alias.Equals (other._alias) && _remaining == other._remaining && _capacity == other._capacity && _value.Equals (other._value);
        }

    /// <summary>
    /// True only for element kind 2, a composite.
    /// </summary>
    public bool IsComposite () {
        return GetElementKind () == 2;
        }

    public virtual XmlNode ToDescriptor () {
        return null;
        }

    public abstract int GetElementKind ();

    public abstract int GetMaxLength ();

    /// <summary>
    /// The base part is copied first, then this node's fields.
    /// </summary>
    public virtual void CopyFrom (SchemaNode3 other) {
        base.AssignFrom (other);
        _code = other._code;
        _alias = other._alias;
        _value = other._value;
        _remaining = other.GetMinOccurs ();
        _capacity = other.GetMaxOccurs ();
        }
}

/// <summary>
/// Delimiter characters of one document. '\0' means a delimiter is not set, and IsEmpty is true
/// when none is set.
/// </summary>
internal class Delimiters : CloneableBase {
    private char _segmentTerminator;
    private char _elementSeparator;
    private char _repetitionSeparator;
    private char _trailerSeparator;
    private char _subElementSeparator;
    private char _releaseCharacter;
    private char _alternateSubSeparator;

    public Delimiters () {
        _segmentTerminator = '\0';
        _elementSeparator = '\0';
        _repetitionSeparator = '\0';
        _trailerSeparator = '\0';
        _subElementSeparator = '\0';
        _releaseCharacter = '\0';
        _alternateSubSeparator = '\0';
        }

    public void Clear () {
        _segmentTerminator = '\0';
        _elementSeparator = '\0';
        _repetitionSeparator = '\0';
        _trailerSeparator = '\0';
        _subElementSeparator = '\0';
        _releaseCharacter = '\0';
        _alternateSubSeparator = '\0';
        }

    public char ReleaseCharacter () {
        return _releaseCharacter;
        }

    public void SetReleaseCharacter (char value) {
        _releaseCharacter = value;
        }

    public char SubElementSeparator () {
        return _subElementSeparator;
        }

    public void SetSubElementSeparator (char value) {
        _subElementSeparator = value;
        }

    public char RepetitionSeparator () {
        return _repetitionSeparator;
        }

    public void SetRepetitionSeparator (char value) {
        _repetitionSeparator = value;
        }

    public char TrailerSeparator () {
        return _trailerSeparator;
        }

    public void SetTrailerSeparator (char value) {
        _trailerSeparator = value;
        }

    public char ElementSeparator () {
        return _elementSeparator;
        }

    public void SetElementSeparator (char value) {
        _elementSeparator = value;
        }

    public char SegmentTerminator () {
        return _segmentTerminator;
        }

    public void SetSegmentTerminator (char value) {
        _segmentTerminator = value;
        }

    /// <summary>
    /// Falls back to the element separator when no alternate is set, so IsDelimiter and
    /// IsAnyDelimiter always match the element separator.
    /// </summary>
    public char EffectiveSubSeparator () {
        if (_alternateSubSeparator != '\0')
            return _alternateSubSeparator;
        return ElementSeparator ();
        }

    public void SetAlternateSubSeparator (char value) {
        _alternateSubSeparator = value;
        }

    public bool IsDelimiter (char c) {
        return IsSegmentTerminator (c) || c == ElementSeparator () || c == SubElementSeparator () || c == EffectiveSubSeparator ();
        }

    public bool IsEmpty () {
        return _segmentTerminator == '\0' && _elementSeparator == '\0' && _repetitionSeparator == '\0' && _trailerSeparator == '\0' && _subElementSeparator == '\0' && _releaseCharacter == '\0' && _alternateSubSeparator == '\0';
        }

    /// <summary>
    /// True only when both characters equal the element separator, for example "**" with '*'.
    /// </summary>
    public bool IsDoubleSubSeparator (char first, char second) {
        return first == ElementSeparator () && second == ElementSeparator ();
        }

    public bool IsSeparator (char c) {
        return IsRepetitionSeparator (c) || IsDelimiter (c);
        }

    public bool IsSeparatorOrTrailer (char c) {
        return IsTrailerSeparator (c) || IsSeparator (c);
        }

    /// <summary>
    /// With no terminator set, CR and LF each end a segment; once one is set, only that character
    /// does.
    /// </summary>
    public bool IsSegmentTerminator (char c) {
        return c == SegmentTerminator () || (SegmentTerminator () == '\0' && (c == '\r' || c == '\n'));
        }

    public bool IsReleaseChar (char c) {
        return c == ReleaseCharacter ();
        }

    public bool IsRepetitionSeparator (char c) {
        return c == RepetitionSeparator ();
        }

    public bool IsTrailerSeparator (char c) {
        return c == TrailerSeparator ();
        }

    /// <summary>
    /// True for a character that ends an element: the element separator, the segment terminator or
    /// a set trailer separator (the '=' after a TRADACOMS tag).
    /// </summary>
    public bool IsElementSeparator (char c) {
        return c == ElementSeparator () || IsSegmentTerminator (c) || (_trailerSeparator != '\0' && IsTrailerSeparator (c));
        }

    public bool IsComponentSeparator (char c) {
        return c == SubElementSeparator ();
        }

    /// <summary>
    /// Only a separator that is really set counts; without one there are no sub-components.
    /// </summary>
    public bool IsSubComponentSeparator (char c) {
        return _alternateSubSeparator != '\0' && c == _alternateSubSeparator;
        }

    public bool IsAboveSubComponent (char c) {
        return IsDelimiter (c) && !IsSubComponentSeparator (c);
        }

    /// <summary>
    /// Unlike IsSegmentTerminator, there is no CR/LF fallback here. Every unset delimiter compares
    /// as '\0', so a NUL character counts as a delimiter while any delimiter is unset.
    /// </summary>
    public bool IsAnyDelimiter (char c) {
        return c == SegmentTerminator () || c == ElementSeparator () || c == SubElementSeparator () || c == ReleaseCharacter () || c == RepetitionSeparator () || c == TrailerSeparator () || c == EffectiveSubSeparator ();
        }

    /// <summary>
    /// Writes text with each delimiter preceded by the release character. The release character is
    /// itself in the checked set, so it is doubled. With '*' as element separator and '?' as
    /// release, "A*B?" becomes "A?*B??". Null text writes nothing.
    /// </summary>
    public void EscapeInto (string text, StringBuilder output) {
        if (text == null) return;
        for (int length = text.Length, i = 0; i < length; i++) {
            char c = text[i];
            if (IsAnyDelimiter (c)) {
                // Characters before the offending delimiter are already in output when error 1099
                // is thrown.
                if (ReleaseCharacter () == '\0') {
                    string message = "A delimiter is present in the document (" + c + "), but no release character has been set, or this standard does not support it. If the standard allows for a release character, define it, or remove the delimiter (" + c + ") from the values to translate this document.";
                    throw new EngineException (1099, message);
                    }
                output.Append (ReleaseCharacter ());
                }
            output.Append (c);
            }
        }

    /// <summary>
    /// The base part is copied first, then every delimiter, the alternate sub-separator included.
    /// </summary>
    public virtual void CopyFrom (Delimiters other) {
        base.AssignFrom (other);
        _segmentTerminator = other._segmentTerminator;
        _elementSeparator = other._elementSeparator;
        _repetitionSeparator = other._repetitionSeparator;
        _trailerSeparator = other._trailerSeparator;
        _subElementSeparator = other._subElementSeparator;
        _releaseCharacter = other._releaseCharacter;
        _alternateSubSeparator = other._alternateSubSeparator;
        }
}

/// <summary>
/// Envelope handling for DXS/DXE documents: default delimiters, header parsing and checks, and the
/// DXS and DXE element layouts.
/// </summary>
internal class DxsStandard : RecordCodecBase {
    /// <summary>
    /// Zero-based positions in the DXS layout from DefineSegment: 3 is DXS04, 1 is DXS02 and 0 is
    /// DXS01. Reordering the AddElement calls shifts them.
    /// </summary>
    private static int ValueElementIndex = 3;
    private static int FirstElementIndex = 0;
    private static int TextElementIndex = 1;
    private SchemaParser2 _parser = new SchemaParser2 ();
    private SegmentNode _dxsDefinition = new SegmentNode ();
    private SegmentNode _dxeDefinition = new SegmentNode ();

    /// <summary>
    /// The definitions must be built here, since CreateNode hands them out from the start.
    /// </summary>
    public DxsStandard () {
        InitSlots ();
        InitDefinitions ();
        }

    public override int GetDepth () {
        return 7;
        }

    /// <summary>
    /// These defaults have no release character, so EscapeInto with them throws 1099 on any value
    /// that holds a delimiter.
    /// </summary>
    public override void ResetBuffer (Delimiters delimiters) {
        delimiters.SetElementSeparator ('*');
        delimiters.SetSegmentTerminator ('~');
        delimiters.SetRepetitionSeparator ('>');
        delimiters.SetSubElementSeparator ('^');
        delimiters.SetReleaseCharacter ('\0');
        }

    public override void Reset () {
        base.Reset ();
        _parser.Reset ();
        }

    public override string FormatValue (SegmentGroup segment) {
        return segment.GetSegmentValue (ValueElementIndex);
        }

    public override string FormatDetail (SegmentGroup segment) {
        return "";
        }

    public override string FormatText (SegmentGroup segment) {
        return segment.GetSegmentValue (TextElementIndex);
        }

    public override string FormatFirst (SegmentGroup segment) {
        return segment.GetSegmentValue (FirstElementIndex);
        }

    /// <summary>
    /// Checks only DXS segments; others pass unchanged. A DXS needs at least 6 elements, and each
    /// element with a definition must not exceed its maximum length; the minimum is not checked
    /// here. Lengths are checked before codes, so an overlong DXS02 gives 1099 rather than 1106.
    /// </summary>
    public override void ClearRecord (SegmentGroup segment) {
        if ("DXS".Equals (segment.GetDefinitionName ())) {
            if (segment.SegmentCount () < 6) {
                throw new EngineException (1102, "Invalid segment: Missing elements in DXS or DXS too short.");
                }
            for (int i = 0; i < segment.SegmentCount (); i++) {
                RepeatingElement element = segment.GetSegment (i);
                ElementDefinition definition = (ElementDefinition)element.GetElement ();
                if (definition != null) {
                    string value = element.GetCurrentValue ();
                    if (value.Length > definition.GetMaxLength ()) {
                        string message = "Value for field " + definition.GetId () + " has length (" + value.Length + ") outside of range [" + definition.GetMinLength () + "," + definition.GetMaxLength () + "].";
                        throw new EngineException (1099, message);
                        }
                    }
                }
            // Element 1 is DXS02 and must be exactly "DX". Element 5 is DXS06 and must be "P" or
            // "T", case-sensitive.
            string code = segment.GetSegment (1).GetCurrentValue ();
            if (!code.Equals ("DX")) {
                throw new EngineException (1106, "DXS02 should be 'DX'.");
                }
            code = segment.GetSegment (5).GetCurrentValue ();
            if (!code.Equals ("P") && !code.Equals ("T")) {
                throw new EngineException (1107, "DXS06 should be 'P' or 'T'.");
                }
            }
        }

    /// <summary>
    /// False when no version text is set; otherwise the text is parsed as an integer and compared
    /// with 402.
    /// </summary>
    public override bool CanWriteHeader () {
        string text = GetText ();
        if (Hl7Utilities.IsNullOrEmpty (text))return false;
        return Hl7Utilities.ParseInt (text) >= 402;
        }

    /// <summary>
    /// Reads the header delimiters from the raw segment. The character right after "DXS" is the
    /// element separator and the last character is the terminator, so text must be at least four
    /// characters long. With "DXS*...~" these are '*' and '~'. Repetition and sub-element
    /// separators are cleared while the header is parsed, and the other delimiters come from the
    /// work buffer.
    /// </summary>
    public override SegmentGroup CreateRecord (ParseContext context, string text) {
        if (!text.StartsWith ("DXS", StringComparison.Ordinal)) {
            throw new EngineException (1003, "Did not find DXS segment");
            }
        char elementSeparator = text[3];
        Delimiters delimiters = new Delimiters ();
        char terminator = text[text.Length - 1];
        delimiters.CopyFrom (GetWorkBuffer ());
        delimiters.SetElementSeparator (elementSeparator);
        delimiters.SetSegmentTerminator (terminator);
        delimiters.SetRepetitionSeparator ('\0');
        delimiters.SetSubElementSeparator ('\0');
        SegmentNode definition = CreateNode ("DXS");
        // The shared parser is cleared first so no earlier segment stays in it.
        _parser.ClearCurrent ();
        _parser.SetDelimiters (delimiters);
        _parser.SetCurrentSegment (definition);
        _parser.ParseText (context, text);
        _parser.Flush ();
        SegmentGroup segment = _parser.GetLastEntry ();
        if (segment.SegmentCount () >= 2) {
            string version = segment.GetSegment (2).GetCurrentValue ();
            // The version comes from DXS03. A trailing "UCS" is removed, then one trailing "0", so
            // "004010UCS" becomes "00401". Text without the "UCS" suffix is not stored.
            if (version.EndsWith ("UCS", StringComparison.Ordinal)) {
                version = StringUtil.Substring (version, 0, version.Length - 3);
                if (version.EndsWith ("0", StringComparison.Ordinal)) {
                    version = StringUtil.Substring (version, 0, version.Length - 1);
                    }
                SetText (version);
                }
            }
        // The delimiters are stored only after the header parsed without an exception.
        LoadBuffer (delimiters);
        return segment;
        }

    /// <summary>
    /// Returns the shared definitions, not copies, so a change to the result affects every later
    /// lookup. Unknown names give null.
    /// </summary>
    public override SegmentNode CreateNode (string name) {
        if ("DXS".Equals (name)) {
            return _dxsDefinition;
            }
        else {
        if ("DXE".Equals (name)) {
            return _dxeDefinition;
            }
        return null;
            }
        }

    public override string GetSignature () {
        return "";
        }

    public override void WriteFooter (SegmentGroup segment) {
        segment.SetDefinition (CreateNode ("DXS"));
        }

    public override void WriteBody (SegmentGroup segment) {
        }

    /// <summary>
    /// After the base call, trailer elements 0 and 1 are swapped: ["3","12"] becomes ["12","3"].
    /// </summary>
    public override void WriteValueRecord (SegmentGroup header, SegmentGroup trailer, int count) {
        base.WriteValueRecord (header, trailer, count);
        string first = trailer.GetSegmentValue (0);
        trailer.SetValue (0, trailer.GetSegmentValue (1));
        trailer.SetValue (1, first);
        }

    /// <summary>
    /// Without a document the segment gets only the name "ST" and no definition. Element 0 gets
    /// name in both cases.
    /// </summary>
    public override void WriteAttribute (DocumentNode document, string name, SegmentGroup segment) {
        if (document != null) {
            segment.SetDefinition (document.GetChildAsElement (0));
            }
        else {
            segment.SetDefinitionName ("ST");
            }
        segment.SetValue (0, name);
        }

    /// <summary>
    /// Depending on the segment, element 3 or element 1 must be present, or a missing "Control
    /// Number" error is raised.
    /// </summary>
    public override void FinishRecord (SegmentGroup segment) {
        if (MatchesFirst (segment.GetDefinitionName ())) {
            if (!segment.IsSegmentPresent (3)) {
                throw Hl7Utilities.MissingFieldValueError (segment.GetName (), "Control Number");
                }
            }
        else if (MatchesThird (segment.GetDefinitionName ()) && !segment.IsSegmentPresent (1)) {
            throw Hl7Utilities.MissingFieldValueError (segment.GetName (), "Control Number");
            }
        }

    /// <summary>
    /// The AddElement order fixes the positions, DXS01 at index 0 through DXS06 at index 5. The
    /// arguments are type, minimum and maximum length, and whether the element is optional. Only
    /// DXS05 and DXS06 are optional.
    /// </summary>
    private void DefineSegment (string name, SegmentNode definition) {
        definition.SetName (name);
        definition.SetName2 (name);
        if (Hl7Utilities.EqualsNullSafe (name, "DXS")) {
            AddElement (definition, "DXS01", 3, 1, 10, false, "Communications ID");
            AddElement (definition, "DXS02", 1, 2, 2, false, "Functional Identifier Code");
            AddElement (definition, "DXS03", 3, 1, 12, false, "Version/Release/Industry Identifier Code");
            AddElement (definition, "DXS04", 0, 1, 5, false, "Transmission Control Number");
            AddElement (definition, "DXS05", 3, 1, 10, true, "Communications ID");
            AddElement (definition, "DXS06", 1, 1, 1, true, "Test Indicator");
            }
        else {
        if (Hl7Utilities.EqualsNullSafe (name, "DXE")) {
            AddElement (definition, "DXE01", 4, 1, 5, false, "Transmission Control Number");
            AddElement (definition, "DXE02", 4, 1, 6, false, "Number of Transaction Sets Included");
            }
            }
        }

    private void AddElement (SegmentNode definition, string name, int type, int minLength, int maxLength, bool optional, string description) {
        definition.AddSimpleElementFull (name, type, minLength, maxLength, optional, description);
        }

    private void InitSlots () {
        Slots = new string [] { "DXS", "", "ST", "SE", "", "DXE" };
        }

    private void InitDefinitions () {
        _dxsDefinition.Reset ();
        _dxeDefinition.Reset ();
        DefineSegment ("DXS", _dxsDefinition);
        DefineSegment ("DXE", _dxeDefinition);
        }
}

/// <summary>
/// DxsStandard throws 1003, 1099, 1102, 1106 and 1107 as literals, so changing a value here does
/// not change what it throws.
/// </summary>
internal class EdiConstants {
    public const int ErrorNodeNotFound = 304;
    public const int ErrorRequestState = 306;
    public const int ErrorInvalidData = 1000;
    public const int ErrorInvalidHeader = 1001;
    public const int ErrorInvalidTrailer = 1002;
    public const int ErrorDidNotFindDxs = 1003;
    public const int ErrorUnexpectedSegment = 1004;
    public const int ErrorUnexpectedEnd = 1005;
    public const int ErrorSchemaNotFound = 1010;
    public const int ErrorSchemaLoad = 1011;
    public const int ErrorSchemaInvalid = 1012;
    public const int ErrorSchemaMismatch = 1013;
    public const int ErrorSchemaVersion = 1014;
    public const int ErrorSchemaFormat = 1015;
    public const int ErrorWriteState = 1020;
    public const int ErrorWriteSegment = 1021;
    public const int ErrorWriteElement = 1022;
    /// <summary>
    /// ErrorValidation and ErrorValidationFailed share 1100, so the number alone does not tell them
    /// apart.
    /// </summary>
    public const int ErrorValidation = 1100;
    public const int ErrorControlNumber = 1044;
    public const int ErrorValueOutOfRange = 1099;
    public const int ErrorValidationFailed = 1100;
    public const int ErrorMissingElement = 1101;
    public const int ErrorInvalidSegment = 1102;
    public const int ErrorTooManyElements = 1103;
    public const int ErrorInvalidCode = 1104;
    public const int ErrorInvalidLength = 1105;
    public const int ErrorInvalidDxs02 = 1106;
    public const int ErrorInvalidDxs06 = 1107;
    public const int ReleaseNone = 0;
    public const int Release46 = 46;
    public const int Release45 = 45;
    public const int Release44 = 44;
    public const int Release43 = 43;
    public const int Release42 = 42;
    public const int Release41 = 41;
    public const int Release40 = 40;
    public const int Release33 = 33;
    public const int Release32 = 32;
    public const int Release31 = 31;
    public const int Release30 = 30;
    public const int Release14 = 14;
    public const int Release13 = 13;
    public const int Release12 = 12;
    public const int Release11 = 11;
    public const int Release10 = 10;
    public const int Release6 = 6;
    public const int Release5 = 5;
    public const int Release4 = 4;
    public const int Release3 = 3;
    public const int Release2 = 2;
    public const int Release1 = 1;
    public const string Syntax1 = "1";
    public const string Syntax2 = "2";
    public const string Syntax3 = "3";
    public const string Syntax4 = "4";
    public const string Syntax5 = "5";
    public const string Syntax6 = "6";
    public const string Syntax7 = "7";
    public const string Syntax8 = "8";
    public const string Syntax9 = "9";
    public const string Syntax10 = "10";
    public const string Syntax12 = "12";
    public const string Syntax13 = "13";
    public const string SyntaxI9 = "I9";
    public const string SyntaxI12 = "I12";
    public const string IdCode1 = "1";
    public const string IdCode2 = "2";
    public const string IdCode3 = "3";
    public const string IdCode4 = "4";
    public const string IdCode5 = "5";
    public const string IdCode6 = "6";
    public const string IdCode7 = "7";
    public const string IdCode8 = "8";
    public const string IdCodeI4 = "I4";
    public const string IdCodeI6 = "I6";
    public const string IdCodeI7 = "I7";
    public const string IdCodeI8 = "I8";
    public const string IdCodeI9 = "I9";
    public const string Version000 = "000";
    public const string Version001 = "001";
    public const string Version014 = "014";
    public const string Version015 = "015";
    public const string Version022 = "022";
    public const string Version024 = "024";
    public const int ScopeNone = 0;
    public const int ScopeInterchange = 1;
    public const int ScopeGroup = 2;
    public const int ScopeTransaction = 3;
    public const int ScopeUnknown = -1;
    public const string DefaultSeparator = "*";
    public const int Standard0 = 0;
    public const int Standard1 = 1;
    public const int Standard2 = 2;
    public const int Standard3 = 3;
    public const int Standard4 = 4;
    public const int Standard5 = 5;
    public const int Standard6 = 6;
    public const int Standard7 = 7;
    public const int DataType0 = 0;
    public const int DataType1 = 1;
    public const int DataType2 = 2;
    public const int DataType3 = 3;
    public const int DataType4 = 4;
    public const int DataType5 = 5;
    public const int DataType6 = 6;
    public const int Usage0 = 0;
    public const int Usage1 = 1;
    public const int Usage2 = 2;
    public const int Validation0 = 0;
    public const int Validation1 = 1;
    public const int Validation2 = 2;
    public const int Event0 = 0;
    public const int Event1 = 1;
    public const int Event2 = 2;
    public const int Event3 = 3;
    public const int Event4 = 4;
    public const int Event5 = 5;
    public const int Encoding0 = 0;
    public const int Encoding1 = 1;
    public const int Encoding2 = 2;
    public const int Output0 = 0;
    public const int Output1 = 1;
    public const int Output2 = 2;
    public const int ElementKind0 = 0;
    public const int ElementKind1 = 1;
    public const int ElementKind2 = 2;
    public const int ElementKind3 = 3;
    public const int ElementKind4 = 4;
    public const int ElementKind5 = 5;
    public const int ElementKind6 = 6;
    public const int NodeKind0 = 0;
    public const int NodeKind1 = 1;
    public const int NodeKind2 = 2;
    public const int NodeKind3 = 3;
    public const int NodeKind4 = 4;
    public const int NodeKind5 = 5;
    public const int NodeKind6 = 6;
    public const int ComponentType1 = 1;
    public const int ComponentType2 = 2;
    public const int ComponentType3 = 3;
    public const int ComponentType4 = 4;
    public const int ComponentType5 = 5;
    public const int ComponentType6 = 6;
    public const int ComponentType7 = 7;
    public const int Status0 = 0;
    public const int Status1 = 1;
    public const int Status2 = 2;
    public const int Status3 = 3;
    public const int Property0 = 0;
    public const int Property1 = 1;
    public const int Property2 = 2;
    public const int Property3 = 3;
    public const int Property4 = 4;
    public const int Property5 = 5;
    public const int Property6 = 6;
    public const int Property7 = 7;
    public const int Property8 = 8;
    public const int Property9 = 9;
    public const int ResultNone = -1;
    public const int Result0 = 0;
    public const int Result1 = 1;
    public const int Result2 = 2;
    public const int Result3 = 3;
    public const int Result4 = 4;
    public const int Result5 = 5;
    public const int Result6 = 6;
    public const int Result7 = 7;
    public const int FlagOff = 0;
    public const int FlagOn = 1;
    public const string EmptyValue = "";
    public const string DefaultValue = "";
    public const string KeyTransactionSet = "ts";
    public const string KeyName = "name";
    public const string KeyDocType = "docType";
    public const string KeySpecName = "specName";
    public const string KeyVersion = "version";
    public const string KeySegment = "seg";
    public const string KeyTag = "tag";
    public const string KeySimpleElement = "sde";
    public const string KeyCompositeElement = "cde";
    public const string KeyType = "type";
    public const string KeyMinLength = "minLen";
    public const string KeyMaxLength = "maxLen";
    public const string KeyMinOccurs = "minOccurs";
    public const string KeyMaxOccurs = "maxOccurs";
    public const string KeyEnum = "enum";
    public const char NullChar = '\0';
    public const string KeyLoop = "loop";
    public const string KeyRelationValue = "relVal";
    public const string KeyValueType = "valType";
    public const string KeyQualifier = "qualifier";
    public const string KeySubjects = "subjects";
    public const int UnaLength = 9;
    public const string SegmentUna = "UNA";
    public const string SegmentUnb = "UNB";
    public const string SegmentUng = "UNG";
    public const string SegmentUnh = "UNH";
    public const string SegmentUnt = "UNT";
    public const string SegmentUne = "UNE";
    public const string SegmentUnz = "UNZ";
    public const int IsaLength = 106;
    public const string SegmentIsa = "ISA";
    public const string SegmentGs = "GS";
    public const string SegmentSt = "ST";
    public const string SegmentSe = "SE";
    public const string SegmentGe = "GE";
    public const string SegmentIea = "IEA";
    public const string SegmentTa1 = "TA1";
    public const string SegmentDxs = "DXS";
    /// <summary>
    /// Same values as SegmentSt and SegmentSe.
    /// </summary>
    public const string SegmentDxSt = "ST";
    public const string SegmentDxSe = "SE";
    public const string SegmentDxe = "DXE";
    public const string SegmentStx = "STX";
    public const string SegmentBat = "BAT";
    public const string SegmentMhd = "MHD";
    public const string SegmentMtr = "MTR";
    public const string SegmentEob = "EOB";
    public const string SegmentEnd = "END";
    public const string SegmentFhs = "FHS";
    public const string SegmentBhs = "BHS";
    public const string SegmentMsh = "MSH";
    public const string SegmentBts = "BTS";
    public const string SegmentFts = "FTS";
    public const char SegmentEndChar = '\r';
    public const int Direction0 = 0;
    public const int Direction1 = 1;
    public const int Depth0 = 0;
    public const int Depth1 = 1;
    public const int Depth2 = 2;
    public const int Depth3 = 3;
    public const int Depth4 = 4;
    public const int Depth5 = 5;
    public const int Depth6 = 6;
    public const string InterchangeName = "Interchange";
    public const string FunctionalGroupName = "FunctionalGroup";
    public const string TransactionSetName = "TransactionSet";
    public const string TransactionSetEndName = "/TransactionSet";
    public const string FunctionalGroupEndName = "/FunctionalGroup";
    public const string InterchangeEndName = "/Interchange";
    public const string MetaName = "Meta";
    public const string AttributeType = "type";
    public const string AttributeRepeat = "repeat";
    public const string CompositeName = "Composite";
    public const string LoopName = "Loop";
    public const string SegmentElementName = "Segment";
    public const string TransactionSetElementName = "TransactionSet";
    public const string DelimitersName = "Delimiters";
    public const string AttributeDescription = "desc";
    public const string SegmentNameAttribute = "SegmentName";
    public const string SchemaPrefix = "TX-";
    public const string NoSchemaName = "TX-NoSchema";
    public const string NsoftwareUrl = "http://www.vendor.example";
    public const string CodeName = "Code";
    public const string ValueName = "Value";
    public const int Choice1 = 1;
    public const int Choice2 = 2;
    public const int MaxBufferSize = 200000;
    public const int ChunkSize = 10000;
}
}
