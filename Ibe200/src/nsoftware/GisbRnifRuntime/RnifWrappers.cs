using System.Collections;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>Encryption of an RNIF 2.0 message (RnifMessage's encryption types).</summary>
	public enum RnifreceiverEncryptionTypes
	{
		etNoEncryption = 0,
		etEncryptPayload = 1,
		etEncryptPayloadContainer = 2
	}

	/// <summary>GlobalUsageCode of the message.</summary>
	public enum RnifreceiverGlobalUsageCodes
	{
		gucTest = 0,
		gucProduction = 1
	}

	/// <summary>x-RN-Response-Type of an RNIF 2.0 request.</summary>
	public enum RnifreceiverResponseTypes
	{
		rtSync = 0,
		rtAsync = 1
	}

	/// <summary>RNIF version of the message: v0 RNIF 1.1, v1 RNIF 2.0 (the engine's numbering).</summary>
	public enum RnifreceiverRNIFVersions
	{
		v0 = 0,
		v1 = 1
	}

	/// <summary>An attachment of a RosettaNet message (listed in the service header's manifest).</summary>
	public class RNIFAttachment
	{
		private readonly MimeAttachment3 attachment;

		public RNIFAttachment() : this(new MimeAttachment3())
		{
		}

		internal RNIFAttachment(MimeAttachment3 attachment)
		{
			this.attachment = attachment;
		}

		internal MimeAttachment3 Unwrap()
		{
			return attachment;
		}

		/// <summary>The Content-ID the manifest refers to.</summary>
		public string ContentId
		{
			get { return attachment.TransferEncoding(); }
			set { attachment.TransferEncoding(value); }
		}

		public string ContentType
		{
			get { return attachment.ContentType(); }
			set { attachment.ContentType(value); }
		}

		public string Description
		{
			get { return attachment.Description(); }
			set { attachment.Description(value); }
		}

		/// <summary>The file that holds the attachment.</summary>
		public string FileName
		{
			get { return attachment.GetBaseFilePath(); }
			set { attachment.SetFileName(value); }
		}

		public byte[] Data
		{
			get { return attachment.GetBytes(); }
			set { attachment.SetData(value); }
		}
	}

	public sealed class RNIFAttachmentList : WrappedList<RNIFAttachment>
	{
		internal RNIFAttachmentList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override RNIFAttachment Wrap(object item) { return new RNIFAttachment((MimeAttachment3)item); }
		internal override object Unwrap(RNIFAttachment item) { return item.Unwrap(); }
	}

	/// <summary>A quality-of-service entry of the service header: its code and value.</summary>
	public class QOSSpecification
	{
		private readonly KeyValueText entry;

		public QOSSpecification(string code, string value) : this(new KeyValueText(code, value))
		{
		}

		internal QOSSpecification(KeyValueText entry)
		{
			this.entry = entry;
		}

		internal KeyValueText Unwrap()
		{
			return entry;
		}

		public string Code
		{
			get { return entry.GetKey(); }
			set { entry.SetKey(value); }
		}

		public string Value
		{
			get { return entry.GetValue(); }
			set { entry.SetValue(value); }
		}
	}

	public sealed class QOSSpecificationList : WrappedList<QOSSpecification>
	{
		internal QOSSpecificationList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override QOSSpecification Wrap(object item) { return new QOSSpecification((KeyValueText)item); }
		internal override object Unwrap(QOSSpecification item) { return item.Unwrap(); }
	}
}
