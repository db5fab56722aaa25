namespace Ibe200.Database
{
	/// <summary>
	/// Root of the message processors (S/MIME, profiles): the component base with the owner object
	/// handed on to the security classes, the choice of the built-in security code, and the byte
	/// constants the MIME and S/MIME code share.
	/// </summary>
	internal partial class ProcessorBase : As2Component
	{
		public static readonly byte[] EmptyBytes = ReferenceBase.EmptyBytes;
		/// <summary>CR LF.</summary>
		public static readonly byte[] NewLineBytes = ReferenceBase.NewLine;
		public static readonly new byte[] CrLf = ReferenceBase.NewLine;
		public static readonly byte[] LineTerminator = ReferenceBase.NewLine;
		public static readonly byte[] LineFeed = { 10 };
		/// <summary>The blank line that ends a header block: CR LF CR LF.</summary>
		public static readonly byte[] HeaderSeparator = ReferenceBase.HeaderEnd;
		public static readonly byte[] HeaderTerminator = ReferenceBase.HeaderEnd;
		/// <summary>The algorithms are those of System.Security.Cryptography; no FIPS-only mode.</summary>
		public static readonly bool FipsMode = false;
		public static readonly bool Md5Disabled = false;
		protected internal const string Newline = "\r\n";
		protected internal const int ErrorCodeUnsupported = 205;

		private bool internalSecurityApi = true;

		public ProcessorBase(object owner) : base(owner)
		{
		}

		/// <summary>The owner object the security classes are built for.</summary>
		protected internal object CertStore
		{
			get { return syncRoot; }
		}

		protected internal bool FipsCompliant
		{
			get { return FipsMode; }
		}

		/// <summary>
		/// True when the built-in security code runs; the platform crypto API (the other choice) is
		/// the same code here.
		/// </summary>
		protected internal bool IsInternalSecurityApi()
		{
			return internalSecurityApi;
		}

		protected internal void SetInternalSecurityApi(bool value)
		{
			internalSecurityApi = value;
		}
	}
}

namespace Ibe200.Database
{
	/// <summary>Where the S/MIME layer writes its log lines and logged data.</summary>
	internal interface ILogSink
	{
		/// <summary>Highest level written: 0 none, 1 info, 2 detail, 3 debug.</summary>
		int GetLogLevel();

		bool IsEnabled();

		void Log(int level, string message, string category);

		/// <summary>Writes data to the log of the given kind (file extension).</summary>
		void LogData(string extension, byte[] data, int offset, int count);
	}
}
