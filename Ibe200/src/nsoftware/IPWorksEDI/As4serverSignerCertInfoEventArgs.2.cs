namespace nsoftware.IPWorksEDI {
	using System;

	/// <summary>
	/// The event arguments sent by <see cref="IPWorksEDIAs4server.As4server.OnSignerCertInfo"/>.
	/// </summary>
	public class As4serverSignerCertInfoEventArgs : EventArgs {
		/// <summary>
		/// Copied from the engine charset when the event fires.
		/// </summary>
		internal string _Charset;
		/// <summary>
		/// Returns the default encoding for string values and byte values converted to string.
		/// </summary>
		public string Charset { get { return this._Charset; } }

		internal string _Issuer;
		/// <summary>
		/// The Issuer of the certificate.
		/// </summary>
		public string Issuer { get { return this._Issuer; } }

		internal string _SerialNumber;
		/// <summary>
		/// The serial number of the certificate.
		/// </summary>
		public string SerialNumber { get { return this._SerialNumber; } }

		internal string _SubjectKeyIdentifier;
		/// <summary>
		/// The subject key identifier of the certificate.
		/// </summary>
		public string SubjectKeyIdentifier { get { return this._SubjectKeyIdentifier; } }

		/// <summary>
		/// The getter returns a clone on every read, so a handler cannot change the engine's bytes;
		/// each read allocates a new array.
		/// </summary>
		internal byte[] _CertEncodedB;
		/// <summary>
		/// The full encoded certificate.
		/// </summary>
		public byte[] CertEncoded { get { return (this._CertEncodedB == null) ? null : (byte[])this._CertEncodedB.Clone(); } }

	}
}
