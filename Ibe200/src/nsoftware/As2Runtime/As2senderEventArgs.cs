using System;

namespace nsoftware.IPWorksEDI
{
	public class As2senderConnectedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Charset is the encoding passed to TextConverter.GetString for the byte-array properties
		/// of these classes.
		/// </summary>
		internal string Charset;

		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

		public As2senderConnectedEventArgs() { }
	}
	public class As2senderDisconnectedEventArgs : System.EventArgs
	{
		internal string Charset;

		internal int _StatusCode;
		public int StatusCode { get { return _StatusCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

		public As2senderDisconnectedEventArgs() { }
	}
	public class As2senderEndTransferEventArgs : System.EventArgs
	{
		internal string Charset;

		internal int _Direction;
		public int Direction { get { return _Direction; } }

		public As2senderEndTransferEventArgs() { }
	}
	public class As2senderErrorEventArgs : System.EventArgs
	{
		internal string Charset;

		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

		public As2senderErrorEventArgs() { }
	}
	public class As2senderHeaderEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _Field;
		public string Field { get { return _Field; } }

		internal string _Value;
		public string Value { get { return _Value; } }

		public As2senderHeaderEventArgs() { }
	}
	public class As2senderLogEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _LogType;
		public string LogType { get { return _LogType; } }

		internal byte[] _LogMessageB;
		/// <summary>
		/// The string is decoded from the raw bytes on every read. LogMessageB returns the bytes as
		/// received.
		/// </summary>
		public string LogMessage { get { return Core.TextConverter.GetString(_LogMessageB, Charset); } }
		public byte[] LogMessageB { get { return _LogMessageB; } }

		public As2senderLogEventArgs() { }
	}
	public class As2senderSetCookieEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _Name;
		public string Name { get { return _Name; } }

		internal string _Value;
		public string Value { get { return _Value; } }

		internal string _Expires;
		public string Expires { get { return _Expires; } }

		internal string _Domain;
		public string Domain { get { return _Domain; } }

		internal string _Path;
		public string Path { get { return _Path; } }

		internal bool _Secure;
		public bool Secure { get { return _Secure; } }

		public As2senderSetCookieEventArgs() { }
	}
	public class As2senderSSLServerAuthenticationEventArgs : System.EventArgs
	{
		internal string Charset;

		internal byte[] _CertEncodedB;
		/// <summary>
		/// CertEncoded decodes CertEncodedB with Charset on each read. The byte form is the one to
		/// use when the exact encoding matters.
		/// </summary>
		public string CertEncoded { get { return Core.TextConverter.GetString(_CertEncodedB, Charset); } }
		public byte[] CertEncodedB { get { return _CertEncodedB; } }

		internal string _CertSubject;
		public string CertSubject { get { return _CertSubject; } }

		internal string _CertIssuer;
		public string CertIssuer { get { return _CertIssuer; } }

		internal string _Status;
		public string Status { get { return _Status; } }

		internal bool _Accept;
		/// <summary>
		/// Accept is the only property a handler can set. The value stays in _Accept, where the
		/// code raising the event can read it.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }

		public As2senderSSLServerAuthenticationEventArgs() { }
	}
	public class As2senderSSLStatusEventArgs : System.EventArgs
	{
		internal string Charset;

		internal string _Message;
		public string Message { get { return _Message; } }

		public As2senderSSLStatusEventArgs() { }
	}
	public class As2senderStartTransferEventArgs : System.EventArgs
	{
		internal string Charset;

		internal int _Direction;
		public int Direction { get { return _Direction; } }

		public As2senderStartTransferEventArgs() { }
	}
	public class As2senderTransferEventArgs : System.EventArgs
	{
		internal string Charset;

		internal int _Direction;
		public int Direction { get { return _Direction; } }

		/// <summary>
		/// The byte count is a long, so totals past the int range are kept.
		/// </summary>
		internal long _BytesTransferred;
		public long BytesTransferred { get { return _BytesTransferred; } }

		internal int _PercentDone;
		public int PercentDone { get { return _PercentDone; } }

		internal byte[] _TextB;
		/// <summary>
		/// Text is decoded from TextB on every read. TextB holds the raw bytes of the chunk.
		/// </summary>
		public string Text { get { return Core.TextConverter.GetString(_TextB, Charset); } }
		public byte[] TextB { get { return _TextB; } }

		public As2senderTransferEventArgs() { }
	}
	public class As2senderAsyncCompletedEventArgs : System.EventArgs
	{
		internal string Charset;

		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

		public As2senderAsyncCompletedEventArgs() { }
	}
}
