using System;
using System.ComponentModel;
using Velderen.Common;


namespace Velderen.Communications {
	#region DicomAddress
	/// <summary>
	/// The type converter is what lets a DicomAddress be converted to and from other types, such as
	/// strings in designers or config.
	/// </summary>
	[Serializable()]
  [TypeConverterAttribute( typeof(DicomAddressConverter) )]
	public class DicomAddress {
		string _nodeName;
		string _endPoint;
		string _protocol;

		public string NodeName {
			get { return _nodeName; }
			set { _nodeName = value; }
		}
		public string EndPoint {
			get { return _endPoint; }
			set { _endPoint = value; }
		}
		public string Protocol {
			get { return _protocol; }
			set { _protocol = value; }
		}
		/// <summary>
		/// All constructors chain into the three-argument one, which maps each null to
		/// string.Empty. The property setters do not, so a later assignment can still store null.
		/// </summary>
		public DicomAddress() : this( null ) {}
		public DicomAddress(string node) : this( node, null ) {}
		public DicomAddress(string node, string endpoint) : this( node, endpoint, null ) {}
		public DicomAddress(string node, string endpoint, string protocol) {
			this.NodeName = node == null ? string.Empty : node;
			this.EndPoint = endpoint == null ? string.Empty : endpoint;
			this.Protocol = protocol == null ? string.Empty : protocol;
		}
	}
	#endregion

	/// <summary>
	/// As a MarshalByRefObject a Binding is passed by reference through remoting, while
	/// Serializable lets formatters copy it. A remote reference lives under the default lifetime
	/// lease, since no lease override is shown.
	/// </summary>
	[Serializable()]
	public class Binding : MarshalByRefObject {
		private string _address;
		private int	_port;
		private string _protocol;
		private string _userName;
		private string _passWord;
		private bool _encrypt;
		private bool _compress;
		private bool _decompressZipFiles;

		private string _domain;
		private string _uploadPath;
		private string _downloadPath;
		/// <summary>
		/// Explicit default, so a Binding built with either constructor takes no file action after
		/// transfer unless one is set.
		/// </summary>
		private Common.FileSystem.FileAction _fileAction = Common.FileSystem.FileAction.None; // default to None
		private EndPoint _endPoint;
		private string _fileNamePattern;
		private string _renamePattern;
		/// <summary>
		/// These three timeouts are separate from Timeout and default to 0. No unit is stated for
		/// them.
		/// </summary>
		private int _listenTimeout = 0;
		private int _socketTimeout = 0;
		private int _transferTimeout = 0;
		/// <summary>
		/// True unless changed, so data is wrapped in an EnvelopeMessage by default and not in a
		/// TransferMessage.
		/// </summary>
		private bool _wrapMessage = true; // To minimize upgrade impact, default to true for now (new value is false)
		private bool preProcess = false; // Perform pre-Processing of the file before transmitting (compression / encryption)
    private int _packetSize;

    /// <summary>
    /// Per the summaries, Retry counts extra attempts and Delay is the wait in ms between them.
    /// Retry 3 with Delay 2000 gives up to four attempts and 6000 ms of waiting.
    /// </summary>
    private int _retry = 0;
    private int _timeout = 0;
    private int _delay = 0;

		private string _certificatePath;    // FTP certificate location
		private bool _skipTempExtension;    // FTP sending file with .tmp extentsion 

		// Addded support for passive mode of FTP. Default is false, meaning active mode.
		private bool _passiveMode = false;

	  // Added support for FTP/SSL. Default is false, meaning no SSL.
	  private bool _useSSL = false;

    // AS2 support
    // To be able to fill all data that is relevant for the as2 session.
    // To be able to fill all data that is relevant for  security.
	  private string _as2Endpoint;
	  private string _as2From;
	  private string _as2To;

	  private bool _AS2Signature;
	  private string _certSignaturePath;
    private string _certSignaturePassword;

	  private bool _AS2Encryption;
	  private string _certEncryptionPath;



	  private bool _compressionAS2; // Compression only allowed if encrypted or signed?
	  private bool _requestSignatureAS2;

    private bool _fileNameTempGuidShort;



    /// <summary>
    /// Starts non-null so vendor values can be added at once, but the setter accepts null.
    /// </summary>
    private Common.SerializableNameValueCollection _configData = new Common.SerializableNameValueCollection();

		public Binding() {
		}

		/// <summary>
		/// Only address and protocol are set. Everything else keeps its field default: WrapMessage
		/// true, FileAction None, counts and timeouts 0, strings null.
		/// </summary>
		public Binding(string address, string protocol) {
			this._address = address;
			this._protocol = protocol;
		}

		public string Protocol { 
			get {
				return this._protocol;
			}
			set {
				this._protocol = value;
			}
		}

		public string Address {
			get {
				return this._address;
			}
			set {
				this._address = value;
			}
		}

		public string Username {
			get {
				return this._userName;
			}
			set {
				this._userName = value;
			}
		}

		public string Password {
			get {
				return this._passWord;
			}
			set {
				this._passWord = value;
			}
		}

		public bool Encrypt {
			get {
				return this._encrypt;
			}
			set {
				this._encrypt = value;
			}
		}

		public bool Compress {
			get {
				return this._compress;
			}
			set {
				this._compress = value;
			}
		}

		// when Compress = true, indicate to DecompressZipFiles when they are received @ the ReceiveEngine. 
		public bool DecompressZipFiles {
			get {
				return this._decompressZipFiles;
			}
			set {
				this._decompressZipFiles = value;
			}
		}

		/// <summary>Used for vendor defined values that are not otherwise part of the binding</summary>
		public Common.SerializableNameValueCollection ConfigData {
			get {return this._configData;}
			set {this._configData = value;}
		}

		/// <summary>Encapsulates the data in an EnvelopeMessage object if enabled. By default, data is contained within a 
		/// TransferMessage object</summary>
		public bool WrapMessage {
			get {
				return this._wrapMessage;
			}
			set {
				this._wrapMessage = value;
			}
		}

		/// <summary>Number of times an unsuccessful transfer action will be retried</summary>
		public int Retry {
			get {
				return this._retry;
			}
			// Stored as given, with no range check; negative values are not rejected here.
			set {
				this._retry = value;
			}
		}

		/// <summary>Time (in ms) to wait before Timeout occurs during a transfer operation</summary>
		public int Timeout {
			get {
				return this._timeout;
			}
			set {
				this._timeout = value;
			}
		}

		/// <summary>The port number the communication protocols are listening to</summary>
		public int Port
		{
			get
			{
				return this._port;
			}
			set
			{
				// Defaults to 0 when never set.
				_port = value;
			}
		}

		/// <summary>The user domain name</summary>
		public string Domain
		{
			get
			{
				return _domain;
			}
			set
			{
				_domain = value;
			}
		}

		/// <summary>Time (in ms) between retries</summary>
		public int Delay
		{
			get
			{
				return _delay;
			}
			set
			{
				_delay = value;
			}
		}

		/// <summary>The local path a file has been scheduled for transfer</summary>
		public string UploadPath
		{
			get
			{
				return _uploadPath;
			}
			set
			{
				_uploadPath = value;
			}
		}

		/// <summary>The remote path where files are downloaded to</summary>
		public string DownloadPath
		{
			get
			{
				return _downloadPath;
			}
			set
			{
				_downloadPath = value;
			}
		}

		/// <summary>
		/// SubFolder internal endpoints using RMI defintion protocol_endpoint
		/// </summary>
		public EndPoint EndPoint
		{
			get
			{
				return this._endPoint;
			}
			set
			{
				this._endPoint = value;
			}
		}
		
		/// <summary>
		/// operation on file when it is successfully transferred
		/// </summary>
		public Common.FileSystem.FileAction FileAction
		{
			get
			{
				return this._fileAction;
			}
			set
			{
				this._fileAction = value;
			}
		}

		#region Properties to support pickup operation for more than one file in a directory

		/// <summary>
		/// Pattern to determine relevant files for a pickup operation
		/// </summary>
		public string FileNamePattern
		{
			get
			{
				return this._fileNamePattern;
			}
			set
			{
				this._fileNamePattern = value;
			}
		}

		/// <summary>
		/// When dynamic renaming is desired with a Pickup Operation.
		/// </summary>
		public string RenamePattern
		{
			get
			{
				return this._renamePattern;
			}
			set
			{
				this._renamePattern = value;
			}
		}
		#endregion

		/// <summary>
		/// Whether the file should go through the Pre-Processing step before sending
		/// </summary>
		public bool PreProcess
		{
			get
			{
				return this.preProcess;
			}
			set
			{
				this.preProcess = value;
			}
		}

		/// <summary>
		/// The packetsize applied to data blocks during transfer
		/// </summary>
		public int PacketSize
		{
			get
			{
				return this._packetSize;
			}
			set
			{
				this._packetSize = value;
			}
		}

		/// <summary>
		/// FTP certificate location
		/// </summary>
		public string CertificatePath {
			get {
				return this._certificatePath;
			}
			set {
				this._certificatePath = value;
			}
		}

		/// <summary>
		/// FTP sending file with .tmp extention
		/// </summary>
		public bool SkipTempExtension {
			get {
				return this._skipTempExtension;
			}
			set {
				this._skipTempExtension = value;
			}
		}

		/// <summary>
		/// Defaults to 0, the same as SocketTimeout and TransferTimeout.
		/// </summary>
		public int ListenTimeout {
			get {
				return this._listenTimeout;
			}
			set {
				this._listenTimeout = value;
			}
		}

		public int SocketTimeout {
			get {
				return this._socketTimeout;
			}
			set {
				this._socketTimeout = value;
			}
		}

		public int TransferTimeout {
			get {
				return this._transferTimeout;
			}
			set {
				this._transferTimeout = value;
			}
		}

    /// <summary>
    /// Support for FTP passive mode. Default is false, mean active mode.
    /// </summary>
    public bool PassiveMode
    {
      get
      {
        return this._passiveMode;
      }
      set
      {
        this._passiveMode = value;
      }
    }

    /// <summary>
    /// Added support to indicate whether to use SSL for the FTP/SSL. Default is false (meaning no SSL).
    /// </summary>
    public bool UseSSL
    {
      get
      {
        return this._useSSL;
      }
      set
      {
        this._useSSL = value;
      }
    }

    /// <summary>
    /// Endpoint for AS2 adapter
    /// </summary>
    public string AS2Endpoint
    {
      get
      {
        return this._as2Endpoint;
      }
      set
      {
        this._as2Endpoint = value;
      }
    }

		/// <summary>
		/// Identifier from
		/// </summary>
		public string AS2From
	  {
		  get
		  {
			  return this._as2From;
		  }
		  set
		  {
			  this._as2From = value;
		  }
	  }

		/// <summary>
		/// Identifier to
		/// </summary>
		public string AS2To
	  {
		  get
		  {
			  return this._as2To;
		  }
		  set
		  {
			  this._as2To = value;
		  }
	  }

		/// <summary>
		/// To indicate whether signature will be used
		/// </summary>
		  public bool AS2Signature
    {
      get
      {
        return this._AS2Signature;
      }
      set
      {
        this._AS2Signature = value;
      }
    }

		/// <summary>
		/// If signing will be used, then this is the path to the certificate
		/// </summary>
		  public string CertSignaturePath
    {
      get
      {
        return this._certSignaturePath;
      }
      set
      {
        this._certSignaturePath = value;
      }
    }

		/// <summary>
		/// If signing will be used, then this is the password to the certificate
		/// </summary>
		  public string CertSignaturePassword
    {
      get
      {
        return this._certSignaturePassword;
      }
      set
      {
        this._certSignaturePassword = value;
      }
    }

		/// <summary>
		/// To indicate whether encryption will be used
		/// </summary>
		  public bool AS2Encryption
    {
      get
      {
        return this._AS2Encryption;
      }
      set
      {
        this._AS2Encryption = value;
      }
    }

		/// <summary>
		/// If encryption will be used, then this is the path to the certificate
		/// </summary>
		  public string CertEncryptionPath
    {
      get
      {
        return this._certEncryptionPath;
      }
      set
      {
        this._certEncryptionPath = value;
      }
    }

		/// <summary>
		/// To indicate whether compression will be used. Only allowed when encryption / signature are valid.
		/// </summary>
		  public bool CompressionAS2
    {
      get
      {
        return this._compressionAS2;
      }
      // Stored regardless of AS2Signature or AS2Encryption. The condition in the summary is not
      // checked by this setter.
      set
      {
        this._compressionAS2 = value;
      }
    }


		/// <summary>
		/// To indicate whether recipit is required to be in signed format.
		/// </summary>
		  public bool RequestSignatureAS2
    {
      get
      {
        return this._requestSignatureAS2;
      }
      set
      {
        this._requestSignatureAS2 = value;
      }
    }


		/// <summary>
		/// To indicate whether filename for shortened whether 
		/// </summary>
		  public bool FileNameTempGuidShort
    {
      get
      {
        return this._fileNameTempGuidShort;
      }
      set
      {
        this._fileNameTempGuidShort = value;
      }

    }
	}
}
