namespace nsoftware.IPWorksEDI {
	using System;

	/// <summary>
	/// The event arguments sent by <see cref="IPWorksEDIAs4server.As4server.OnRecipientInfo"/>.
	/// </summary>
	public class As4serverRecipientInfoEventArgs : EventArgs {
		/// <summary>
		/// Set from the engine charset when the event is raised.
		/// </summary>
		internal string _Charset;
		/// <summary>
		/// Returns the default encoding for string values and byte values converted to string.
		/// </summary>
		public string Charset { get { return this._Charset; } }

		/// <summary>
		/// This args object is built once per recipient certificate, so a message with several
		/// recipients raises one event per certificate.
		/// </summary>
		internal string _Issuer;
		/// <summary>
		/// The Issuer of the recipient certificate.
		/// </summary>
		public string Issuer { get { return this._Issuer; } }

		internal string _SerialNumber;
		/// <summary>
		/// The serial number of the recipient certificate.
		/// </summary>
		public string SerialNumber { get { return this._SerialNumber; } }

		internal string _SubjectKeyIdentifier;
		/// <summary>
		/// The subject key identifier of the recipient certificate.
		/// </summary>
		public string SubjectKeyIdentifier { get { return this._SubjectKeyIdentifier; } }

		/// <summary>
		/// This names the key transport algorithm for this recipient, not the content algorithm set
		/// by EncryptionAlgorithm.
		/// </summary>
		internal string _EncryptionAlgorithm;
		/// <summary>
		/// The algorithm used to encrypt the symmetric key for this recipient.
		/// </summary>
		public string EncryptionAlgorithm { get { return this._EncryptionAlgorithm; } }

	}
}
