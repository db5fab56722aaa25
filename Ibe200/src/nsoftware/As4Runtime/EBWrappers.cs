using System;
using System.Collections;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>A party of an ebMS message (AS4From, AS4To): its id, the id's type and its role.</summary>
	public class EBPartyInfo
	{
		private readonly PartyInfo party;

		public EBPartyInfo()
		{
			party = new PartyInfo();
		}

		public EBPartyInfo(string id, string role)
		{
			party = new PartyInfo(id, role);
		}

		internal EBPartyInfo(PartyInfo party)
		{
			this.party = party;
		}

		public string Id { get { return party.GetPrimaryPartyId(); } set { party.SetPrimaryPartyId(value); } }
		public string IdType { get { return party.GetPrimaryPartyType(); } set { party.SetPrimaryPartyType(value); } }
		public string Role { get { return party.GetRole(); } set { party.SetRole(value); } }

		internal PartyInfo Unwrap()
		{
			return party;
		}
	}

	/// <summary>A payload of an ebMS UserMessage: data or a file, its content type, name and content id.</summary>
	public class EBData
	{
		private readonly MimeAttachment2 part;

		public EBData()
		{
			part = new MimeAttachment2();
		}

		public EBData(byte[] data, string contentType)
		{
			part = new MimeAttachment2(data, contentType);
		}

		internal EBData(MimeAttachment2 part)
		{
			this.part = part;
		}

		/// <summary>The payload bytes (sent, or received when no TempDataDir is set).</summary>
		public byte[] Data { get { return part.GetBytes(); } set { part.SetBytes(value); } }

		/// <summary>A file to send the payload from, or the file a received payload was written to.</summary>
		public string Filename { get { return part.GetContentTypeHeader(); } set { part.SetContentTypeHeader(value); } }

		/// <summary>MIME type of the payload (the MimeType part property).</summary>
		public string ContentType { get { return part.GetMediaType(); } set { part.SetMediaType(value); } }

		/// <summary>Name of the payload in the message.</summary>
		public string Name { get { return part.GetFileName(); } set { part.SetFileName(value); } }

		/// <summary>The part's href: "cid:..." for a MIME attachment, empty or "#..." for the SOAP body.</summary>
		public string ContentId { get { return part.GetContentId(); } set { part.SetContentId(value); } }

		internal MimeAttachment2 Unwrap()
		{
			return part;
		}
	}

	/// <summary>An ebMS error of a received error signal (or one to send).</summary>
	public class EBError
	{
		private readonly ErrorInfo error;

		internal EBError(ErrorInfo error)
		{
			this.error = error;
		}

		public string ErrorCode { get { return error.GetErrorCode(); } }
		public string Category { get { return error.GetCategory(); } }
		public string Description { get { return error.GetDescription10(); } }
		public string ShortDescription { get { return error.GetShortDescription(); } }
		public string Origin { get { return error.GetOrigin(); } }
		public string RefToMessageId { get { return error.GetDetail(); } }
		/// <summary>0 warning, 1 failure.</summary>
		public int Severity { get { return error.GetSeverity(); } }

		internal ErrorInfo Unwrap()
		{
			return error;
		}
	}

	/// <summary>A message property (name and value).</summary>
	public class EBProperty
	{
		private readonly NamedProperty property;

		public EBProperty(string name, string value)
		{
			property = new NamedProperty(name, value);
		}

		internal EBProperty(NamedProperty property)
		{
			this.property = property;
		}

		public string Name { get { return property.GetName(); } set { property.SetName(value); } }
		public string Value { get { return property.GetValue(); } set { property.SetValue(value); } }

		internal NamedProperty Unwrap()
		{
			return property;
		}
	}

	/// <summary>A receipt: the id of the message it acknowledges and its XML.</summary>
	public class EBReceipt
	{
		private readonly IdentifierPair receipt;

		public EBReceipt()
		{
			receipt = new IdentifierPair();
		}

		internal EBReceipt(IdentifierPair receipt)
		{
			this.receipt = receipt;
		}

		public string RefToMessageId { get { return receipt.GetQualifier(); } set { receipt.SetQualifier(value); } }
		public string Content { get { return receipt.GetCode(); } set { receipt.SetCode(value); } }

		internal IdentifierPair Unwrap()
		{
			return receipt;
		}
	}

	public sealed class EBDataList : WrappedList<EBData>
	{
		internal EBDataList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override EBData Wrap(object item) { return new EBData((MimeAttachment2)item); }
		internal override object Unwrap(EBData item) { return item.Unwrap(); }
	}

	public sealed class EBErrorList : WrappedList<EBError>
	{
		internal EBErrorList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override EBError Wrap(object item) { return new EBError((ErrorInfo)item); }
		internal override object Unwrap(EBError item) { return item.Unwrap(); }
	}

	public sealed class EBPropertyList : WrappedList<EBProperty>
	{
		internal EBPropertyList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override EBProperty Wrap(object item) { return new EBProperty((NamedProperty)item); }
		internal override object Unwrap(EBProperty item) { return item.Unwrap(); }
	}
}

namespace nsoftware.SynoVel
{
	/// <summary>Base of the exceptions of the SynoVel components.</summary>
	public class SynoVelException : nsoftware.IPWorksEDI.IPWorksEDIException
	{
		public SynoVelException() { }
		public SynoVelException(string msg) : base(msg) { }
		public SynoVelException(string msg, Exception e) : base(msg, e) { }
		internal SynoVelException(EngineException e) : base(e) { }
	}

	/// <summary>Thrown by As4client for an error of its engine.</summary>
	public class SynoVelAs4clientException : SynoVelException
	{
		public SynoVelAs4clientException() { }
		public SynoVelAs4clientException(string msg) : base(msg) { }
		public SynoVelAs4clientException(string msg, Exception e) : base(msg, e) { }
		internal SynoVelAs4clientException(EngineException e) : base(e) { }
	}
}
