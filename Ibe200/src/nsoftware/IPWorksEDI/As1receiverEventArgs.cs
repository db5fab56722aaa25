using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI
{
	/// <summary>
	/// The fields are internal and are filled inside this assembly before the event is raised.
	/// Handlers see read-only properties, except Accept on the server-authentication event.
	/// </summary>
	public class As1receiverConnectionStatusEventArgs : EventArgs{
		/// <summary>
		/// Charset is read only by getters that decode byte fields, and this class has none.
		/// </summary>
		internal string Charset;
		internal string _ConnectionEvent;
		internal int _StatusCode;
		internal string _Description;

		/// <summary>
		/// A string that reflects the connection event that just occurred (e.g "connected", "disconnected", etc.).
		/// ConnectionEvent indicates the connection event that just occurred (e.g "connected", "disconnected", etc.).
		/// </summary>
		public string ConnectionEvent { get { return _ConnectionEvent; } }
		/// <summary>
		/// The HTTP Status code returned by the HTTP server in response to a GET, PUT, or POST operation.
		/// The HTTP Status code returned by the HTTP server in response to a GET, PUT, or POST operation.
		/// </summary>
		public int StatusCode { get { return _StatusCode; } }
		/// <summary>
		/// A description of the event.
		/// A description of the event. For information only; not to be used in program logic.
		/// </summary>
		public string Description { get { return _Description; } }

		public As1receiverConnectionStatusEventArgs() {}
	}

	/// <summary>
	/// Carries no data beyond Charset. Raising it is the whole signal.
	/// </summary>
	public class As1receiverEndTransferEventArgs : EventArgs{
		internal string Charset;

		public As1receiverEndTransferEventArgs() {}
	}

	public class As1receiverErrorEventArgs : EventArgs{
		internal string Charset;
		internal int _ErrorCode;
		internal string _Description;

		/// <summary>
		/// The error code returned in the case of an error condition.
		/// ErrorCode returns the error code associated with an unrecoverable error. ErrorCodes can range from -7000 through 0. A description of the error is returned in the Description parameter.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }
		/// <summary>
		/// A description of the error.
		/// The Class provides an error description to help communicate the cause of an error that occurred during its operation. Typically, an application is not required to consider errors as they are thrown by the component in standard event error handling capacity. However, certain errors may occur in which case the Class will first fire the Error event with a detailed error description, or throw an exception with the same information.
		/// </summary>
		public string Description { get { return _Description; } }

		public As1receiverErrorEventArgs() {}
	}

	public class As1receiverHeaderEventArgs : EventArgs{
		internal string Charset;
		internal string _Field;
		internal string _Value;

		/// <summary>
		/// The field of the header.
		/// Indicates the name of the header field returned by the server.
		/// </summary>
		public string Field { get { return _Field; } }
		/// <summary>
		/// The value of the header field.
		/// Indicates the value associated with the header field.
		/// </summary>
		public string Value { get { return _Value; } }

		public As1receiverHeaderEventArgs() {}
	}

	/// <summary>
	/// LogMessage decodes LogMessageB with Charset on every access, so repeated reads build a new
	/// string each time. Keep the result if it is needed more than once.
	/// </summary>
	public class As1receiverLogEventArgs : EventArgs{
		internal string Charset;
		internal string _LogType;
		internal byte[] _LogMessageB;

		/// <summary>
		/// Type of event that occurred.
		/// Indicates what type of event caused the debug message.
		/// </summary>
		public string LogType { get { return _LogType; } }
		/// <summary>
		/// Logged debug data.
		/// Logged debug data. Information contained in this string can be used in debugging and viewing logged data.
		/// </summary>
		public byte[] LogMessageB { get { return _LogMessageB; } }
		/// <summary>
		/// Logged debug data.
		/// Logged debug data. Information contained in this string can be used in debugging and viewing logged data.
		/// </summary>
		public string LogMessage { get { return TextConverter.GetString(LogMessageB, Charset); } }
		public As1receiverLogEventArgs() {}
	}

	public class As1receiverPITrailEventArgs : EventArgs{
		internal string Charset;
		internal int _Direction;
		internal string _Message;

		/// <summary>
		/// The direction of this message.
		/// Direction indicates the direction of this message. Options are In and Out.
		/// </summary>
		public int Direction { get { return _Direction; } }
		/// <summary>
		/// The control message of AS1 Protocol Trail.
		/// Message specifies the control message of AS1 Protocol Trail.
		/// </summary>
		public string Message { get { return _Message; } }

		public As1receiverPITrailEventArgs() {}
	}

	/// <summary>
	/// CertEncoded is a Charset text decoding of the DER bytes. Use CertEncodedB when the exact
	/// certificate bytes matter, for example when loading the certificate.
	/// </summary>
	public class As1receiverSignerCertInfoEventArgs : EventArgs{
		internal string Charset;
		internal string _Issuer;
		internal string _SerialNumber;
		internal string _SubjectKeyIdentifier;
		internal byte[] _CertEncodedB;

		/// <summary>
		/// The certificate's Issuer properties.
		/// The certificate's Issuer properties.
		/// </summary>
		public string Issuer { get { return _Issuer; } }
		/// <summary>
		/// The certificate's serial number properties.
		/// The certificate's serial number properties.
		/// </summary>
		public string SerialNumber { get { return _SerialNumber; } }
		/// <summary>
		/// The Subject Key Identifier (SKI) certificate extension.
		/// The certificate's SubjectKeyIdentifier extension.
		/// </summary>
		public string SubjectKeyIdentifier { get { return _SubjectKeyIdentifier; } }
		/// <summary>
		/// The complete certificate in DER format.
		/// The complete certificate in DER format.
		/// </summary>
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// The complete certificate in DER format.
		/// The complete certificate in DER format.
		/// </summary>
		public string CertEncoded { get { return TextConverter.GetString(CertEncodedB, Charset); } }
		public As1receiverSignerCertInfoEventArgs() {}
	}

	/// <summary>
	/// Accept is the one member a handler can change, and it is how the handler decides whether the
	/// connection goes on.
	/// </summary>
	public class As1receiverSSLServerAuthenticationEventArgs : EventArgs{
		internal string Charset;
		internal byte[] _CertEncodedB;
		internal string _CertSubject;
		internal string _CertIssuer;
		internal string _Status;
		internal bool _Accept;

		/// <summary>
		/// The complete certificate in DER format.
		/// The complete server certificate in DER format.
		/// </summary>
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// The complete certificate in DER format.
		/// The complete server certificate in DER format.
		/// </summary>
		public string CertEncoded { get { return TextConverter.GetString(CertEncodedB, Charset); } }
		/// <summary>
		/// The subject of the certificate used for client authentication.
		/// The subject of the certificate used for client authentication.
		/// </summary>
		public string CertSubject { get { return _CertSubject; } }
		/// <summary>
		/// The issuer of the certificate used for client authentication.
		/// The issuer of the certificate used for client authentication.
		/// </summary>
		public string CertIssuer { get { return _CertIssuer; } }
		/// <summary>
		/// A text description of the status of the certificate.
		/// A text description of the status of the certificate.
		/// </summary>
		public string Status { get { return _Status; } }
		/// <summary>
		/// When set to True, the connection will proceed normally; otherwise the connection will be terminated with a closed connection alert message.
		/// When set to True, the connection will proceed normally; otherwise the connection will be terminated with a closed connection alert message.
		/// </summary>
		public bool Accept {
			// Starts as false, the bool default, unless _Accept is set before the event is raised.
			get { return _Accept; }
			set { _Accept = value; }
		}

		public As1receiverSSLServerAuthenticationEventArgs() {}
	}

	public class As1receiverSSLStatusEventArgs : EventArgs{
		internal string Charset;
		internal string _Message;

		/// <summary>
		/// The text of the message.
		/// The text of the message.
		/// </summary>
		public string Message { get { return _Message; } }

		public As1receiverSSLStatusEventArgs() {}
	}

	/// <summary>
	/// Carries no data beyond Charset. Raising it marks the start of a transfer.
	/// </summary>
	public class As1receiverStartTransferEventArgs : EventArgs{
		internal string Charset;

		public As1receiverStartTransferEventArgs() {}
	}

	/// <summary>
	/// BytesTransferred is a running total, not a per-event amount. Subtract the previous event's
	/// value to get the growth: 4096 followed by 10240 means 6144 bytes arrived in between.
	/// </summary>
	public class As1receiverTransferEventArgs : EventArgs{
		internal string Charset;
		internal long _BytesTransferred;

		/// <summary>
		/// The total number of bytes transferred by the transfer operation thus far.
		/// The total number of bytes transferred by the transfer operation thus far.
		/// </summary>
		public long BytesTransferred { get { return _BytesTransferred; } }

		public As1receiverTransferEventArgs() {}
	}

	/// <summary>
	/// Unlike the other argument classes this one has no Charset field, because none of its values
	/// are decoded from bytes.
	/// </summary>
	public class As1receiverAsyncCompletedEventArgs : EventArgs{
		internal int _ErrorCode;
		internal string _Description;

		/// <summary>
		/// A code indicating success or failure in the async operation.
		/// A code indicating success or failure in the async operation. A code of 0 indicates success. Any other value indicates an error.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }
		/// <summary>
		/// A text indicating the result of the operation in a human-readable description.
		/// A text indicating the result of the last operation in human-readable form. Additional information may also be included if ErrorCode indicates an error.
		/// </summary>
		public string Description { get { return _Description; } }

		public As1receiverAsyncCompletedEventArgs() {}
	}

}
