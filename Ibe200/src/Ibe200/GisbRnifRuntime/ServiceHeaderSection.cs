using System;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// Service header document of a RosettaNet business message, built and parsed like the preamble
	/// and delivery header (RnifDocument). Version 1 is the RNIF 2.0 layout (ServiceHeader /
	/// ProcessControl / ActivityControl / MessageControl, with the manifest of the attachments),
	/// version 0 the RNIF 1.1 layout (ProcessIdentity, TransactionControl, PartnerRoleRoute). The
	/// accessor names are the ones RnifMessage calls; the comment on each field gives the receiver
	/// property it stands for.
	/// </summary>
	internal class ServiceHeaderSection : RnifDocument
	{
		private TextBuffer businessActivity = new TextBuffer();      // BusinessActivity
		private TextBuffer actionCode = new TextBuffer();            // ActionCode
		private TextBuffer actionStandardName = new TextBuffer();    // ActionMessageStandardName
		private TextBuffer actionStandardVersion = new TextBuffer(); // ActionMessageStandardVersion
		private TextBuffer signalCode = new TextBuffer();            // SignalCode
		private TextBuffer signalVersion = new TextBuffer();         // SignalVersion
		private TextBuffer fromRole = new TextBuffer();              // FromRole
		private TextBuffer fromService = new TextBuffer();           // FromService
		private TextBuffer toRole = new TextBuffer();                // ToRole
		private TextBuffer toService = new TextBuffer();             // ToService
		private TextBuffer originalActionCode = new TextBuffer();    // OriginalActionCode
		private TextBuffer originalStandardName = new TextBuffer();  // OriginalMessageStandardName
		private TextBuffer originalStandardVersion = new TextBuffer(); // OriginalMessageStandardVersion
		private TextBuffer originalTrackingId = new TextBuffer();    // OriginalMessageTrackingId
		private TextBuffer partnerId = new TextBuffer();             // PartnerId
		private TextBuffer partnerLocation = new TextBuffer();       // PartnerLocation
		private TextBuffer partnerUrl = new TextBuffer();            // PartnerURL
		private TextBuffer partnerDomain = new TextBuffer();         // domain of the partner identification
		private TextBuffer pipBindingId = new TextBuffer();          // PartnerPIPBindingId
		private TextBuffer pipCode = new TextBuffer();               // PIPCode
		private TextBuffer pipInstanceId = new TextBuffer();         // PIPInstanceId
		private TextBuffer pipVersion = new TextBuffer();            // PIPVersion
		// RNIF 1.1 only
		private TextBuffer globalProcessCode = new TextBuffer();     // GlobalProcessCode
		private TextBuffer fromClassification = new TextBuffer();    // FromPartnerClassificationCode
		private TextBuffer toClassification = new TextBuffer();      // ToPartnerClassificationCode
		private TextBuffer transactionCode = new TextBuffer();       // TransactionCode
		private TextBuffer transactionId = new TextBuffer();         // TransactionId
		private TextBuffer receiverId = new TextBuffer();            // MessageReceiverId
		private TextBuffer senderId = new TextBuffer();              // MessageSenderId
		private TextBuffer trackingId = new TextBuffer();            // MessageTrackingId
		private TextBuffer serviceFormat = new TextBuffer();
		private TextBuffer serviceEncoding = new TextBuffer();
		private TextBuffer serviceFlag = new TextBuffer();
		private TextBuffer serviceUri = new TextBuffer();

		private bool actionMessage;   // ActionMessage: the message carries an ActionIdentity
		private bool signalMessage;   // SignalMessage: the message carries a SignalIdentity
		private bool replyMessage;    // ReplyMessage: the message answers an earlier action (inReplyTo)
		private bool partnerKnown;    // PartnerKnown: KnownInitiatingPartner is written
		private int usageCode;        // GlobalUsageCode: 0 Test, 1 Production
		private bool writeXmlDeclaration = true;

		private ObjectList attachments = new ObjectList();   // MimeAttachment3
		private ObjectList qualityOfService = new ObjectList(); // KeyValueText: code, value

		private RequestContextBase attachmentSource;
		private int attachmentStart;
		private string attachmentFolder = "";

		public ServiceHeaderSection(object context) : base(context, "Service")
		{
			// The constructor starts from the reset state, so a new header is an action message
			// with usage code 0 (Test) until a setter or a parse changes it.
			ResetFields();
		}

		/// <summary>Clears every field, like the preamble's ResetFields; the attachments stay.</summary>
		protected internal void ResetFields()
		{
			// base.Reset runs even if clearing a field throws, so the base state is always reset.
			try
			{
				TextBuffer[] texts = { businessActivity, actionCode, actionStandardName, actionStandardVersion, signalCode, signalVersion,
					fromRole, fromService, toRole, toService, originalActionCode, originalStandardName, originalStandardVersion,
					originalTrackingId, partnerId, partnerLocation, partnerUrl, partnerDomain, pipBindingId, pipCode, pipInstanceId,
					pipVersion, globalProcessCode, fromClassification, toClassification, transactionCode, transactionId, receiverId,
					senderId, trackingId, serviceFormat, serviceEncoding, serviceFlag, serviceUri };
				foreach (TextBuffer text in texts)
				{
					SetText(text, "");
				}
				// Action is the default kind, so a header built without touching the flags still
				// carries an ActionIdentity.
				actionMessage = true;
				signalMessage = false;
				replyMessage = false;
				partnerKnown = false;
				usageCode = 0;
				// A new list is assigned rather than cleared, so a list handed out by
				// GetServiceAttachmentList earlier keeps its entries. The attachments list is not
				// reset here.
				qualityOfService = new ObjectList();
			}
			finally
			{
				base.Reset();
			}
		}

		// building

		protected internal override string BuildContent()
		{
			TextBuffer output = new TextBuffer();
			// Version 1 builds the RNIF 2.0 layout and FormatDefault the RNIF 1.1 layout; any
			// other version builds an empty string.
			if (RnifVersion() == 1)
			{
				BuildRnif20(output);
			}
			else if (RnifVersion() == FormatDefault)
			{
				BuildRnif11(output);
			}
			return output.GetValue();
		}

		private void BuildRnif20(TextBuffer output)
		{
			if (writeXmlDeclaration)
			{
				// The declaration and DOCTYPE are written only while writeXmlDeclaration is true,
				// which is the default.
				output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
				output.Append("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeader_MS_V02_00.dtd\">\r\n");
			}
			WriteStartTagWithBreak(output, "ServiceHeader", 0, true);
			WriteStartTagWithBreak(output, "ProcessControl", 1, true);
			WriteStartTagWithBreak(output, "ActivityControl", 2, true);
			WriteElement(output, "BusinessActivityIdentifier", businessActivity, 3);
			WriteStartTagWithBreak(output, "MessageControl", 3, true);
			WriteNestedElement(output, "fromRole", "GlobalPartnerRoleClassificationCode", fromRole, 4);
			WriteNestedElement(output, "fromService", "GlobalBusinessServiceCode", fromService, 4);
			// inReplyTo is written only for replies. It carries the original action's code,
			// standard, version and tracking id.
			if (replyMessage)
			{
				WriteStartTagWithBreak(output, "inReplyTo", 4, true);
				WriteStartTagWithBreak(output, "ActionControl", 5, true);
				WriteActionIdentity(output, originalActionCode, originalStandardName, originalStandardVersion, 6);
				WriteNestedElement(output, "messageTrackingID", "InstanceIdentifier", originalTrackingId, 6);
				WriteEndTag(output, "ActionControl", 5);
				WriteEndTag(output, "inReplyTo", 4);
			}
			if (attachments.Size() > 0)
			{
				WriteStartTagWithBreak(output, "Manifest", 4, true);
				TextBuffer count = new TextBuffer();
				// Invariant culture keeps the count as plain digits, e.g. 3 attachments gives "3"
				// under any thread culture.
				count.SetValue(attachments.Size().ToString(System.Globalization.CultureInfo.InvariantCulture));
				WriteNestedElement(output, "numberOfAttachments", "CountableAmount", count, 5);
				for (int i = 0; i < attachments.Size(); i++)
				{
					MimeAttachment3 attachment = (MimeAttachment3)attachments.Get(i);
					WriteStartTagWithBreak(output, "Attachment", 5, true);
					WriteNestedElement(output, "description", "FreeFormText", Text(attachment.Description()), 6);
					WriteElementText(output, "GlobalMimeTypeQualifierCode", Escape(attachment.ContentType()), 6);
					// The manifest reference is taken from the attachment's TransferEncoding.
					// ReadAttachments stores UniversalResourceIdentifier back into the same slot,
					// so a parse followed by a build keeps it.
					WriteElementText(output, "UniversalResourceIdentifier", Escape(attachment.TransferEncoding()), 6);
					WriteEndTag(output, "Attachment", 5);
				}
				WriteEndTag(output, "Manifest", 4);
			}
			// Action and signal are independent flags, so both identities can be written. When
			// neither is set, the output is a header that ParseRnif20 rejects with 3007.
			if (actionMessage)
			{
				WriteActionIdentity(output, actionCode, actionStandardName, actionStandardVersion, 4);
			}
			if (signalMessage)
			{
				WriteStartTagWithBreak(output, "SignalIdentity", 4, true);
				WriteElement(output, "GlobalBusinessSignalCode", signalCode, 5);
				WriteElement(output, "VersionIdentifier", signalVersion, 5);
				WriteEndTag(output, "SignalIdentity", 4);
			}
			WriteNestedElement(output, "toRole", "GlobalPartnerRoleClassificationCode", toRole, 4);
			WriteNestedElement(output, "toService", "GlobalBusinessServiceCode", toService, 4);
			WriteEndTag(output, "MessageControl", 3);
			// Writes one QualityOfServiceSpecification per entry. Each entry must be a
			// KeyValueText, or the cast throws InvalidCastException.
			for (int i = 0; i < qualityOfService.Size(); i++)
			{
				KeyValueText entry = (KeyValueText)qualityOfService.Get(i);
				WriteStartTagWithBreak(output, "QualityOfServiceSpecification", 3, true);
				WriteElementText(output, "QualityOfServiceCode", Escape(entry.GetKey()), 4);
				WriteElementText(output, "QualityOfServiceValue", Escape(entry.GetValue()), 4);
				WriteEndTag(output, "QualityOfServiceSpecification", 3);
			}
			// The binding id is left out entirely when empty, unlike the pip fields below, which
			// are written even when empty.
			if (pipBindingId.GetLength() > 0)
			{
				WriteNestedElement(output, "PartnerDefinedPIPPayloadBindingId", "ProprietaryIdentifier", pipBindingId, 3);
			}
			WriteEndTag(output, "ActivityControl", 2);
			// Every value other than 1 is written as "Test", e.g. 2 also gives "Test".
			WriteElementText(output, "GlobalUsageCode", usageCode == 1 ? "Production" : "Test", 2);
			if (partnerKnown)
			{
				WriteKnownPartner(output, 2);
			}
			WriteNestedElement(output, "pipCode", "GlobalProcessIndicatorCode", pipCode, 2);
			WriteNestedElement(output, "pipInstanceId", "InstanceIdentifier", pipInstanceId, 2);
			WriteNestedElement(output, "pipVersion", "VersionIdentifier", pipVersion, 2);
			WriteEndTag(output, "ProcessControl", 1);
			WriteEndTag(output, "ServiceHeader", 0);
		}

		private void BuildRnif11(TextBuffer output)
		{
			if (writeXmlDeclaration)
			{
				output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
				output.Append("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeaderPartMessageGuideline.dtd\">\r\n");
			}
			WriteStartTagWithBreak(output, "ServiceHeader", 0, true);
			WriteStartTagWithBreak(output, "ProcessControl", 1, true);
			WriteStartTagWithBreak(output, "ProcessIdentity", 2, true);
			// The RNIF 1.1 layout has no message standard. The original standard name and version
			// are not written here.
			WriteElement(output, "GlobalProcessIndicatorCode", pipCode, 3);
			WriteElement(output, "InstanceIdentifier", pipInstanceId, 3);
			WriteElement(output, "VersionIdentifier", pipVersion, 3);
			WriteElement(output, "GlobalProcessCode", globalProcessCode, 3);
			WriteEndTag(output, "ProcessIdentity", 2);
			WriteStartTagWithBreak(output, "TransactionControl", 2, true);
			WriteStartTagWithBreak(output, "TransactionIdentity", 3, true);
			WriteElement(output, "GlobalTransactionCode", transactionCode, 4);
			WriteElement(output, "InstanceIdentifier", transactionId, 4);
			WriteEndTag(output, "TransactionIdentity", 3);
			if (actionMessage)
			{
				WriteStartTagWithBreak(output, "ActionControl", 3, true);
				WriteStartTagWithBreak(output, "ActionIdentity", 4, true);
				WriteElement(output, "GlobalBusinessActionCode", actionCode, 5);
				// One trackingId serves as the instance id of both the action and the signal
				// identity. ParseRnif11 reads it back from whichever one is present.
				WriteElement(output, "InstanceIdentifier", trackingId, 5);
				WriteEndTag(output, "ActionIdentity", 4);
				// OriginalActionIdentity sits inside ActionControl, so with replyMessage set but
				// actionMessage cleared, no original action is written.
				if (replyMessage)
				{
					WriteStartTagWithBreak(output, "OriginalActionIdentity", 4, true);
					WriteElement(output, "GlobalBusinessActionCode", originalActionCode, 5);
					WriteElement(output, "InstanceIdentifier", originalTrackingId, 5);
					WriteEndTag(output, "OriginalActionIdentity", 4);
				}
				WriteEndTag(output, "ActionControl", 3);
			}
			if (signalMessage)
			{
				WriteStartTagWithBreak(output, "SignalControl", 3, true);
				WriteStartTagWithBreak(output, "SignalIdentity", 4, true);
				WriteElement(output, "GlobalBusinessSignalCode", signalCode, 5);
				WriteElement(output, "InstanceIdentifier", trackingId, 5);
				WriteElement(output, "VersionIdentifier", signalVersion, 5);
				WriteEndTag(output, "SignalIdentity", 4);
				WriteEndTag(output, "SignalControl", 3);
			}
			WriteStartTagWithBreak(output, "PartnerRoleRoute", 3, true);
			// The sender id goes under fromRole and the receiver id under toRole.
			WriteRole(output, "fromRole", fromRole, fromClassification, senderId, 4);
			WriteRole(output, "toRole", toRole, toClassification, receiverId, 4);
			WriteEndTag(output, "PartnerRoleRoute", 3);
			WriteNestedElement(output, "fromService", "GlobalBusinessServiceCode", fromService, 3);
			WriteNestedElement(output, "toService", "GlobalBusinessServiceCode", toService, 3);
			WriteEndTag(output, "TransactionControl", 2);
			if (partnerKnown)
			{
				WriteKnownPartner(output, 2);
			}
			WriteEndTag(output, "ProcessControl", 1);
			WriteEndTag(output, "ServiceHeader", 0);
		}

		/// <summary>
		/// Used for the current action and for the original action under inReplyTo. The indent
		/// passed in sets the depth of the whole block.
		/// </summary>
		private void WriteActionIdentity(TextBuffer output, TextBuffer code, TextBuffer standardName, TextBuffer standardVersion, int indent)
		{
			WriteStartTagWithBreak(output, "ActionIdentity", indent, true);
			WriteElement(output, "GlobalBusinessActionCode", code, indent + 1);
			WriteStartTagWithBreak(output, "messageStandard", indent + 1, true);
			WriteNestedElement(output, "StandardName", "GlobalAdministeringAuthorityCode", standardName, indent + 2);
			WriteEndTag(output, "messageStandard", indent + 1);
			WriteNestedElement(output, "standardVersion", "VersionIdentifier", standardVersion, indent + 1);
			WriteEndTag(output, "ActionIdentity", indent);
		}

		private void WriteRole(TextBuffer output, string tag, TextBuffer role, TextBuffer classification, TextBuffer identifier, int indent)
		{
			WriteStartTagWithBreak(output, tag, indent, true);
			WriteStartTagWithBreak(output, "PartnerRoleDescription", indent + 1, true);
			WriteElement(output, "GlobalPartnerRoleClassificationCode", role, indent + 2);
			WriteStartTagWithBreak(output, "PartnerDescription", indent + 2, true);
			WriteElement(output, "GlobalPartnerClassificationCode", classification, indent + 3);
			WriteNestedElement(output, "BusinessDescription", "GlobalBusinessIdentifier", identifier, indent + 3);
			WriteEndTag(output, "PartnerDescription", indent + 2);
			WriteEndTag(output, "PartnerRoleDescription", indent + 1);
			WriteEndTag(output, tag, indent);
		}

		private void WriteKnownPartner(TextBuffer output, int indent)
		{
			WriteStartTagWithBreak(output, "KnownInitiatingPartner", indent, true);
			WriteStartTagWithBreak(output, "PartnerIdentification", indent + 1, true);
			// Domain, location and URL are written only when non-empty. GlobalBusinessIdentifier
			// is always written, even when empty.
			if (partnerDomain.GetLength() > 0)
			{
				WriteNestedElement(output, "domain", "FreeFormText", partnerDomain, indent + 2);
			}
			WriteElement(output, "GlobalBusinessIdentifier", partnerId, indent + 2);
			if (partnerLocation.GetLength() > 0)
			{
				WriteNestedElement(output, "locationID", "Value", partnerLocation, indent + 2);
			}
			WriteEndTag(output, "PartnerIdentification", indent + 1);
			if (partnerUrl.GetLength() > 0)
			{
				WriteElement(output, "UniformResourceLocator", partnerUrl, indent + 1);
			}
			WriteEndTag(output, "KnownInitiatingPartner", indent);
		}

		/// <summary>
		/// Escapes the value before wrapping it, for values that come from attachments rather than
		/// from the fields of this class.
		/// </summary>
		private static TextBuffer Text(string value)
		{
			TextBuffer text = new TextBuffer();
			text.SetValue(Escape(value));
			return text;
		}

		private static string Escape(string value)
		{
			// Null becomes "". SecurityElement.Escape turns <, >, &, " and ' into entities, e.g.
			// "a&b" gives "a&amp;b".
			return System.Security.SecurityElement.Escape(value ?? "");
		}

		// parsing

		protected internal override void ParseContent()
		{
			// ReadAttachments runs after either branch and also for any other version, where no
			// header field is read.
			if (RnifVersion() == 1)
			{
				ParseRnif20();
			}
			else if (RnifVersion() == FormatDefault)
			{
				ParseRnif11();
			}
			ReadAttachments();
		}

		private void ParseRnif20()
		{
			const string activity = "/ServiceHeader/ProcessControl/ActivityControl";
			const string control = activity + "/MessageControl";
			ReadField(businessActivity, activity + "/BusinessActivityIdentifier", false);
			// The last argument of ReadField is true for fields read unconditionally. For code
			// fields it follows whether the enclosing element exists.
			ReadField(fromRole, control + "/fromRole/GlobalPartnerRoleClassificationCode", true);
			ReadField(fromService, control + "/fromService/GlobalBusinessServiceCode", false);
			ReadField(toRole, control + "/toRole/GlobalPartnerRoleClassificationCode", true);
			ReadField(toService, control + "/toService/GlobalBusinessServiceCode", false);
			// The original action is read whether or not inReplyTo exists. ReadActionIdentity
			// passes Exists(path) as the flag for the code.
			replyMessage = Exists(control + "/inReplyTo");
			ReadActionIdentity(control + "/inReplyTo/ActionControl/ActionIdentity", originalActionCode, originalStandardName, originalStandardVersion);
			ReadField(originalTrackingId, control + "/inReplyTo/ActionControl/messageTrackingID/InstanceIdentifier", false);
			actionMessage = Exists(control + "/ActionIdentity");
			ReadActionIdentity(control + "/ActionIdentity", actionCode, actionStandardName, actionStandardVersion);
			signalMessage = Exists(control + "/SignalIdentity");
			ReadField(signalCode, control + "/SignalIdentity/GlobalBusinessSignalCode", signalMessage);
			ReadField(signalVersion, control + "/SignalIdentity/VersionIdentifier", false);
			// The check comes after both identities are read. A header with both an ActionIdentity
			// and a SignalIdentity is accepted.
			if (!actionMessage && !signalMessage)
			{
				throw new EngineException(3007, "Service header has neither an ActionIdentity nor a SignalIdentity.");
			}
			// Each parse builds a new list, replacing any list set through
			// SetServiceAttachmentList.
			qualityOfService = new ObjectList();
			// Positions are 1-based and the loop stops at the first missing index. With
			// specifications 1, 2 and 4 present, only 1 and 2 are read.
			for (int i = 1; Exists(activity + "/QualityOfServiceSpecification[" + i + "]"); i++)
			{
				string path = activity + "/QualityOfServiceSpecification[" + i + "]";
				TextBuffer code = new TextBuffer();
				TextBuffer value = new TextBuffer();
				ReadField(code, path + "/QualityOfServiceCode", false);
				ReadField(value, path + "/QualityOfServiceValue", false);
				qualityOfService.Add(new KeyValueText(code.GetValue(), value.GetValue()));
			}
			ReadField(pipBindingId, activity + "/PartnerDefinedPIPPayloadBindingId/ProprietaryIdentifier", false);
			TextBuffer usage = new TextBuffer();
			ReadField(usage, "/ServiceHeader/ProcessControl/GlobalUsageCode", true);
			// Throws 3008 for any value other than test or production in any letter case.
			usageCode = ParseUsageCode(usage);
			ReadKnownPartner("/ServiceHeader/ProcessControl/KnownInitiatingPartner");
			ReadField(pipCode, "/ServiceHeader/ProcessControl/pipCode/GlobalProcessIndicatorCode", true);
			ReadField(pipInstanceId, "/ServiceHeader/ProcessControl/pipInstanceId/InstanceIdentifier", true);
			ReadField(pipVersion, "/ServiceHeader/ProcessControl/pipVersion/VersionIdentifier", true);
		}

		private void ParseRnif11()
		{
			const string process = "/ServiceHeader/ProcessControl";
			const string transaction = process + "/TransactionControl";
			ReadField(pipCode, process + "/ProcessIdentity/GlobalProcessIndicatorCode", true);
			ReadField(pipInstanceId, process + "/ProcessIdentity/InstanceIdentifier", true);
			ReadField(pipVersion, process + "/ProcessIdentity/VersionIdentifier", true);
			ReadField(globalProcessCode, process + "/ProcessIdentity/GlobalProcessCode", false);
			ReadField(transactionCode, transaction + "/TransactionIdentity/GlobalTransactionCode", true);
			ReadField(transactionId, transaction + "/TransactionIdentity/InstanceIdentifier", true);
			actionMessage = Exists(transaction + "/ActionControl");
			ReadField(actionCode, transaction + "/ActionControl/ActionIdentity/GlobalBusinessActionCode", actionMessage);
			replyMessage = Exists(transaction + "/ActionControl/OriginalActionIdentity");
			ReadField(originalActionCode, transaction + "/ActionControl/OriginalActionIdentity/GlobalBusinessActionCode", false);
			ReadField(originalTrackingId, transaction + "/ActionControl/OriginalActionIdentity/InstanceIdentifier", false);
			signalMessage = Exists(transaction + "/SignalControl");
			ReadField(signalCode, transaction + "/SignalControl/SignalIdentity/GlobalBusinessSignalCode", signalMessage);
			ReadField(signalVersion, transaction + "/SignalControl/SignalIdentity/VersionIdentifier", false);
			// The tracking id comes from ActionIdentity when ActionControl exists, otherwise from
			// SignalIdentity. When both exist, the signal's instance id is not read.
			ReadField(trackingId, transaction + (actionMessage ? "/ActionControl/ActionIdentity" : "/SignalControl/SignalIdentity") + "/InstanceIdentifier", false);
			ReadRole(transaction + "/PartnerRoleRoute/fromRole", fromRole, fromClassification, senderId);
			ReadRole(transaction + "/PartnerRoleRoute/toRole", toRole, toClassification, receiverId);
			ReadField(fromService, transaction + "/fromService/GlobalBusinessServiceCode", false);
			ReadField(toService, transaction + "/toService/GlobalBusinessServiceCode", false);
			ReadKnownPartner(process + "/KnownInitiatingPartner");
		}

		private void ReadActionIdentity(string path, TextBuffer code, TextBuffer standardName, TextBuffer standardVersion)
		{
			bool present = Exists(path);
			// The code is passed whether the identity exists, so an absent inReplyTo identity is
			// not held against the header.
			ReadField(code, path + "/GlobalBusinessActionCode", present);
			ReadField(standardName, path + "/messageStandard/StandardName/GlobalAdministeringAuthorityCode", false);
			ReadField(standardVersion, path + "/standardVersion/VersionIdentifier", false);
		}

		private void ReadRole(string path, TextBuffer role, TextBuffer classification, TextBuffer identifier)
		{
			ReadField(role, path + "/PartnerRoleDescription/GlobalPartnerRoleClassificationCode", true);
			ReadField(classification, path + "/PartnerRoleDescription/PartnerDescription/GlobalPartnerClassificationCode", false);
			ReadField(identifier, path + "/PartnerRoleDescription/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier", false);
		}

		private void ReadKnownPartner(string path)
		{
			// partnerKnown follows the presence of KnownInitiatingPartner. The partner id is
			// passed that flag, while domain, location and URL always get false.
			partnerKnown = Exists(path);
			ReadField(partnerDomain, path + "/PartnerIdentification/domain/FreeFormText", false);
			ReadField(partnerId, path + "/PartnerIdentification/GlobalBusinessIdentifier", partnerKnown);
			ReadField(partnerLocation, path + "/PartnerIdentification/locationID/Value", false);
			ReadField(partnerUrl, path + "/UniformResourceLocator", false);
		}

		private static int ParseUsageCode(TextBuffer usage)
		{
			// Matching ignores case, so "TEST" and "Test" both give 0. Any other text, including
			// empty, throws 3008.
			if (usage.MatchesIgnoreCase("test"))
			{
				return 0;
			}
			if (usage.MatchesIgnoreCase("production"))
			{
				return 1;
			}
			throw new EngineException(3008, "Unknown value for GlobalUsageCode.");
		}

		/// <summary>
		/// The parts of the message from the attachment start on are the attachments: each takes its
		/// description from the manifest entry of the same position (RNIF 2.0) and the output
		/// folder as its directory.
		/// </summary>
		private void ReadAttachments()
		{
			// The list is replaced on every parse. With no source set, it ends empty even if
			// SetServiceAttachments filled it before.
			attachments = new ObjectList();
			if (attachmentSource == null)
			{
				return;
			}
			const string manifest = "/ServiceHeader/ProcessControl/ActivityControl/MessageControl/Manifest";
			// Parts before attachmentStart are skipped, and the part count is read again on every
			// pass.
			for (int i = attachmentStart; i < attachmentSource.GetParts().Size(); i++)
			{
				ContentTypeParser part = attachmentSource.GetPart(i);
				MimeAttachment3 attachment = part as MimeAttachment3;
				// Parts that are not already MimeAttachment3 are wrapped with their body and
				// Content-Type header.
				if (attachment == null)
				{
					attachment = new MimeAttachment3(part.GetBody());
					attachment.ContentType(part.GetContentTypeHeader());
				}
				// The first attachment part maps to manifest entry 1, e.g. with start 2 the part
				// at index 3 reads Attachment[2].
				int entry = i - attachmentStart + 1;
				// Only the RNIF 2.0 layout has a manifest. Otherwise description and reference
				// keep whatever the part already holds.
				if (RnifVersion() == 1 && Exists(manifest + "/Attachment[" + entry + "]"))
				{
					TextBuffer description = new TextBuffer();
					ReadField(description, manifest + "/Attachment[" + entry + "]/description/FreeFormText", false);
					attachment.Description(description.GetValue());
					TextBuffer reference = new TextBuffer();
					ReadField(reference, manifest + "/Attachment[" + entry + "]/UniversalResourceIdentifier", false);
					attachment.TransferEncoding(reference.GetValue());
				}
				// Every attachment gets the folder, which is "" when null was passed to
				// SetAttachmentSource.
				attachment.Directory(attachmentFolder);
				attachments.Add(attachment);
			}
		}

		/// <summary>The message whose parts from start on are the attachments the next parse reads.</summary>
		public void SetAttachmentSource(RequestContextBase message, int start, string folder)
		{
			// Only stored here. It takes effect at the next ParseContent and stays in place for
			// every later parse.
			attachmentSource = message;
			attachmentStart = start;
			attachmentFolder = folder ?? "";
		}

		public ObjectList GetAttachments()
		{
			return attachments;
		}

		public void SetServiceAttachments(ObjectList value)
		{
			// Null becomes an empty list. The document is marked dirty, as the other non-text
			// setters do.
			attachments = value ?? new ObjectList();
			dirty = true;
		}

		public void SetWriteXmlDeclaration(bool value)
		{
			writeXmlDeclaration = value;
			dirty = true;
		}

		// the fields, under the names RnifMessage uses

		public string GetServiceLocation() { return businessActivity.GetValue(); }
		/// <summary>
		/// Accessor names do not describe their fields; the field each one uses is the only rule,
		/// e.g. GetServiceLocation returns the business activity.
		/// </summary>
		public void SetServiceLocation(string value) { SetText(businessActivity, value); }
		public string GetServiceDetail() { return actionCode.GetValue(); }
		public void SetServiceDetail(string value) { SetText(actionCode, value); }
		/// <summary>
		/// The four bool accessors map to the kind flags: Acknowledged is actionMessage, Retry is
		/// signalMessage, Secure is replyMessage and Stored is partnerKnown.
		/// </summary>
		public bool IsServiceAcknowledged() { return actionMessage; }
		public void SetServiceAcknowledged(bool value) { actionMessage = value; dirty = true; }
		public string GetServiceReason() { return actionStandardName.GetValue(); }
		public void SetServiceReason(string value) { SetText(actionStandardName, value); }
		public string GetServiceCode() { return actionStandardVersion.GetValue(); }
		public void SetServiceCode(string value) { SetText(actionStandardVersion, value); }
		public string GetServiceChannel() { return signalCode.GetValue(); }
		public void SetServiceChannel(string value) { SetText(signalCode, value); }
		public bool IsServiceRetry() { return signalMessage; }
		public void SetServiceRetry(bool value) { signalMessage = value; dirty = true; }
		public string GetServiceRoute() { return signalVersion.GetValue(); }
		public void SetServiceRoute(string value) { SetText(signalVersion, value); }
		public string GetServiceHost() { return fromRole.GetValue(); }
		public void SetServiceHost(string value) { SetText(fromRole, value); }
		public string GetServiceMode() { return fromService.GetValue(); }
		public void SetServiceMode(string value) { SetText(fromService, value); }
		public string GetServiceRegion() { return toRole.GetValue(); }
		public void SetServiceRegion(string value) { SetText(toRole, value); }
		public string GetServiceZone() { return toService.GetValue(); }
		public void SetServiceZone(string value) { SetText(toService, value); }
		public bool IsServiceSecure() { return replyMessage; }
		public void SetServiceSecure(bool value) { replyMessage = value; dirty = true; }
		public string GetServiceAuth() { return originalActionCode.GetValue(); }
		public void SetServiceAuth(string value) { SetText(originalActionCode, value); }
		public string GetServiceCredential() { return originalStandardName.GetValue(); }
		public void SetServiceCredential(string value) { SetText(originalStandardName, value); }
		public string GetServiceKeyword() { return originalStandardVersion.GetValue(); }
		public void SetServiceKeyword(string value) { SetText(originalStandardVersion, value); }
		public string GetServiceLanguage() { return originalTrackingId.GetValue(); }
		public void SetServiceLanguage(string value) { SetText(originalTrackingId, value); }
		public string GetServiceEndpoint() { return partnerId.GetValue(); }
		public void SetServiceEndpoint(string value) { SetText(partnerId, value); }
		public bool IsServiceStored() { return partnerKnown; }
		public void SetServiceStored(bool value) { partnerKnown = value; dirty = true; }
		public string GetServicePort() { return partnerLocation.GetValue(); }
		public void SetServicePort(string value) { SetText(partnerLocation, value); }
		public string GetServiceProtocol() { return partnerUrl.GetValue(); }
		public void SetServiceProtocol(string value) { SetText(partnerUrl, value); }
		/// <summary>
		/// The partner domain has a setter only. It is written by WriteKnownPartner when non-empty
		/// and filled by ReadKnownPartner.
		/// </summary>
		public void SetRoutingSender(string value) { SetText(partnerDomain, value); }
		public string GetServiceToken() { return pipBindingId.GetValue(); }
		public void SetServiceToken(string value) { SetText(pipBindingId, value); }
		public string GetServiceSignature() { return pipCode.GetValue(); }
		public void SetServiceSignature(string value) { SetText(pipCode, value); }
		public string GetServiceNonce() { return pipInstanceId.GetValue(); }
		public void SetServiceNonce(string value) { SetText(pipInstanceId, value); }
		public string GetServiceDigest() { return pipVersion.GetValue(); }
		public void SetServiceDigest(string value) { SetText(pipVersion, value); }
		/// <summary>
		/// This returns the usage code (0 Test, 1 Production), not the RNIF version.
		/// </summary>
		public int GetDocumentVersion() { return usageCode; }
		public void SetDocumentVersion(int value) { usageCode = value; dirty = true; }
		/// <summary>
		/// This list holds the quality-of-service entries as KeyValueText. The MIME attachments are
		/// under GetAttachments and SetServiceAttachments.
		/// </summary>
		public ObjectList GetServiceAttachmentList() { return qualityOfService; }
		public void SetServiceAttachmentList(ObjectList value) { qualityOfService = value ?? new ObjectList(); dirty = true; }

		// RNIF 1.1 fields
		public string GetServiceSalt() { return globalProcessCode.GetValue(); }
		public void SetServiceSalt(string value) { SetText(globalProcessCode, value); }
		public string GetServiceTrace() { return fromClassification.GetValue(); }
		public void SetServiceTrace(string value) { SetText(fromClassification, value); }
		/// <summary>
		/// GetServiceMessageId and GetServiceSender both return toClassification.
		/// </summary>
		public string GetServiceMessageId() { return toClassification.GetValue(); }
		public string GetServiceSender() { return toClassification.GetValue(); }
		public void SetServiceSender(string value) { SetText(toClassification, value); }
		/// <summary>
		/// GetServiceTimestamp and GetServiceReceiver both return transactionCode, and the next two
		/// both return transactionId.
		/// </summary>
		public string GetServiceTimestamp() { return transactionCode.GetValue(); }
		public string GetServiceReceiver() { return transactionCode.GetValue(); }
		public void SetServiceReceiver(string value) { SetText(transactionCode, value); }
		public string GetServiceVersion() { return transactionId.GetValue(); }
		public string GetServiceRequest() { return transactionId.GetValue(); }
		public void SetServiceRequest(string value) { SetText(transactionId, value); }
		/// <summary>
		/// GetActionCode returns the receiver id. The action code itself is read through
		/// GetServiceDetail.
		/// </summary>
		public string GetActionCode() { return receiverId.GetValue(); }
		public void SetRoutingId(string value) { SetText(receiverId, value); }
		public string GetSenderLocation() { return senderId.GetValue(); }
		public void SetSenderLocation(string value) { SetText(senderId, value); }
		public string GetRecipientLocation() { return trackingId.GetValue(); }
		public void SetRecipientLocation(string value) { SetText(trackingId, value); }
		public string GetServiceFlag() { return serviceFlag.GetValue(); }
		public void SetServiceFlag(string value) { SetText(serviceFlag, value); }
		public string GetServiceUri() { return serviceUri.GetValue(); }
		public void SetServiceUri(string value) { SetText(serviceUri, value); }
		public void SetServiceFormat(string value) { SetText(serviceFormat, value); }
		public void SetServiceEncoding(string value) { SetText(serviceEncoding, value); }
	}
}
