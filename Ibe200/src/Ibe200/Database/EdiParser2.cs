/*
 * Drives an EDI parse and turns the structure callbacks it receives into a node tree, a selection
 * cursor and events. Text, a file or a stream is fed one character at a time into the EdiParser
 * built in the constructor, which is given this object. The IStructureEvents members then set or
 * clear the interchange, group and transaction bits in _openState. Unless the mode is ModeRaw,
 * they also move the _currentNode cursor while building the tree, and every step is forwarded to
 * the optional IEdiParserEvents sink. After a parse, path selection through FindNode sets
 * _selectedNode, and the GetSelected getters read from it, falling back to the last segment seen
 * when no tree is kept.
 */
using System;
using System.Text;
using System.IO;

namespace Ibe200.Database {
	using Core;

	internal class EdiParser2 : EdiSchemaLoop, IStructureEvents {
		/// <summary>
		/// Shared empty list that GetSegmentCollection returns when there is no current segment, so
		/// callers never receive null.
		/// </summary>
		private static ObjectList EmptySegments = new ObjectList();
		/// <summary>
		/// Tree-building modes for _domMode, numbered 0 to 3. ModeRaw turns the tree off, and
		/// SetMode2 maps any out-of-range value to it.
		/// </summary>
		protected internal const int ModeNone = 0;
		protected internal const int ModeInterchange = ModeNone + 1;
		protected internal const int ModeGroup = ModeInterchange + 1;
		protected internal const int ModeRaw = ModeGroup + 1;
		/// <summary>
		/// Bit flags OR-ed into _openState so several levels can be open at once. For example, an
		/// open interchange plus an open group gives 3.
		/// </summary>
		const int StateInterchange = 1;
		const int StateGroup = 2;
		const int StateTransaction = 4;

		/// <summary>
		/// Defaults to ASCII and is handed to the reader at the start of each file or stream parse.
		/// </summary>
		private string _encodingName;
		/// <summary>
		/// Tree-building mode, one of the Mode constants, kept apart from the mode held by the base
		/// class.
		/// </summary>
		private int _domMode;
		/// <summary>
		/// Counts characters handed to the parser. File and stream parses reset it, but ParseText
		/// does not.
		/// </summary>
		private long _charactersRead;
		/// <summary>
		/// Holds the State bits of envelopes that were started but not yet closed.
		/// CheckDocumentComplete and the delimiter setters read it.
		/// </summary>
		private int _openState;
		/// <summary>
		/// Cleared by every ResetParseState, so a value set before a file or stream parse does not
		/// survive that parse.
		/// </summary>
		private bool _resolveXPathOnSet;
		/// <summary>
		/// True only while a parse loop runs. CheckNotBusy rejects a second parse or a completeness
		/// check during that time.
		/// </summary>
		private bool _busy;
		private string _extraData;

		private string _inputFilePath;

		/// <summary>
		/// Path of the last successful selection, either as given or, with _resolveXPathOnSet, as
		/// the node reports it.
		/// </summary>
		private string _currentPath;

		private EdiParser _parser;
		/// <summary>
		/// Most recent segment handed to any structure callback. It stands in for the selection
		/// when no tree is built.
		/// </summary>
		private SegmentGroup _currentSegment;
		/// <summary>
		/// Root node of type 6, created on the first interchange. It stays null in raw mode or when
		/// nothing was parsed.
		/// </summary>
		private EdiNode _root;
		/// <summary>
		/// Node chosen by path selection, which the getters report from.
		/// </summary>
		private EdiNode _selectedNode;
		/// <summary>
		/// Build cursor: the node that new children are attached to while parsing.
		/// </summary>
		private EdiNode _currentNode;
		private bool _useSchemaId;
		private bool _preserveWhitespace;
		/// <summary>
		/// Copies of the short-ISA flag and ISA delimiter, kept so ResetParseState can hand them
		/// back to the parser after its ResetState call.
		/// </summary>
		private bool _allowShortIsa;
		private string _isaDelimiter;
		private bool _changeDelimiterCheck;

		/// <summary>
		/// When set, this takes priority over the file path and the text in Parse. Initialize
		/// clears it.
		/// </summary>
		private StreamHelper _inputSource;
		private EdiNodeFactory _nodeFactory = new EdiNodeFactory();

		private IEdiParserEvents _events; //needed for events

		/// <summary>
		/// A sink that does not implement IEdiParserEvents is ignored, which leaves every Fire
		/// method a no-op. Initialize must come after the parser exists because ResetParseState
		/// calls into it, and SetMode(0) then gives the parser its dialect.
		/// </summary>
		public EdiParser2(object eventSink , object owner) : base(owner) {
			if (eventSink != null && eventSink is IEdiParserEvents) {
				_events = (IEdiParserEvents)eventSink;
			}

			_parser = new EdiParser(this);
			_parser.SetErrorReporter(this);
			Initialize();
			SetMode(0);
		}
		/// <summary>
		/// Restores every setting to its default and then clears parse state. The short-ISA flag
		/// and delimiter are cleared first, so ResetParseState pushes the defaults into the parser.
		/// The base mode and the event sink are left as they are.
		/// </summary>
		private void Initialize() {
			_domMode = 0;
			_useSchemaId = false;
			_preserveWhitespace = false;
			_allowShortIsa = false;
			_isaDelimiter = "";
			_inputSource = null;

			_extraData = "";
			_inputFilePath = "";
			_encodingName = "ASCII";
			_changeDelimiterCheck = true; //to be enabled by default
			ResetParseState();
		}
		/// <summary>
		/// Drops the tree, the selection and the cursor, resets the parser, and then reapplies the
		/// two parser settings kept in fields.
		/// </summary>
		private void ResetParseState() {
			_charactersRead = 0;
			_resolveXPathOnSet = false;
			_busy = false;
			_openState = 0;
			_currentSegment = null;
			_selectedNode = null;
			_root = null;
			_currentNode = null;
			_parser.ResetState();
			_currentPath = "";
			_parser.SetNewlineTerminated(_allowShortIsa);
			_parser.SetSegmentTerminator(_isaDelimiter);
		}

		/// <summary>
		/// The whitespace setting reaches the document builder only here, and only when the
		/// strategy reports depth 2. Changing PreserveWhitespace later has no effect until SetMode
		/// runs again.
		/// </summary>
		public override void SetMode(int mode) {
			base.SetMode(mode);
			RecordCodecBase strategy = GetStrategy();
			if (strategy.GetDepth() == 2) {
				((EdiDocumentBuilder)strategy).SetStrictParsing(_preserveWhitespace);
			}
			_parser.SetDialect(GetStrategy());
		}

		public string GetEncodingName() {
			return _encodingName;
		}
		public void SetEncodingName(string encodingName) {
			_encodingName = encodingName;
		}
		public int GetMode2() {
			return _domMode;
		}
		public void SetMode2(int mode) {
			_domMode = mode;
			// Out-of-range values fall back to ModeRaw. For example, -1 and 7 both become 3, which
			// disables the tree.
			if (_domMode < 0 || _domMode > ModeRaw) {
				_domMode = ModeRaw;
			}
		}
		public long GetCharactersRead() {
			return _charactersRead;
		}
		public string GetExtraData() {
			return _extraData;
		}
		public void SetExtraData(string data) {
			_extraData = data;
		}
		public string GetInputFilePath() {
			return _inputFilePath;
		}
		public void SetInputFilePath(string path) {
			_inputFilePath = path;
		}
		bool IsResolveXPathOnSet() {
			return _resolveXPathOnSet;
		}
		public void SetResolveXPathOnSet(bool value) {
			_resolveXPathOnSet = value;
		}
		public string GetPendingSegmentText() {
			return _parser.GetRawText();
		}
		/// <summary>
		/// Walks up from the selection to the nearest node of type 5, the kind NotifyGroupOpened
		/// creates, and formats its record with FormatFirst. That is the same call that produces
		/// the code passed with the start-transaction event. The result is empty when nothing is
		/// selected or no such ancestor exists.
		/// </summary>
		public string GetSelectedNodeText() {
			if (_selectedNode != null) {
				EdiNode node = _selectedNode;
				RecordCodecBase strategy = GetStrategy();
				while (node != null) {
					if (node.NodeType() == 5) {
						return strategy.FormatFirst(node.GetRecord());
					}
					node = node.GetParent();
				}
			}
			return "";
		}
		/// <summary>
		/// The selection wins. In raw mode the last segment seen is used instead, and in tree mode
		/// without a selection the result is empty. The index, tag and type getters follow the same
		/// order.
		/// </summary>
		public string GetSelectedNodeName() {
			if (_selectedNode != null) {
				return _selectedNode.NodeName();
			}
			if (!IsDomEnabled() && _currentSegment != null) {
				return _currentSegment.GetName();
			}
			return "";
		}
		/// <summary>
		/// A selected node without a record yields 0.
		/// </summary>
		public int GetSelectedSegmentIndex() {
			if (_selectedNode != null) {
				SegmentGroup segment = _selectedNode.GetRecord();
				if (segment != null) {
					return segment.GetSegmentIndex();
				}
			} else if (!IsDomEnabled() && _currentSegment != null) {
				return _currentSegment.GetSegmentIndex();
			}
			return 0;
		}
		public string GetSelectedNodeTag() {
			if (_selectedNode != null) {
				return _selectedNode.NodeValue();
			}
			if (!IsDomEnabled() && _currentSegment != null) {
				return _currentSegment.GetDefinitionName();
			}
			return "";
		}
		/// <summary>
		/// There is no raw-mode fallback here, so without a selection the result is always 0.
		/// </summary>
		public int GetSelectedNodeChildCount() {
			if (_selectedNode != null) {
				return _selectedNode.ChildCount();
			}
			return 0;
		}
		/// <summary>
		/// Reports the code from GetNodeType when a node is selected, otherwise the code from
		/// GetSegmentType for the raw-mode segment.
		/// </summary>
		public int GetSelectedNodeType() {
			if (_selectedNode != null) {
				return GetNodeType(_selectedNode);
			}
			if (!IsDomEnabled() && _currentSegment != null) {
				return GetSegmentType(_currentSegment);
			}
			return 0;
		}
		public string GetCurrentPath() {
			return _currentPath;
		}
		/// <summary>
		/// Null, empty and "." are accepted without selecting anything. Any other path must resolve
		/// and, as a side effect, becomes the selection. An unknown path throws 1012, and a missing
		/// tree throws 1013 from SelectPath.
		/// </summary>
		public void ValidatePath(string path) {
			if (path == null || path.Length == 0 || path.Equals(".")) {
				return;
			}
			if (!SelectPath(path)) {
				throw new EngineException(1012, "Invalid XPath.");
			}
		}
		/// <summary>
		/// Stamps each element of the current segment with the UseSchemaId setting as it is read,
		/// so the flag applies at read time rather than during the parse.
		/// </summary>
		public ObjectList GetSegmentCollection() {
			ObjectList segments = null;
			if (GetCurrentSegment() != null) {
				segments = GetCurrentSegment().GetSegments();
			} else if (!IsDomEnabled() && _currentSegment != null) {
				segments = _currentSegment.GetSegments();
			}
			if (segments == null) {
				segments = EmptySegments;
			}
			for (int i = 0; i < segments.Size(); i++) {
				((RepeatingElement)segments.Get(i)).SetPlaceholder(_useSchemaId);
			}
			return segments;
		}
		/// <summary>
		/// Checks run from the innermost level outward: leftover segment text first
		/// (whitespace-only text passes the Trim), then an open transaction, group and interchange.
		/// For example, with _openState at 3 the group error is raised, because the transaction bit
		/// is clear.
		/// </summary>
		public void CheckDocumentComplete() {
			CheckNotBusy();
			if (_parser.GetRawText().Trim().Length > 0) {
				throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
			}
			if ((_openState & StateTransaction) != 0) {
				throw new EngineException(1015, "Invalid input: Document contains an open transaction set.");
			}
			if ((_openState & StateGroup) != 0) {
				throw new EngineException(1015, "Invalid input: Document contains an open functional group.");
			}
			if ((_openState & StateInterchange) != 0) {
				throw new EngineException(1015, "Invalid input: Document contains an open interchange.");
			}
		}
		public void SetInputSource(StreamHelper source) {
			_inputSource = source;
		}
		/// <summary>
		/// Picks one input in priority order: a stream set through SetInputSource, then a non-empty
		/// file path, then the ExtraData text. Only the first two reset parse state.
		/// </summary>
		public void Parse() {
			if (_inputSource != null) {
				ParseSource(_inputSource);
			} else if (_inputFilePath != null && _inputFilePath.Length > 0) {
				ParseFile(_inputFilePath);
			} else {
				ParseText(_extraData);
			}
		}

		public void Reset() {
			Initialize();
		}

		/// <summary>
		/// Unlike PathExists, this returns false instead of throwing when no tree exists. On
		/// success it also moves the selection to the found node.
		/// </summary>
		public bool CanNavigateTo(string path) {
			if (path == null || Hl7Utilities.EqualsNullSafe(path, "") || Hl7Utilities.EqualsNullSafe(path, ".")) {
				return false;
			}
			if (_root == null) {
				return false;
			}
			return SelectPath(path);
		}
		/// <summary>
		/// Throws 1013 when no tree has been built.
		/// </summary>
		public bool PathExists(string path) {
			return HasPath(path);
		}
		/// <summary>
		/// Serializes the root's children in order at depth 0, so the root element itself never
		/// appears. The result is empty when there is no tree.
		/// </summary>
		public string GetDocumentXml() {
			string xml = "";
			if (_root != null) {
				for (EdiNode node = _root.FirstChild(); node != null; node = node.GetNextSibling()) {
					xml += NodeToXml(node, 0);
				}
			}
			return xml;
		}
		public string ThrowNotImplemented() {
			throw new EngineException(ErrorNotImplemented, "This functionality is not yet implemented.");
		}
		/// <summary>
		/// Each recognized name returns its current value as text when queried, or applies the new
		/// value and returns an empty string when set. Some names work one way only: HasXPath runs
		/// only on a set, and PrintXML, PrintXElements and ExtraData only answer queries. Anything
		/// else, including the unused direction of those names, goes to the base class.
		/// </summary>
		override protected internal string ApplyProperty(ConfigItem item) {
			if (item.Is("Encoding")) {
				if (item.IsQuery()) {
					return GetEncodingName();
				}
				SetEncodingName(item.GetValue());
			} else if (item.Is("CrossFieldValidationEnabled")) {
				if (item.IsQuery()) {
					return IsCrossFieldValidationEnabled().ToString();
				}
				SetCrossFieldValidationEnabled(item.GetBool());
			} else if (item.Is("FieldDatatypeValidationEnabled")) {
				if (item.IsQuery()) {
					return IsFieldDatatypeValidationEnabled().ToString();
				}
				SetFieldDatatypeValidationEnabled(item.GetBool());
			} else if (item.Is("ResolveXPathOnSet")) {
				if (item.IsQuery()) {
					return IsResolveXPathOnSet().ToString();
				}
				SetResolveXPathOnSet(item.GetBool());

			} else if (item.Is("ElementDelimiter")) {
				if (item.IsQuery()) {
					return GetElementDelimiter().ToString();
				}
				SetElementDelimiter(ReadChar(item));
			} else if (item.Is("SegmentDelimiter")) {
				if (item.IsQuery()) {
					return GetSegmentDelimiter().ToString();
				}
				SetSegmentDelimiter(ReadChar(item));
			} else if (item.Is("ComponentDelimiter")) {
				if (item.IsQuery()) {
					return GetComponentDelimiter().ToString();
				}
				SetComponentDelimiter(ReadChar(item));
			} else if (item.Is("ChangeDelimiterCheck")) {
				if (item.IsQuery()) {
					return _changeDelimiterCheck.ToString();
				}
				_changeDelimiterCheck = item.GetBool();
			} else if (item.Is("ReleaseChar")) {
				if (item.IsQuery()) {
					return GetReleaseChar().ToString();
				}
				SetReleaseChar(ReadChar(item));

			} else if (item.Is("ConvertToXML")) {
				if (item.IsQuery()) {
					return "";
				}
				// Returns the translated output of the file named by the value instead of storing
				// anything. A query answers an empty string.
				return ConvertToXml(item.GetValue());
			} else if (item.Is("HasXPath") && !item.IsQuery()) {
				return HasPath(item.GetValue()).ToString();
			} else if ((item.Is("PrintXElements") || item.Is("PrintXML")) && item.IsQuery()) {
				return GetDocumentXml();

				//X12 specific.
			} else if (item.Is("AllowShortISA")) {
				if (item.IsQuery()) {
					return IsShortIsaAllowed().ToString();
				}
				SetShortIsaAllowed(item.GetBool());
			} else if (item.Is("ISADelimiter")) {
				if (item.IsQuery()) {
					return GetIsaDelimiter() ?? "";
				}
				SetIsaDelimiter(item.GetValue());
			} else if (item.Is("AllowTrailingSeparator")) {
				if (item.IsQuery()) {
					return IsTrailingSeparatorAllowed().ToString();
				}
				SetTrailingSeparatorAllowed(item.GetBool());
			} else if (item.Is("UseSchemaId")) {
				if (item.IsQuery()) {
					return _useSchemaId.ToString();
				}
				_useSchemaId = item.GetBool();
			} else if (item.Is("PreserveWhitespace")) {
				if (item.IsQuery()) {
					return _preserveWhitespace.ToString();
				}
				_preserveWhitespace = item.GetBool();
			} else if (item.Is("ExtraData") && item.IsQuery()) {
				// The ExtraData query reports the parser's unconsumed text, not the _extraData
				// field that SetExtraData writes.
				return GetPendingSegmentText();
			} else {
				return base.ApplyProperty(item);
			}
			return "";
		}

		/// <summary>
		/// Parse state is not reset here, so _charactersRead keeps growing across calls. As in
		/// ParseFile, Flush then closes what the text left open.
		/// </summary>
		protected internal void ParseText(string text) {
			CheckNotBusy();
			_busy = true;
			try {
				_parser.EnsureEnvelopeStarted();
				int length = text.Length;
				for (int i = 0; i < length; i++) {
					_parser.ParseChar(text[i]);
					_charactersRead++;
				}
				// Unlike file and stream parses, no root selection follows, so _selectedNode keeps
				// its earlier value.
				_parser.Flush();
			} finally {
				_busy = false;
			}
		}

		/// <summary>
		/// Resets state, then reads the file in 10000-character chunks through a reader given
		/// _encodingName, feeds each character to the parser and calls DoEvents after each chunk.
		/// After Flush, tree mode selects "/": a file that yields no tree throws 1013, and an
		/// unresolvable root throws 1012. Read errors become ErrorReadFailed, and errors while
		/// closing the reader are ignored.
		/// </summary>
		protected internal void ParseFile(string path) {
			TextReader reader = null;


			CheckNotBusy();
			ResetParseState(); //reset
			_busy = true;
			try {
				reader = HashtableHelper.CreateReader(new FileInputStream(path), _encodingName);
				char[] buffer = new char[10000]; //internal buffer
				int count = 0;
				_parser.EnsureEnvelopeStarted();
				while ((count = reader.Read(buffer, 0, 10000)) > 0) {
					for (int i = 0; i < count; i++) {
						_charactersRead++;
						_parser.ParseChar(buffer[i]);
					}
					DoEvents(0);
				}
				_parser.Flush();
				if (IsDomEnabled()) {
					ValidatePath("/");
				}
			} catch (IOException ex) {
				throw new EngineException(ex, ErrorReadFailed, "Could not parse EDI file: " + EngineException.GetMessage(ex));
			} finally {
				_busy = false;
				if (reader != null) {
					try {
						reader.Close();
					} catch (IOException) {
					}
				}
			}
		}

		/// <summary>
		/// Follows the same flow as ParseFile for a StreamHelper, decoded through
		/// Encoding.GetEncoding with _encodingName. An unknown encoding name makes GetEncoding
		/// throw before any character is read, and that error is not wrapped, since only
		/// IOException is caught.
		/// </summary>
		public void ParseSource(StreamHelper source) {
			CheckNotBusy();
			ResetParseState(); //reset
			_busy = true;
			StreamReader reader = null;
			try {
				reader = new StreamReader(StreamHelper.ToStream(source), Encoding.GetEncoding(_encodingName));
				char[] buffer = new char[10000]; //internal buffer
				int count = 0;
				_parser.EnsureEnvelopeStarted();
				while ((count = reader.Read(buffer, 0, buffer.Length)) > 0) {
					for (int i = 0; i < count; i++) {
						_charactersRead++;
						_parser.ParseChar(buffer[i]);
					}
					DoEvents(0);
				}
				_parser.Flush();
				if (IsDomEnabled()) {
					ValidatePath("/");
				}
			} catch (IOException ex) {
				throw new EngineException(ex, ErrorReadFailed, EngineException.GetMessage(ex));
			} finally {
				_busy = false;
			}
		}

		/// <summary>
		/// Delimiters are read from and written to the object returned by GetNode of the base
		/// class.
		/// </summary>
		char GetComponentDelimiter() {
			return GetNode().SubElementSeparator();
		}
		/// <summary>
		/// With ChangeDelimiterCheck on, each delimiter and release-character setter throws 1100
		/// unless the interchange bit is set, that is, between the start-interchange and
		/// end-interchange callbacks. Turning the check off allows changes at any time.
		/// </summary>
		void SetComponentDelimiter(char delimiter) {
			if (_changeDelimiterCheck && (_openState & StateInterchange) == 0) {
				throw new EngineException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			GetNode().SetSubElementSeparator(delimiter);
		}
		char GetElementDelimiter() {
			return GetNode().ElementSeparator();
		}
		void SetElementDelimiter(char delimiter) {
			if (_changeDelimiterCheck && (_openState & StateInterchange) == 0) {
				throw new EngineException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			GetNode().SetElementSeparator(delimiter);
		}
		char GetSegmentDelimiter() {
			return GetNode().SegmentTerminator();
		}
		void SetSegmentDelimiter(char delimiter) {
			if (_changeDelimiterCheck && (_openState & StateInterchange) == 0) {
				throw new EngineException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			GetNode().SetSegmentTerminator(delimiter);
		}
		char GetReleaseChar() {
			return GetNode().ReleaseCharacter();
		}
		void SetReleaseChar(char releaseChar) {
			if (_changeDelimiterCheck && (_openState & StateInterchange) == 0) {
				throw new EngineException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			GetNode().SetReleaseCharacter(releaseChar);
		}

		/// <summary>
		/// Returns the selection's record first, in raw mode the last segment seen, and otherwise
		/// null.
		/// </summary>
		protected internal SegmentGroup GetCurrentSegment() {
			if (_selectedNode != null) {
				return _selectedNode.GetRecord();
			}
			if (!IsDomEnabled() && _currentSegment != null) {
				return _currentSegment;
			}
			return null;
		}

		//X12 Specific parameters
		public bool IsCrossFieldValidationEnabled() {
			// Unlike the short-ISA settings, these three options live only in parser flags. They
			// are not copied into fields that ResetParseState reapplies.
			return _parser.IsAcknowledgeRequested();
		}
		public void SetCrossFieldValidationEnabled(bool value) {
			_parser.SetAcknowledgeRequested(value);
		}
		bool IsFieldDatatypeValidationEnabled() {
			return _parser.IsLastSegmentMarked();
		}
		protected internal void SetFieldDatatypeValidationEnabled(bool value) {
			_parser.SetLastSegmentMarked(value);
		}

		bool IsTrailingSeparatorAllowed() {
			return _parser.ShouldReport();
		}
		protected internal void SetTrailingSeparatorAllowed(bool value) {
			_parser.SetShouldReport(value);
		}
		bool IsShortIsaAllowed() {
			return _parser.IsNewlineTerminated();
		}
		protected internal void SetShortIsaAllowed(bool value) {
			_allowShortIsa = value;
			_parser.SetNewlineTerminated(value);
		}
		string GetIsaDelimiter() {
			return _parser.GetSegmentTerminator();
		}
		void SetIsaDelimiter(string delimiter) {
			_isaDelimiter = delimiter;
			_parser.SetSegmentTerminator(delimiter);
		}


		/// <summary>
		/// On success this moves the selection, resets the repetition position of its record and
		/// records the path. On failure the selection and _currentPath stay unchanged. Null, empty
		/// and "." return false before the tree check.
		/// </summary>
		bool SelectPath(string path) {
			if (path == null || path.Length == 0 || path.Equals(".")) {
				return false;
			}
			if (_root == null) {
				throw new EngineException(1013, "DOM tree unavailable (set BuildDOM and reparse).");
			}
			EdiNode node = FindNode(path);
			if (node != null) {
				_selectedNode = node;
				SegmentGroup segment = _selectedNode.GetRecord();
				if (segment != null) {
					segment.ResetRepetitions();
				}
				_currentPath = path;
				if (_resolveXPathOnSet) {
					_currentPath = node.GetPath();
				}
			}
			return node != null;
		}

		/// <summary>
		/// Resolves the path the same way as SelectPath but leaves the selection untouched.
		/// </summary>
		bool HasPath(string path) {
			if (path == null || path.Length == 0 || path.Equals(".")) {
				return false;
			}
			if (_root == null) {
				throw new EngineException(1013, "DOM tree unavailable (set BuildDOM and reparse).");
			}
			return FindNode(path) != null;
		}

		/// <summary>
		/// Position at which new group and transaction nodes are inserted under the cursor: 1 in
		/// ModeGroup and 0 otherwise. GetRootInsertIndex does the same for interchange nodes under
		/// the root, giving 1 for ModeInterchange and ModeGroup and 0 otherwise.
		/// </summary>
		int GetChildInsertIndex() {
			int mode = GetMode2();
			if (mode == ModeNone) {
				return 0;
			}
			if (mode == ModeInterchange) {
				return 0;
			}
			if (mode == ModeGroup) {
				return 1;
			}
			return 0;
		}
		int GetRootInsertIndex() {
			int mode = GetMode2();
			if (mode == ModeNone) {
				return 0;
			}
			if (mode == ModeInterchange) {
				return 1;
			}
			if (mode == ModeGroup) {
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Every mode except ModeRaw builds the tree.
		/// </summary>
		bool IsDomEnabled() {
			return GetMode2() != ModeRaw;
		}

		/// <summary>
		/// These three helpers climb from the cursor to the nearest node of type 3, 5 or 4
		/// respectively. The close callbacks then step one level above that node, so any loop nodes
		/// still open underneath are closed with it.
		/// </summary>
		void MoveToInterchangeNode() {
			while (_currentNode != null) {
				if (_currentNode.NodeType() == 3) {
					break;
				}
				_currentNode = _currentNode.GetParent();
			}
		}
		void MoveToTransactionNode() {
			while (_currentNode != null) {
				if (_currentNode.NodeType() == 5) {
					break;
				}
				_currentNode = _currentNode.GetParent();
			}
		}
		void MoveToGroupNode() {
			while (_currentNode != null) {
				if (_currentNode.NodeType() == 4) {
					break;
				}
				_currentNode = _currentNode.GetParent();
			}
		}
		/// <summary>
		/// Reads the first element of a trailer as an integer, the count sent with end-of-group and
		/// end-of-transaction events. For example, a first element of "12" yields 12, and a segment
		/// with no elements gives 0.
		/// </summary>
		int GetCount(SegmentGroup segment) {
			if (segment.SegmentCount() <= 0) {
				return 0;
			}
			return Hl7Utilities.ParseInt(segment.GetSegment(0).GetCurrentRaw());
		}

		/// <summary>
		/// An absolute path gets a leading root step and resolves from _root, so "/a/b" becomes
		/// "root/a/b". A relative path starts at the selection, or at the root when nothing is
		/// selected. The steps are split on "/" and handed to ResolvePath of the start node.
		/// </summary>
		EdiNode FindNode(string path) {
			bool absolute = false;
			if (path.StartsWith("/", StringComparison.Ordinal)) {
				absolute = true;
				path = "root" + path;
			}

			EdiNode start = null;
			if (absolute || _selectedNode == null) {
				start = _root;
			} else {
				start = _selectedNode;
			}

			EdiPathStep step = new EdiPathStep(path, "/");
			if (step.HasMoreTokens() && start != null) {
				start = start.ResolvePath(step, absolute);
			}
			return start;
		}

		void CheckNotBusy() {
			if (_busy) {
				throw new EngineException(1100, "Component is busy.");
			}
		}

		/// <summary>
		/// Maps internal node kinds to reported codes: segment kind 1 gives 7, loop kind 2 gives 8,
		/// and kinds 3, 4 and 5 give 1, 2 and 3. The root and any other kind give 0.
		/// </summary>
		int GetNodeType(EdiNode node) {
			if (node.NodeType() == 1) {
				return 7;
			}
			if (node.NodeType() == 3) {
				return 1;
			}
			if (node.NodeType() == 4) {
				return 2;
			}
			if (node.NodeType() == 5) {
				return 3;
			}
			if (node.NodeType() == 2) {
				return 8;
			}
			return 0;
		}
		/// <summary>
		/// Used when no node exists: it classifies the segment by definition name through the
		/// strategy's matchers, and the first match wins in the order First, Second, Fifth, Third,
		/// Fourth. No strategy or no match gives 7, the same code GetNodeType uses for segment
		/// nodes.
		/// </summary>
		int GetSegmentType(SegmentGroup segment) {
			string name = segment.GetDefinitionName();
			RecordCodecBase strategy = GetStrategy();
			if (strategy == null) {
				return 7;
			}
			if (strategy.MatchesFirst(name)) {
				return 4;
			}
			if (strategy.MatchesSecond(name)) {
				return 11;
			}
			if (strategy.MatchesFifth(name)) {
				return 10;
			}
			if (strategy.MatchesThird(name)) {
				return 6;
			}
			if (strategy.MatchesFourth(name)) {
				return 9;
			}
			return 7;
		}
		/// <summary>
		/// Runs a separate translator over the named input file with this object's schema options
		/// and returns its output. The component type follows the base mode from GetMode, not
		/// GetMode2. Mode 2 and any mode outside 0 to 5 leave the component type and input format
		/// unset.
		/// </summary>
		string ConvertToXml(string input) {
			EdiTranslator translator = new EdiTranslator(null, new object());
			translator.SetSchemaOptions(GetSchemaOptions());
			translator.SetInputFile(input);
			if (GetMode() == 0) {
				translator.SetComponentType(1);
				translator.SetInputFormat(0);
			} else if (GetMode() == 1) {
				translator.SetComponentType(0);
				translator.SetInputFormat(0);
			} else if (GetMode() == 3) {
				translator.SetComponentType(2);
				translator.SetInputFormat(0);
			} else if (GetMode() == 4) {
				translator.SetComponentType(3);
				translator.SetInputFormat(0);
			} else if (GetMode() == 5) {
				translator.SetComponentType(4);
				translator.SetInputFormat(0);
			}
			translator.Translate();
			return translator.GetOutputData();
		}
		/// <summary>
		/// Writes a node as one element, indented two spaces per depth, with a tag attribute when
		/// the node has a value and one escaped attribute per element of its record. It then
		/// recurses into the children, and a childless node is self-closed. Each line ends in CRLF,
		/// and at depth 2 the indent is four spaces.
		/// </summary>
		string NodeToXml(EdiNode node, int depth) {
			StringBuilder xml = new StringBuilder();
			string indent = "";

			for (int i = 0; i < depth; i++) {
				indent += "  ";
			}
			xml.Append(indent);
			xml.Append("<");
			xml.Append(node.NodeName());
			if (!Hl7Utilities.IsNullOrEmpty(node.NodeValue())) {
				xml.Append(" tag=\"");
				xml.Append(node.NodeValue());
				xml.Append("\"");
			}
			SegmentGroup segment = node.GetRecord();
			if (segment != null) {
				for (int i = 0; i < segment.SegmentCount(); i++) {
					RepeatingElement element = segment.GetSegment(i);
					xml.Append(" ");
					xml.Append(element.GetName());
					xml.Append("=\"");
					EdiDocumentBuilder.AppendEscaped(element.GetCurrentValue(), xml);
					xml.Append("\"");
				}
			}
			EdiNode child = node.FirstChild();
			if (child == null) {
				xml.Append("/>\r\n");
			} else {
				xml.Append(">\r\n");
				while (child != null) {
					xml.Append(NodeToXml(child, depth + 1));
					child = child.GetNextSibling();
				}
				xml.Append(indent);
				xml.Append("</");
				xml.Append(node.NodeName());
				xml.Append(">\r\n");
			}
			return xml.ToString();
		}

		/// <summary>
		/// Sets the interchange bit, creates the root on first use, inserts a node of type 3 under
		/// it and makes that node the cursor. A control number that cannot be formatted is reported
		/// with code 10, and the event still fires with an empty one. This handler catches any
		/// exception, while the close handlers catch only EngineException.
		/// </summary>
		public void NotifyTransactionOpened(SegmentGroup segment) {
			_currentSegment = segment;
			_openState = (_openState | StateInterchange);
			if (IsDomEnabled()) {
				_currentNode = _nodeFactory.CreateNode(3, segment);
				if (_root == null) {
					_root = _nodeFactory.CreateNode(6);
				}
				_root.InsertChild(_currentNode, GetRootInsertIndex());
			}
			string controlNumber = "";
			RecordCodecBase strategy = GetStrategy();
			try {
				controlNumber = strategy.FormatValue(segment);
			} catch (Exception) {
				//the control number is missing, report it and go on
				ReportError(10, "IX Control Number is missing.", segment.GetSegmentIndex(), segment.GetDefinitionName(), "000", "8", "1", segment.SegmentCount()+1, segment.GetLineNumber(segment.SegmentCount()+1), segment.GetOffset(segment.SegmentCount()+1));
			}
			this.FireStartInterchange(segment.GetDefinitionName(), controlNumber, _parser.GetRawText());
		}
		/// <summary>
		/// Clears the interchange bit and moves the cursor above the nearest interchange node.
		/// </summary>
		public void NotifyTransactionClosed(SegmentGroup segment) {
			_currentSegment = segment;
			_openState = (_openState & ~StateInterchange);
			if (IsDomEnabled()) {
				MoveToInterchangeNode();
				_currentNode = _currentNode.GetParent();
			}
			string controlNumber = "";
			RecordCodecBase strategy = GetStrategy();
			try {
				controlNumber = strategy.FormatIndent(segment);
			} catch (EngineException ) {
				//the control number is missing, report it and go on
				ReportError(10, "IX End Control Number is missing.", segment.GetSegmentIndex(), segment.GetDefinitionName(), "000", "8", "1", segment.SegmentCount() + 1, segment.GetLineNumber(segment.SegmentCount() + 1), segment.GetOffset(segment.SegmentCount() + 1));
			}
			this.FireEndInterchange(segment.GetDefinitionName(), controlNumber, _parser.GetRawText());
		}
		/// <summary>
		/// Sets the group bit and descends into a new node of type 4 under the cursor. Only
		/// EngineException code 1011 from FormatDetail is reported and tolerated. Any other code is
		/// rethrown after the group bit is set and the cursor has moved.
		/// </summary>
		public void NotifyHeaderStarted(SegmentGroup segment) {
			_currentSegment = segment;
			_openState = (_openState | StateGroup);
			if (IsDomEnabled()) {
				EdiNode node = _nodeFactory.CreateNode(4, segment);
				_currentNode.InsertChild(node, GetChildInsertIndex());
				_currentNode = node;
			}
			string controlNumber;
			RecordCodecBase strategy;
			controlNumber = "";
			strategy = GetStrategy();
			try {
				controlNumber = strategy.FormatDetail(segment);
			} catch (EngineException ex) {
				if (ex.GetCode() == 1011) {
					//missing id
					ReportError(10, EngineException.GetMessage(ex), segment.GetSegmentIndex(), segment.GetDefinitionName(), "024", "8", "1", segment.SegmentCount() + 1, segment.GetLineNumber(segment.SegmentCount() + 1), segment.GetOffset(segment.SegmentCount() + 1));
				} else {
					throw ex;
				}
			}
			this.FireStartFunctionalGroup(segment.GetDefinitionName(), controlNumber, _parser.GetRawText());
		}
		/// <summary>
		/// Closes the group level: clears its bit, climbs above the group node and fires the end
		/// event with the count from GetCount.
		/// </summary>
		public void NotifyTrailerStarted(SegmentGroup segment) {
			_currentSegment = segment;
			_openState = (_openState & ~StateGroup);
			if (IsDomEnabled()) {
				MoveToGroupNode();
				_currentNode = _currentNode.GetParent();
			}
			string controlNumber = "";
			RecordCodecBase strategy;
			strategy = GetStrategy();
			try {
				controlNumber = strategy.FormatIndent(segment);
			} catch (EngineException ) {
				//the control number is missing, report it and go on
				ReportError(10, "GS End Control Number is missing.", segment.GetSegmentIndex(), segment.GetDefinitionName(), "000", "8", "1", segment.SegmentCount() + 1, segment.GetLineNumber(segment.SegmentCount() + 1), segment.GetOffset(segment.SegmentCount() + 1));
			}
			this.FireEndFunctionalGroup(segment.GetDefinitionName(), controlNumber, GetCount(segment), _parser.GetRawText());
		}

		/// <summary>
		/// Sets the transaction bit and descends into a node of type 5. Nothing is caught here, so
		/// a FormatText or FormatFirst failure leaves this callback after the state has already
		/// changed.
		/// </summary>
		public void NotifyGroupOpened(SegmentGroup segment) {
			_currentSegment = segment;
			_openState = (_openState | StateTransaction);
			if (IsDomEnabled()) {
				EdiNode node = _nodeFactory.CreateNode(5, segment);
				_currentNode.InsertChild(node, GetChildInsertIndex());
				_currentNode = node;
			}
			RecordCodecBase strategy = GetStrategy();
			string controlNumber = strategy.FormatText(segment);
			string code = strategy.FormatFirst(segment);
			this.FireStartTransaction(segment.GetDefinitionName(), controlNumber, code, _parser.GetRawText());
		}
		/// <summary>
		/// Closes the transaction level in the same way NotifyTrailerStarted closes a group.
		/// </summary>
		public void NotifyGroupClosed(SegmentGroup segment) {
			_currentSegment = segment;
			_openState = (_openState & ~StateTransaction);
			if (IsDomEnabled()) {
				MoveToTransactionNode();
				_currentNode = _currentNode.GetParent();
			}
			string controlNumber = "";
			RecordCodecBase strategy;
			strategy = GetStrategy();
			try {
				controlNumber = strategy.FormatIndent(segment);
			} catch (EngineException ) {
				//the control number is missing, report it and go on
				ReportError(10, "TX End Control Number is missing.", segment.GetSegmentIndex(), segment.GetDefinitionName(), "000", "8", "1", segment.SegmentCount() + 1, segment.GetLineNumber(segment.SegmentCount() + 1), segment.GetOffset(segment.SegmentCount() + 1));

			}
			this.FireEndTransaction(segment.GetDefinitionName(), controlNumber, GetCount(segment), _parser.GetRawText());
		}
		/// <summary>
		/// The loop node is appended at the end rather than inserted by mode, and it stays the
		/// cursor until NotifyLoopEnded climbs one level back.
		/// </summary>
		public void NotifyText(string name) {
			if (IsDomEnabled()) {
				EdiNode node = _nodeFactory.CreateNode(2, name);
				_currentNode.AppendChild(node);
				_currentNode = node;
			}
			this.FireStartLoop(name);
		}
		public void NotifyLoopEnded() {
			if (IsDomEnabled()) {
				_currentNode = _currentNode.GetParent();
			}
			this.FireEndLoop();
		}

		/// <summary>
		/// A segment becomes a leaf node of type 1 under the cursor, and the cursor stays put. The
		/// event's loop-name argument is filled from GetPrimaryCode.
		/// </summary>
		public void Accept(SegmentGroup segment) {
			_currentSegment = segment;
			if (IsDomEnabled()) {
				EdiNode node = _nodeFactory.CreateNode(1, segment);
				_currentNode.AppendChild(node);
			}
			this.FireSegment(segment.GetDefinitionName(), segment.GetName(), segment.GetPrimaryCode(), _parser.GetRawText());
		}
		public void ProcessServiceString(string text) {
		}
		public void FinishSegment(SegmentGroup segment) {
		}
		/// <summary>
		/// When the schema is not registered, the ResolveSchema event lets the sink supply it, and
		/// the lookup is repeated. If it is still missing, error 1005 is reported and the parser is
		/// given null.
		/// </summary>
		public void BeginSchemaSegment(RecordCodecBase strategy, string documentType) {
			DocumentNode schema = FindSchemaComponent(documentType);
			if (schema == null) {
				this.FireResolveSchema(documentType, GetStrategyName());
				schema = FindSchemaComponent(documentType);
			}
			if (schema == null) {
				string message = "Could not find schema for transaction set " + documentType;
				ReportError(1005, message);
			}
			_parser.SetSchema(schema);
		}

		/// <summary>
		/// Two-argument errors go to the sink's FireError. Without a sink they are dropped.
		/// </summary>
		override public void ReportError(int errorCode, string description) {
			if (_events != null) {
				_events.FireError(errorCode, description);
			}
		}
		virtual public void FireResolveSchema(string documentType, string fireResolveSchema) {
			if (_events != null) {
				_events.FireResolveSchema(documentType, fireResolveSchema);
			}
		}
		/// <summary>
		/// Forwards the error as a warning. The element position and repetition are not passed on.
		/// </summary>
		public override void OnSegmentError(int errorCode, string tag, int elementNumber, string segmentTag, string componentNumber, string segmentName, string loopName, int segmentPosition, int elementPosition, int elementRepetition) {
			if (_events != null) {
				_events.FireWarning(errorCode, tag, elementNumber, segmentTag, componentNumber, segmentName, loopName, segmentPosition);
			}
		}
		/// <summary>
		/// Each Fire method is virtual and forwards to the sink only when one was supplied.
		/// </summary>
		virtual public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
			if (_events != null) {
				_events.FireStartInterchange(tag, controlNumber, fullSegment);
			}
		}
		virtual public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
			if (_events != null) {
				_events.FireStartFunctionalGroup(tag, controlNumber, fullSegment);
			}
		}
		virtual public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
			if (_events != null) {
				_events.FireStartTransaction(tag, controlNumber, code, fullSegment);
			}
		}
		virtual public void FireStartLoop(string name) {
			if (_events != null) {
				_events.FireStartLoop(name);
			}
		}
		virtual public void FireEndLoop() {
			if (_events != null) {
				_events.FireEndLoop();
			}
		}
		virtual public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
			if (_events != null) {
				_events.FireEndTransaction(tag, controlNumber, count, fullSegment);
			}
		}

		virtual public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
			if (_events != null) {
				_events.FireEndFunctionalGroup(tag, controlNumber, count, fullSegment);
			}
		}
		virtual public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
			if (_events != null) {
				_events.FireEndInterchange(tag, controlNumber, fullSegment);
			}
		}
		virtual public void FireSegment(string tag, string name, string loopName, string fullSegment) {
			if (_events != null) {
				_events.FireSegment(tag, name, loopName, fullSegment);
			}
		}
	}
}
