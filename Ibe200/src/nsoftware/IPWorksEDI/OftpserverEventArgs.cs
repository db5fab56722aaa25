using System;
using Core;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Carries one connection attempt to the handler. Fields are internal so the library fills them
	/// before raising the event; only ServerVersion, Accept, ErrorCode and ErrorDescription are
	/// writable, and the library reads those back after the handler returns.
	/// </summary>
	public class OftpserverAcceptConnectionEventArgs : EventArgs {
		/// <summary>
		/// Character set used by the byte-to-string properties of event args; in this class no such
		/// property exists, so the field has no visible effect here.
		/// </summary>
		internal string Charset;

		internal string _ConnectionId;
		internal string _ClientSSIDCode;
		internal string _ClientPassword;
		internal int _ClientVersion;
		internal int _ServerVersion;
		/// <summary>
		/// Defaults to false, so a handler that never sets Accept rejects the connection.
		/// </summary>
		internal bool _Accept;
		internal int _ErrorCode;
		internal string _ErrorDescription;
	
		// Initializes a new instance of the OftpserverAcceptConnectionEventArgs class.
		public OftpserverAcceptConnectionEventArgs(){}
	
		// Specifies the connection that is sending the request.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		/* The SSID code (Station ID) of the connecting client. 
		<p>Depending on ClientVersion, this field may be numeric or up to 45 alphanumeric characters.</p>
		<p>If ClientVersion is 1, this must be a alphanumeric identifier with no more than 8 bytes in length, and the first two bytes must be Alpha.</p> 
		*/
		public string ClientSSIDCode {
			get { return _ClientSSIDCode; }
		}
	
		// The password supplied by the connecting client.
		public string ClientPassword {
			get { return _ClientPassword; }
		}
	
		// The agreed upon version to use for file transfers.
		public int ClientVersion {
			get { return _ClientVersion; }
		}
	
		/* The max OFTP version the server is permitted to use. The OFTP version to be used for the session is the lower of this and the client's version. 
		<p>Valid versions are:
		<ul><li> 1 - 1997
		<li> 2 - 2000
		<li> 3 - 2002</ul></p>
		*/
		public int ServerVersion {
			get { return _ServerVersion; }
			set { _ServerVersion = value; }
		}
	
		/* Indicates if the server should accept the client's request. 
		<p>Set this parameter to false (default), if the client/server could not agree on the OFTP version to use for the session.</p>
		*/
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
	
		/* The OFTP standard error code to send to the client if Accept is set to false. 
		<p>Valid values are:
		<ul><li> 50 - System Error
		<li> 98 - Unsupported Authentication Level
		<li> 99 - Unspecified Error</ul></p>
		*/
		public int ErrorCode {
			get { return _ErrorCode; }
			set { _ErrorCode = value; }
		}
	
		/* An optional description that is sent to the client if Accept is set to false. 
		<p>This parameter contains the text description that relates to ErrorCode. If not set, a default description will be sent based on ErrorCode.</p>
		*/
		public string ErrorDescription {
			get { return _ErrorDescription; }
			set { _ErrorDescription = value; }
		}
	}
	
	/// <summary>
	/// Raised before an incoming file is stored. Accept, Filename, Overwrite, ErrorCode and
	/// ErrorDescription are the handler's answer; the rest describe the request and are read-only.
	/// </summary>
	public class OftpserverAcceptFileEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal string _VirtualFileName;
		internal string _VirtualFileDate;
		internal string _Destination;
		internal string _Originator;
		/// <summary>
		/// Defaults to false, so the file is refused unless the handler opts in.
		/// </summary>
		internal bool _Accept;
		internal string _Filename;
		internal bool _Overwrite;
		internal int _ErrorCode;
		internal string _ErrorDescription;

		// Initializes a new instance of the OftpserverAcceptFileEventArgs class.
		public OftpserverAcceptFileEventArgs(){}
	
		// Specifies the connection that is requesting a file transfer.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// A string that identifies the virtual name of the file that will be sent to the server. This virtual name could be different from the actual physical filename. This parameter would contain the file name as specified by the originator of the transfer.
		public string VirtualFileName {
			get { return _VirtualFileName; }
		}
	
		// A string that identifies the virtual date of the file that will be sent to the server.
		public string VirtualFileDate {
			get { return _VirtualFileDate; }
		}
	
		/* Specifies the SSIDCode (Station ID) of the final recipient of the file. 
		<p>Depending on FileVersion, this field may be numeric or up to 35 alphanumeric characters.</p>
		<p>If the FileVersion is 1, it must be a alphanumeric identifier with no more than 8 bytes in length, and the first two bytes must be Alpha.</p>
		*/
		public string Destination {
			get { return _Destination; }
		}
	
		/* Specifies the SSIDCode (Station ID) of the originator of the file. 
		<p>Depending on FileVersion, this field may be numeric or up to 35 alphanumeric characters.</p>
		<p>If the FileVersion is 1, it must be a alphanumeric identifier with no more than 8 bytes in length, and the first two bytes must be Alpha.</p>
		*/
		public string Originator {
			get { return _Originator; }
		}
	
		/* Indicates if the server should accept the client's request. 
		<p>Set this parameter to false (default), to reject the file transfer.</p>
		*/
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
	
		/* A string that specifies the filename to save the file to. 
		<p>Set this to empty string ("") to use VirtualFileName.</p>
		*/
		public string Filename {
			get { return _Filename; }
			set { _Filename = value; }
		}
	
		/* If a file with the same name exists, setting this will cause IPWorksEDI to attempt to overwrite it. 
		<p>If a file already exists with the filename specified by Filename, setting this to true will overwrite the file.</p> 
		*/
		public bool Overwrite {
			get { return _Overwrite; }
			set { _Overwrite = value; }
		}
	
		/* The OFTP standard error code to send to the client if Accept is set to false. 
		<p>Valid values are:
		<ul><li> 3 - Unrecognized Originator
		<li> 25 - Duplicate file need special attention
		<li> 50 - System Error
		<li> 96 - Transmission quota reached
		<li> 98 - Unsupported authentication error
		<li> 99 - Unspecified error</ul></p>
		*/
		public int ErrorCode {
			get { return _ErrorCode; }
			set { _ErrorCode = value; }
		}
	
		/* An optional description that is sent to the client if Accept is set to false. 
		<p>This parameter contains the text description that relates to ErrorCode. If not set, a default description will be sent based on ErrorCode.</p>
		*/
		public string ErrorDescription {
			get { return _ErrorDescription; }
			set { _ErrorDescription = value; }
		}
	}
	
	/// <summary>
	/// Reports a certificate the peer has sent; all members are read-only, so the handler can only
	/// observe.
	/// </summary>
	public class OftpserverCertificateReceivedEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal string _CertificateFileName;
		internal int _CertificateExchangeType;

		// Initializes a new instance of the OftpserverCertificateReceivedEventArgs class.
		public OftpserverCertificateReceivedEventArgs(){}
	
		// Specifies the connection that is sending the certificate information.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// The file name of the received certificate.
		public string CertificateFileName {
			get { return _CertificateFileName; }
		}
	
		/* The type of certificate that has been received. 
		<p>Valid values are:
		<ul><li> 0 - Certificate
		<li> 1 - Secondary Certificate
		<li> 2 - Certificate Request</ul></p>
		*/
		public int CertificateExchangeType {
			get { return _CertificateExchangeType; }
		}
	}
	
	public class OftpserverConnectedEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal int _StatusCode;
		internal string _Description;

		// Initializes a new instance of the OftpserverConnectedEventArgs class.
		public OftpserverConnectedEventArgs(){}
	
		// Specifies the connection that is connecting.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// StatusCode is concerned with the status of a connection. 
		public int StatusCode {
			get { return _StatusCode; }
		}
	
		// Description contains a textual description of StatusCode. 
		public string Description {
			get { return _Description; }
		}
	}
	
	/// <summary>
	/// Raised before any connection id exists, so it exposes only the remote Address and Port;
	/// Accept is the only value read back.
	/// </summary>
	public class OftpserverConnectionRequestEventArgs : EventArgs {
		internal string Charset;

		internal string _Address;
		internal int _Port;
		internal bool _Accept;

		// Initializes a new instance of the OftpserverConnectionRequestEventArgs class.
		public OftpserverConnectionRequestEventArgs(){}
	
		// The address of the connecting client.
		public string Address {
			get { return _Address; }
		}
	
		// The port of the connecting client.
		public int Port {
			get { return _Port; }
		}
	
		// If true, then the OFTPserver will accept the connection request.
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
	}
	
	public class OftpserverDisconnectedEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal int _StatusCode;
		internal string _Description;

		// Initializes a new instance of the OftpserverDisconnectedEventArgs class.
		public OftpserverDisconnectedEventArgs(){}
	
		// Specifies the connection that disconnected.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// StatusCode is concerned with the status of a connection. 
		public int StatusCode {
			get { return _StatusCode; }
		}
	
		// Description contains a textual description of StatusCode. 
		public string Description {
			get { return _Description; }
		}
	}
	
	/// <summary>
	/// Reports an end-to-end response (EERP or NERP). FileHash is the only writable member.
	/// </summary>
	public class OftpserverEndResponseEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal string _VirtualFileName;
		internal string _VirtualFileDate;
		internal string _Destination;
		internal string _Originator;
		internal string _Creator;
		internal int _ReasonCode;
		internal string _ReasonText;
		internal string _FileHash;
		internal string _Signature;
		internal int _Direction;

		// Initializes a new instance of the OftpserverEndResponseEventArgs class.
		public OftpserverEndResponseEventArgs(){}
	
		// Specifies the connection that is sending the end response.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// The virtual name of the file.
		public string VirtualFileName {
			get { return _VirtualFileName; }
		}
	
		// The virtual date of the file.
		public string VirtualFileDate {
			get { return _VirtualFileDate; }
		}
	
		// The SSIDCode (Station ID) of the file's final recipient. 
		public string Destination {
			get { return _Destination; }
		}
	
		// The SSIDCode (Station ID) of the file's originator. 
		public string Originator {
			get { return _Originator; }
		}
	
		// The SSIDCode (Station ID) of the creator of the end response. 
		public string Creator {
			get { return _Creator; }
		}
	
		/* Contains the EERP or NERP reason code. 
		<p>Valid values for EERPs are:
		<ul><li> 0 - Transferred
		<li> 1 - Transferred, requesting end-to-end response</ul></p>
		<p>Valid values for NERPs are:
		<ul><li> 2 - Invalid SSID Syntax
		<li> 3 - Unrecognized originator
		<li> 4 - Unrecognized destination
		<li> 5 - Locked out
		<li> 6 - Unable to save due to disk read/write error
		<li> 7 - Storage requirement exceeded
		<li> 8 - Parameter value conflict
		<li> 9 - Unsupported command
		<li> 10 - Protocol violation
		<li> 11 - Too many sessions
		<li> 12 - Unexpected SSID
		<li> 13 - Invalid password
		<li> 14 - Transmission quota reached
		<li> 20 - Invalid file size
		<li> 21 - Unrecognized file format
		<li> 22 - File size inconsistency
		<li> 23 - Invalid recording format
		<li> 24 - Invalid logical record length
		<li> 25 - Duplicate file need special attention
		<li> 30 - Encryption/Decryption error
		<li> 31 - Compression/Decompression error
		<li> 32 - Duplicate EERP or NERP
		<li> 33 - Simple EERP has been waived
		<li> 34 - Non-receipt of EERP/NERP</ul></p>
		*/
		public int ReasonCode {
			get { return _ReasonCode; }
		}
	
		// A string description of the ReasonCode. 
		public string ReasonText {
			get { return _ReasonText; }
		}
	
		/* A hash of the file prior to sending it to the client. 
		<p>This allows the client to verify that the file arrived unaltered. Set this parameter to the hash of the file.</p>
		*/
		public string FileHash {
			get { return _FileHash; }
			set { _FileHash = value; }
		}
	
		/* Indicates whether the end-to-end response was signed. 
		<p>An empty string means that the EERP/NERP was not signed. Any other value (as opposed to an empty string) means that it was signed.</p>
		*/
		public string Signature {
			get { return _Signature; }
		}
	
		/* The direction of the file transfer being responded to. 
		<p>Valid values are:
		<ul><li> 0 - Receive
		<li> 1 - Send</ul></p>
		*/
		public int Direction {
			get { return _Direction; }
		}
	}
	
	/// <summary>
	/// Raised when a transfer finishes. SendEndResponse is the only value the handler can change;
	/// the rest describe the outcome.
	/// </summary>
	public class OftpserverEndTransferEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal int _Direction;
		internal string _LocalFile;
		internal string _VirtualFileName;
		internal string _VirtualFileDate;
		internal string _Destination;
		internal string _Originator;
		internal int _ReasonCode;
		internal string _ReasonText;
		internal long _FileSize;
		internal string _FileHash;
		/// <summary>
		/// Defaults to true; setting it false stops the library from sending the EERP or NERP it
		/// would otherwise send for a received file.
		/// </summary>
		internal bool _SendEndResponse;

		// Initializes a new instance of the OftpserverEndTransferEventArgs class.
		public OftpserverEndTransferEventArgs(){}
	
		// Specifies the connection that is ending the file transfer.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		/* Specifies if this EndTransfer is for a send or a receive. 
		<p>Valid values are:
		<ul><li> 0 - Receive
		<li> 1 - Send</ul></p>
		*/
		public int Direction {
			get { return _Direction; }
		}
	
		// The local name of the file. 
		public string LocalFile {
			get { return _LocalFile; }
		}
	
		/* The name of the file transfered. 
		<p>This virtual name could be different from the actual physical filename. This parameter would contain the file name as specified by the originator of the transfer.</p>
		*/
		public string VirtualFileName {
			get { return _VirtualFileName; }
		}
	
		// The virtual date of the file.
		public string VirtualFileDate {
			get { return _VirtualFileDate; }
		}
	
		// The SSIDCode (Station ID) of the file's final recipient. 
		public string Destination {
			get { return _Destination; }
		}
	
		// The SSIDCode (Station ID) of the file's orginator. 
		public string Originator {
			get { return _Originator; }
		}
	
		/* Specifies the reason code of the transfer. 
		<p>Below is a chart showing the Direction Property and FileTransferInfo ReasonCode values that will cause the transfer to pass (P) or fail (F).</p>
		<p>
		<table border>
		<tr align=center> <td></td> <td>Direction = 0</td> <td>Direction = 1</td> </tr>
		<tr align=center> <td></td> <td>End Response Sent</td> <td></td> </tr>
		<tr align=center> <td>S = 0</td> <td>P (0 or 1)</td> <td>P (0 or 1)</td> </tr>
		<tr align=center> <td>S = 1</td> <td>P (5)</td> <td>F (ReasonCode)</td> </tr>
		<tr align=center> <td>S = 2</td> <td>P (5)</td> <td>F (ReasonCode)</td> </tr>
		</table>
		</p>
		*/
		public int ReasonCode {
			get { return _ReasonCode; }
		}
	
		// A string description of the ReasonCode. 
		public string ReasonText {
			get { return _ReasonText; }
		}
	
		// The number of bytes read or written from/to file
		public long FileSize {
			get { return _FileSize; }
		}
	
		// A hash of the file data.
		public string FileHash {
			get { return _FileHash; }
		}
	
		/* A value of TRUE (default) means the library should send an end response per the server’s needs (and client's capabilities). 
		<p>Below is a chart showing the Direction Property, FileTransferInfo.ReasonCode values, and whether an end response will be sent by default.</p>
		<p>
		<table border>
		<tr align=center> <td></td> <td>Direction = 0</td> <td>Direction = 1</td> </tr>
		<tr align=center> <td></td> <td><ul><li>Response Requested</li></ul></td> <td></td> </tr>
		<tr align=center> <td>S = 0</td> <td>Send EERP (0)</td> <td>n/a</td> </tr>
		<tr align=center> <td>S = 1</td> <td>Send NERP (1)</td> <td>n/a</td> </tr>
		<tr align=center> <td>S = 2</td> <td>Send NERP (1)</td> <td>n/a</td> </tr>
		</table>
		</p>
		*/
		public bool SendEndResponse {
			get { return _SendEndResponse; }
			set { _SendEndResponse = value; }
		}
	}
	
	public class OftpserverErrorEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal int _ErrorCode;
		internal string _Description;

		// Initializes a new instance of the OftpserverErrorEventArgs class.
		public OftpserverErrorEventArgs(){}
	
		// Specifies the connection this error pertains to.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// ErrorCode contains the code for the error. See Appendix A for a list of codes and descriptions.
		public int ErrorCode {
			get { return _ErrorCode; }
		}
	
		// Description contains a textual description of ErrorCode. 
		public string Description {
			get { return _Description; }
		}
	}
	
	/// <summary>
	/// Protocol interpreter trail: one event per command sent or received, for logging.
	/// </summary>
	public class OftpserverPITrailEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal int _Direction;
		internal byte[] _DataB;
		internal int _CommandId;
		internal string _CommandDescription;

		// Initializes a new instance of the OftpserverPITrailEventArgs class.
		public OftpserverPITrailEventArgs(){}
	
		// Specifies the connection the PI trail data pertains to.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		/* Indicates the direction of the PI trail data. 
		<p>Valid values are:
		<ul><li> 0 - Sent
		<li> 1 - Received</ul></p>
		*/
		public int Direction {
			get { return _Direction; }
		}
	
		/// <summary>
		/// Raw bytes of the PI trail data exactly as exchanged; use this rather than Data when the
		/// bytes must be kept unchanged, since Data is rebuilt from them on every read.
		/// </summary>
		public byte[] DataB {
			get { return _DataB; }
		}
		/// <summary>
		/// Decoded on every access from DataB using Charset, so each read builds a new string and
		/// the result depends on the Charset set on this instance before the event is raised.
		/// </summary>
		public string Data { 
			get{ return TextConverter.BytesToString(DataB, Charset); }
		}
	
		// Contains the unique identifying number corresponding to a command. 
		public int CommandId {
			get { return _CommandId; }
		}
	
		// Contains the textual description of the command issued. 
		public string CommandDescription {
			get { return _CommandDescription; }
		}
	}
	
	public class OftpserverReadyToSendEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;

		// Initializes a new instance of the OftpserverReadyToSendEventArgs class.
		public OftpserverReadyToSendEventArgs(){}

		// Specifies the connection that is ready for new data to be sent.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	}
	
	/// <summary>
	/// Raised during the TLS handshake when the client presents a certificate; Accept decides
	/// whether the connection continues.
	/// </summary>
	public class OftpserverSSLClientAuthenticationEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal byte[] _CertEncodedB;
		internal string _CertSubject;
		internal string _CertIssuer;
		internal string _Status;
		internal bool _Accept;

		// Initializes a new instance of the OftpserverSSLClientAuthenticationEventArgs class.
		public OftpserverSSLClientAuthenticationEventArgs(){}
	
		// The Connection being established.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// The entire client certificate in PEM format.
		public byte[] CertEncodedB {
			get { return _CertEncodedB; }
		}
		/// <summary>
		/// Text form of CertEncodedB, decoded on each read with Charset; it adds no caching, so
		/// repeated reads repeat the conversion.
		/// </summary>
		public string CertEncoded { 
			get{ return TextConverter.BytesToString(CertEncodedB, Charset); }
		}
	
		// The subject of the certificate used for client authentication.
		public string CertSubject {
			get { return _CertSubject; }
		}
	
		// The issuer of the certificate used for client authentication.
		public string CertIssuer {
			get { return _CertIssuer; }
		}
	
		// A status message from the SSL provider.
		public string Status {
			get { return _Status; }
		}
	
		// If true, the connection is accepted.
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
	}
	
	/// <summary>
	/// Lets the handler choose the server certificate per connection; the four Cert values are read
	/// back to load it.
	/// </summary>
	public class OftpserverSSLConnectionRequestEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal string _SupportedCipherSuites;
		internal string _SupportedSignatureAlgs;
		internal int _CertStoreType;
		internal string _CertStore;
		internal string _CertPassword;
		internal string _CertSubject;

		// Initializes a new instance of the OftpserverSSLConnectionRequestEventArgs class.
		public OftpserverSSLConnectionRequestEventArgs(){}
	
		/* The identifier of the connection that initiated the TLS handshake. 
		<p>The value of ConnectionId may be used to identify the connection trying to establish the secure session.</p>
		*/
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		// List of available cipher suites.
		public string SupportedCipherSuites {
			get { return _SupportedCipherSuites; }
		}
	
		// List of available signature algorithms.
		public string SupportedSignatureAlgs {
			get { return _SupportedSignatureAlgs; }
		}
	
		/* Specifies the type of certificate store. 
		<p>Valid values are:
		<ul><li> 0 - User (default)
		<li> 1 - Machine
		<li> 2 - PFX File
		<li> 3 - PFX Blob
		<li> 4 - Memory
		<li> 50 - PEM Key File
		<li> 51 - PEM Key Blob
		<li> 99 - Auto</ul></p>
		*/
		public int CertStoreType {
			get { return _CertStoreType; }
			set { _CertStoreType = value; }
		}
	
		// The name of the certificate store.
		public string CertStore {
			get { return _CertStore; }
			set { _CertStore = value; }
		}
	
		/* Specifies the key container's private key's password, if required. 
		<p>CertStoreType will determine the type of the store to open. Most of the supported certificate stores do not require a password when opening.</p>
		*/
		public string CertPassword {
			get { return _CertPassword; }
			set { _CertPassword = value; }
		}
	
		// This should contain either the exact subject of a certificate or the RID (Relative Distinguished Name) portion. 
		public string CertSubject {
			get { return _CertSubject; }
			set { _CertSubject = value; }
		}
	}
	
	/// <summary>
	/// An empty Message marks the end of the secure connection, not a missing status.
	/// </summary>
	public class OftpserverSSLStatusEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal string _Message;

		// Initializes a new instance of the OftpserverSSLStatusEventArgs class.
		public OftpserverSSLStatusEventArgs(){}
	
		// The identifier of the connection associated with the SSL/TLS status message.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		/* This is the message from the security provider about the status of the connection. 
		<p>An empty value indicates the end of the secure connection.</p>
		*/
		public string Message {
			get { return _Message; }
		}
	}
	
	/// <summary>
	/// Raised before a transfer begins; LocalFile is writable so the handler can redirect where
	/// data is written or read.
	/// </summary>
	public class OftpserverStartTransferEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal int _Direction;
		internal string _LocalFile;
		internal string _VirtualFileName;
		internal string _VirtualFileDate;
		internal string _Destination;
		internal string _Originator;

		// Initializes a new instance of the OftpserverStartTransferEventArgs class.
		public OftpserverStartTransferEventArgs(){}
	
		// Specifies the connection that is starting the file transfer.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		/* Specifies if this StartTransfer is for a send or a receive. 
		<p>Valid values are:
		<ul><li> 0 - Receive
		<li> 1 - Send</ul></p>
		*/
		public int Direction {
			get { return _Direction; }
		}
	
		// Specifies the name of the local file that will be written.
		public string LocalFile {
			get { return _LocalFile; }
			set { _LocalFile = value; }
		}
	
		/* A string that identifies the virtual name of the file transfered. 
		<p>This virtual name could be different from the actual physical filename. This parameter would contain the file name as specified by the originator of the transfer.</p>
		*/
		public string VirtualFileName {
			get { return _VirtualFileName; }
		}
	
		// A string that identifies the virtual date of the file transfered.
		public string VirtualFileDate {
			get { return _VirtualFileDate; }
		}
	
		// A string that identifies the SSIDCode (Station ID) of the final recipient of the transferred file. 
		public string Destination {
			get { return _Destination; }
		}
	
		// A string that identifies the SSIDCode (Station ID) of the originator of the transferred file. 
		public string Originator {
			get { return _Originator; }
		}
	}
	
	/// <summary>
	/// Raised repeatedly while data moves; BytesTransferred is a long so large files do not
	/// overflow.
	/// </summary>
	public class OftpserverTransferEventArgs : EventArgs {
		internal string Charset;

		internal string _ConnectionId;
		internal int _Direction;
		internal string _LocalFile;
		internal string _VirtualFileName;
		internal string _VirtualFileDate;
		internal string _Destination;
		internal string _Originator;
		internal long _BytesTransferred;
		internal byte[] _TextB;

		// Initializes a new instance of the OftpserverTransferEventArgs class.
		public OftpserverTransferEventArgs(){}
	
		// Specifies the connection that is sending/receiving the file.
		public string ConnectionId {
			get { return _ConnectionId; }
		}
	
		/* Specifies if the file transfer is a send or a receive. 
		<p>Valid values are:
		<ul><li> 0 - Receive
		<li> 1 - Send</ul></p>
		*/
		public int Direction {
			get { return _Direction; }
		}
	
		// The name of the local file.
		public string LocalFile {
			get { return _LocalFile; }
		}
	
		/* The name of the file transfered. 
		<p>This virtual name could be different from the actual physical filename. This parameter would contain the file name as specified by the originator of the transfer.</p>
		*/
		public string VirtualFileName {
			get { return _VirtualFileName; }
		}
	
		// The virtual date of the file transfered.
		public string VirtualFileDate {
			get { return _VirtualFileDate; }
		}
	
		/* The SSIDCode (Station ID) of the file's final recipient. 
		<p>Depending on FileVersion, this field may be numeric or up to 35 alphanumeric characters.</p>
		<p>If the FileVersion is 1, it must be a alphanumeric identifier with no more than 8 bytes in length, and the first two bytes must be Alpha.</p>
		*/
		public string Destination {
			get { return _Destination; }
		}
	
		// The SSIDCode (Station ID) of the file's orginator. 
		public string Originator {
			get { return _Originator; }
		}
	
		// The number of bytes read or written from/to file
		public long BytesTransferred {
			get { return _BytesTransferred; }
		}
	
		/// <summary>
		/// Raw bytes for this transfer step; Text is derived from these and is never stored
		/// separately.
		/// </summary>
		public byte[] TextB {
			get { return _TextB; }
		}
		/// <summary>
		/// Decoded from TextB with Charset on each read; if TextB holds binary file content, the
		/// string may not round-trip back to the same bytes.
		/// </summary>
		public string Text { 
			get{ return TextConverter.BytesToString(TextB, Charset); }
		}
	}
	
	/// <summary>
	/// ErrorCode 0 means the asynchronous operation finished without error; Description is only
	/// meaningful when it is non-zero.
	/// </summary>
	public class OftpserverAsyncCompletedEventArgs : EventArgs {
		/// <summary>
		/// No Charset field here, because this class exposes no byte data to decode.
		/// </summary>
		internal int _ErrorCode;
		internal string _Description;

		// Initializes a new instance of the OftpserverAsyncCompletedEventArgs class.
		public OftpserverAsyncCompletedEventArgs(){}

		// ErrorCode contains the code for the error or 0, if no error occurs. 
		public int ErrorCode {
			get { return _ErrorCode; }
		}
	
		// Description contains a textual description of ErrorCode. 
		public string Description {
			get { return _Description; }
		}
	}
}
