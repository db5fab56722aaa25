/*
 * Signs, encrypts, decrypts and verifies PGP content held in data, with its header text in
 * contentType, and wraps results as multipart/signed or multipart/encrypted messages when mime is
 * requested. ConfigureProcessor applies the settings from setters and SetPgpParameter to a
 * PgpMessageProcessor before each operation. Encryption and signing create a new processor per
 * call, while decryption and verification reuse the shared processor field, which ReportHostPair
 * and ReportCredentials also read. Each operation replaces data and contentType with its result.
 */
using System;
using System.Globalization;
using System.Reflection;
namespace Ibe200.Database {
internal class PgpMessage : ProcessorBase, IAddressReporter {
	/// <summary>
	/// Operations compare only against EngineLegacy, so any value other than 0 runs the managed
	/// path; the setter refuses 0.
	/// </summary>
	public const int EngineLegacy = 0;
	public const int EngineDefault = 1;

	/// <summary>
	/// Shared by DecryptManaged, VerifyManaged and the Report callbacks; ConfigureProcessor resets
	/// it before each reuse.
	/// </summary>
	private PgpMessageProcessor processor;

	private int engine = 1;
	private String statusText = "";
	private String providerName = "BribeNexGISBPGPProvider";
	private bool plainBoundary;
	private bool noPreamble;
	private bool strictParameters = true;
	private bool includeHeadersInSignature;
	private bool includeHeadersInVerify;
	private byte[] certificate;
	private byte[] privateKey;
	private byte[] data = new byte[0];
	private String contentType = "";
	private bool validateKeys;
	private bool useHeaderPart = true;
	private bool prependHeaders = true;
	private bool checkRevocation;

	private String homeDir = "";
	private String passphrase = "";
	private String userId = "";
	private String recipientUserId = "";
	private String signingAlgorithm = "sha256";
	private String encryptingAlgorithm = "";
	private String compressionMethod = "";
	private String dsaHashSelection = "";

	private int compressionLevel = 1;

	/// <summary>
	/// Set only when the constructor's owner implements IAddressReporter. While it is null, the
	/// Report methods forward nothing.
	/// </summary>
	private IAddressReporter reporter;

	public PgpMessage(Object owner, Object context) : base(context) {
		statusText = "";
		processor = new PgpMessageProcessor(this, context);
		
		if (owner is IAddressReporter) {
			reporter = (IAddressReporter) owner;
		}
	}

	public int CompressionLevel() {
		return compressionLevel;
	}

	/// <summary>
	/// Also passed to the shared processor through SetLogLevel; ConfigureProcessor passes it again
	/// on every run.
	/// </summary>
	public void CompressionLevel(int value) {
		compressionLevel = value;
		processor.SetLogLevel(compressionLevel);
	}

	public byte[] Certificate() {
		return certificate;
	}

	public void Certificate(byte[] value) {
		certificate = value;
	}

	public byte[] PrivateKey() {
		return privateKey;
	}

	public void PrivateKey(byte[] value) {
		privateKey = value;
	}

	public byte[] Data() {
		return data;
	}

	public void Data(byte[] value) {
		data = value;
	}

	public String ContentType() {
		return contentType;
	}

	public void ContentType(String value) {
		contentType = value;
	}

	public void SetProviderName(String value) {
		providerName = value;
	}

	public void SetPlainBoundary(bool value) {
		plainBoundary = value;
	}

	public void SetNoPreamble(bool value) {
		noPreamble = value;
	}

	public bool UseHeaderPart() {
		return useHeaderPart;
	}

	public void UseHeaderPart(bool value) {
		useHeaderPart = value;
	}

	public bool PrependHeaders() {
		return prependHeaders;
	}

	public void PrependHeaders(bool value) {
		prependHeaders = value;
	}

	public int Engine() {
		return engine;
	}

	/// <summary>
	/// Rejects 0 with error 665; any other value is stored.
	/// </summary>
	public void Engine(int value) {
		if (value == 0) {
			throw new EngineException(665,
			"It is not supported in the current platform.");
		}
		engine = value;
	}

	public bool StrictParameters() {
		return strictParameters;
	}

	public void StrictParameters(bool value) {
		strictParameters = value;
	}

	public bool IncludeHeadersInSignature() {
		return includeHeadersInSignature;
	}

	public void IncludeHeadersInSignature(bool value) {
		includeHeadersInSignature = value;
	}

	public bool IncludeHeadersInVerify() {
		return includeHeadersInVerify;
	}

	public void IncludeHeadersInVerify(bool value) {
		includeHeadersInVerify = value;
	}

	public bool ValidateKeys() {
		return validateKeys;
	}

	public void ValidateKeys(bool value) {
		validateKeys = value;
	}

	public bool CheckRevocation() {
		return checkRevocation;
	}

	public void CheckRevocation(bool value) {
		checkRevocation = value;
	}

	/// <summary>
	/// The status text cannot be set; this always throws error 665.
	/// </summary>
	public void StatusText(String value) {
		throw new EngineException(665,
		"It is not supported in the current platform.");
	}

	public String StatusText() {
		return statusText;
	}

	/// <summary>
	/// Lowercases and trims the name. With strictParameters on, any name outside the fixed list
	/// throws error 665. Some accepted names, such as asciiarmor, timeout and gpg-path, pass
	/// validation without being stored here, and both DSA hash names write the same
	/// dsaHashSelection field.
	/// </summary>
	public void SetPgpParameter(String name, String value) {
		if (name == null || name.Trim().Length == 0) {
			throw new EngineException(665,
			"The PGP parameter name must not be empty.");
		}
		name = name.ToLower(CultureInfo.InvariantCulture).Trim();
		if (strictParameters && 
			(!name.Equals("asciiarmor") && 
			!name.Equals("homedir") && 
			!name.Equals("userid") && 
			!name.Equals("recipient-userid") && 
			!name.Equals("passphrase") && 
			!name.Equals("compressionmethod") && 
			!name.Equals("encryptingalgorithm") && 
			!name.Equals("signingalgorithm") && 
			!name.Equals("signature") && 
			!name.Equals("autoselectdsasignaturehashalgorithm") && 
			!name.Equals("ensurevaliddsasignaturehashalgorithm") && 
			!name.Equals("timeout") && 
			!name.Equals("usetempfile") && 
			!name.Equals("gpg-path"))) {
			throw new EngineException(665, 
			"The PGP parameter name is invalid (" + name + ").");
		}
		if (CompareText(name, "homedir") == 0) {
			homeDir = value;
		} else if (CompareText(name, "passphrase") == 0) {
			passphrase = value;
		} else if (CompareText(name, "userid") == 0) {
			userId = value;
		} else if (CompareText(name, "recipient-userid") == 0) {
			recipientUserId = value;
		} else if (CompareText(name, "compressionmethod") == 0) {
			compressionMethod = value;
		} else if (CompareText(name, "encryptingalgorithm") == 0) {
			encryptingAlgorithm = value;
		} else if (CompareText(name, "signingalgorithm") == 0) {
			// Goes through SetSigningAlgorithm, so an unknown algorithm throws error 202 even when
			// strictParameters is off.
			SetSigningAlgorithm(value);
		} else if (CompareText(name, "autoselectdsasignaturehashalgorithm") == 0) {
			dsaHashSelection = value;
		} else if (CompareText(name, "ensurevaliddsasignaturehashalgorithm") == 0) {
			dsaHashSelection = value;
		}
		if (engine == 0) {
			SetNativeParameter(name, value);
		}
	}

	/// <summary>
	/// Maps the pgp- prefixed names to plain hash names case-insensitively: "PGP-SHA1" becomes
	/// "sha1", while "sha256" or "md5" come back unchanged.
	/// </summary>
	private static String ToHashAlgorithmName(String algorithm) {
		String lower = algorithm.ToLower(CultureInfo.InvariantCulture);
		if (lower.Equals("pgp-sha1")) {
			return "sha1";
		}
		if (lower.Equals("pgp-md5")) {
			return "md5";
		}
		return algorithm;
	}

	/// <summary>
	/// Normalizes the micalg value: "SHA1" and "pgp-sha1" both store "pgp-sha1", "md5" and
	/// "pgp-md5" stay distinct, "sha256" stays, and anything else throws error 202 and keeps the
	/// previous value. Only non-empty values are ever stored, so ConfigureProcessor always sets a
	/// hash algorithm.
	/// </summary>
	public void SetSigningAlgorithm(String algorithm) {
		algorithm = algorithm.ToLower(CultureInfo.InvariantCulture);
		if (algorithm.Equals("pgp-sha1")) {
			signingAlgorithm = "pgp-sha1";
		} else if (algorithm.Equals("sha1")) {
			signingAlgorithm = "pgp-sha1";
		} else if (algorithm.Equals("pgp-md5")) {
			signingAlgorithm = "pgp-md5";
		} else if (algorithm.Equals("md5")) {
			signingAlgorithm = "md5";
		} else if (algorithm.Equals("sha256")) {
			signingAlgorithm = "sha256";
		} else {
			throw new EngineException(202,
			"Signing algorithm " + algorithm + " not recognized.");
		}
	}

	/// <summary>
	/// Splits bytes at the first HeaderTerminator. If it starts at index 30, offset becomes 34,
	/// contentType takes bytes 0 to 31 (the headers plus the terminator's first two bytes), and
	/// data keeps bytes from 34 on. Without a terminator, contentType becomes empty and data is
	/// left whole.
	/// </summary>
	protected internal void SplitContent() {
		ByteBuffer buffer = new ByteBuffer();
		buffer.SetData(data);
		int offset = buffer.IndexOf(ProcessorBase.HeaderTerminator);
		offset = offset == -1 ? 0 : offset + 4;
		contentType = offset >= 2 ? StringUtil.FromBytes(buffer.GetRange(0, offset - 2)) : "";
		data = buffer.GetFrom(offset);
	}

	/// <summary>
	/// Clears only the content and header text; keys and settings are kept.
	/// </summary>
	public void Reset() {
		data = new byte[0];
		contentType = "";
	}

	/// <summary>
	/// With prependHeaders and mime both set, the header text and a line break are encrypted along
	/// with the body. DecryptContent later separates them again through SplitContent.
	/// </summary>
	public void EncryptContent(bool mime, bool sign) {
		ByteBuffer buffer = new ByteBuffer();
		if (prependHeaders && mime) {
			buffer.Append(StringUtil.ToBytes(contentType));
			buffer.Append(ProcessorBase.LineBreak);
		}
		buffer.Append(data);
		byte[] input = buffer.ToArray();

		byte[] output = engine == EngineLegacy ? EncryptNative(input, sign) : EncryptManaged(input, sign);
		// Builds two parts: an application/pgp-encrypted control part with a version line, then
		// the ciphertext as application/octet-stream. DecryptContent reads the ciphertext from
		// part index 1. The boundary is quoted unless plainBoundary is set.
		if (mime) {
			RequestContextBase builder = new RequestContextBase(null, this);
			builder.SetHeadersEnabled(false);
			builder.SetPlainBoundary(plainBoundary);
			builder.SetNoPreamble(noPreamble);
			builder.GetParts().AddPart(new ContentTypeParser(
			"Content-Type: application/pgp-encrypted", 0, 
			StringUtil.ToAsciiBytes("Version: 1\r\n")));
			builder.GetParts().AddPart(new ContentTypeParser(
			"Content-Type: application/octet-stream", 0, output));
			builder.Build();
			data = builder.GetMessage();
			contentType = "Content-Type: multipart/encrypted; protocol=\"" +
			"application/pgp-encrypted\"; boundary=" + 
			(!plainBoundary ? "\"" : "") + builder.GetBoundary() + (!plainBoundary ? "\"" : "");
		} else {
			// Without mime, data becomes a copy of the ciphertext and contentType is left as it
			// was.
			data = StringUtil.CopyBytes(output);
		}
	}

	/// <summary>
	/// Computes a detached signature over the body, prepending the header text only when
	/// includeHeadersInSignature and mime are both set. VerifySignature rebuilds the same bytes
	/// only if includeHeadersInVerify matches that choice.
	/// </summary>
	public void SignContent(bool mime) {
		ByteBuffer buffer = new ByteBuffer();
		if (includeHeadersInSignature && mime) {
			buffer.Append(StringUtil.ToBytes(contentType));
			buffer.Append(ProcessorBase.LineBreak);
		}
		buffer.Append(data);
		byte[] input = buffer.ToArray();

		byte[] signature = engine == EngineLegacy ? 
		SignNative(input) : SignManaged(input);
		if (mime) {
			RequestContextBase builder = new RequestContextBase(null, this);
			builder.SetHeadersEnabled(false);
			builder.SetPlainBoundary(plainBoundary);
			builder.SetNoPreamble(noPreamble);
			// With useHeaderPart, the first part carries the original content type header;
			// otherwise it gets an empty one.
			if (useHeaderPart) {
				builder.GetParts().AddPart(new ContentTypeParser(
				contentType, 0, data));
			} else {
				ContentTypeParser part = new ContentTypeParser("", -1, data);
				part.SetContentTypeHeader("");
				builder.GetParts().AddPart(part);
			}
			builder.GetParts().AddPart(new ContentTypeParser(
			"Content-Type: application/pgp-signature", 0, signature));
			builder.Build();
			data = builder.GetMessage();
			// Unlike the encrypted header, this one ends with NewLine, and micalg carries the
			// stored signingAlgorithm, such as "pgp-sha1".
			contentType = "Content-Type: multipart/signed; " +
			"protocol=\"application/pgp-signature\"; micalg=" + 
			signingAlgorithm +  "; boundary=" + 
			(!plainBoundary ? "\"" : "") + builder.GetBoundary() + (!plainBoundary ? "\"" : "") + 
			NewLine;
		} else {
			// Without mime, only the signature is kept: data is replaced and the signed body is no
			// longer held here.
			data = StringUtil.CopyBytes(signature);
		}
	}

	/// <summary>
	/// A contentType without "boundary" is treated as raw ciphertext. Otherwise the message is
	/// parsed and part index 1, the octet-stream part that EncryptContent builds, is decrypted. The
	/// plaintext is then split into contentType and data.
	/// </summary>
	public void DecryptContent() {
		byte[] input = null;
		if (contentType.ToLower(
		CultureInfo.InvariantCulture).IndexOf(
		"boundary", StringComparison.Ordinal) == -1) {
			input = data;
		} else {
			RequestContextBase parser = new RequestContextBase(null, this);
			parser.SetPlainBoundary(plainBoundary);
			parser.SetNoPreamble(noPreamble);
			parser.SetHeaders(contentType);
			parser.SetMessage(data);
			parser.Parse();
			input = parser.GetPart(1).GetContent();
		}
		byte[] output = engine == EngineLegacy ? DecryptNative(input) : DecryptManaged(input);
		data = output;
		SplitContent();
	}

	/// <summary>
	/// Returns true or throws, since VerifyManaged has no false path. Parsing overwrites data and
	/// contentType with the first part before verifying, so both hold the signed content even when
	/// verification then fails.
	/// </summary>
	public bool VerifySignature() {
		byte[] signature = null;
		byte[] signedData = null;
		try {
			RequestContextBase parser = new RequestContextBase(null, this);
			parser.SetPlainBoundary(plainBoundary);
			parser.SetNoPreamble(noPreamble);
			if (contentType.ToLower(CultureInfo.InvariantCulture).
			IndexOf("application/pgp-signature", 
			StringComparison.Ordinal) == -1) {
				throw new EngineException(0, 
				"Data is not PGP signed data.");
			}
			parser.SetHeaders(contentType);
			parser.SetMessage(data);
			parser.Parse();
			data = parser.GetPart(0).GetContent();
			contentType = parser.GetPart(0).GetHeaders();
			signature = parser.GetPart(1).GetContent();
			if (parser.GetPart(1).GetContentTypeHeader().ToLower(
			CultureInfo.InvariantCulture).IndexOf(
			"application/pgp-signature", 
			StringComparison.Ordinal) == -1) {
				throw new EngineException(0, 
				"Unable to find PGP signature.");
			}
			ByteBuffer buffer = new ByteBuffer();
			if (includeHeadersInVerify) {
				buffer.Append(StringUtil.ToBytes(contentType));
				buffer.Append(ProcessorBase.LineBreak);
			}
			buffer.Append(data);
			signedData = buffer.ToArray();
		} catch (Exception error) {
			// Unwraps any chain of TargetInvocationException so the message names the innermost
			// error, then rethrows it as error 665.
			while (error is TargetInvocationException) {
				error = error.InnerException;
			}
			String message = 
			"Unable to verify signature: " + EngineException.GetMessage(error);
			throw new EngineException(error, 665, message);
		}

		return engine != EngineLegacy ? VerifyManaged(signature, signedData) :
		VerifyNative(signature, signedData);
	}

	/// <summary>
	/// The native paths all throw error 665, and SetNativeParameter does nothing.
	/// </summary>
	byte[] EncryptNative(byte[] input, bool sign) {
		throw new EngineException(665,
		"It is not supported in the current platform.");
	}

	byte[] SignNative(byte[] input) {
		throw new EngineException(665,
		"It is not supported in the current platform.");
	}

	byte[] DecryptNative(byte[] input) {
		throw new EngineException(665,
		"It is not supported in the current platform.");
	}

	bool VerifyNative(byte[] signature, byte[] signedData) {
		throw new EngineException(665,
		"It is not supported in the current platform.");
	}

	void SetNativeParameter(String name, String value) {
	}

	/// <summary>
	/// Resets the target, then enables AutoSelectDSASignatureHashAlgorithm by default; a non-empty
	/// dsaHashSelection overrides this at the end. Keys come from certificate and privateKey when a
	/// certificate is present, otherwise from homeDir.
	/// </summary>
	private void ConfigureProcessor(PgpMessageProcessor target) {
		target.Reset();
		target.Configure("AutoSelectDSASignatureHashAlgorithm=true");
		target.SetLogLevel(compressionLevel);
		if (certificate != null && certificate.Length != 0) {
			PgpKey secretKey = new PgpKey(certificate, privateKey, "*");
			PgpKey recipientKey = new PgpKey(certificate, privateKey, "*");
			// The secret key receives passphrase through SetPrimaryUserId and userId through
			// SetPassphraseAndLoad.
			secretKey.SetPrimaryUserId(passphrase);
			secretKey.SetPassphraseAndLoad(userId);
			target.GetSecretKeys().Add(secretKey);
			// The same recipient key object is added to both the recipient list and the public key
			// list.
			recipientKey.SetPassphraseAndLoad(recipientUserId);
			target.GetRecipientKeys().Add(recipientKey);
			target.GetPublicKeys().Add(recipientKey);
		} else {
			PgpKey secretKey = new PgpKey(homeDir);
			PgpKey recipientKey = new PgpKey(homeDir);
			secretKey.SetPrimaryUserId(passphrase);
			secretKey.SetPassphraseAndLoad(userId);
			target.GetSecretKeys().Add(secretKey);
			recipientKey.SetPassphraseAndLoad(recipientUserId);
			target.GetRecipientKeys().Add(recipientKey);
			target.GetPublicKeys().Add(recipientKey);
		}
		target.SetArmored(true);
		// validateKeys feeds SetAllowOldPacketType and checkRevocation feeds SetForceV3Signature.
		target.SetAllowOldPacketType(validateKeys);
		target.SetForceV3Signature(checkRevocation);
		if (!StringUtil.IsNullOrEmpty(compressionMethod)) {
			target.SetConfiguredCompression(compressionMethod);
		}
		if (!StringUtil.IsNullOrEmpty(encryptingAlgorithm)) {
			target.SetConfiguredEncryption(encryptingAlgorithm);
		}
		if (!StringUtil.IsNullOrEmpty(signingAlgorithm)) {
			target.SetHashAlgorithm(ToHashAlgorithmName(signingAlgorithm));
		}
		if (!StringUtil.IsNullOrEmpty(dsaHashSelection)) {
			target.Configure("AutoSelectDSASignatureHashAlgorithm="
			+ dsaHashSelection);
		}
	}

	/// <summary>
	/// Creates a new processor per call. Any failure is wrapped as error 665, with a message naming
	/// either sign-and-encrypt or encrypt.
	/// </summary>
	private byte[] EncryptManaged(byte[] input, bool sign) {
		try {
			PgpMessageProcessor worker = new PgpMessageProcessor(this, Context);
			ConfigureProcessor(worker);
			worker.SetInputMessage(input);
			if (sign) {
				worker.EncryptAndSign();
			} else {
				worker.EncryptMessage();
			}
			return worker.GetOutputMessage();
		} catch (Exception error) {
			String message = "Failure to " + (sign ? "sign and encrypt" : "encrypt")
			+ " message: " + EngineException.GetMessage(error);
			throw new EngineException(error, 665, message);
		}
	}

	/// <summary>
	/// A detached signature is requested, so the output holds only the signature, not the input.
	/// </summary>
	private byte[] SignManaged(byte[] input) {
		try {
			PgpMessageProcessor worker = new PgpMessageProcessor(this, Context);
			ConfigureProcessor(worker);
			worker.SetInputMessage(input);
			worker.SetDetachedSignature(true);
			worker.SignMessage();
			return worker.GetOutputMessage();
		} catch (Exception error) {
			String message = "Unable to compute signature: " + EngineException.GetMessage(error);
			throw new EngineException(error, 665, message);
		}
	}

	/// <summary>
	/// Reuses the shared processor, whose keys ReportHostPair and ReportCredentials update when
	/// callbacks arrive.
	/// </summary>
	private byte[] DecryptManaged(byte[] input) {
		try {
			ConfigureProcessor(processor);
			processor.SetInputMessage(input);
			processor.DecryptAndVerifyMessage();
			return processor.GetOutputMessage();
		} catch (Exception error) {
			String message = "Unable to decrypt: " + EngineException.GetMessage(error);
			throw new EngineException(error, 665, message);
		}
	}

	private bool VerifyManaged(byte[] signature, byte[] signedData) {
		try {
			ConfigureProcessor(processor);
			// The detached signature is passed as an ASCII string produced by StringUtil.Encode
			// with mode 8, while the signed bytes go in as the input message.
			String setting = "DetachedSignatureData=" + 
			StringUtil.ToAsciiString(StringUtil.Encode(8, signature));
			processor.Configure(setting);
			processor.SetDetachedSignature(true);
			processor.SetInputMessage(signedData);
			processor.VerifyMessage();
			return true;
		} catch (Exception error) {
			String message = "Unable to decrypt: " + EngineException.GetMessage(error);
			throw new EngineException(error, 665, message);
		}
	}

	/// <summary>
	/// Forwards to the owner's reporter when there is one; otherwise the call is ignored, as in the
	/// other pass-through Report methods.
	/// </summary>
	public void ReportAddressList(String first, String second, String[] values) {
		if (reporter != null) {
			reporter.ReportAddressList(first, second, values);
		}
	}

	/// <summary>
	/// When no userId is configured, loads the shared processor's first secret key with the first
	/// argument, then forwards the call.
	/// </summary>
	public void ReportHostPair(String first, String second) {
		if (StringUtil.IsNullOrEmpty(userId) && processor.GetSecretKeys().Size() > 0) {
			PgpKey key = (PgpKey) processor.GetSecretKeys().ItemAt(0);
			key.SetPassphraseAndLoad(first);
		}
		if (reporter != null) {
            reporter.ReportHostPair(first, second);
		}
	}

	/// <summary>
	/// When no recipientUserId is configured, loads the shared processor's first public key with
	/// the first argument, then forwards the call.
	/// </summary>
	public void ReportCredentials(String first, String second, String third) {
		if (StringUtil.IsNullOrEmpty(recipientUserId) && processor.GetPublicKeys().Size() > 0) {
			PgpKey key = (PgpKey) processor.GetPublicKeys().ItemAt(0);
			key.SetPassphraseAndLoad(first);
		}
		if (reporter != null) {
            reporter.ReportCredentials(first, second, third);
		}
	}

	public void ReportHostPort(String host, int port) {
		if (reporter != null) {
            reporter.ReportHostPort(host, port);
		}
	}

	public void ReportHost(String host) {
		if (reporter != null) {
            reporter.ReportHost(host);
		}
	}

	public void ReportRange(long position, int offset, int count, bool[] flags) {
		if (reporter != null) {
            reporter.ReportRange(position, offset, count, flags);
		}
	}

}
}
