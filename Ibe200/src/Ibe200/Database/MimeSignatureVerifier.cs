using System;
using System.Globalization;
using System.Security.Cryptography;
using Core;

namespace Ibe200.Database
{
	// Verifies and decodes a S/MIME MIME message.
	internal class MimeSignatureVerifier : IBlockSink
	{
		private IBlockWriter recordWriter;
		private ContentInfo contentInfo;
		private CertificateHandle signerCertificate;
		private Core.ObjectList signerCertificates;
		private Core.ObjectList includedCertificates;
		private HashAlgorithm md5Hash;
		private HashAlgorithm sha1Hash;
		private HashAlgorithm sha256Hash;
		private HashAlgorithm sha384Hash;
		private HashAlgorithm sha512Hash;
		private HashAlgorithm sha224Hash;
		private byte[] pendingInput = new byte[0];
		private byte[] computedDigest = new byte[0];
		private byte[] detachedSignature = new byte[0];
		private byte[] boundary = new byte[0];
		private const int StateFindStartBoundary = 0;
		private const int StateReadHeader = 1;
		private const int StateReadContent = 2;
		private const int StateSkipSignatureHeader = 3;
		private const int StateReadSignature = 4;
		private const int StateDone = 5;
		private int state;
		private ByteBuffer buffer = new ByteBuffer();
		private Core.ObjectList additionalCertificates = new Core.ObjectList();
		private Base64Decoder base64Decoder;
		private bool detectEncoding = true;
		private int contentLength;
		private PemReader pemReader = new PemReader();
		private byte[] contentBuffer = new byte[65536];
		private string digestAlgorithm = "";
		private bool normalizeLineEndings;
		private bool requireRsaPss;
		private string smimeCapabilities = "";
		private string signingTime = "";
		private string signatureAlgorithm = "";
		private bool skipSignatureCheck;
		private bool checkChain;
		private IBasicEvents eventSink;
		private Core.StreamHelper detachedContent;
		private ILogSink logger;

		// Sets up a message for verifying and decrypting a complete MIME message.
		internal MimeSignatureVerifier(IBasicEvents events, IBlockWriter writer, Core.ObjectList certificates, string headers)
			: this(events, writer, certificates, headers, false)
		{
		}

		// Set up a message for verifying and decrypting a complete MIME message.
		internal MimeSignatureVerifier(IBasicEvents events, IBlockWriter writer, Core.ObjectList certificates, string headers, bool ignoreMicAlgorithm)
		{
			this.eventSink = events;
			this.recordWriter = writer;
			this.signerCertificates = certificates;
			this.contentInfo = new ContentInfo(this);

			try
			{
				string[] micAlgorithm = new string[] { "" };
				string[] boundaryName = new string[] { "" };
				this.ParseContentType(headers, micAlgorithm, boundaryName);
				if (boundaryName[0] != null && boundaryName[0].Length > 0)
				{
					this.boundary = StringUtil.GetAsciiBytes("--" + boundaryName[0]);
					Log(this.logger, 1, "VERIFY", "Input message boundary: " + boundaryName[0]);
				}

				if (ignoreMicAlgorithm)
				{
					micAlgorithm[0] = "";
				}

				// Are there specific algorithms required for the signature?
				if (StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha1") || StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha-1"))
				{
					this.sha1Hash = CipherFactory.CreateHash("sha1");
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgorithm[0], "md5"))
				{
					this.md5Hash = CipherFactory.CreateHash("md5");
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha-256") || StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha256"))
				{
					this.sha256Hash = CipherFactory.CreateHash("sha-256");
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha-384") || StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha384"))
				{
					this.sha384Hash = CipherFactory.CreateHash("sha-384");
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha-512") || StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha512"))
				{
					this.sha512Hash = CipherFactory.CreateHash("sha-512");
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha-224") || StringUtil.EqualsIgnoreCase(micAlgorithm[0], "sha224"))
				{
					this.sha224Hash = CipherFactory.CreateHash("sha-224");
				}
				else
				{
					this.sha1Hash = CipherFactory.CreateHash("sha1");
					try
					{
						this.md5Hash = CipherFactory.CreateHash("md5");
					}
					catch (Exception)
					{
					}
					this.sha256Hash = CipherFactory.CreateHash("sha-256");
					this.sha384Hash = CipherFactory.CreateHash("sha-384");
					this.sha512Hash = CipherFactory.CreateHash("sha-512");
					try
					{
						this.sha224Hash = CipherFactory.CreateHash("sha-224");
					}
					catch (Exception)
					{
					}
				}
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ErrorCodes.ErrorCode220, ex.Message);
			}
		}

		// Gets the computed message digest as an array of bytes
		public byte[] GetVerifiedContent()
		{
			return this.computedDigest;
		}

		// Gets the signer certificate, which is the certificate used to sign the message
		public CertificateHandle GetSignerCertificate()
		{
			return this.signerCertificate;
		}

		// Sets the certificates to use during verification. If
		// internal certificates exist they will be examined instead.
		public void SetSignerCertificates(Core.ObjectList certificates)
		{
			this.signerCertificates = certificates;
		}

		// Gets all certificates encapsulated in a signed message,
		// an empty list if no signed or no certificates were encapsulated
		// in the signed message
		public Core.ObjectList GetEmbeddedCertificates()
		{
			return includedCertificates;
		}

		// Gets certificates in the certificate chain that were not included in the signed message
		public Core.ObjectList GetAdditionalCertificates()
		{
			return additionalCertificates;
		}

		// Gets the name of the algorithm used to digest the message
		public string GetDigestAlgorithm()
		{
			return this.digestAlgorithm;
		}

		// Gets the name of the algorithm used to create the signature.
		public string GetSignatureAlgorithm()
		{
			return this.signatureAlgorithm;
		}

		// Gets the S/MIME capabilities announced in the signed attributes.
		public string GetSmimeCapabilities()
		{
			return this.smimeCapabilities;
		}

		// <summary>Gets the SigningTime of the message which is retrieved from the
		// SigningTime attribute of the message.</summary>
		public string GetSigningTime()
		{
			return this.signingTime;
		}

		// Gets whether line endings of the content are converted to CRLF before hashing.
		public bool GetNormalizeLineEndings()
		{
			return this.normalizeLineEndings;
		}

		public void SetNormalizeLineEndings(bool value)
		{
			this.normalizeLineEndings = value;
		}

		// VerifyOptions.RequireRsaPss
		public void SetRequireRsaPss(bool value)
		{
			this.requireRsaPss = value;
		}

		// If provided, this stream must contain the complete unsigned content
		// that is used to verify a signed detached message.
		public void SetDetachedContent(Core.StreamHelper content)
		{
			this.detachedContent = content;
		}

		// Set Log Settings.
		public void SetLogger(ILogSink value)
		{
			this.logger = value;
		}

		public void SetSkipSignatureCheck(bool value)
		{
			this.skipSignatureCheck = value;
		}

		// Set this property to true to check for issues with the certificate chain when a certificate is returned.
		public void SetCheckChain(bool value)
		{
			this.checkChain = value;
		}

		// Performs partial processing, given a specific chunk.  If processing is
		// to take place in fixed amounts per invocation, then the length of the buffer
		// will specify that amount.
		public int ProcessInput(byte[] data, int offset, int count)
		{
			try
			{
				if (this.boundary.Length != 0)
				{
					int index;
					int end = offset + count;
					byte[] chunk;

					// Start by searching for start boundary.
					if (this.state == StateFindStartBoundary)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOf(this.boundary);
						if (index < 0)
						{
							return 0;
						}
						// Toss everything up to and including the first line break afterwards.
						this.buffer.Remove(0, index + this.boundary.Length + 2); // We don't follow the spec here, we assume CR+LF
						this.state = StateReadHeader;
					}

					// Next search for an empty line separating the header from the body.
					if (this.state == StateReadHeader)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOf(ProcessorBase.HeaderSeparator);
						if (index < 0)
						{
							if (!SmimeDecoder.LooksLikeHeaders(this.buffer.ToArray(), false))
							{
								this.state = StateReadContent;
							}
							return 0;
						}

						// Check to see if we got the separator all at once.  This is unlikely,
						// but possible since we might not be getting one line at a time.
						if (SmimeDecoder.LooksLikeHeaders(this.buffer.ToArray(), true) && ByteBuffer.FindIndex(this.buffer.ToArray(), this.boundary) >= index)
						{
							// Everything up to and including the separator is the header.
							chunk = this.buffer.Slice(0, index + ProcessorBase.HeaderSeparator.Length); // We don't follow the spec exactly here, we assume CR/LF.
							this.buffer.Remove(0, index + ProcessorBase.HeaderSeparator.Length);

							// Hash the header.
							this.HashBytes(chunk);
							this.recordWriter.WriteRecord(chunk, 0, chunk.Length, false);
						}

						// Next search for the trailing boundary.  Everything before it is the content.
						this.state = StateReadContent;
					}

					if (this.state == StateReadContent)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOf(this.boundary);
						if (index < 0)
						{
							// If the amount remaining in the buffer is less than the length of the
							// marker, then we must include what we have.
							if (this.buffer.GetLength() <= this.boundary.Length + 2)
							{
								return 0;
							}
							// Read what we can without overlapping any potential boundary.
							chunk = this.buffer.Slice(0, this.buffer.GetLength() - (this.boundary.Length + 2)); // We don't follow the spec here, we assume CR+LF
							int consumed = chunk.Length;
							if (this.normalizeLineEndings)
							{
								chunk = ToCrLf(chunk);
							}
							this.HashBytes(chunk);
							this.buffer.Remove(0, consumed);
							this.recordWriter.WriteRecord(chunk, 0, chunk.Length, false);
							return 0;
						}

						// Hash the content, not including the last line break.
						if (index > 1)
						{
							chunk = this.buffer.Slice(0, index - 2); // This doesn't follow the spec exactly, we assume CR+LF
							if (this.normalizeLineEndings)
							{
								chunk = ToCrLf(chunk);
							}
							this.HashBytes(chunk);
							this.buffer.Remove(0, index + this.boundary.Length + 2); // We don't follow the spec here, we assume CR+LF
							this.recordWriter.WriteRecord(chunk, 0, chunk.Length, true);
						}

						// Next search for the end of the signature part's header.  Everything before it is discarded.
						this.state = StateSkipSignatureHeader;
					}

					if (this.state == StateSkipSignatureHeader)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOf(ProcessorBase.HeaderSeparator);
						if (index < 0)
						{
							return 0;
						}
						// Everything before it is junk, discard it.
						this.buffer.Remove(0, index + 4); // We don't follow the spec here, we assume CR+LF
						this.state = StateReadSignature;
					}

					// Finally, we search for the closing boundary.
					if (this.state == StateReadSignature)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOf(this.boundary);
						if (index >= 0)
						{
							// Everything before it is the signature.
							this.detachedSignature = this.buffer.Slice(0, index); // This doesn't follow the spec exactly, we assume CR+LF
							this.state = StateDone;
						}
					}

					return 0;
				}

				if (this.pemReader.ProcessChunk(data, offset, count))
				{
					// PEM (+Base64) Encoded message.
					data = this.pemReader.GetOutputBuffer();
					offset = this.pemReader.GetOutputOffset();
					count = this.pemReader.GetOutputLength();
					if (count == 0)
					{
						return 0;
					}
					if (this.pemReader.HasEndMarker())
					{
						Log(logger, 1, "INFO", "Input message PEM encoded");
					}

					// We need a Base64 decoder when the input is PEM.
					if (this.base64Decoder == null && this.pemReader.HasEndMarker())
					{
						this.detectEncoding = false;
						this.base64Decoder = new Base64Decoder();
					}
				}
				if (this.detectEncoding)
				{
					if (SmimeDecoder.LooksLikeText(data, offset, count))
					{
						Log(logger, 1, "INFO", "Input message Base64 encoded");
						this.base64Decoder = new Base64Decoder();
					}
					this.detectEncoding = false;
				}

				// Base64 encoded?
				if (this.base64Decoder != null)
				{
					data = this.base64Decoder.Decode(data, offset, count);
					offset = 0;
					count = data.Length;
				}
				byte[] combined = new byte[this.pendingInput.Length + count];
				Core.ArrayCopyHelper.Copy(this.pendingInput, 0, combined, 0, this.pendingInput.Length);
				Core.ArrayCopyHelper.Copy(data, offset, combined, this.pendingInput.Length, count);
				int decoded = this.contentInfo.Decode(combined, 0);
				this.pendingInput = new byte[combined.Length - decoded];
				Core.ArrayCopyHelper.Copy(combined, decoded, this.pendingInput, 0, combined.Length - decoded);
				return decoded;
			}
			catch (Exception ex)
			{
				if (ex is DbAccessException)
				{
					throw (DbAccessException)ex;
				}
				else if (ex is DecoderException)
				{
					throw (DecoderException)ex;
				}
				else if (ex is EngineException && ((EngineException)ex).GetCode() == 447)
				{
					throw new DbConnectionException(ex, 447, "Missing data.");
				}
				else if (ex is EngineException && ((EngineException)ex).GetCode() == 304)
				{
					throw new DbConnectionException(ex, 304, EngineException.GetMessage(ex));
				}
				throw new DbConnectionException(ex, ErrorCodes.ErrorCode196, "Signature is not a correct PKCS7 signature.");
			}
		}

		// Completes processing, updates our properties.
		public void FinishVerification()
		{
			try
			{
				byte[] remaining = this.pemReader.TakeCompletedBlock();
				if (remaining != null)
				{
					this.ProcessInput(remaining, 0, remaining.Length);
				}

				// If the detached content stream is not used, hash anything left in the buffer
				if (this.contentLength > 0 && this.detachedContent == null)
				{
					this.UpdateHashes(this.contentBuffer, 0, this.contentLength);
					this.recordWriter.WriteRecord(this.contentBuffer, 0, this.contentLength, true);
				}

				// Decode the signature collected from the multipart message.
				if (this.boundary.Length != 0)
				{
					Log(logger, 3, "VERIFY", "Detach message signature:  (" + this.detachedSignature.Length + ") " + StringUtil.ToHex(this.detachedSignature));
					this.detachedSignature = DecodeSignature(this.detachedSignature);
					this.contentInfo.Parse(this.detachedSignature);
				}

				if (this.detachedContent != null)
				{
					int read = 0;
					byte[] chunk = new byte[65536];
					while ((read = this.detachedContent.Read(chunk)) > 0)
					{
						this.UpdateHashes(chunk, 0, read);
						this.recordWriter.WriteRecord(chunk, 0, read, false);
					}
				}

				SignatureRequest result = this.VerifySignedData(this.contentInfo, this.eventSink, this.FinishHash(this.md5Hash), this.FinishHash(this.sha1Hash),
					this.FinishHash(this.sha256Hash), this.FinishHash(this.sha384Hash), this.FinishHash(this.sha512Hash), this.FinishHash(this.sha224Hash));
				this.digestAlgorithm = result.contentType;
				this.computedDigest = result.content;
				this.signerCertificate = result.certificate;
				this.smimeCapabilities = result.signatureAlgorithm;
				this.signatureAlgorithm = result.digestAlgorithm;
				this.signingTime = result.hashAlgorithmOid;
			}
			catch (Exception ex)
			{
				if (ex is EngineException)
				{
					EngineException engineError = (EngineException)ex;
					throw new DbConnectionException(engineError, engineError.GetCode(), engineError.GetDescription());
				}
				throw new DbConnectionException(ex, ErrorCodes.ErrorCode196, EngineException.GetMessage(ex));
			}
		}

		public SignatureRequest VerifyDetached(byte[] content, byte[] signature)
		{
			try
			{
				ContentInfo signatureInfo = new ContentInfo(null);

				signatureInfo.Parse(signature);

				return this.VerifySignedData(signatureInfo, null, HashProvider.ComputeHash("md5", content), HashProvider.ComputeHash("sha1", content),
					HashProvider.ComputeHash("sha-256", content), HashProvider.ComputeHash("sha-384", content), HashProvider.ComputeHash("sha-512", content), HashProvider.ComputeHash("sha-224", content));
			}
			catch (Exception ex)
			{
				if (ex is EngineException)
				{
					EngineException engineError = (EngineException)ex;
					throw new DbConnectionException(engineError, engineError.GetCode(), engineError.GetDescription());
				}
				throw new DbConnectionException(ex, ErrorCodes.ErrorCode196, EngineException.GetMessage(ex));
			}
		}

		private SignatureRequest VerifySignedData(ContentInfo content, IBasicEvents events, byte[] md5Digest, byte[] sha1Digest, byte[] sha256Digest, byte[] sha384Digest, byte[] sha512Digest, byte[] sha224Digest)
		{
			// Make sure we consumed all data in the input stream.
			if (!content.IsComplete)
			{
				throw new DbConnectionException(447, "No more data.");
			}

			// Make sure it's really a PKCS7 signature.
			if (!(content.Content.InnerValue is SignedData))
			{
				throw new DbConnectionException(ErrorCodes.ErrorCode196, "Signature is not a correct PKCS7 signature.");
			}

			// Now get the object as a signed data.
			SignedData signedData = (SignedData)content.Content.InnerValue;

			// Decode included certs (if any).
			this.includedCertificates = this.DecodeCertificates(signedData);

			// Make sure there is at least one signer.
			if (signedData.SignerInfos.GetChildCount() <= 0)
			{
				throw new DbConnectionException(ErrorCodes.ErrorCode196, "Message was signed by multiple signers, or none.");
			}

			if (signedData.DigestAlgorithms.GetChildCount() != 1)
			{
				throw new DbConnectionException(ErrorCodes.ErrorCode196, "Signed message contained multiple message digests, or else none.");
			}

			// If they only asked for the digest, don't do any more work, and return.
			if (this.skipSignatureCheck && events != null)
			{
				this.ReportSignerDigests(signedData);
				return new SignatureRequest();
			}

			try
			{
				// Check signer info.
				LogCertificates(this.logger, "VERIFY", signedData);
				LogSignerInfos(this.logger, "VERIFY", signedData);
			}
			catch (Exception)
			{
			}

			// With one signer, don't use an exception list.
			if (signedData.SignerInfos.GetChildCount() == 1)
			{
				return this.VerifySigner(content, 0, events, md5Digest, sha1Digest, sha256Digest, sha384Digest, sha512Digest, sha224Digest);
			}

			DbConnectionException firstError = null;
			// Multiple signers. Try each one until one is successful.
			for (int index = 0; index < signedData.SignerInfos.GetChildCount(); index++)
			{
				try
				{
					return this.VerifySigner(content, index, events, md5Digest, sha1Digest, sha256Digest, sha384Digest, sha512Digest, sha224Digest);
				}
				catch (DbConnectionException ex)
				{
					// Keep the first exception.
					if (index == 0)
					{
						firstError = ex;
					}
				}
			}
			throw firstError;
		}

		// Look at each signer's info and check to see if it supports the mode
		// where digests are used rather than implicit authenticated attributes.
		// If so, export that digest.
		private void ReportSignerDigests(SignedData signedData)
		{
			string issuer;
			string serialNumber;
			byte[] certificateData = ProcessorBase.EmptyBytes;

			for (int index = 0; index < signedData.SignerInfos.GetChildCount(); index++)
			{
				SignerInfo signerInfo = (SignerInfo)signedData.SignerInfos.GetChild(index);
				issuer = KeyIdentifierHelper.FormatDistinguishedName(signerInfo.IssuerAndSerial.RawName.ParsedName);
				serialNumber = StringUtil.ToHex(signerInfo.IssuerAndSerial.RawValue.Bytes);
				byte[] subjectKeyId = signerInfo.SubjectKeyId.Bytes;

				EngineException[] findError = new EngineException[1];
				CertificateHandle certificate = this.FindCertificate(issuer, serialNumber, subjectKeyId, this.includedCertificates, false, this.logger, findError);
				if (findError[0] != null)
				{
					throw findError[0];
				}
				if (certificate != null)
				{
					certificateData = certificate.GetRawData();
				}

				// Call the event handler, so any interested party can use it.
				if (this.eventSink != null)
				{
					this.eventSink.OnBinaryPartAdded(issuer, serialNumber, StringUtil.ToHex(subjectKeyId), certificateData);
				}
			}
		}

		// Logs the certificates that were included in a PKCS7 signature.
		// logger: logging settings
		// method: method name
		// signedData: PKCS7 structure that contains the certificates to be logged.
		public static void LogCertificates(ILogSink logger, string method, SignedData signedData)
		{
			if (logger == null || (logger.GetLogLevel() < 2 || !logger.IsEnabled()))
			{
				return;
			}

			Log(logger, 2, method, "Certificate count: " + signedData.Certificates.GetChildCount());

			for (int index = 0; index < signedData.Certificates.GetChildCount(); index++)
			{
				ExtendedCertificateOrCertificate entry = (ExtendedCertificateOrCertificate)signedData.Certificates.GetChild(index);
				Log(logger, 2, method, "-----BEGIN Certificate " + index + "-----");
				if (entry.Certificate != null)
				{
					Log(logger, 2, method, "CertInfoType Certificate");

					LogCertificate(logger, method, entry.Certificate);
				}
				else if (entry.ExtendedCertificate != null)
				{
					Log(logger, 2, method, "CertInfoType ExtendedCertificate");

					ExtendedCertificate extended = entry.ExtendedCertificate;
					Log(logger, 2, method, "CMSVersion      : " + extended.Info.Version.IntValue);

					LogCertificate(logger, method, extended.Info.Certificate);
					Log(logger, 2, method, "UnauthAttributes: " + StringUtil.ToHex(extended.Info.Extensions.Bytes));
					Log(logger, 2, method, "SignatureAlg    : " + extended.Algorithm.Algorithm.Id + " (" + KeyIdentifierHelper.GetSignatureAlgorithmName(extended.Algorithm.Algorithm.Id) + ")");
					Log(logger, 2, method, "SignatureVal    : (" + extended.Signature.Bytes.Length + " bytes) " + StringUtil.ToHex(extended.Signature.Bytes));
				}
				Log(logger, 2, method, "-----END Certificate " + index + "-----");
			}
		}

		private static void LogCertificate(ILogSink logger, string method, Certificate2 certificate)
		{
			if (logger == null || (logger.GetLogLevel() < 2 || !logger.IsEnabled()))
			{
				return;
			}

			TbsCertificate tbs = certificate.TbsCertificate;
			Log(logger, 2, method, "Version          : " + ((VersionNumber)tbs.Version.InnerValue).IntValue);
			Log(logger, 2, method, "Issuer           : " + KeyIdentifierHelper.NormalizeDistinguishedName(KeyIdentifierHelper.FormatDistinguishedName(tbs.Issuer.ParsedName)));
			Log(logger, 2, method, "SerialNumber     : " + StringUtil.ToHex(tbs.SerialNumber.Bytes));
			Log(logger, 2, method, "Subject          : " + KeyIdentifierHelper.FormatDistinguishedName(tbs.Subject.ParsedName));
			Log(logger, 2, method, "ValidityFrom     : " + tbs.Validity.RValue.GetFullYearTime());
			Log(logger, 2, method, "ValidityTo       : " + tbs.Validity.SValue.GetFullYearTime());
			Log(logger, 2, method, "PublicKeyAlg     : " + tbs.SubjectPublicKeyInfo.Algorithm.Algorithm.Id + KeyIdentifierHelper.GetOidName(tbs.SubjectPublicKeyInfo.Algorithm.Algorithm.Id));
			if (tbs.IssuerUniqueId.IsPresent())
			{
				Log(logger, 2, method, "IssuerUniqueID   : " + StringUtil.ToHex(tbs.IssuerUniqueId.Bytes));
			}
			if (tbs.SubjectUniqueId.IsPresent())
			{
				Log(logger, 2, method, "SubjectUniqueID  : " + StringUtil.ToHex(tbs.SubjectUniqueId.Bytes));
			}
			if (tbs.Extensions.IsPresent())
			{
				Log(logger, 2, method, "Extensions       : " + StringUtil.ToHex(tbs.Extensions.Bytes));
			}

			Log(logger, 2, method, "SignatureAlg     : " + certificate.CertSignatureAlgorithm.Algorithm.Id + " (" + KeyIdentifierHelper.GetSignatureAlgorithmName(certificate.CertSignatureAlgorithm.Algorithm.Id) + ")");
			Log(logger, 2, method, "SignatureVal     : (" + certificate.Signature.Bytes.Length + " bytes) " + StringUtil.ToHex(certificate.Signature.Bytes));
		}

		// Logs the SignerInfos that were included in a PKCS7 signature.
		public static void LogSignerInfos(ILogSink logger, string method, SignedData signedData)
		{
			if (logger == null || (logger.GetLogLevel() < 2 || !logger.IsEnabled()))
			{
				return;
			}

			Log(logger, 2, method, "SignerInfo count : " + signedData.SignerInfos.GetChildCount());

			for (int index = 0; index < signedData.SignerInfos.GetChildCount(); index++)
			{
				SignerInfo signerInfo = (SignerInfo)signedData.SignerInfos.GetChild(index);

				Log(logger, 2, method, "-----BEGIN SignerInfo " + index + "-----");
				Log(logger, 2, method, "CMSVersion   : " + signerInfo.Version.IntValue);
				if (signerInfo.SubjectKeyId.Bytes.Length != 0)
				{
					Log(logger, 2, method, "SubjectKeyIdentifier : " + StringUtil.ToHex(signerInfo.SubjectKeyId.Bytes));
				}
				else
				{
					Log(logger, 2, method, "Issuer       : " + KeyIdentifierHelper.FormatDistinguishedName(signerInfo.IssuerAndSerial.RawName.ParsedName));
					Log(logger, 2, method, "SerialNumber : " + StringUtil.ToHex(signerInfo.IssuerAndSerial.RawValue.Bytes));
				}

				Log(logger, 2, method, "DigestAlg    : " + signerInfo.DigestAlgorithm.Algorithm.Id + " (" + AlgorithmOids.GetDigestName(signerInfo.DigestAlgorithm.Algorithm.Id) + ")");

				if (signerInfo.SignedAttributes.IsPresent())
				{
					for (int attributeIndex = 0; attributeIndex < signerInfo.SignedAttributes.GetChildCount(); attributeIndex++)
					{
						Attribute attribute = (Attribute)signerInfo.SignedAttributes.GetChild(attributeIndex);
						Asn1Element value = attribute.AttributeValueList.GetChild(0);
						if (attribute.AttributeOid.Id.Equals("1.2.840.113549.1.9.4"))
						{
							Asn1OctetString digest = new Asn1OctetString();
							digest.Parse(value.GetEncoded());
							Log(logger, 2, method, "Signed digest: " + StringUtil.ToHex(digest.Bytes));
						}
						else
						{
							Log(logger, 2, method, "SignedAttr " + attributeIndex + " : (" + attribute.AttributeOid.Id + ") " + StringUtil.ToHex(value.GetEncoded()));
						}
					}
				}

				Log(logger, 2, method, "SignatureAlg : " + signerInfo.SignatureAlgorithm.Algorithm.Id + " (" + KeyIdentifierHelper.GetSignatureAlgorithmName(signerInfo.SignatureAlgorithm.Algorithm.Id) + ") ");

				if (signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.10"))
				{
					OriginatorInfo pssParameters = (OriginatorInfo)signerInfo.SignatureAlgorithm.Parameters;
					Log(logger, 2, method, "PSS sigAlgorithm:     " + pssParameters.DigestAlgorithm.Algorithm.Id);
					Log(logger, 2, method, "PSS maskGenAlgorithm: " + pssParameters.Parameters.HashAlgorithm.Algorithm.Id);
					Log(logger, 2, method, "PSS saltLength:       " + pssParameters.KeyLength.IntValue);
				}

				Log(logger, 2, method, "SignatureVal : (" + signerInfo.Signature.Bytes.Length + " bytes) " + StringUtil.ToHex(signerInfo.Signature.Bytes));

				if (signerInfo.UnsignedAttributes.IsPresent())
				{
					Log(logger, 2, method, "UnsignedAttrs:  (" + signerInfo.UnsignedAttributes.Bytes.Length + " bytes) " + StringUtil.ToHex(signerInfo.UnsignedAttributes.Bytes));
				}

				Log(logger, 2, method, "-----END SignerInfo " + index + "-----");
			}
		}

		// Verify a PKCS7 signature, and get information out related to the message
		// content.  Throws an exception if the signature is not verified.
		private SignatureRequest VerifySigner(ContentInfo content, int signerIndex, IBasicEvents events, byte[] md5Digest, byte[] sha1Digest, byte[] sha256Digest, byte[] sha384Digest, byte[] sha512Digest, byte[] sha224Digest)
		{
			try
			{
				SignatureRequest result = new SignatureRequest();

				SignedData signedData = (SignedData)content.Content.InnerValue;

				// Find any digest algorithms, and pick the first one.  There should
				// always be at least one.
				DigestAlgorithmIdentifier digestAlgorithm = (DigestAlgorithmIdentifier)signedData.DigestAlgorithms.GetChild(0);
				SignerInfo signerInfo = (SignerInfo)signedData.SignerInfos.GetChild(signerIndex);

				if (!signerInfo.DigestAlgorithm.Algorithm.Id.Equals(digestAlgorithm.Algorithm.Id))
				{
					throw new DbConnectionException(ErrorCodes.ErrorCode220, "Mismatch in message digest algorithm information.");
				}

				result.digestAlgorithm = AlgorithmOids.GetRsassaPaddingName(signerInfo.SignatureAlgorithm.Algorithm.Id);
				bool isPss = signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.10");
				int saltLength = -1;

				if (isPss)
				{
					saltLength = ((OriginatorInfo)signerInfo.SignatureAlgorithm.Parameters).KeyLength.IntValue;
				}
				else if (this.requireRsaPss)
				{
					throw new EngineException(ErrorCodes.ErrorCode192, "S/MIME message was not signed with RSASSA-PSS.");
				}

				// Make sure this looks like an encryption algorithm we know, to
				// make certain this doesn't verify vacuously.
				if (!signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.1")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.4")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.5")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.11")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.12")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.13")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.113549.1.1.14")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.10045.2.1")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.10045.4.1")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.10045.4.3.1")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.10045.4.3.2")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.10045.4.3.3")
					&& !signerInfo.SignatureAlgorithm.Algorithm.Id.Equals("1.2.840.10045.4.3.4")
					&& !isPss)
				{
					throw new DbConnectionException(ErrorCodes.ErrorCode220, "Message digest was encrypted with unknown algorithm: " + signerInfo.SignatureAlgorithm.Algorithm.Id);
				}

				// Calculate and check serial number.
				string serialNumber = StringUtil.ToHex(signerInfo.IssuerAndSerial.RawValue.Bytes).ToUpper(CultureInfo.InvariantCulture);

				// get signature info
				byte[] signature = signerInfo.Signature.Bytes;

				// Issuer is a SEQUENCE of DNs, we will build a distinguished name
				Core.ObjectList issuerRdns = signerInfo.IssuerAndSerial.RawName.ParsedName.Children;
				string issuer = "";
				for (int rdnIndex = 0; rdnIndex < issuerRdns.Size(); rdnIndex++)
				{
					Core.ObjectList rdnAttributes = ((RelativeDistinguishedNameList)issuerRdns.Get(rdnIndex)).Children;
					for (int attributeIndex = 0; attributeIndex < rdnAttributes.Size(); attributeIndex++)
					{
						RelativeDistinguishedName rdn = (RelativeDistinguishedName)rdnAttributes.Get(attributeIndex);
						string attributeName = rdn.AttributeType.Id;
						string attributeValue = "";

						if (rdn.AttributeValues.Tag == 30)
						{
							attributeValue = StringUtil.DecodeString(rdn.AttributeValues.Bytes, "UTF-16BE");
						}
						else if (rdn.AttributeValues.Tag == 12)
						{
							attributeValue = StringUtil.DecodeUtf8(rdn.AttributeValues.Bytes);
						}
						else
						{
							attributeValue = StringUtil.DecodeText(rdn.AttributeValues.Bytes);
						}

						// add attribute to DN
						if (attributeValue.IndexOf(",", StringComparison.Ordinal) >= 0)
						{
							attributeValue = "\"" + attributeValue + "\"";
						}

						if (KeyIdentifierHelper.GetAttributeShortName(attributeName) != null)
						{
							attributeName = KeyIdentifierHelper.GetAttributeShortName(attributeName);
						}

						issuer = issuer + ((issuer.Length > 0) ? ", " : "") + attributeName + "=" + attributeValue;
					}
				}

				byte[] subjectKeyId = signerInfo.SubjectKeyId.Bytes;

				EngineException[] findError = new EngineException[1];
				Log(this.logger, 1, "VERIFY", "Attempting to find a matching certificate in SignerCerts. SignerCerts count: " + signerCertificates.Size());
				CertificateHandle certificate = this.FindCertificate(issuer, serialNumber, subjectKeyId, this.signerCertificates, true, this.logger, findError);
				if (certificate == null && signerCertificates.Size() == 0)
				{
					Log(this.logger, 1, "VERIFY", "Attempting to find a matching certificate in signature (" + KeyIdentifierHelper.NormalizeDistinguishedName(issuer) + ")");
					certificate = this.FindCertificate(issuer, serialNumber, subjectKeyId, this.includedCertificates, false, this.logger, findError);
				}

				// Now that we have an issuer, name, and serial number, tell somebody.
				if (events != null)
				{
					byte[] encodedCertificate = StringUtil.EncodeBase64(certificate == null ? ProcessorBase.EmptyBytes : certificate.GetEncoded());
					events.OnBinaryPartAdded(issuer, serialNumber, StringUtil.ToHex(subjectKeyId).ToUpper(CultureInfo.InvariantCulture), encodedCertificate);
				}

				if (certificate == null)
				{
					Log(this.logger, 1, "VERIFY", "Could not find certificate in signature, check SignerCerts again");
					certificate = this.FindCertificate(issuer, serialNumber, subjectKeyId, this.signerCertificates, true, this.logger, findError);
				}
				if (certificate == null)
				{
					if (findError[0] != null)
					{
						throw findError[0];
					}

					if (this.signerCertificates != null && this.signerCertificates.Size() > 0)
					{
						throw new DbConnectionException(ErrorCodes.ErrorCode201, "The certificate specified does not match the signature. The expected certificate's serial number is: " + serialNumber + ".");
					}
					else if (this.includedCertificates == null || this.includedCertificates.Size() == 0)
					{
						throw new DbConnectionException(ErrorCodes.ErrorCode198, "A certificate was not provided, and was not included in the signed message. The expected certificate's serial number is: " + serialNumber + ".");
					}
					throw new DbConnectionException(ErrorCodes.ErrorCode201, "Could not find a certificate matching the signature. The expected certificate's serial number is: " + serialNumber + ".");
				}

				// show what we matched
				Log(this.logger, 1, "VERIFY", "Matched Issuer      : " + KeyIdentifierHelper.NormalizeDistinguishedName(issuer));
				Log(this.logger, 1, "VERIFY", "Matched SerialNumber: " + StringUtil.ToHex(signerInfo.IssuerAndSerial.RawValue.Bytes));

				// Collect the included certificates that follow the signer certificate.
				bool afterSigner = false;
				for (int index = 0; index < this.includedCertificates.Size(); index++)
				{
					CertificateHandle included = (CertificateHandle)this.includedCertificates.Get(index);
					if (afterSigner)
					{
						this.additionalCertificates.Add(included);
					}

					if (included.GetSerialNumber().Equals(certificate.GetSerialNumber()))
					{
						afterSigner = true;
					}
				}

				// Perform chain validation
				if (this.checkChain)
				{
					string[] chainWarning = new string[1];
					string[] chainError = new string[1];

					Core.ObjectList chain = new Core.ObjectList();
					for (int index = 0; index < this.additionalCertificates.Size(); index++)
					{
						chain.Add(StringUtil.GetBytes(((CertificateHandle)this.additionalCertificates.Get(index)).GetEncodedText()));
					}

					uint chainStatus = KeyIdentifierHelper.ValidateChain(certificate, chain, "", "", 0, null, null, chainWarning, chainError);

					if (events != null && !StringUtil.IsNullOrEmpty(chainWarning[0]))
					{
						events.ReportError(280, chainWarning[0]);
					}

					if (chainStatus != ChainStatus.Valid)
					{
						throw new EngineException(280, chainError[0]);
					}
				}

				// Ok, now we have the certificate and serial number.  Decode, and verify
				// a signature.
				Certificate2 parsedCertificate = new Certificate2();
				parsedCertificate.Parse(certificate.GetEncoded());

				Asn1Element publicKey = parsedCertificate.TbsCertificate.SubjectPublicKeyInfo.PublicKey;

				// Call chosen hash.
				string hashName = AlgorithmOids.TryGetDigestName(digestAlgorithm.Algorithm.Id);
				if (hashName.Equals("md5"))
				{
					result.contentType = "md5";
					result.content = md5Digest;
				}
				else if (hashName.Equals("sha1"))
				{
					result.contentType = "sha1";
					result.content = sha1Digest;
				}
				else if (hashName.Equals("sha256"))
				{
					result.contentType = "sha-256";
					result.content = sha256Digest;
				}
				else if (hashName.Equals("sha384"))
				{
					result.contentType = "sha-384";
					result.content = sha384Digest;
				}
				else if (hashName.Equals("sha512"))
				{
					result.contentType = "sha-512";
					result.content = sha512Digest;
				}
				else if (hashName.Equals("sha224"))
				{
					result.contentType = "sha-224";
					result.content = sha224Digest;
				}
				else
				{
					throw new DbConnectionException(ErrorCodes.ErrorCode196, "Unsupported hash algorithm: " + digestAlgorithm.Algorithm.Id);
				}

				// we may overwrite the digest after we log the value.
				byte[] computedHash = StringUtil.CopyBytes(result.content);

				Log(this.logger, 2, "VERIFY", "Computed hash: " + StringUtil.ToHex(computedHash));

				byte[] signedHash = null;

				// Check for AuthenticatedAttributes
				if (!signerInfo.SignedAttributes.HasValue)
				{
					signedHash = computedHash;
				}
				else
				{
					byte[] encodedAttributes = signerInfo.SignedAttributes.GetEncoded();
					encodedAttributes[0] = 49;
					signedHash = HashWithOid(encodedAttributes, digestAlgorithm.Algorithm.Id);
					bool digestFound = false;
					for (int index = 0; index < signerInfo.SignedAttributes.GetChildCount(); index++)
					{
						if (((Attribute)signerInfo.SignedAttributes.GetChild(index)).AttributeOid.Id.Equals("1.2.840.113549.1.9.4"))
						{
							AttributeValueSet digestValues = ((Attribute)signerInfo.SignedAttributes.GetChild(index)).AttributeValueList;
							if (digestValues.GetChildCount() != 1)
							{
								throw new DbConnectionException(ErrorCodes.ErrorCode196, "Could not find Message Digest in authenticatedAttributes.");
							}

							Asn1Element digestValue = digestValues.GetChild(0);

							Asn1OctetString messageDigest = new Asn1OctetString();
							messageDigest.Parse(digestValue.GetEncoded());

							if (!ByteArraysEqual(messageDigest.Bytes, computedHash))
							{
								throw new DbConnectionException(ErrorCodes.ErrorCode196, "Message digest mismatch in signature.");
							}
							digestFound = true;
						}
						else if (((Attribute)signerInfo.SignedAttributes.GetChild(index)).AttributeOid.Id.Equals("1.2.840.113549.1.9.15"))
						{
							AttributeValueSet capabilityValues = ((Attribute)signerInfo.SignedAttributes.GetChild(index)).AttributeValueList;
							if (capabilityValues.GetChildCount() >= 1)
							{
								Asn1Element capabilities = capabilityValues.GetChild(0);
								result.signatureAlgorithm = ParseSmimeCapabilities(capabilities.Bytes);
							}
						}
						else if (((Attribute)signerInfo.SignedAttributes.GetChild(index)).AttributeOid.Id.Equals("1.2.840.113549.1.9.5"))
						{
							AttributeValueSet timeValues = ((Attribute)signerInfo.SignedAttributes.GetChild(index)).AttributeValueList;
							if (timeValues.GetChildCount() >= 1)
							{
								Asn1Element timeValue = timeValues.GetChild(0);
								Asn1Time time = new Asn1Time();
								time.Parse(timeValue.GetEncoded());
								try
								{
									result.hashAlgorithmOid = time.GetFullYearTime();
								}
								catch (EngineException ex)
								{
									if (events != null)
									{
										events.ReportError(ErrorCodes.ErrorCode192, ex.GetDescription());
									}
									Log(this.logger, 1, "VERIFY", ex.GetDescription());
								}
							}
						}
					}
					if (!digestFound)
					{
						throw new DbConnectionException(ErrorCodes.ErrorCode196, "Unable to find message digest in signature.");
					}
				}

				object publicKeyParameters = null;
				if (KeyIdentifierHelper.GetSignatureAlgorithmName(parsedCertificate.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Algorithm.Id).Contains("ECDSA"))
				{
					EcSecretKey ecKey = new EcSecretKey();
					ecKey.SetCurve(((Asn1Identifier)parsedCertificate.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Parameters).Id);
					ecKey.SetPublicKey(publicKey.Bytes);
					publicKeyParameters = ecKey;
				}
				else
				{
					publicKeyParameters = new RSAParameters()
					{
						Exponent = ((RsaPublicKey2)publicKey).Exponent.Bytes,
						Modulus = ((RsaPublicKey2)publicKey).Modulus.Bytes
					};
				}

				// Now we know whether to use authenticated attributes or not
				// and have prepared the signature and hash
				bool verified = CipherFactory.VerifySignature(publicKeyParameters, signature, signedHash, hashName, isPss, hashName, saltLength, true);

				// Some signers don't follow the spec and don't wrap the digest with
				// DigestInfo, so we try again with the unwrapped digest
				if (!verified)
				{
					verified = CipherFactory.VerifySignature(publicKeyParameters, signature, signedHash, hashName, isPss, hashName, saltLength, false);
				}

				// If not verified, throw exception.
				if (!verified)
				{
					throw new DbConnectionException(ErrorCodes.ErrorCode196, "Signature is not valid!");
				}

				result.certificate = certificate;
				Log(this.logger, 2, "VERIFY", "Matched SignerInfo index: " + signerIndex);
				return result;
			}
			catch (Exception ex)
			{
				if (ex is EngineException)
				{
					EngineException engineError = (EngineException)ex;
					throw new DbConnectionException(engineError, engineError.GetCode(), engineError.GetDescription());
				}
				throw new DbConnectionException(ex, ErrorCodes.ErrorCode196, EngineException.GetMessage(ex));
			}
		}

		// Extracts the certificates included in the signed data.  The signer
		// certificate does not carry any rank information, so the caller must not
		// assume where any chain starts.
		private Core.ObjectList DecodeCertificates(SignedData signedData)
		{
			Core.ObjectList certificates = new Core.ObjectList();

			for (int index = 0; index < signedData.Certificates.GetChildCount(); index++)
			{
				ExtendedCertificateOrCertificate entry = (ExtendedCertificateOrCertificate)signedData.Certificates.GetChild(index);
				if (entry.Certificate != null)
				{
					certificates.Add(new CertificateHandle(entry.Certificate.GetEncoded()));
				}
				else if (entry.ExtendedCertificate != null)
				{
					// From the spec, extended certificates might exist as well.
					certificates.Add(new CertificateHandle(entry.ExtendedCertificate.Info.Certificate.GetEncoded()));
				}
				else
				{
					if (this.eventSink != null)
					{
						this.eventSink.ReportError(ErrorCodes.ErrorCode196, "Signed content contained an empty certificate.");
					}
				}
			}
			return certificates;
		}

		private CertificateHandle FindCertificate(string issuer, string serialNumber, byte[] subjectKeyId, Core.ObjectList certificates, bool allowWildcard, ILogSink log, EngineException[] error)
		{
			if (certificates == null || certificates.Size() == 0)
			{
				return null;
			}

			CertificateHandle match = null;

			issuer = KeyIdentifierHelper.NormalizeDistinguishedName(issuer);

			// loop through the signer certificates
			for (int index = 0; index < certificates.Size(); index++)
			{
				CertificateHandle candidate = (CertificateHandle)certificates.Get(index);

				if (log != null && log.GetLogLevel() >= 2 && log.IsEnabled())
				{
					TextBuffer text = new TextBuffer();
					text.AppendFormat("SignerCert issuer: %s, serialNumber: %s\r\n", new Object[] { KeyIdentifierHelper.NormalizeDistinguishedName(candidate.GetIssuer()), candidate.GetSerialNumber() });
					text.AppendFormatted("SignerInfo issuer: %s, serialNumber: %s", new Object[] { KeyIdentifierHelper.NormalizeDistinguishedName(issuer), serialNumber });
					Log(log, 2, "VERIFY", text.GetText());
				}

				// check for a match
				string candidateSerial = candidate.GetSerialNumber();
				if (candidateSerial.Length % 2 == 1)
				{
					candidateSerial = "0" + candidateSerial;
				}

				if (candidate != null && ((KeyIdentifierHelper.NormalizeDistinguishedName(candidate.GetIssuer()).Equals(issuer) && KeyIdentifierHelper.SerialNumbersEqual(StringUtil.NormalizeSerial(serialNumber), StringUtil.NormalizeSerial(candidateSerial)))
						|| ((subjectKeyId != null && subjectKeyId.Length != 0 && ByteArraysEqual(candidate.GetSubjectKeyId(), subjectKeyId)))))
				{
					match = candidate;
					break;
				}
			}

			// check if wildcards certificate was provided
			if (allowWildcard && match == null)
			{
				for (int index = 0; index < certificates.Size(); index++)
				{
					CertificateHandle wildcard = (CertificateHandle)certificates.Get(index);
					if (wildcard != null && wildcard.GetSubject().Equals("*"))
					{
						try
						{
							wildcard.LoadFromStore(issuer, serialNumber);
						}
						catch (Exception)
						{
							error[0] = new DbConnectionException(ErrorCodes.ErrorCode201, "The certificate was not found in the specified store. The expected certificate's serial number is: " + serialNumber + ".");
							return null;
						}
						match = wildcard;
						break;
					}
				}
			}

			return match;
		}

		// Returns a comma separated list of the announced capabilities
		// encoded: ASN1 encoded attributes collection
		// returns: comma separated list of capability names
		private static string ParseSmimeCapabilities(byte[] encoded)
		{
			Core.ObjectList names = new Core.ObjectList();
			string result;

			while (encoded.Length != 0)
			{
				Asn1Writer reader = new Asn1Writer(encoded);
				reader.ReadHeader();
				if (((reader.GetTag() & 16) != 16 || (reader.GetHeaderLength() + reader.GetContentLength() > encoded.Length)))
				{
					break;
				}
				byte[] capability = new byte[reader.GetHeaderLength() + reader.GetContentLength()];
				byte[] remaining = new byte[encoded.Length - capability.Length];
				Core.ArrayCopyHelper.Copy(encoded, 0, capability, 0, capability.Length);
				Core.ArrayCopyHelper.Copy(encoded, capability.Length, remaining, 0, remaining.Length);
				encoded = remaining;

				reader = new Asn1Writer(capability);
				reader.EnterSequence();
				string name = KeyIdentifierHelper.GetOidName(reader.ReadOid());

				bool found = false;
				for (int index = 0; index < names.Size(); index++)
				{
					if (names.Get(index).Equals(name))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					names.Add(name); //So we don't report duplicates
				}
			}
			result = "";

			for (int index = 0; index < names.Size(); index++)
			{
				if (index == 0)
				{
					result = result + (string)names.Get(index);
				}
				else
				{
					result = result + "," + (string)names.Get(index);
				}
			}
			return result;
		}

		public void Write(byte[] data, int offset, int count)
		{
			// Collect the contents into a buffer.
			if (contentLength + count >= contentBuffer.Length)
			{
				// Flush the buffer.
				byte[] chunk = new byte[contentLength + count];
				Core.ArrayCopyHelper.Copy(contentBuffer, 0, chunk, 0, contentLength);
				Core.ArrayCopyHelper.Copy(data, offset, chunk, contentLength, count);

				// SMime encapsulated data header
				UpdateHashes(chunk, 0, chunk.Length);
				if (logger != null && logger.GetLogLevel() >= 3)
				{
					Log(logger, 3, "VERIFY", "Encapsulated content : " + StringUtil.ToHex(chunk));
				}

				// Send event to user.
				recordWriter.WriteRecord(chunk, 0, chunk.Length, false);
				contentLength = 0;
			}
			else
			{
				Core.ArrayCopyHelper.Copy(data, offset, contentBuffer, contentLength, count);
				contentLength += count;
			}
		}

		// Look for the boundary string and MIC attribute.
		private void ParseContentType(string headers, string[] micAlgorithm, string[] boundaryName)
		{
			micAlgorithm[0] = boundaryName[0] = "";
			Core.ObjectList headerList = new Core.ObjectList();

			HeaderEncoder2.ParseHeaders(headerList, headers);
			for (int index = 0; index < headerList.Size(); index++)
			{
				KeyValueText header = (KeyValueText)headerList.Get(index);

				if (header.KeyStartsWith("Content-Type"))
				{
					if (!(micAlgorithm[0].Length > 0 && boundaryName[0].Length > 0))
					{
						string value = header.GetValue();
						int separator = value.IndexOf(';');
						if (separator > 0)
						{
							Core.ObjectList parameters = Fact.ParseFacts(StringUtil.Substring(value, separator + 1).Trim());
							if (micAlgorithm[0].Length <= 0)
							{
								micAlgorithm[0] = Fact.GetValueByKey(parameters, "micalg");
							}
							if (boundaryName[0].Length <= 0)
							{
								boundaryName[0] = Fact.GetValueByKey(parameters, "boundary");
							}
						}
					}

					if (micAlgorithm[0].Length > 0 && boundaryName[0].Length > 0)
					{
						break;
					}
				}
			}
		}

		// Compare two byte arrays
		// first: first array
		// second: second array
		// returns true if both arrays are null or have the same length and content
		// false if one of them is null or they have different length or contents.
		public static bool ByteArraysEqual(byte[] first, byte[] second)
		{
			if (first == null && second == null)
			{
				return true;
			}

			if (first == null || second == null)
			{
				return false;
			}

			if (first.Length != second.Length)
			{
				return false;
			}

			for (int index = 0; index < first.Length; index++)
			{
				if (first[index] != second[index])
				{
					return false;
				}
			}
			return true;
		}

		// Get the normalized hash for a two-tiered digest
		// message: the message to digest, including the prefix
		// digestOid: the hash algorithm OID
		// returns the digested hash, using the given algorithm
		private static byte[] HashWithOid(byte[] message, string digestOid)
		{
			try
			{
				return HashProvider.ComputeHash(AlgorithmOids.GetDigestName(digestOid), message);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		// Decodes the S/MIME signature from Base64 unless it looks like binary data.
		private static byte[] DecodeSignature(byte[] signature)
		{
			int checkLength = 5000;

			if (signature.Length < 5000)
			{
				checkLength = signature.Length;
			}
			for (int index = 0; index < checkLength; index++)
			{
				if (((signature[index] < 43) && (signature[index] != 32) && (signature[index] != 13) && (signature[index] != 10) && (signature[index] != 9)) || (signature[index] > 122))
				{
					return StringUtil.CopyBytes(signature);
				}
			}

			return StringUtil.DecodeBase64(signature);
		}

		private void HashBytes(byte[] data)
		{
			this.UpdateHashes(data, 0, data.Length);
		}

		private void UpdateHashes(byte[] data, int offset, int count)
		{
			try
			{
				this.md5Hash?.TransformBlock(data, offset, count, data, 0);
				this.sha1Hash?.TransformBlock(data, offset, count, data, 0);
				this.sha256Hash?.TransformBlock(data, offset, count, data, 0);
				this.sha384Hash?.TransformBlock(data, offset, count, data, 0);
				this.sha512Hash?.TransformBlock(data, offset, count, data, 0);
				this.sha224Hash?.TransformBlock(data, offset, count, data, 0);
			}
			catch (Exception)
			{
				throw new EngineException(ErrorCodes.ErrorCode220, "Unable to calculate message digest.");
			}
		}

		// Calls TransformFinalBlock and returns the hash
		private byte[] FinishHash(HashAlgorithm hash)
		{
			if (hash == null)
			{
				return null;
			}
			try
			{
				byte[] empty = new byte[0];
				hash.TransformFinalBlock(empty, 0, 0);
			}
			catch (Exception)
			{
				throw new EngineException(ErrorCodes.ErrorCode220, "Unable to calculate message digest.");
			}
			return CipherFactory.GetHash(hash);
		}

		// For MIC calculations, we always assume the content type is text, and use CRLF line endings.
		// data: Data to convert
		// returns the converted data
		private static byte[] ToCrLf(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return data;
			}

			ByteBuffer converted = new ByteBuffer();
			converted.Append(data);
			converted.Replace(ProcessorBase.LineFeed, ProcessorBase.CrLf);
			byte[] doubledCarriageReturn = new byte[3];
			doubledCarriageReturn[0] = 13;
			doubledCarriageReturn[1] = 13;
			doubledCarriageReturn[2] = 10;
			converted.Replace(doubledCarriageReturn, ProcessorBase.CrLf);
			return converted.ToArray();
		}

		private static void Log(ILogSink logger, int level, string category, string message)
		{
			if (logger != null && (logger.GetLogLevel() >= level && logger.IsEnabled()))
			{
				logger.Log(level, message, category);
			}
		}
	}
}
