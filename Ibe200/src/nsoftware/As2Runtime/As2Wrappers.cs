using System;
using System.Collections;
using System.Collections.Generic;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>
	/// A certificate: the public face of the engine's CertificateHandle (a store, a file or blob,
	/// or an encoded certificate, selected by subject).
	/// </summary>
	public class Certificate
	{
		private readonly CertificateHandle handle;

		public Certificate()
		{
			handle = new CertificateHandle();
		}

		/// <summary>An encoded (DER or PEM) certificate without its private key.</summary>
		public Certificate(byte[] encoded)
		{
			handle = new CertificateHandle(encoded);
		}

		/// <summary>The certificate in store (a file name or blob for the file and blob store types) matching subject ("*" takes the first).</summary>
		public Certificate(CertStoreTypes storeType, string store, string storePassword, string subject)
		{
			handle = new CertificateHandle((int)storeType, store, storePassword, subject);
		}

		internal Certificate(CertificateHandle handle)
		{
			this.handle = handle;
		}

		public string Subject { get { return handle.GetSubject(); } }
		public string Issuer { get { return handle.GetIssuer(); } }
		public string SerialNumber { get { return handle.GetSerialNumber(); } }
		public byte[] Encoded { get { return handle.GetEncoded(); } }

		internal CertificateHandle Unwrap()
		{
			return handle;
		}
	}

	/// <summary>The EDI payload of a message (the engine's MimePart2): data or a file, its content type and name.</summary>
	public class EDIData
	{
		private readonly MimePart2 part;

		public EDIData()
		{
			part = new MimePart2();
		}

		public EDIData(byte[] data, string ediType)
		{
			part = new MimePart2(data, ediType);
		}

		internal EDIData(MimePart2 part)
		{
			this.part = part;
		}

		/// <summary>The payload bytes.</summary>
		public byte[] Data { get { return part.GetData(); } set { part.SetData(value); } }

		/// <summary>Content type of the payload, e.g. application/edi-x12.</summary>
		public string EDIType { get { return part.GetContentType(); } set { part.SetContentType(value); } }

		/// <summary>File the payload is read from (when sending) or was written to (when receiving).</summary>
		public string Filename { get { return part.GetContentId(); } set { part.SetContentIdFromText(value); } }

		/// <summary>Name given to the payload in the message (the file's name unless set).</summary>
		public string Name { get { return part.GetFileName(); } set { part.SetFileName(value); } }

		internal MimePart2 Unwrap()
		{
			return part;
		}
	}

	/// <summary>A message disposition notification (the engine's MdnMessage).</summary>
	public class MDNReceipt
	{
		private readonly MdnMessage message;

		public MDNReceipt()
		{
			message = new MdnMessage();
		}

		public MDNReceipt(string headers, byte[] content)
		{
			message = new MdnMessage(headers, content);
		}

		internal MDNReceipt(MdnMessage message)
		{
			this.message = message;
		}

		/// <summary>Headers of the receipt.</summary>
		public string Headers { get { return message.GetContentType(); } }

		/// <summary>The whole receipt body as text.</summary>
		public string Content { get { return Core.TextConverter.BytesToString(message.GetData(), "ISO-8859-1"); } }

		public byte[] ContentB { get { return message.GetData(); } }

		/// <summary>The human-readable part.</summary>
		public string Message { get { return message.GetTextBody(); } }

		/// <summary>The machine-readable disposition part.</summary>
		public string MDN { get { return message.GetDispositionMessage(); } }

		/// <summary>The MIC the partner computed over the received content.</summary>
		public string MIC { get { return message.GetReceivedContentMic(); } }

		internal MdnMessage Unwrap()
		{
			return message;
		}
	}

	/// <summary>Firewall (SOCKS or tunnel) settings used to connect.</summary>
	public class Firewall
	{
		private readonly FirewallHandle handle;

		public Firewall()
		{
			handle = new FirewallHandle();
		}

		internal Firewall(FirewallHandle handle)
		{
			this.handle = handle;
		}

		internal FirewallHandle Unwrap()
		{
			return handle;
		}
	}

	/// <summary>HTTP proxy settings.</summary>
	public class Proxy
	{
		private readonly ProxyHandle handle;

		public Proxy()
		{
			handle = new ProxyHandle();
		}

		internal Proxy(ProxyHandle handle)
		{
			this.handle = handle;
		}

		internal ProxyHandle Unwrap()
		{
			return handle;
		}
	}

	/// <summary>
	/// A typed view over an engine list: items are stored in their engine form and wrapped on every
	/// read. The list is held, not copied; mutators refuse when it is read-only.
	/// </summary>
	public abstract class WrappedList<T> : IList<T>
	{
		private readonly IList list;
		private readonly bool readOnly;

		internal WrappedList(IList list, bool readOnly)
		{
			this.list = list;
			this.readOnly = readOnly;
		}

		internal abstract T Wrap(object item);
		internal abstract object Unwrap(T item);

		private void CheckWritable()
		{
			if (readOnly) { throw new NotSupportedException("Operation prohibited: list is read-only."); }
		}

		public T this[int index]
		{
			get { return Wrap(list[index]); }
			set { CheckWritable(); list[index] = Unwrap(value); }
		}

		public int Count { get { return list.Count; } }
		public bool IsReadOnly { get { return readOnly; } }
		public void Add(T item) { CheckWritable(); list.Add(Unwrap(item)); }
		public void Clear() { CheckWritable(); list.Clear(); }
		public bool Contains(T item) { return list.Contains(Unwrap(item)); }
		public int IndexOf(T item) { return list.IndexOf(Unwrap(item)); }
		public void Insert(int index, T item) { CheckWritable(); list.Insert(index, Unwrap(item)); }
		public void RemoveAt(int index) { CheckWritable(); list.RemoveAt(index); }

		public bool Remove(T item)
		{
			CheckWritable();
			bool found = list.Contains(Unwrap(item));
			list.Remove(Unwrap(item));
			return found;
		}

		public void CopyTo(T[] array, int index)
		{
			for (int i = 0; i < list.Count && index < array.Length; i++)
			{
				array[index++] = Wrap(list[i]);
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < list.Count; i++)
			{
				yield return Wrap(list[i]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public sealed class CertificateList : WrappedList<Certificate>
	{
		internal CertificateList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override Certificate Wrap(object item) { return new Certificate((CertificateHandle)item); }
		internal override object Unwrap(Certificate item) { return item.Unwrap(); }
	}

	public sealed class EDIAttachmentList : WrappedList<EDIData>
	{
		internal EDIAttachmentList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override EDIData Wrap(object item) { return new EDIData((MimePart2)item); }
		internal override object Unwrap(EDIData item) { return item.Unwrap(); }
	}

	/// <summary>Header name and value.</summary>
	public class Header
	{
		private readonly KeyValueText header;

		public Header(string field, string value)
		{
			header = new KeyValueText(field, value);
		}

		internal Header(KeyValueText header)
		{
			this.header = header;
		}

		public string Field { get { return header.GetKey(); } }
		public string Value { get { return header.GetValue(); } }

		internal KeyValueText Unwrap()
		{
			return header;
		}
	}

	public sealed class HeaderList : WrappedList<Header>
	{
		internal HeaderList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override Header Wrap(object item) { return new Header((KeyValueText)item); }
		internal override object Unwrap(Header item) { return item.Unwrap(); }
	}

	/// <summary>One certificate of a certificate exchange (CEM) request or response.</summary>
	public class CEMDetail
	{
		private readonly TradingPartnerCertificate detail;

		internal CEMDetail(TradingPartnerCertificate detail)
		{
			this.detail = detail;
		}

		internal TradingPartnerCertificate Unwrap()
		{
			return detail;
		}
	}

	public sealed class CEMDetailList : WrappedList<CEMDetail>
	{
		internal CEMDetailList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override CEMDetail Wrap(object item) { return new CEMDetail((TradingPartnerCertificate)item); }
		internal override object Unwrap(CEMDetail item) { return item.Unwrap(); }
	}

	/// <summary>A cookie the server set.</summary>
	public class HTTPCookie
	{
		private readonly KeyValueText cookie;

		internal HTTPCookie(KeyValueText cookie)
		{
			this.cookie = cookie;
		}

		public string Name { get { return cookie.GetKey(); } }
		public string Value { get { return cookie.GetValue(); } }

		internal KeyValueText Unwrap()
		{
			return cookie;
		}
	}

	public sealed class HTTPCookieList : WrappedList<HTTPCookie>
	{
		internal HTTPCookieList(IList list, bool readOnly) : base(list, readOnly) { }
		internal override HTTPCookie Wrap(object item) { return new HTTPCookie((KeyValueText)item); }
		internal override object Unwrap(HTTPCookie item) { return item.Unwrap(); }
	}
}
