using System;
using System.ComponentModel;
using Core;


using Ibe200.Database;

namespace Ibe200.Database{
	internal class HeaderEntry : CloneableBase {
		private string value;
		private string location;
		private string name;

		public HeaderEntry() {
		}

		public string GetName() {
			return name;
		}

		public void SetName(string newName) {
			name = newName;
		}

		public string GetValue() {
			return value;
		}

		public void SetValue(string newValue) {
			value = newValue;
		}

		public string GetLocation() {
			return location;
		}

		public void SetLocation(string newLocation) {
			location = newLocation;
		}
	}
}
namespace Ibe200.Database{
#if EDI_TRANSPORT || EDI_AS4
	internal class MimeAttachment2 : CloneableBase {
		private string charset;
		private string contentId;
		private byte[] bytes = ReferenceBase.EmptyBytes;
		private string mediaType = "application/edi-x12";
		private string contentTypeHeader = "";
		private string fileName = "rfc1767.edi";
		private string contentName = "";
		private string contentBase = "";
		private Core.StreamHelper content;
		private Core.StreamHelper alternateContent;
		protected internal Core.ObjectList segments = new Core.ObjectList();
		private bool pending;
		private int selectedIndex;
		private string description;
		private string language;
		private string disposition;
		private bool dirty = true;
		private string contentLocation = "";

		public MimeAttachment2() {
		}

		public MimeAttachment2(byte[] data, string type) {
			SetBytes(data);
			SetMediaType(type);
		}

		public MimeAttachment2(Core.StreamHelper stream, string type) {
			SetContent(stream);
			SetMediaType(type);
		}

		public MimeAttachment2(byte[] data, string type, string name) : this(data, type) {
			SetFileName(name);
		}

		public MimeAttachment2(Core.StreamHelper stream, string type, string name) : this(stream, type) {
			SetFileName(name);
		}

		public MimeAttachment2(string header, string type) {
			SetContentTypeHeader(header);
			SetMediaType(type);
		}

		public MimeAttachment2(string header, string type, string name) : this(header, type) {
			SetFileName(name);
		}

		public byte[] GetBytes() {
			return bytes;
		}

		public void SetBytes(byte[] data) {
			SetDirty(true);
			bytes = data;
		}

		public void SetBytesRange(byte[] data, int offset, int count) {
			SetDirty(true);
			bytes = StringUtil.CopyRange(data, offset, count);
		}

		public string GetMediaType() {
			return mediaType;
		}

		/// <summary>
		/// The charset is overwritten only when the media type has a charset parameter. Otherwise
		/// the earlier charset stays.
		/// </summary>
		public void SetMediaType(string value) {
			SetDirty(true);
			mediaType = value;
			Core.ObjectList facts = Fact.ParseFacts(value);
			for (int i = 0; i < facts.Size(); i++) {
				Fact fact = (Fact)facts.Get(i);
				if (fact.KeyMatches("charset")) {
					charset = fact.GetValue();
				}
			}
		}

		public string GetContentLocation() {
			return contentLocation;
		}

		public void SetContentLocation(string value) {
			contentLocation = value;
		}

		public string GetContentBase() {
			return contentBase;
		}

		public void SetContentBase(string value) {
			SetDirty(true);
			contentBase = value;
		}

		public string GetContentTypeHeader() {
			return contentTypeHeader;
		}

		/// <summary>
		/// The file name is also derived from the header through FilePath. Use
		/// SetContentTypeHeaderOnly to keep the current name.
		/// </summary>
		public void SetContentTypeHeader(string value) {
			SetDirty(true);
			contentTypeHeader = value;
			SetFileName(new Core.FilePath(value).GetAbsolutePath());
		}

		public void SetContentTypeHeaderOnly(string value) {
			SetDirty(true);
			contentTypeHeader = value;
		}

		public string GetContentName() {
			return contentName;
		}

		public void SetContentName(string value) {
			SetDirty(true);
			contentName = value;
		}

		public Core.StreamHelper GetContent() {
			return content;
		}

		public void SetContent(Core.StreamHelper stream) {
			SetDirty(true);
			content = stream;
		}

		public Core.StreamHelper GetAlternateContent() {
			return alternateContent;
		}

		/// <summary>
		/// This setter leaves the dirty flag alone, unlike most others. So do those for the content
		/// location, selection and pending state.
		/// </summary>
		public void SetAlternateContent(Core.StreamHelper stream) {
			alternateContent = stream;
		}

		public string GetFileName() {
			return fileName;
		}

		/// <summary>
		/// Null or empty input leaves the file name unchanged. Otherwise the surrounding quotes are
		/// stripped, so "\"a.edi\"" becomes a.edi. A string made only of quotes gives an empty
		/// name.
		/// </summary>
		public void SetFileName(string value) {
			SetDirty(true);
			if (value != null && !value.Equals("")) {
				int start = 0;
				int end = value.Length;
				while (start < value.Length && value[start] == '"') {
					start++;
				}
				while (end > start && value[end - 1] == '"') {
					end--;
				}
				fileName = StringUtil.Substring(value, start, end);
			}
		}

		public void SetCharset(string value) {
			SetDirty(true);
			charset = value;
		}

		public override string GetDescription() {
			return charset;
		}

		public string GetContentId() {
			return contentId;
		}

		public void SetContentId(string value) {
			SetDirty(true);
			contentId = value;
		}

		public int GetSegmentCount() {
			return segments.Size();
		}

		/// <summary>
		/// Growing the list appends empty properties. Shrinking it truncates to count.
		/// </summary>
		public void SetSegmentCount(int count) {
			SetDirty(true);
			if (count > segments.Size()) {
				for (int i = segments.Size(); i < count; i++) {
					segments.Add(new NamedProperty());
				}
			} else if (count < segments.Size()) {
				segments.SetSize(count);
			}
		}

		public int GetSelectedIndex() {
			return selectedIndex;
		}

		public void SetSelectedIndex(int index) {
			selectedIndex = index;
		}

		/// <summary>
		/// selectedIndex is not range-checked against the segment list.
		/// </summary>
		public string GetSelectedName() {
			return ((NamedProperty)segments.Get(selectedIndex)).GetName();
		}

		public void SetSelectedName(string value) {
			SetDirty(true);
			((NamedProperty)segments.Get(selectedIndex)).SetName(value);
		}

		public string GetSelectedValue() {
			return ((NamedProperty)segments.Get(selectedIndex)).GetValue();
		}

		public void SetSelectedValue(string value) {
			SetDirty(true);
			((NamedProperty)segments.Get(selectedIndex)).SetValue(value);
		}

		public string GetDescription5() {
			return description;
		}

		public void SetDescription(string value) {
			SetDirty(true);
			description = value;
		}

		public string GetLanguage() {
			return language;
		}

		public void SetLanguage(string value) {
			SetDirty(true);
			language = value;
		}

		public string GetDisposition() {
			return disposition;
		}

		public void SetDisposition(string value) {
			SetDirty(true);
			disposition = value;
		}

		public void AddSegment(NamedProperty segment) {
			SetDirty(true);
			segments.Add(segment);
		}

		public Core.ObjectList GetSegments() {
			return segments;
		}

		public void SetDirty(bool value) {
			dirty = value;
		}

		public bool IsDirty() {
			return dirty;
		}

		public bool IsPending() {
			return pending;
		}

		public void SetPending(bool value) {
			pending = value;
		}
	}
#endif
}
namespace Ibe200.Database{
#if EDI_TRANSPORT || EDI_AS4
	internal class ErrorInfo : CloneableBase {
		private string errorCode = "";
		private string description = "";
		private string shortDescription = "";
		private int severity;
		private string origin = "";
		private string category = "Communication";
		private string protocol = "ebms";
		private string detail = "";
		private bool enabled = true;

		public ErrorInfo() {
		}

		public ErrorInfo(string code, int severityLevel) : this(code, severityLevel, "", "") {
		}

		public ErrorInfo(string code, int severityLevel, string originValue, string shortText) {
			errorCode = code;
			severity = severityLevel;
			origin = originValue;
			shortDescription = shortText;
		}

		public string GetCategory() {
			return category;
		}

		public void SetCategory(string value) {
			category = value;
		}

		public string GetErrorCode() {
			return errorCode;
		}

		public void SetErrorCode(string value) {
			errorCode = value;
		}

		public string GetDescription10() {
			return description;
		}

		public void SetDescription(string value) {
			description = value;
		}

		public string GetOrigin() {
			return origin;
		}

		public void SetOrigin(string value) {
			origin = value;
		}

		public string GetProtocol() {
			return protocol;
		}

		public void SetProtocol(string value) {
			protocol = value;
		}

		public string GetDetail() {
			return detail;
		}

		public void SetDetail(string value) {
			detail = value;
		}

		public int GetSeverity() {
			return severity;
		}

		public void SetSeverity(int value) {
			severity = value;
		}

		public string GetShortDescription() {
			return shortDescription;
		}

		public void SetShortDescription(string value) {
			shortDescription = value;
		}

		public bool IsEnabled() {
			return enabled;
		}

		public void SetEnabled(bool value) {
			enabled = value;
		}

		/// <summary>
		/// The short description and the description are included only when non-empty.
		/// </summary>
		public override string ToString() {
			return string.Concat(new string[]{"errorCode: ", GetErrorCode(), ", severity: ", EbmsEdiComponent.SeverityName(GetSeverity()), StringUtil.IsNullOrEmpty(GetShortDescription()) ? "" : string.Concat(", ShortDescription: ", GetShortDescription()), StringUtil.IsNullOrEmpty(GetDescription10()) ? "" : string.Concat(", Description: ", GetDescription10())});
		}
	}
#endif
}
namespace Ibe200.Database{
	internal class PartyInfo : CloneableBase {
		private Core.ObjectList partyIds = new Core.ObjectList();
		private Core.ObjectList partyTypes = new Core.ObjectList();
		private string role = "";

		public PartyInfo() {
		}

		/// <summary>
		/// The role is the ebMS 3.0 core namespace plus "initiator" or "responder".
		/// </summary>
		public PartyInfo(bool initiator) {
			role = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
			role += initiator ? "initiator" : "responder";
		}

		public PartyInfo(string partyId, string partyRole) : this(partyId, partyRole, "") {
		}

		/// <summary>
		/// The ID list and the type list are kept in parallel, one type per ID at the same index.
		/// </summary>
		public PartyInfo(string partyId, string partyRole, string partyType) {
			partyIds.Clear();
			partyIds.Add(partyId);
			role = partyRole;
			partyTypes.Clear();
			partyTypes.Add(partyType);
		}

		public string GetPrimaryPartyId() {
			if (partyIds.Size() > 0) {
				return (string)partyIds.Get(0);
			}
			return "";
		}

		/// <summary>
		/// This replaces the whole list with one ID, and any other IDs are lost. The type list is
		/// left as it is, so the two lists can get out of step.
		/// </summary>
		public void SetPrimaryPartyId(string value) {
			partyIds.Clear();
			partyIds.Add(value);
		}

		public void AddPartyId(string partyId, string partyType) {
			partyIds.Add(partyId);
			partyTypes.Add(partyType);
		}

		public string GetPrimaryPartyType() {
			if (partyTypes.Size() > 0) {
				return (string)partyTypes.Get(0);
			}
			return "";
		}

		public void SetPrimaryPartyType(string value) {
			partyTypes.Clear();
			partyTypes.Add(value);
		}

		public string GetRole() {
			return role;
		}

		public void SetRole(string value) {
			role = value;
		}

		public int GetPartyIdCount() {
			return partyIds.Size();
		}

		/// <summary>
		/// The same index is removed from both lists to keep them aligned.
		/// </summary>
		public void RemovePartyId(int index) {
			partyIds.SetSize(index);
			partyTypes.SetSize(index);
		}

		public string GetPartyIdAt(int index) {
			if (index >= 0 && index < partyIds.Size()) {
				return (string)partyIds.Get(index);
			}
			return "";
		}

		public void SetPartyIdAt(int index, string value) {
			if (index >= 0 && index < partyIds.Size()) {
				partyIds.SetAt(value, index);
			}
		}

		public string GetPartyTypeAt(int index) {
			if (index >= 0 && index < partyTypes.Size()) {
				return (string)partyTypes.Get(index);
			}
			return "";
		}

		public void SetPartyTypeAt(int index, string value) {
			if (index >= 0 && index < partyTypes.Size()) {
				partyTypes.SetAt(value, index);
			}
		}

		public void Reset() {
			partyIds.Clear();
			partyTypes.Clear();
			role = "";
		}
	}
}
namespace Ibe200.Database{
	internal class NamedProperty : CloneableBase {
		private string name = "";
		private string value = "";
		private string prefix = "";

		public NamedProperty() {
		}

		public NamedProperty(string propertyName, string propertyValue) : this(propertyName, propertyValue, "") {
		}

		public NamedProperty(string propertyName, string propertyValue, string propertyPrefix) {
			name = propertyName;
			value = propertyValue;
			prefix = propertyPrefix;
		}

		public string GetName() {
			return name;
		}

		public void SetName(string newName) {
			name = newName;
		}

		public string GetPrefix() {
			return prefix;
		}

		public void SetPrefix(string newPrefix) {
			prefix = newPrefix;
		}

		public string GetValue() {
			return value;
		}

		public void SetValue(string newValue) {
			value = newValue;
		}

		public override string ToString() {
			return string.Concat(new string[]{"{[", prefix, "]", name, "=", value, "}"});
		}
	}
}
namespace Ibe200.Database{
	internal class IdentifierPair : CloneableBase {
		private string code = "";
		private string qualifier = "";

		public IdentifierPair() {
		}

		public IdentifierPair(string qualifierValue, string codeValue) {
			qualifier = qualifierValue;
			code = codeValue;
		}

		public string GetCode() {
			return code;
		}

		public string GetQualifier() {
			return qualifier;
		}

		public void SetCode(string value) {
			code = value;
		}

		public void SetQualifier(string value) {
			qualifier = value;
		}

		public void Clear() {
			code = "";
			qualifier = "";
		}

		/// <summary>
		/// The pair is empty only when both the code and the qualifier are empty.
		/// </summary>
		public bool IsEmpty() {
			return StringUtil.IsNullOrEmpty(code) && StringUtil.IsNullOrEmpty(qualifier);
		}
	}
}
namespace Ibe200.Database{
#if EDI_AS2
	internal class MessageContent : ContentTypeParser {
		public MessageContent(bool flag, RequestContextBase context) : base(flag, context) {
		}

		public MessageContent() : this("", "", "") {
		}

		public MessageContent(string first) : this(first, "", "") {
		}

		public MessageContent(string first, string second) : this(first, second, "") {
		}

		/// <summary>
		/// The second argument is applied only when it is non-empty. The first and third are always
		/// passed on.
		/// </summary>
		public MessageContent(string first, string second, string third) {
			SetFileName(first);
			if (second.Length > 0) {
				SetContentType(second);
			}
			SetTransferEncodingName(third);
		}

		public byte[] ToBytes() {
			return GetBody();
		}

		public Core.StreamHelper GetContentStream() {
			return base.GetContentStream();
		}

		public Core.StreamHelper GetAlternateStream() {
			return GetOutputStream();
		}

		public void SetBytes(byte[] data) {
			SetBody(data);
		}

		public void SetBytesRange(byte[] data, int offset, int count) {
			SetBodyRange(data, offset, count);
		}

		public void SetContentStream(Core.StreamHelper stream) {
			base.SetContentStream(stream);
		}

		public void SetAlternateStream(Core.StreamHelper stream) {
			SetOutputStream(stream);
		}
	}
#endif
}
namespace Ibe200.Database{
	internal class EdiSchemaLoop : As2Component, IRecordSink {
		private RecordCodecBase codec = new X12Format();
		private int mode;
		private int position;
		private int validationLevel = 1;
		private string loopIdentifier = "Loop";
		private string rootElement = "";
		private string schemaVersion = "";
		private string schemaType = "";
		private string schemaDictionaryFile = "";
		private bool isRepetitionSeparator = true;
		private bool allowSpaceComponentDelimiter = true;
		private bool checkIsaQualifiers = true;
		private int xmlCommentLevel;
		private bool outputCommentsToJson = true;
		private string jsonElementPrefix = "";
		private SchemaLoader schemaLoader = new SchemaLoader();

		public EdiSchemaLoop(object owner) : base(owner) {
		}

		public string GetStrategyName() {
			return codec.GetText();
		}

		public int GetMode() {
			return mode;
		}

		/// <summary>
		/// The codec is rebuilt from the current flags, so flags set earlier carry into the new
		/// codec. Unknown modes leave the previous codec and its settings untouched, although mode
		/// is still updated.
		/// </summary>
		public virtual void SetMode(int value) {
			mode = value;
			switch (mode) {
				default:
				return;
				case 0:
				codec = new X12Format(isRepetitionSeparator);
				((X12Format)(object)codec).SetSpaceTrimmed(allowSpaceComponentDelimiter);
				codec.SetActive(checkIsaQualifiers);
				return;
				case 7:
				codec = new DxsStandard();
				return;
				case 1:
				codec = new EdifactSyntax();
				codec.SetActive(checkIsaQualifiers);
				return;
				case 2:
				codec = new EdiDocumentBuilder(isRepetitionSeparator);
				((EdiDocumentBuilder)(object)codec).SetCloseOnEnd(allowSpaceComponentDelimiter);
				codec.SetActive(checkIsaQualifiers);
				return;
				case 3:
				codec = new BatchFormat();
				return;
				case 4:
				codec = new FlatFileFormat();
				return;
				case 5:
				codec = new Hl7Syntax();
				return;
				// The JSON prefix and the comment flag are read only here. Changing them
				// afterwards has no effect until SetMode runs again.
				case 6:
				codec = new EdiWriter2();
				((EdiWriter2)(object)codec).SetWriteHeader(isRepetitionSeparator);
				((EdiWriter2)(object)codec).SetReady(allowSpaceComponentDelimiter);
				((EdiWriter2)(object)codec).SetNamePrefix(jsonElementPrefix);
				((EdiWriter2)(object)codec).SetIncludeDescriptions(outputCommentsToJson);
				codec.SetActive(checkIsaQualifiers);
				return;
			}
		}

		public int GetPosition() {
			return position;
		}

		public void SetPosition(int value) {
			position = value;
		}

		public int GetValidationLevel() {
			return validationLevel;
		}

		public void SetValidationLevel(int value) {
			validationLevel = value;
		}

		public bool GetIsRepetitionSeparator() {
			return isRepetitionSeparator;
		}

		/// <summary>
		/// Only modes 0, 2 and 6 have a matching codec setting. For other modes only the stored
		/// flag changes, and it takes effect on the next SetMode.
		/// </summary>
		public void SetIsRepetitionSeparator(bool value) {
			isRepetitionSeparator = value;
			if (mode == 0) {
				((X12Format)(object)codec).SetUseRepetition(value);
			}
			if (mode == 2) {
				((EdiDocumentBuilder)(object)codec).SetFormatted(value);
			}
			if (mode == 6) {
				((EdiWriter2)(object)codec).SetWriteHeader(value);
			}
		}

		public bool GetAllowSpaceComponentDelimiter() {
			return allowSpaceComponentDelimiter;
		}

		public void SetAllowSpaceComponentDelimiter(bool value) {
			allowSpaceComponentDelimiter = value;
			if (mode == 0) {
				((X12Format)(object)codec).SetSpaceTrimmed(value);
			}
			if (mode == 2) {
				((EdiDocumentBuilder)(object)codec).SetCloseOnEnd(value);
			}
			if (mode == 6) {
				((EdiWriter2)(object)codec).SetReady(value);
			}
		}

		public string GetJsonElementPrefix() {
			return jsonElementPrefix;
		}

		public void SetJsonElementPrefix(string value) {
			jsonElementPrefix = value;
		}

		public bool GetCheckIsaQualifiers() {
			return checkIsaQualifiers;
		}

		/// <summary>
		/// A null codec is tolerated here, unlike in the other setters, which cast codec without a
		/// check.
		/// </summary>
		public virtual void SetCheckIsaQualifiers(bool value) {
			checkIsaQualifiers = value;
			if (codec != null && codec.IsActive() != checkIsaQualifiers) {
				codec.SetActive(checkIsaQualifiers);
			}
		}

		public int GetXmlCommentLevel() {
			return xmlCommentLevel;
		}

		public void SetXmlCommentLevel(int value) {
			xmlCommentLevel = value;
		}

		public bool GetOutputCommentsToJson() {
			return outputCommentsToJson;
		}

		public void SetOutputCommentsToJson(bool value) {
			outputCommentsToJson = value;
		}

		public SchemaLoader GetSchemaOptions() {
			return schemaLoader;
		}

		public virtual void SetSchemaOptions(SchemaLoader loader) {
			schemaLoader = loader;
		}

		protected internal Delimiters GetNode() {
			return codec.GetWorkBuffer();
		}

		protected internal void SetNode(Delimiters delimiters) {
			codec.LoadBuffer(delimiters);
		}

		protected internal RecordCodecBase GetStrategy() {
			return codec;
		}

		/// <summary>
		/// The loader options are copied in before the load. Options changed after this call apply
		/// only to later loads.
		/// </summary>
		public virtual void ApplyOptions(string fileName) {
			schemaLoader.SetRootTag(loopIdentifier);
			schemaLoader.SetSegmentTag(rootElement);
			schemaLoader.SetPrefix(schemaVersion);
			schemaLoader.SetSuffix(schemaType);
			schemaLoader.SetDefaultName(schemaDictionaryFile);
			schemaLoader.LoadFile(fileName, position);
		}

		public void BuildLoopReference(string schemaText, string target) {
			XsdSchemaReader reader = new XsdSchemaReader();
			reader.SetLoopTag(loopIdentifier);
			reader.SetRootElementName(rootElement);
			reader.ReadFromString(schemaText).CreateMetadata().SaveToFile(target);
		}

		public string GetPrintedSchemas() {
			return BuildSchemaListing();
		}

		public virtual void ApplyOptionsFromStream(Core.StreamHelper stream) {
			schemaLoader.SetRootTag(loopIdentifier);
			schemaLoader.SetSegmentTag(rootElement);
			schemaLoader.SetPrefix(schemaVersion);
			schemaLoader.SetSuffix(schemaType);
			schemaLoader.SetDefaultName(schemaDictionaryFile);
			schemaLoader.LoadFromStream(stream, position);
		}

		/// <summary>
		/// Each property is read when IsQuery is true, and otherwise written. Writes return "".
		/// Unmatched names go to the base class.
		/// </summary>
		protected internal override string ApplyProperty(ConfigItem item) {
			if (item.Is("XsdLoopIdentifier")) {
				if (item.IsQuery()) {
					return loopIdentifier;
				}
				loopIdentifier = item.GetValue();
			} else if (item.Is("XsdRootElement")) {
				if (item.IsQuery()) {
					return rootElement;
				}
				rootElement = item.GetValue();
			} else if (item.Is("ISA11IsRepetitionSeparator")) {
				if (item.IsQuery()) {
					return GetIsRepetitionSeparator().ToString();
				}
				SetIsRepetitionSeparator(item.GetBool());
			} else if (item.Is("AllowSpaceCharAsComponentDelimiter")) {
				if (item.IsQuery()) {
					return GetAllowSpaceComponentDelimiter().ToString();
				}
				SetAllowSpaceComponentDelimiter(item.GetBool());
			} else if (item.Is("CheckISAQualifiers")) {
				if (item.IsQuery()) {
					return GetCheckIsaQualifiers().ToString();
				}
				SetCheckIsaQualifiers(item.GetBool());
			} else {
				// printSchemas is read-only. A write falls through the chain, reaches no branch
				// and returns "".
				if (item.Is("printSchemas") && item.IsQuery()) {
					return BuildSchemaListing();
				}
				if (item.Is("SchemaVersion")) {
					if (item.IsQuery()) {
						return schemaVersion;
					}
					schemaVersion = item.GetValue();
				} else if (item.Is("SchemaType")) {
					if (item.IsQuery()) {
						return schemaType;
					}
					schemaType = item.GetValue();
				} else if (item.Is("SchemaDictionaryFile")) {
					if (item.IsQuery()) {
						return schemaDictionaryFile;
					}
					schemaDictionaryFile = item.GetValue();
				} else if (item.Is("AddSchemaFilename") && !item.IsQuery()) {
					schemaLoader.RegisterAlias(item.GetValue());
				} else if (item.Is("UseXMLComments")) {
					// Only level 1 reads back as "True", so level 2 reads as "False". Writing "2"
					// stores the numeric value, and any other value is taken as a boolean giving 1
					// or 0.
					if (item.IsQuery()) {
						if (GetXmlCommentLevel() != 1) {
							return "False";
						}
						return "True";
					}
					if (item.GetValue().Trim().Equals("2")) {
						SetXmlCommentLevel(item.GetInt());
					} else {
						SetXmlCommentLevel(item.GetBool() ? 1 : 0);
					}
				} else if (item.Is("OutputCommentsToJSON")) {
					if (item.IsQuery()) {
						return GetOutputCommentsToJson().ToString();
					}
					SetOutputCommentsToJson(item.GetBool());
				} else if (item.Is("StrictSchemaValidation")) {
					if (item.IsQuery()) {
						return GetValidationLevel().ToString();
					}
					SetStrictValidation(item.GetValue());
				} else if (item.Is("EDIStandard")) {
					if (item.IsQuery()) {
						return GetMode().ToString();
					}
					SetMode(item.GetInt());
				} else if (item.Is("CacheJSONSchemas")) {
					if (item.IsQuery()) {
						return SchemaCache.Enabled.ToString();
					}
					SchemaCache.Enabled = item.GetBool();
					if (!item.GetBool()) {
						SchemaCache.Clear();
					}
				} else if (item.Is("ClearSchemaCache")) {
					SchemaCache.Clear();
				} else if (item.Is("JSONElementPrefix")) {
					if (item.IsQuery()) {
						return GetJsonElementPrefix() ?? "";
					}
					SetJsonElementPrefix(item.GetValue());
				} else {
					return base.ApplyProperty(item);
				}
			}
			return "";
		}

		/// <summary>
		/// The outcome depends on the level. At 1 the error is passed on to OnSegmentError, at 2 it
		/// throws, and at 0 or any other value it is silently dropped.
		/// </summary>
		public void ReportError(int errorCode, string message, int segmentNumber, string segmentTag, string elementPosition, string componentPosition, string errorType, int elementIndex, int lineNumber, int charOffset) {
			if (GetValidationLevel() == 1) {
				OnSegmentError(errorCode, message, segmentNumber, segmentTag, elementPosition, componentPosition, errorType, elementIndex, lineNumber, charOffset);
			} else if (GetValidationLevel() == 2) {
				throw new EngineException(1099, message);
			}
		}

		public virtual void OnSegmentError(int errorCode, string message, int segmentNumber, string segmentTag, string elementPosition, string componentPosition, string errorType, int elementIndex, int lineNumber, int charOffset) {
		}

		/// <summary>
		/// A separator line is written between loaded documents. It depends on the index, so a
		/// non-document item at index 0 still lets the next one be preceded by a separator.
		/// </summary>
		private string BuildSchemaListing() {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			Core.ObjectList items = schemaLoader.GetLoadedItems();
			for (int i = 0; i < items.Size(); i++) {
				object item = items.Get(i);
				if (item is DocumentNode) {
					DocumentNode document = (DocumentNode)item;
					int indent = 0;
					if (i > 0) {
						builder.Append("\r\n------------------------------------------\r\n");
					}
					builder.Append(document.GetName());
					builder.Append(CrLf);
					indent += 2;
					for (int j = 0; j < document.GetChildCount(); j++) {
						object child = document.GetChild(j);
						if (child is SchemaNode2) {
							AppendSchemaNode(indent, (SchemaNode2)child, builder);
						}
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Each level is indented two spaces more than its parent. Ignored nodes show "[NOT USED]"
		/// in place of their [min,max] bounds.
		/// </summary>
		private void AppendSchemaNode(int indent, SchemaNode2 node, System.Text.StringBuilder builder) {
			for (int i = 0; i < indent; i++) {
				builder.Append(" ");
			}
			builder.Append(node.GetName());
			if (node.IsIgnored()) {
				builder.Append("[NOT USED]");
			} else {
				builder.Append("[");
				builder.Append(node.GetMinOccurs());
				builder.Append(",");
				builder.Append(node.GetMaxOccurs());
				builder.Append("]");
			}
			builder.Append(CrLf);
			indent += 2;
			for (int i = 0; i < node.GetChildCount(); i++) {
				object child = node.GetChild(i);
				if (child is SchemaNode2) {
					AppendSchemaNode(indent, (SchemaNode2)child, builder);
				}
			}
		}

		/// <summary>
		/// Matching is done on the words or the digits. Anything unrecognised, including empty
		/// input, turns validation off (level 0).
		/// </summary>
		private void SetStrictValidation(string value) {
			if (StringUtil.EqualsIgnoreCase(value, "Fail") || value.Equals("2")) {
				validationLevel = 2;
			} else if (StringUtil.EqualsIgnoreCase(value, "Warn") || value.Equals("1")) {
				validationLevel = 1;
			} else {
				validationLevel = 0;
			}
		}

		internal DocumentNode FindSchemaComponent(string name) {
			return schemaLoader.FindMatchingItem(GetStrategy(), name);
		}

		internal char ReadChar(ConfigItem item) {
			return ReadCharValue(item, false);
		}

		/// <summary>
		/// The value must be exactly one character. Empty input gives '\0' only when allowEmpty is
		/// set, and anything else throws.
		/// </summary>
		internal char ReadCharValue(ConfigItem item, bool allowEmpty) {
			string text = item.GetValue();
			if (text.Length == 1) {
				return text[0];
			}
			if (allowEmpty && text.Length == 0) {
				return '\0';
			}
			throw new EngineException(0, "Invalid value for property: " + item.GetName());
		}
	}
}
namespace Ibe200.Database{
	internal class EdiElement : EdiElementCollection {
		private string value;
		private SchemaNode3 schemaNode;
		private string primaryName;
		private string alternateName;
		private bool schemaBound;
		private int currentIndex;

		public EdiElement() {
			value = "";
			schemaNode = null;
			schemaBound = false;
			currentIndex = 0;
		}

		public void InitializeFromSchema(SchemaNode3 node) {
			InitializeFromSchemaWithValue(node, "");
		}

		/// <summary>
		/// Setting the schema resets the value, the current index and all children. A null initial
		/// value becomes "", so GetValue never returns null after this call.
		/// </summary>
		public void InitializeFromSchemaWithValue(SchemaNode3 node, string initialValue) {
			schemaNode = node;
			value = ((initialValue == null) ? "" : initialValue);
			currentIndex = 0;
			ClearChildren();
			if (schemaNode != null) {
				primaryName = schemaNode.GetName();
				alternateName = schemaNode.GetId();
			} else {
				primaryName = "";
				alternateName = "";
			}
		}

		/// <summary>
		/// The alternate name is used only once the element is schema-bound and that name is
		/// non-empty. Otherwise the primary name is used.
		/// </summary>
		public string GetName() {
			if (!schemaBound || alternateName.Length <= 0) {
				return primaryName;
			}
			return alternateName;
		}

		/// <summary>
		/// When the element is bound, the schema's own name wins over any name set directly. When
		/// it is unbound, an empty primary name falls back to the alternate name.
		/// </summary>
		public string GetDisplayName() {
			if (schemaBound && GetSchemaNode() != null) {
				return GetSchemaNode().GetName();
			}
			if (!StringUtil.IsNullOrEmpty(primaryName)) {
				return primaryName;
			}
			return alternateName;
		}

		public void SetPrimaryName(string name) {
			primaryName = name;
		}

		public string GetAlternateName() {
			return alternateName;
		}

		public void SetAlternateName(string name) {
			alternateName = name;
		}

		/// <summary>
		/// Binding is pushed down to every existing child. Children added later do not inherit it.
		/// </summary>
		public void SetSchemaBound(bool bound) {
			schemaBound = bound;
			for (int i = 0; i < GetChildCount(); i++) {
				GetChildAt(i).SetSchemaBound(schemaBound);
			}
		}

		public string GetValue() {
			return value;
		}

		public void SetValue(string newValue) {
			value = newValue;
			if (value == null) {
				value = "";
			}
		}

		/// <summary>
		/// Indexes at or past the child count raise the missing-component error. A negative index
		/// is not caught here.
		/// </summary>
		public string GetChildValue(int index) {
			if (index >= GetChildCount()) {
				throw Hl7Utilities.MissingComponentError(GetName(), index);
			}
			return GetChildAt(index).GetValue();
		}

		/// <summary>
		/// The check is against the schema's component count, not the current child count. This
		/// lets a value be set past the existing children, with the gap filled by empty ones.
		/// </summary>
		public void SetChildValue(int index, string childValue) {
			if (index < 0 || index >= GetMaxComponentCount()) {
				throw Hl7Utilities.MissingComponentError(GetName(), index);
			}
			GetOrCreateChild(index).SetValue(childValue);
		}

		/// <summary>
		/// An unknown name gives -1 and is rejected. The error reports currentIndex, not the
		/// looked-up index.
		/// </summary>
		public void SetChildValueByName(string name, string childValue) {
			int index = IndexOfChild(name);
			if (index < 0 || index >= GetMaxComponentCount()) {
				throw Hl7Utilities.MissingComponentError(GetName(), currentIndex);
			}
			SetChildValue(index, childValue);
		}

		public char GetFirstChar() {
			if (value != null && value.Length > 0) {
				return value[0];
			}
			return '\0';
		}

		public int GetValueAsInt() {
			return Hl7Utilities.ParseInt(value);
		}

		public SchemaNode3 GetSchemaNode() {
			return schemaNode;
		}

		/// <summary>
		/// Child schemas are reassigned by position. A document with more children than the
		/// composite defines depends on what composite.GetChild does past its range.
		/// </summary>
		public void SetSchemaNode(SchemaNode3 node) {
			schemaNode = node;
			if (schemaNode != null) {
				primaryName = schemaNode.GetName();
				alternateName = schemaNode.GetId();
				if (schemaNode.IsComposite()) {
					CompositeNode composite = (CompositeNode)(object)schemaNode;
					for (int i = 0; i < GetChildCount(); i++) {
						GetChildAt(i).SetSchemaNode(composite.GetChild(i));
					}
				}
			}
		}

		/// <summary>
		/// When a schema is attached it decides whether the element is a composite, whatever
		/// children are present. Without one, having children is what makes it a composite.
		/// </summary>
		public bool HasChildren() {
			if (schemaNode != null) {
				return schemaNode.IsComposite();
			}
			return GetChildCount() > 0;
		}

		public EdiElement TryGetChild(int index) {
			if (GetChildCount() <= index) {
				return null;
			}
			return GetChildAt(index);
		}

		public int CountChildren() {
			return GetChildCount();
		}

		/// <summary>
		/// Trailing children are dropped while the last one is empty and either this element or
		/// that child is optional. For example, a required composite whose five components are
		/// "A","","","","" with components 2..5 optional gives 1. An optional composite also drops
		/// empty required trailing components.
		/// </summary>
		public int GetEffectiveChildCount() {
			int count = GetChildCount();
			while (count > 0) {
				EdiElement last = GetChildAt(count - 1);
				if (!last.IsValueEmpty() || (!IsOptional() && !last.IsOptional())) {
					break;
				}
				count--;
			}
			return count;
		}

		public int GetCurrentIndex() {
			return currentIndex;
		}

		/// <summary>
		/// Only indexes of existing children are accepted. The error names the previous
		/// currentIndex rather than the rejected one.
		/// </summary>
		public void SetCurrentIndex(int index) {
			if (index < 0 || index >= GetChildCount()) {
				throw Hl7Utilities.MissingComponentError(primaryName, currentIndex);
			}
			currentIndex = index;
		}

		public string GetCurrentName() {
			if (HasChildren()) {
				return TryGetChild(currentIndex).GetName();
			}
			return "";
		}

		public string GetCurrentCode() {
			int kind = 0;
			if (HasChildren()) {
				kind = TryGetChild(currentIndex).GetKind();
			}
			return Hl7Utilities.DataTypeCodeToString(kind);
		}

		public string GetCurrentValue() {
			if (HasChildren()) {
				return TryGetChild(currentIndex).GetValue();
			}
			return GetValue();
		}

		public string GetSchemaCode() {
			SchemaNode3 node = GetCurrentChildSchema();
			if (node != null) {
				return node.GetId();
			}
			return "";
		}

		public string GetSchemaLabel() {
			SchemaNode3 node = GetCurrentChildSchema();
			if (node != null) {
				return node.GetDescription();
			}
			return "";
		}

		public bool IsOptional() {
			if (schemaNode != null) {
				return schemaNode.IsOptional();
			}
			return true;
		}

		public bool IsValueEmpty() {
			if (value != null) {
				return value.Length == 0;
			}
			return true;
		}

		public string GetCodeText() {
			return Hl7Utilities.DataTypeCodeToString(GetKind());
		}

		/// <summary>
		/// 0 means no schema and 9 means composite. Otherwise the simple element's data type code
		/// is returned.
		/// </summary>
		public int GetKind() {
			if (schemaNode == null) {
				return 0;
			}
			if (HasChildren()) {
				return 9;
			}
			return ((ElementDefinition)(object)schemaNode).GetDataType();
		}

		/// <summary>
		/// A child added without a schema takes the composite's definition at its position. If the
		/// schema says the element is simple, the call throws instead of accepting the composite
		/// data.
		/// </summary>
		public void AddChildElement(EdiElement child) {
			int index = GetChildCount();
			if (child.GetSchemaNode() == null && schemaNode != null) {
				if (schemaNode.IsComposite()) {
					CompositeNode composite = (CompositeNode)(object)schemaNode;
					child.SetSchemaNode(composite.GetChild(index));
				} else {
					string message = "Schema says component " + GetName() + " is simple, but document contains composites.";
					throw new EngineException(1099, message);
				}
			}
			AddChild(child);
		}

		public void WriteTo(Delimiters delimiters, bool writeAll, System.Text.StringBuilder builder) {
			// A simple element that is optional and empty writes nothing at all. A required one
			// writes even an empty value, so that it is padded or aligned by its definition.
			if (!HasChildren()) {
				if (!IsOptional() || !IsValueEmpty()) {
					RecordCodecBase.AppendAligned((ElementDefinition)(object)schemaNode, GetValue(), delimiters, builder);
				}
				return;
			}
			// With writeAll every child is written, including empty trailing ones. Otherwise
			// trailing empties are trimmed so the output carries no dangling separators.
			int count = (writeAll ? CountChildren() : GetEffectiveChildCount());
			for (int i = 0; i < count; i++) {
				GetChildAt(i).WriteTo(delimiters, writeAll, builder);
				// The separator goes only between children, never after the last one written, so
				// "A:B" is produced rather than "A:B:".
				if (i < count - 1) {
					builder.Append(delimiters.SubElementSeparator());
				}
			}
		}

		/// <summary>
		/// Missing positions below index are filled with schema-initialised empty children. The
		/// list therefore never has gaps, and child index i always pairs with composite child i.
		/// This assumes schemaNode is a composite, or null.
		/// </summary>
		private EdiElement GetOrCreateChild(int index) {
			CompositeNode composite = (CompositeNode)(object)schemaNode;
			int count = GetChildCount();
			EdiElement child = null;
			if (index < count) {
				child = GetChildAt(index);
			}
			if (child == null) {
				child = new EdiElement();
				InitializeChild(child, composite, index);
				// A slot below count that holds null is replaced in place rather than appended,
				// which keeps the other children's positions unchanged.
				if (index < count) {
					SetChildAt(child, index);
				} else if (index >= count) {
					for (int i = count; i < index; i++) {
						EdiElement filler = new EdiElement();
						InitializeChild(filler, composite, i);
						AddChild(filler);
					}
					AddChild(child);
				}
				// The child is read back from the list so that the caller always gets the stored
				// instance.
				child = GetChildAt(index);
			}
			return child;
		}

		private int IndexOfChild(string name) {
			if (schemaNode != null) {
				CompositeNode composite = (CompositeNode)(object)schemaNode;
				for (int i = 0; i < composite.GetChildCount(); i++) {
					if (Hl7Utilities.EqualsNullSafe(name, composite.GetChild(i).GetName())) {
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Without a schema, any non-negative index is accepted, which in practice means no upper
		/// bound. With a schema, the count of defined components is the limit.
		/// </summary>
		private int GetMaxComponentCount() {
			if (schemaNode == null) {
				return 999999999;
			}
			return ((CompositeNode)(object)schemaNode).GetChildCount();
		}

		private void InitializeChild(EdiElement child, CompositeNode composite, int index) {
			if (composite != null) {
				child.InitializeFromSchema(composite.GetChild(index));
			}
		}

		private SchemaNode3 GetCurrentChildSchema() {
			if (HasChildren()) {
				return TryGetChild(currentIndex).GetSchemaNode();
			}
			return null;
		}

		private void ReportMissingComponent(IRecordSink sink, int code, string message, SegmentGroup segment, string errorType, int position, int line, int offset) {
			// "000" and "8" are the fixed element and component position strings passed with this
			// error.
			sink.ReportError(code, message, segment.GetSegmentIndex(), segment.GetDefinitionName(), "000", "8", errorType, position, line, offset);
		}

		/// <summary>
		/// The children are passed to the copy by reference rather than cloned. AddChildElement
		/// keeps their existing schema nodes, so the original and the copy share child elements.
		/// The value is copied only for simple elements.
		/// </summary>
		public override object Clone() {
			EdiElement copy = new EdiElement();
			copy.schemaNode = schemaNode;
			copy.primaryName = primaryName;
			copy.alternateName = alternateName;
			copy.SetSchemaBound(schemaBound);
			if (HasChildren()) {
				for (int i = 0; i < GetChildCount(); i++) {
					copy.AddChildElement(GetChildAt(i));
				}
			} else {
				copy.value = value;
			}
			return copy;
		}

		/// <summary>
		/// An optional composite is skipped when it has no children or its first component is
		/// empty. It is then treated as absent, so its required sub-components are not reported.
		/// </summary>
		private void CheckComposite(SegmentGroup segment, int position, IRecordSink sink) {
			if (sink == null) {
				return;
			}
			if (IsOptional()) {
				if (GetChildCount() <= 0) {
					return;
				}
				if (GetChildAt(0).IsValueEmpty()) {
					return;
				}
			}
			for (int i = 0; i < GetChildCount(); i++) {
				GetChildAt(i).CheckElement(segment, position, sink);
			}
			// Only the first undefined position is checked. One missing required sub-component is
			// reported, at most once per composite.
			if (schemaNode != null) {
				CompositeNode composite = (CompositeNode)(object)schemaNode;
				if (composite.GetChildCount() > GetChildCount()) {
					SchemaNode3 missing = composite.GetChild(GetChildCount());
					if (!missing.IsOptional()) {
						string message = "Sub component " + missing.GetName() + " is required, but it's missing.";
						ReportMissingComponent(sink, 13, message, segment, "1", position, segment.GetLineNumber(position), segment.GetOffset(position));
					}
				}
			}
		}

		public void CheckElement(SegmentGroup segment, int position, IRecordSink sink) {
			if (HasChildren()) {
				CheckComposite(segment, position, sink);
			} else {
				SegmentGroup.ValidateSimpleElement(segment, sink, (ElementDefinition)(object)schemaNode, GetValue(), position, 0);
			}
		}
	}
}
namespace Ibe200.Database{
	internal class EdiElementCollection : CloneableBase {
		private System.Collections.Generic.List<EdiElement> children = new System.Collections.Generic.List<EdiElement>();

		public EdiElementCollection() {
		}

		public void ClearChildren() {
			children.Clear();
		}

		public int GetChildCount() {
			return children.Count;
		}

		public void AddChild(EdiElement child) {
			children.Add(child);
		}

		public EdiElement GetChildAt(int index) {
			return children[index];
		}

		public void SetChildAt(EdiElement child, int index) {
			children[index] = child;
		}
	}
}
