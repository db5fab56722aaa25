/*
 * Holds the argument classes for an AS2 receiver's events. Each class keeps internal fields, which
 * only code in the same assembly can set, behind public getters, so handlers mostly read values.
 * Two properties, Duplicate and Accept, also have public setters, so a handler can change them on
 * the instance it gets. Where a value is stored as bytes, a companion string property decodes
 * those bytes on each read, using the instance's Charset.
 */
using System;

namespace nsoftware.IPWorksEDI
{
	public class As2receiverCEMRequestEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _RequestId;
		public string RequestId { get { return _RequestId; } }

		internal string _As2From;
		public string As2From { get { return _As2From; } }

	    public As2receiverCEMRequestEventArgs() { }
	}
	public class As2receiverCEMResponseEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _RequestId;
		public string RequestId { get { return _RequestId; } }

		internal string _As2From;
		public string As2From { get { return _As2From; } }

	    public As2receiverCEMResponseEventArgs() { }
	}
	public class As2receiverEDIDataInfoEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _Name;
		public string Name { get { return _Name; } }

		internal string _DataType;
		public string DataType { get { return _DataType; } }

		internal bool _Duplicate;
		/// <summary>
		/// Unlike the other members of this class, Duplicate has a public setter, so an event
		/// handler can overwrite the value it was given.
		/// </summary>
		public bool Duplicate { get { return _Duplicate; } set { _Duplicate = value; } }

	    public As2receiverEDIDataInfoEventArgs() { }
	}
	public class As2receiverErrorEventArgs : System.EventArgs
	{
		internal string Charset;

		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	    public As2receiverErrorEventArgs() { }
	}
	public class As2receiverLogEventArgs : System.EventArgs
	{
		/// <summary>
		/// Names the encoding that the LogMessage getter passes to Core.TextConverter.GetString
		/// when it turns the raw bytes into text.
		/// </summary>
		internal string Charset;

		internal string _LogType;
		public string LogType { get { return _LogType; } }

		internal byte[] _LogMessageB;
		public byte[] LogMessageB { get { return _LogMessageB; } }
		/// <summary>
		/// Decodes afresh on every read and stores nothing, so a handler that needs the exact bytes
		/// should use LogMessageB instead.
		/// </summary>
		public string LogMessage { get { return Core.TextConverter.GetString(LogMessageB, Charset); } }

	    public As2receiverLogEventArgs() { }
	}
	public class As2receiverRecipientInfoEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _Issuer;
		public string Issuer { get { return _Issuer; } }

		internal string _SerialNumber;
		public string SerialNumber { get { return _SerialNumber; } }

		internal string _SubjectKeyIdentifier;
		public string SubjectKeyIdentifier { get { return _SubjectKeyIdentifier; } }

		internal string _EncryptionAlgorithm;
		public string EncryptionAlgorithm { get { return _EncryptionAlgorithm; } }

	    public As2receiverRecipientInfoEventArgs() { }
	}
	public class As2receiverSignerCertInfoEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _Issuer;
		public string Issuer { get { return _Issuer; } }

		internal string _SerialNumber;
		public string SerialNumber { get { return _SerialNumber; } }

		internal string _SubjectKeyIdentifier;
		public string SubjectKeyIdentifier { get { return _SubjectKeyIdentifier; } }

		internal byte[] _CertEncodedB;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Same decoding pattern as LogMessage: the encoded certificate bytes are turned into text
		/// with this instance's Charset each time the property is read.
		/// </summary>
		public string CertEncoded { get { return Core.TextConverter.GetString(CertEncodedB, Charset); } }

	    public As2receiverSignerCertInfoEventArgs() { }
	}
	public class As2receiverSSLServerAuthenticationEventArgs : System.EventArgs
	{
		internal string Charset;

		internal byte[] _CertEncodedB;
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		public string CertEncoded { get { return Core.TextConverter.GetString(CertEncodedB, Charset); } }

		internal string _CertSubject;
		public string CertSubject { get { return _CertSubject; } }

		internal string _CertIssuer;
		public string CertIssuer { get { return _CertIssuer; } }

		internal string _Status;
		public string Status { get { return _Status; } }

		internal bool _Accept;
		/// <summary>
		/// Accept is the only settable member here, so a handler can record its own decision about
		/// the presented certificate on the instance it receives.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }

	    public As2receiverSSLServerAuthenticationEventArgs() { }
	}
	public class As2receiverSSLStatusEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _Message;
		public string Message { get { return _Message; } }

	    public As2receiverSSLStatusEventArgs() { }
	}
	public class As2receiverAsyncCompletedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Unlike the other classes in this namespace, this one has no Charset field, since none of
		/// its values are stored as bytes.
		/// </summary>
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	    public As2receiverAsyncCompletedEventArgs() { }
	}
}
