/*
 * Converts EDI segment groups into a JSON layout and back, handing format-specific work to an
 * inner codec chosen by CreateNodeByKind. WriteNode emits one group at a time: header groups and
 * segments open nested objects and arrays, and end groups close them, while the pending flags and
 * trailerOpen track which arrays are open. Parsing goes the other way. ParseNode passes text to a
 * streaming JsonPathReader built around this object; EnterState, SetStateValue and LeaveState move
 * currentState through an EdiParseState tree, and ParseNode returns any group left as Result. Most
 * RecordCodecBase overrides forward to the inner codec and fall back to an empty or base result
 * when there is none.
 */
using System;
using System.Text;

namespace Ibe200.Database {
	class EdiWriter2 : RecordCodecBase, IEdiWritable {
		public const string TransactionSetTag = "transactionsets";
		public const string FunctionalGroupTag = "functionalgroups";
		public const string SegmentTag = "segments";
		public const string MetaTag = "meta";
		public const string TypeTag = "type";
		public const string DescTag = "desc";
		public const string ValueTag = "value";
		public const string NameTag = "name";
		public const string DelimitersTag = "delimiters";
		public void SetNamePrefix(string prefix) {
			if (prefix.Length > 1) {
				prefix = StringUtil.Substring(prefix, 0, 1);
			}
			MetaElement = prefix + MetaTag;
			TypeElement = prefix + TypeTag;
			DescElement = prefix + DescTag;
			ValueElement = prefix + ValueTag;
			NameElement = prefix + NameTag;
			DelimitersElement = prefix + DelimitersTag;
		}
		/// <summary>
		/// EdiParseState compares incoming keys against these same fields, so writing and parsing
		/// have to use the same names.
		/// </summary>
		public string TransactionSetElement = EdiWriter2.TransactionSetTag;
		public string FunctionalGroupElement = EdiWriter2.FunctionalGroupTag;
		public string SegmentElement = EdiWriter2.SegmentTag;
		public string MetaElement = EdiWriter2.MetaTag;
		public string TypeElement = EdiWriter2.TypeTag;
		public string DescElement = EdiWriter2.DescTag;
		public string ValueElement = EdiWriter2.ValueTag;
		public string NameElement = EdiWriter2.NameTag;
		public string DelimitersElement = EdiWriter2.DelimitersTag;
		/// <summary>
		/// The format codec set by CreateNodeByKind; it is null before that call or for an unknown
		/// kind.
		/// </summary>
		private RecordCodecBase inner = null;
		private bool writeHeader = false;
		private bool ready;
		private bool pendingData;
		private bool compact;
		private JsonPathReader reader = null;
		/// <summary>
		/// Set once a trailer segment has closed the segments array, so later end groups skip their
		/// own EndArray; only a new interchange header clears it.
		/// </summary>
		private bool trailerOpen = false;
		private EdiParseState rootState = null;
		private EdiParseState currentState = null;
		private string lastValue = "";
		/// <summary>
		/// Each of these is true while its functionalgroups, transactionsets or segments array is
		/// not yet open at the current level; the first child of that kind writes the key and opens
		/// the array.
		/// </summary>
		private bool groupsPending = true;
		private bool transactionsPending = true;
		private bool segmentsPending = true;
		private bool includeDescriptions = true;
		/// <summary>
		/// ResetState(false) runs Reset, which builds the reader, and writeHeader is then set to
		/// true, so a new writer writes headers. The root parse state is its own root and owns the
		/// pool of states.
		/// </summary>
		public EdiWriter2() : base() {
			InitializeSlots();
			ResetState(false);
			pendingData = false;
			writeHeader = true;
			compact = false;
			rootState = new EdiParseState();
			rootState.Initialize(rootState, this);
			currentState = rootState;
		}
		/// <summary>
		/// Reset sets writeHeader to true, so the argument has to be assigned afterwards for it to
		/// take effect.
		/// </summary>
		public void ResetState(bool withHeader) {
			ResetState();
			Reset();
			inner = null;
			writeHeader = withHeader;
			ready = true;
			compact = false;
		}
		public bool GetWriteHeader() {
			return writeHeader;
		}
		public void SetWriteHeader(bool value) {
			writeHeader = value;
		}
		public bool IsReady() {
			return ready;
		}
		public void SetReady(bool value) {
			ready = value;
		}
		/// <summary>
		/// Acts only on an actual change and passes the same flag on to the inner codec.
		/// </summary>
		public override void SetActive(bool active) {
			if (active != IsActive()) {
				base.SetActive(active);
				if (inner != null) {
					inner.SetActive(active);
				}
			}
		}
		public bool IsCompact() {
			return compact;
		}
		public void SetCompact(bool value) {
			compact = value;
		}
		public bool GetIncludeDescriptions() {
			return includeDescriptions;
		}
		public void SetIncludeDescriptions(bool value) {
			includeDescriptions = value;
		}
		public bool HasPendingData() {
			return pendingData;
		}
		/// <summary>
		/// Only an inner codec whose GetDepth is 1 holds a syntax version, and it is cast to
		/// EdifactSyntax; otherwise the setter ignores the call and the getter returns 1.
		/// </summary>
		public void SetValue(int version) {
			if (inner != null  &&  inner.GetDepth() == 1) {
				((EdifactSyntax)inner).SetSyntaxVersion(version);
			}
		}
		public int GetValue() {
			if (inner != null  &&  inner.GetDepth() == 1) {
				return ((EdifactSyntax)inner).GetSyntaxVersion();
			}
			return 1;
		}
		public override int GetDepth() {
			return 6;
		}
		/// <summary>
		/// Sets every separator to '\0', which WriteDelimiters and the terminator check read as
		/// unset.
		/// </summary>
		public override void ResetBuffer(Delimiters delimiters) {
			delimiters.SetSubElementSeparator('\0');
			delimiters.SetElementSeparator('\0');
			delimiters.SetReleaseCharacter('\0');
			delimiters.SetRepetitionSeparator('\0');
			delimiters.SetSegmentTerminator('\0');
		}
		public override string FormatValue(SegmentGroup group) {
			if (inner != null) {
				return inner.FormatValue(group);
			}
			return "";
		}
		public override string FormatDetail(SegmentGroup group) {
			if (inner != null) {
				return inner.FormatDetail(group);
			}
			return "";
		}
		public override string FormatText(SegmentGroup group) {
			if (inner != null) {
				return inner.FormatText(group);
			}
			return "";
		}
		public override string FormatFirst(SegmentGroup group) {
			if (inner != null) {
				return inner.FormatFirst(group);
			}
			return "";
		}
		public override string GetText() {
			if (inner != null) {
				return inner.GetText();
			}
			return base.GetText();
		}
		/// <summary>
		/// The text is stored on the inner codec and on the base, so GetText returns it from the
		/// inner codec when there is one.
		/// </summary>
		protected internal override void SetText(string text) {
			if (inner != null) {
				inner.SetText(text);
			}
			base.SetText(text);
		}
		public override SegmentNode CreateNode(string name) {
			if (inner != null) {
				return inner.CreateNode(name);
			}
			return null;
		}
		public override string FormatIndent(SegmentGroup group) {
			if (inner != null) {
				return inner.FormatIndent(group);
			}
			return base.FormatIndent(group);
		}
		public override bool IncludesValue() {
			if (inner == null) {
				return base.IncludesValue();
			}
			return inner.IncludesValue();
		}
		/// <summary>
		/// Exposes the inner codec; EdiParseState uses it to recognise trailer keys.
		/// </summary>
		public override RecordCodecBase CreateChild() {
			return inner;
		}
		public override void ClearRecord(SegmentGroup group) {
			if (inner != null) {
				inner.ClearRecord(group);
			}
		}
		public override SegmentGroup CreateRecord(ParseContext context, string text) {
			return ParseNode(text, null);
		}
		public override string GetSignature() {
			return "";
		}
		/// <summary>
		/// The Write overrides let the inner codec process the group and then overwrite its
		/// definition name with one of this writer's slots, which is the name WriteNode tests; this
		/// one uses the first slot.
		/// </summary>
		public override void WriteFooter(SegmentGroup group) {
			if (inner != null) {
				inner.WriteFooter(group);
			}
			group.SetDefinitionName(GetFirstSlot());
		}
		public override void WriteBody(SegmentGroup group) {
			if (inner != null) {
				inner.WriteBody(group);
			}
			group.SetDefinitionName(GetSecondSlot());
		}
		public override void WriteAttribute(DocumentNode node, string name, SegmentGroup group) {
			if (inner != null) {
				inner.WriteAttribute(node, name, group);
			}
			group.SetDefinitionName(GetThirdSlot());
		}
		public override void FinishRecord(SegmentGroup group) {
		}
		public override void WriteValueRecord(SegmentGroup source, SegmentGroup target, int count) {
			if (inner != null) {
				inner.WriteValueRecord(source, target, count);
			}
			target.SetDefinitionName(GetSixthSlot());
		}
		public override void WriteDetailRecord(SegmentGroup source, SegmentGroup target, int count) {
			if (inner != null) {
				inner.WriteDetailRecord(source, target, count);
			}
			target.SetDefinitionName(GetFifthSlot());
		}
		public override void WriteNamedRecord(DocumentNode node, SegmentGroup source, SegmentGroup target, int count) {
			if (inner != null) {
				inner.WriteNamedRecord(node, source, target, count);
			}
			target.SetDefinitionName(GetFourthSlot());
		}
		/// <summary>
		/// Besides the flags, this replaces the reader with a new streaming, non-strict
		/// JsonPathReader.
		/// </summary>
		public override void Reset() {
			base.Reset();
			pendingData = false;
			writeHeader = true;
			ready = true;
			compact = false;
			groupsPending = true;
			transactionsPending = true;
			segmentsPending = true;
			includeDescriptions = true;
			reader = new JsonPathReader(this, new object());
			reader.SetStreaming(true);
			reader.SetStrict(false);
		}
		/// <summary>
		/// Kinds 0, 7, 1, 3, 4 and 5 select X12Format, DxsStandard, EdifactSyntax, BatchFormat,
		/// FlatFileFormat and Hl7Syntax, and any other kind leaves no inner codec. Only X12 and
		/// EDIFACT receive the active flag, and X12 also receives writeHeader, with ready as its
		/// space-trimming setting.
		/// </summary>
		public void CreateNodeByKind(int kind) {
			if (kind == 0) {
				inner = new X12Format(writeHeader);
				inner.SetActive(IsActive());
				X12Format x12 = (X12Format)inner;
				x12.SetLengthValidated(false);
				x12.SetSpaceTrimmed(ready);
			} else {
				if (kind == 7) {
					inner = new DxsStandard();
				} else {
					if (kind == 1) {
						inner = new EdifactSyntax();
						inner.SetActive(IsActive());
					} else {
						if (kind == 3) {
							inner = new BatchFormat();
						} else {
							if (kind == 4) {
								inner = new FlatFileFormat();
							} else {
								if (kind == 5) {
									inner = new Hl7Syntax();
								} else {
									inner = null;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Clears lastValue and parses the text. If lastValueOut is given, it copies the last value
		/// recorded by SetLastValue into lastValueOut[0]. It then takes Result off the current
		/// state and clears it there, so the same group is never returned twice; if the text
		/// completed no group, it returns null.
		/// </summary>
		public SegmentGroup ParseNode(string text, string[] lastValueOut) {
			SegmentGroup result = null;
			lastValue = null;
			reader.Parse(text);
			if (lastValueOut != null  &&  lastValueOut.Length != 0) {
				lastValueOut[0] = lastValue;
			}
			if (currentState.Result != null) {
				result = currentState.Result;
				currentState.Result = null;
			}
			return result;
		}
		/// <summary>
		/// Writes one group through the JSON writer and appends the flushed text to output. Names
		/// from the first three slots open an interchange, group or transaction set, and any other
		/// name is a segment; each of these goes on to write its elements below.
		/// </summary>
		public void WriteNode(SegmentGroup group, bool includeEmpty, bool checkCodes, StringBuilder output, JsonParser writer) {
			string name = group.GetDefinitionName();
			SegmentNode definition = group.GetDefinition();
			// For a functional group or interchange end, the open array is closed unless a trailer
			// already closed it, and then the enclosing object is closed; the pending flags are
			// reset so the next group or interchange opens fresh arrays.
			if (MatchesSixth(name)  ||  MatchesFifth(name)) {
				if (MatchesFifth(name)) {
					if (!trailerOpen) {
						writer.EndArray();
					}
					writer.EndObject();
					segmentsPending = true;
				}
				if (MatchesSixth(name)) {
					if (!trailerOpen) {
						writer.EndArray();
					}
					writer.EndObject();
					groupsPending = true;
					transactionsPending = true;
					segmentsPending = true;
				}
				// End tags only close containers and do not fall through to element output.
				output.Append(writer.Flush(true));
				return;
			} else {
				// A transaction set end also sets segmentsPending, so the next transaction set
				// opens its own segments array.
				if (MatchesFourth(name)) {
					segmentsPending = true;
					if (!trailerOpen) {
						writer.EndArray();
					}
					writer.EndObject();
					output.Append(writer.Flush(true));
					return;
				} else {
					// Starts the document and the root object, then opens the meta object with its
					// type and delimiters; the EndObject after the element loop closes that meta
					// object.
					if (MatchesFirst(name)) {
						trailerOpen = false;
						writer.Begin();
						writer.StartObject();
						writer.WriteName(this.MetaElement);
						writer.StartObject();
						writer.WriteProperty(this.TypeElement, name, 2);
						WriteDelimiters(writer);
					} else {
						// A segments array still open at the outer level is closed first, and only
						// the first group opens the functionalgroups array.
						if (MatchesSecond(name)) {
							if (!segmentsPending) {
								writer.EndArray();
							}
							transactionsPending = true;
							if (groupsPending) {
								writer.WriteName(this.FunctionalGroupElement);
								writer.StartArray();
							}
							groupsPending = false;
							writer.StartObject();
							writer.WriteName(this.MetaElement);
							writer.StartObject();
							writer.WriteProperty(this.TypeElement, name, 2);
						} else {
							if (MatchesThird(name)) {
								segmentsPending = true;
								if (transactionsPending) {
									writer.WriteName(this.TransactionSetElement);
									writer.StartArray();
								}
								transactionsPending = false;
								writer.StartObject();
								writer.WriteName(this.MetaElement);
								writer.StartObject();
								writer.WriteProperty(this.TypeElement, name, 2);
							} else {
								// A name the inner codec knows as an end segment closes the
								// segments array and is written as a property named after the
								// segment instead of as an array item.
								if (IsTrailerSegment(name)) {
									trailerOpen = true;
									writer.EndArray();
									writer.WriteName(name);
									writer.StartObject();
									writer.WriteProperty(this.TypeElement, "Segment", 2);
								} else {
									if (segmentsPending) {
										writer.WriteName(this.SegmentElement);
										writer.StartArray();
									}
									segmentsPending = false;
									writer.StartObject();
									writer.WriteProperty(this.TypeElement, "Segment", 2);
									writer.WriteProperty(this.NameElement, name, 2);
								}
								if (definition != null  &&  includeDescriptions) {
									WriteDescription(definition.GetDescription2(), output, writer);
								}
							}
						}
					}
				}
			}
			// Holds the identifier of the element written last in this group, so WriteComposite
			// and WriteSimpleElement can mark a neighbour with the same name.
			string[] previousName = new string[1];
			// Unless includeEmpty is set, only the effective element count is written, and each
			// element's repeats stop at GetLastNonEmptyIndex.
			int count = includeEmpty ? group.SegmentCount() : group.GetEffectiveCount();
			int index = 0;
			for (;  index < count;  index++) {
				RepeatingElement element = group.GetSegment(index);
				int repeats = includeEmpty ? element.GetRepeatCount() : element.GetLastNonEmptyIndex();
				if (element.HasComposite()) {
					// Each repetition is written as its own property with its index; when there
					// are none, the element is written once with -1, which leaves its repeat index
					// as it is.
					if (repeats > 0) {
						int repeat = 0;
						for (;  repeat < repeats;  repeat++) {
							WriteComposite(output, element, repeat, previousName, includeEmpty, checkCodes, writer);
						}
					} else {
						WriteComposite(output, element, -1, previousName, includeEmpty, checkCodes, writer);
					}
				} else {
						if (repeats > 0) {
						int repeat = 0;
						for (;  repeat < repeats;  repeat++) {
							WriteSimpleElement(output, element, repeat, previousName, checkCodes, writer);
						}
					} else {
						WriteSimpleElement(output, element, -1, previousName, checkCodes, writer);
					}
				}
			}
			writer.EndObject();
			output.Append(writer.Flush(true));
		}
		/// <summary>
		/// The header names come first and their end names follow in reverse nesting order.
		/// </summary>
		private void InitializeSlots() {
			this.Slots = new string[] { "Interchange", "FunctionalGroup", "TransactionSet", "/TransactionSet", "/FunctionalGroup", "/Interchange" };
		}
		/// <summary>
		/// A segment is a trailer when the inner codec matches its name to its own fourth, fifth or
		/// sixth slot; with no inner codec, no segment is.
		/// </summary>
		private bool IsTrailerSegment(string name) {
			return inner != null  &&  (inner.MatchesSixth(name)  ||  inner.MatchesFifth(name)  ||  inner.MatchesFourth(name));
		}
		/// <summary>
		/// Null or empty descriptions are skipped, so no empty desc key is written.
		/// </summary>
		private void WriteDescription(string description, StringBuilder output, JsonParser writer) {
			if (description == null  ||  description.Length <= 0) {
				return;
			}
			writer.WriteProperty(this.DescElement, description, 2);
		}
		/// <summary>
		/// Writes a composite element as an object holding its type, an optional repeat marker and
		/// description, then one object per component, and for a component that is itself
		/// composite, one object per sub-component.
		/// </summary>
		private void WriteComposite(StringBuilder output, RepeatingElement element, int repeatIndex, string[] previousName, bool includeEmpty, bool checkCodes, JsonParser writer) {
			SchemaNode3 definition = element.GetElement();
			StringBuilder value = null;
			StringBuilder componentValue = null;
			element.SetPlaceholder(compact);
			string name = Hl7Utilities.ToIdentifier(element.GetName());
			writer.WriteName(name);
			writer.StartObject();
			writer.WriteProperty(this.TypeElement, "Composite", 2);
			// When this element has the same identifier as the one written just before it and this
			// is its first or only repetition, "repeat":"false" is added. With elements A, A, the
			// second gets the marker, but index 1 of the first A does not.
			if (!Hl7Utilities.EqualsNullSafe(previousName[0], name)) {
				previousName[0] = name;
			} else {
					if (repeatIndex == -1  ||  repeatIndex == 0) {
					writer.WriteProperty("repeat", "false", 2);
				}
			}
			if (definition != null  &&  includeDescriptions) {
				WriteDescription(definition.GetDescription(), output, writer);
			}
			if (repeatIndex != -1) {
				element.SetRepeatIndex(repeatIndex);
			}
			// Unless includeEmpty is set, components after the last non-empty one are left out.
			int count = includeEmpty ? element.GetRepetitionCount() : element.GetEffectiveCount();
			int index = 0;
			for (;  index < count;  index++) {
				EdiElement component = element.GetRepetitionAt(index);
				component.SetSchemaBound(compact);
				string componentName = Hl7Utilities.ToIdentifier(component.GetName());
				// An unnamed component is named by its position, so the third unnamed component of
				// X becomes "X.3".
				if (componentName.Length <= 0) {
					componentName = name + "." + (index + 1);
				}
				SchemaNode3 componentDefinition = component.GetSchemaNode();
				bool isComposite = componentDefinition != null  &&  componentDefinition.IsComposite();
				writer.WriteName(componentName);
				writer.StartObject();
				if (componentDefinition != null  &&  includeDescriptions) {
					WriteDescription(componentDefinition.GetDescription(), output, writer);
				}
				if (isComposite) {
					writer.WriteProperty(this.TypeElement, "Composite", 2);
				}
				// When the definition's GetAttribute finds an entry for the value, the value is
				// written here and cleared; otherwise it is written after the composite branch, so
				// it is written once either way.
				if (!isComposite) {
					value = new StringBuilder();
					value.Append(component.GetValue());
					if (componentDefinition != null  &&  (includeDescriptions || checkCodes)) {
						if (!Hl7Utilities.IsNullOrEmpty(((ElementDefinition)componentDefinition).GetAttribute(component.GetValue()))) {
							writer.WriteProperty(this.ValueElement, value.ToString(), 2);
							value = null;
						}
					}
				} else {
					int childCount = includeEmpty ? component.CountChildren() : component.GetEffectiveChildCount();
					int childIndex = 0;
					for (;  childIndex < childCount;  childIndex++) {
						EdiElement child = component.TryGetChild(childIndex);
						child.SetSchemaBound(compact);
						string childName = Hl7Utilities.ToIdentifier(child.GetName());
						if (childName.Length <= 0) {
							childName = componentName + "." + (childIndex + 1);
						}
						ElementDefinition childDefinition = (ElementDefinition)child.GetSchemaNode();
						writer.WriteName(childName);
						writer.StartObject();
						if (childDefinition != null  &&  includeDescriptions) {
							WriteDescription(childDefinition.GetDescription(), output, writer);
						}
						componentValue = new StringBuilder();
						componentValue.Append(child.GetValue());
						if (childDefinition != null  &&  (includeDescriptions || checkCodes)) {
							if (!Hl7Utilities.IsNullOrEmpty(childDefinition.GetAttribute(child.GetValue()))) {
								writer.WriteProperty(this.ValueElement, componentValue.ToString(), 2);
								componentValue = null;
							}
						}
						if (componentValue != null) {
							writer.WriteProperty(this.ValueElement, componentValue.ToString(), 2);
						}
						writer.EndObject();
					}
				}
				// Clearing value after each write stops a composite component from repeating the
				// text of the simple component before it.
				if (value != null) {
					writer.WriteProperty(this.ValueElement, value.ToString(), 2);
					value = null;
				}
				writer.EndObject();
			}
			writer.EndObject();
		}
		/// <summary>
		/// Writes a simple element as an object holding an optional repeat marker, its description
		/// and its raw current value; unlike WriteComposite, it sets the repeat index before
		/// reading the definition.
		/// </summary>
		private void WriteSimpleElement(StringBuilder output, RepeatingElement element, int repeatIndex, string[] previousName, bool checkCodes, JsonParser writer) {
			if (repeatIndex != -1) {
				element.SetRepeatIndex(repeatIndex);
			}
			ElementDefinition definition = (ElementDefinition)element.GetElement();
			element.SetPlaceholder(compact);
			string name = Hl7Utilities.ToIdentifier(element.GetName());
			writer.WriteName(name);
			writer.StartObject();
			if (!name.Equals(previousName[0])) {
				previousName[0] = name;
			} else {
					if (repeatIndex == -1  ||  repeatIndex == 0) {
					writer.WriteProperty("repeat", "false", 2);
				}
			}
			if (definition != null  &&  includeDescriptions) {
				WriteDescription(definition.GetDescription(), output, writer);
			}
			StringBuilder value = new StringBuilder();
			value.Append(element.GetCurrentRaw());
			// An empty value is written as null when the definition is mandatory with a minimum
			// length above zero, and as an empty string otherwise.
			if (value.Length <= 0) {
							if (definition != null  &&  !definition.IsOptional() && definition.GetMinLength() > 0) {
					writer.WriteProperty(this.ValueElement, null, 5);
				} else {
					writer.WriteProperty(this.ValueElement, "", 2);
				}
				writer.EndObject();
			} else {
				if (definition != null  &&  (includeDescriptions || checkCodes)) {
					if (!definition.IsComposite() && !Hl7Utilities.IsNullOrEmpty(definition.GetAttribute(element.GetCurrentRaw()))) {
						writer.WriteProperty(this.ValueElement, value.ToString(), 2);
						value = null;
					}
				}
				if (value != null) {
					writer.WriteProperty(this.ValueElement, value.ToString(), 2);
				}
				writer.EndObject();
			}
		}
		/// <summary>
		/// Packs the separators in UNA order: sub-element, element, '.', release, repetition, then
		/// terminator. With ':' '+' '?', no repetition separator and terminator '\'', the result is
		/// ":+.? '". The release is blanked when the inner depth is 0 or 7, and a missing
		/// terminator is left out.
		/// </summary>
		private void WriteDelimiters(JsonParser writer) {
			Delimiters delimiters = GetWorkBuffer();
			if (delimiters != null  &&  !delimiters.IsEmpty()) {
				char release = (inner.GetDepth() == 0  ||  inner.GetDepth() == 7) ? ' ' : delimiters.ReleaseCharacter();
				char repetition = delimiters.RepetitionSeparator();
				if (repetition == '\0') {
					repetition = ' ';
				}
				string value = delimiters.SubElementSeparator().ToString() + delimiters.ElementSeparator().ToString() + "." + release.ToString() + repetition.ToString();
				char terminator = delimiters.SegmentTerminator();
				if (terminator != '\0') {
					value += terminator.ToString();
				}
				writer.WriteProperty(this.DelimitersElement, value, 2);
			}
		}
		/// <summary>
		/// Pushes a child parse state for the key and makes it current.
		/// </summary>
		public void EnterState(string token) {
			currentState = currentState.Advance(token);
		}
		/// <summary>
		/// The literal text null is stored as an empty string.
		/// </summary>
		public void SetStateValue(string value) {
			if (value.Equals("null")) {
				currentState.Value = "";
			} else {
				currentState.Value = value;
			}
		}
		/// <summary>
		/// Delimiters parsed from a delimiters key appear on the meta state that becomes current
		/// here. They are loaded into the codec's buffer, HasPendingData then reports true, and the
		/// field is cleared so they load only once.
		/// </summary>
		public void LeaveState(string token) {
			currentState = currentState.Leave();
			if (currentState.PendingDelimiters != null) {
				LoadBuffer(currentState.PendingDelimiters);
				pendingData = true;
				currentState.PendingDelimiters = null;
			}
		}
		/// <summary>
		/// Only the value is kept, and the index is ignored; ParseNode hands it back through
		/// lastValueOut.
		/// </summary>
		public void SetLastValue(int index, string value) {
			this.lastValue = value;
		}
		public void OnElement(string name) {
		}
		public void OnFinish() {
		}
		public void Reinitialize() {
			Reset();
		}
	}
}
