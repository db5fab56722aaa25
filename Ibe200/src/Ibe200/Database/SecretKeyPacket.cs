/*
 * Models a secret-key packet: it extends the public-key packet with private key fields and
 * converts them between plaintext numbers and the protected bytes kept in secretData. ParseBody
 * and WriteBody handle the usage octet, the cipher octet, the S2K specifier and the raw secretData
 * that follow the inherited public part. DecryptSecretData turns secretData into rsaD, Prime,
 * SubgroupOrder, rsaU, dsaX or eccSk, and EncryptSecretData serializes those fields back into
 * secretData. SetPublicKey and the Set methods change only the plaintext fields, so
 * EncryptSecretData must run before the packet is written again. GetKeyMaterial decrypts on demand
 * and merges the private values into the public key object; version 3 packets take separate
 * RSA-only paths that encrypt each number on its own.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Ibe200.Database
{
    /// <summary>
    /// Written with tag 5; SecretSubkeyPacket at the end reuses all of this behavior with tag 7.
    /// </summary>
    internal class SecretKeyPacket : PublicKeyPacket
	{
		/// <summary>
		/// Public-key algorithm octets compared against GetAlgorithm in each switch below; ElGamal
		/// shares dsaX with DSA, and the three elliptic-curve ids share eccSk.
		/// </summary>
		private const byte AlgorithmRsa = 1;
		private const byte AlgorithmRsaEncryptOnly = 2;
		private const byte AlgorithmRsaSignOnly = 3;
		private const byte AlgorithmElGamal = 16;
		private const byte AlgorithmDsa = 17;
		private const byte AlgorithmEcdh = 18;
		private const byte AlgorithmEcdsa = 19;
		private const byte AlgorithmEdDsa = 22;

		/// <summary>
		/// Hash ids for PgpHelper.CreateHashAlgorithm: MD5 derives the cipher key for version 3 and
		/// for usage values other than 0, 254 and 255, and SHA-1 builds the 20-byte check used with
		/// usage 254.
		/// </summary>
		private const byte HashMd5 = 1;
		private const byte HashSha1 = 2;

		/// <summary>
		/// 0 means the secret numbers are stored unencrypted, 254 or 255 means a cipher octet and
		/// an S2K specifier follow, and any other value is itself taken as the cipher id by
		/// ParseBody.
		/// </summary>
		private int s2kUsage;
		private int symmetricAlgorithm;
		/// <summary>
		/// Set by WriteBody and ParseBody to the length of the inherited public-key portion, which
		/// is the offset where the secret-key fields begin.
		/// </summary>
		private int bodyLength;
		private StringToKeySpecifier s2k = new StringToKeySpecifier();
		/// <summary>
		/// Holds the bytes written after the usage header: for usage 0 the plaintext MPIs plus a
		/// 2-byte checksum, otherwise the IV followed by the ciphertext.
		/// </summary>
		private TextBuffer secretData = new TextBuffer(); // SKEY
		/// <summary>
		/// Plaintext private values; they stay empty until DecryptSecretData or a setter fills
		/// them.
		/// </summary>
		private TextBuffer rsaD = new TextBuffer();
		private TextBuffer rsaU = new TextBuffer();
		private TextBuffer dsaX = new TextBuffer(); // DSAX
		private TextBuffer eccSk = new TextBuffer();

		public SecretKeyPacket():
			base()
		{
			SetTag(5);
			// With 254 as the default, a new packet takes the S2K path with a SHA-1 check unless
			// EncryptSecretData switches it to 0 for an empty passphrase.
			s2kUsage = 254;
			symmetricAlgorithm = 3;
			bodyLength = 0;
		}

		public int GetS2kUsage() // 1 octet
		{
			ProcessBody();
			return s2kUsage;
		}

		public void SetS2kUsage(int e)
		{
			// An equal value returns early, so BeginWriting is not called for a no-op change.
			if (s2kUsage == e)
				return;

			s2kUsage = e;
			BeginWriting();
		}

		public int GetSymmetricAlgorithm() // 1 octet
		{
			ProcessBody();
			return symmetricAlgorithm;
		}

		public void SetSymmetricAlgorithm(int e)
		{
			if (symmetricAlgorithm == e)
				return;

			symmetricAlgorithm = e;
			BeginWriting();
		}

		public StringToKeySpecifier GetS2k()
		{
			ProcessBody();
			return s2k;
		}

		public byte[] GetRsaD()
		{
			ProcessBody();
			return rsaD.ToArray();
		}

		public int GetRsaDLength()
		{
			ProcessBody();
			return rsaD.GetLength();
		}

		public void SetRsaD(byte[] e, int o)
		{
			// Changes only the plaintext field; secretData keeps its old bytes until
			// EncryptSecretData rebuilds it.
			rsaD.SetBytes(e, o);
			BeginWriting();
		}

		public byte[] GetRsaU()
		{
			ProcessBody();
			return rsaU.ToArray();
		}

		public int GetRsaULength()
		{
			ProcessBody();
			return rsaU.GetLength();
		}

		public void SetRsaU(byte[] e, int o)
		{
			rsaU.SetBytes(e, o);
			BeginWriting();
		}

		public byte[] GetDsaX()
		{
			ProcessBody();
			return dsaX.ToArray();
		}

		public int GetDsaXLength()
		{
			ProcessBody();
			return dsaX.GetLength();
		}

		public void SetDsaX(byte[] e, int o)
		{
			dsaX.SetBytes(e, o);
			BeginWriting();
		}

		public byte[] GetEccSk()
		{
			ProcessBody();
			return eccSk.ToArray();
		}

		public int GetEccSkLength()
		{
			ProcessBody();
			return eccSk.GetLength();
		}

		public void SetEccSk(byte[] e, int o)
		{
			eccSk.SetBytes(e, o);
			BeginWriting();
		}

		public override int GetBodyLength()
		{
			// Returns bodyLength, the size of the public-key portion rather than the full body, so
			// callers get the offset at which the secret fields start.
			GetEncoded();
			ProcessBody();
			return bodyLength;
		}

		public bool HasKeyMaterial()
		{
			// RSA counts as present only when both d and u have bytes; for the other algorithms a
			// single non-empty field is enough.
			if ((GetRsaDLength() > 0 && GetRsaULength() > 0) || GetDsaXLength() > 0 ||
				GetEccSkLength() > 0)
				return true;

			return false;
		}

		public object GetKeyMaterial(string e)
		{
			object o = GetPublicKey();
			// Decryption runs only when no plaintext fields are filled, so a key already decrypted
			// or set through SetPublicKey skips the passphrase.
			if (!HasKeyMaterial())
				DecryptSecretData(e);

			CheckVersion(GetVersion());
			byte i = GetAlgorithm();
			switch (i)
			{
			case AlgorithmRsa:
			case AlgorithmRsaEncryptOnly:
			case AlgorithmRsaSignOnly:
				// Only d, p and q are copied into the parameters; rsaU is not passed on.
				RSAParameters @as = ((RSAParameters)o);
				@as.D = GetRsaD();
				@as.P = GetPrime();
				@as.Q = GetSubgroupOrder();
				return @as;

			case AlgorithmDsa:
				DSAParameters by = ((DSAParameters)o);
				by.X = GetDsaX();
				return by;

			case AlgorithmElGamal:
				ElGamalSecretKey and = ((ElGamalSecretKey)o);
				and.X = GetDsaX();
				return and;

			case AlgorithmEcdh:
				EcSecretKey aio = ((EcSecretKey)o);
				// For Curve25519 the stored bytes are reversed before going into RawKey, undoing
				// the reversal SetPublicKey applies when it stores such a key.
				if (aio.IsCurve25519())
				{
					aio.RawKey = StringUtil.Copy(GetEccSk());
					StringUtil.Reverse(aio.RawKey);
				}
				else
					aio.D = GetEccSk();

				return aio;

			case AlgorithmEcdsa:
				EcSecretKey c = ((EcSecretKey)o);
				c.D = GetEccSk();
				return c;

			case AlgorithmEdDsa:
				EcSecretKey aiq = ((EcSecretKey)o);
				// EdDSA keys are stored and returned in the same byte order, with no reversal.
				aiq.RawKey = GetEccSk();
				return aiq;

			// Any other algorithm id ends in error 109, naming the algorithm.
			default:
				TextBuffer cv = new TextBuffer();
				cv.SetString("Unsupport public-key algorithms: ");
				cv.AppendString(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
				throw new EngineException(109, cv.GetString());
			}
		}

		public override void SetPublicKey(object e)
		{
			// The base class stores the public part first, so GetAlgorithm and the inherited
			// buffers are set before the private fields are filled.
			base.SetPublicKey(e);

			if (e is RSAParameters)
			{
				RSAParameters rsa = (RSAParameters)e;
				TextBuffer tmp = new TextBuffer();

				SetRsaD(rsa.D, rsa.D.Length);
				SetPrime(rsa.P, rsa.P.Length);
				SetSubgroupOrder(rsa.Q, rsa.Q.Length);

				// u is computed as p⁻¹ mod q from the values just stored; for example, p = 3 and q
				// = 7 give u = 5, because 3 × 5 = 15 = 2 × 7 + 1.
				ComputeInverse(Prime, SubgroupOrder, tmp);
				SetRsaU(tmp.ToArray(), tmp.GetLength());

				SetAlgorithm(1);
			}
			else if (e is DSAParameters)
			{
				DSAParameters dsa = (DSAParameters)e;
				SetDsaX(dsa.X, dsa.X.Length);

				SetAlgorithm(17);
			}
			else if (e is ElGamalSecretKey)
			{
				ElGamalSecretKey elg = (ElGamalSecretKey)e;
				SetDsaX(elg.X, elg.X.Length);

				SetAlgorithm(AlgorithmElGamal);
			}
			else if (e is EcSecretKey)
			{
				EcSecretKey dh = (EcSecretKey)e;

                // Ed25519 is tested before Curve25519; any other curve key is stored from D and
                // tagged with the ECDSA id.
                if (dh.IsEd25519())
                {
                    SetEccSk(dh.RawKey, dh.RawKey.Length);
                    SetAlgorithm(AlgorithmEdDsa);
                }
				else if (dh.IsCurve25519())
				{
					byte[] r = StringUtil.Copy(dh.RawKey);
					StringUtil.Reverse(r);
					SetEccSk(r, r.Length);
					SetAlgorithm(AlgorithmEcdh);
				}
				else
				{
					SetEccSk(dh.D, dh.D.Length);
					SetAlgorithm(AlgorithmEcdsa);
				}
			}
			else
			{
				TextBuffer aj = new TextBuffer();
				aj.SetString("Unsupport public-key algorithms: ");
				aj.AppendString(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
				throw new EngineException(109, aj.GetString());
			}
		}

		public void EncryptSecretData(string e)
		{
			CheckVersion(GetVersion());

			// Encryption needs plaintext fields; a packet that was parsed but never decrypted has
			// none and fails with 508.
			if (!HasKeyMaterial())
				throw new EngineException(508, "Have not decrypted, should not happen!");

			// Version 3 keeps its usage octet and uses its own RSA-only layout, but still refuses
			// an empty passphrase when the usage is non-zero.
			if (GetVersion() == 3)
			{
				if (PgpHelper.IsEmptyString(e) && GetS2kUsage() != 0)
					throw new EngineException(122, PgpHelper.GetErrorDescription(122));
				EncryptVersion3(e);
				return;
			}

			// For version 4, an empty passphrase stores the key unencrypted, and a passphrase
			// given to a packet with usage 0 turns on S2K usage 254.
			if (PgpHelper.IsEmptyString(e))
				SetS2kUsage(0);
			else if (GetS2kUsage() == 0)
				SetS2kUsage(254);

			TextBuffer ek = new TextBuffer();
			try
			{
				// Pad the secret data with a two-octet
				// checksum of the plaintext of the algorithm-specific
				// portion, or with a SHA-1 ([FIPS180]) hash of the
				// plaintext of the algorithm-specific portion.
				byte d = GetAlgorithm();
				switch (d)
				{
				case AlgorithmRsa:
				case AlgorithmRsaEncryptOnly:
				case AlgorithmRsaSignOnly:
					Packet.WriteMpi(ek, GetRsaD(), GetRsaDLength());
					// The smaller prime is written first, with u as its inverse modulo the larger
					// one; for p = 11 and q = 7 the else branch writes 7, then 11, then 7⁻¹ mod 11
					// = 8, since 7 × 8 = 56 = 5 × 11 + 1.
					if (IsPrimeLessThanSubgroupOrder())
					{
						Packet.WriteMpi(ek, GetPrime(), GetPrimeLength());
						Packet.WriteMpi(ek, GetSubgroupOrder(), GetSubgroupOrderLength());
						Packet.WriteMpi(ek, GetRsaU(), GetRsaULength());
					}
					else
					{
						TextBuffer a = new TextBuffer();
						Packet.WriteMpi(ek, GetSubgroupOrder(), GetSubgroupOrderLength());
						Packet.WriteMpi(ek, GetPrime(), GetPrimeLength());

						// Here the roles are swapped, so the stored u is recomputed as q⁻¹ mod p
						// instead of reusing rsaU.
						ComputeInverse(SubgroupOrder, Prime, a);
						Packet.WriteMpi(ek, a.ToArray(), a.GetLength());
					}
					break;

				case AlgorithmElGamal:
				case AlgorithmDsa:
					Packet.WriteMpi(ek, GetDsaX(), GetDsaXLength());
					break;

				case AlgorithmEcdh:
				case AlgorithmEcdsa:
				case AlgorithmEdDsa:
					Packet.WriteMpi(ek, GetEccSk(), GetEccSkLength());
					break;

				default:
					TextBuffer m = new TextBuffer();
					m.SetString("Unsupport public-key algorithms: ");
					m.AppendString(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
					throw new EngineException(109, m.GetString());
				}

				// Usage 254 appends a SHA-1 hash of the serialized MPIs; usage 0, 255 and the
				// cipher-id values append the 16-bit checksum, matching the 20-versus-2 split in
				// DecryptSecretData.
				if (GetS2kUsage() == 254)
				{
					HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(HashSha1);
					PgpHelper.FinalizeHash(hash, ek.ToArray(), ek.GetLength());
					PgpHelper.AppendHashResult(hash, ek);
				}
				else
					PgpHelper.AppendChecksum16(ek.ToArray(), ek.GetLength(), ek);

				// With usage 0 the MPIs and checksum go into secretData as plaintext.
				if (GetS2kUsage() != 0)
				{
					SymmetricAlgorithm sha = PgpHelper.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
					TextBuffer bb = new TextBuffer();
					// Usages 254 and 255 derive the key through the S2K specifier at the cipher's
					// key size; other non-zero usages use the MD5 of the passphrase bytes.
					if (GetS2kUsage() == 254 || GetS2kUsage() == 255)
						GetS2k().DeriveKey(bb, e, PgpHelper.GetSymmetricKeySize(GetSymmetricAlgorithm()));
					else
					{
						TextBuffer aic = new TextBuffer();
						PgpHelper.AppendStringBytes(aic, e);
						HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(HashMd5);
						PgpHelper.FinalizeHash(hash, aic.ToArray(), aic.GetLength());
						PgpHelper.AppendHashResult(hash, bb);
					}

					PgpHelper.SetCipherMode(sha, CipherMode.CFB);
					PgpHelper.SetPaddingMode(sha, PaddingMode.None);

					TextBuffer iv = new TextBuffer();
					// The block size is in bits, and the shift converts it to bytes; a 128-bit
					// block gives a 16-byte random IV.
					PgpHelper.AppendRandomBytes(iv, PgpHelper.GetSymmetricBlockSize(sha) >> 3);

					ICryptoTransform xtor = sha.CreateEncryptor(bb.ToArray(), iv.ToArray());
					TextBuffer cba = new TextBuffer();
					// The check bytes are encrypted together with the MPIs, and the IV is stored
					// in the clear in front of the ciphertext.
					cba.SetArray(xtor.TransformFinalBlock(ek.ToArray(), 0, ek.GetLength()));

					// put encrypted data to ek
					ek.Clear();
					ek.AppendBytes(iv.ToArray(), iv.GetLength());
					ek.AppendBytes(cba.ToArray(), cba.GetLength());
				}

				// put (encrypted) secret data to secretData
				secretData.SetBytes(ek.ToArray(), ek.GetLength());
				BeginWriting();
			}
			catch (Exception exc)
			{
				// Any failure, including the unsupported-algorithm error above, surfaces as error
				// 123 with the original exception inside.
				throw new EngineException(exc, 123, PgpHelper.FormatErrorMessage(123, EngineException.GetMessage(exc)));
			}
		}

		public void DecryptSecretData(string e)
		{
			CheckVersion(GetVersion());

			// Decryption needs serialized data to work on; error 508 means there is none.
			if (secretData.GetLength() <= 0)
				throw new EngineException(508, "No secret key data, should not happen!");
			// A missing passphrase is reported as error 122, the same code used for a failed
			// check.
			if (PgpHelper.IsEmptyString(e) && GetS2kUsage() != 0)
				throw new EngineException(122, PgpHelper.GetErrorDescription(122));

			if (GetVersion() == 3)
			{
				DecryptVersion3(e);
				return;
			}

			TextBuffer buf = new TextBuffer();
			TextBuffer pkt = new TextBuffer();
			try
			{
				if (GetS2kUsage() == 0)
				{
					// Unencrypted data is split into the MPIs and their trailing 2-byte checksum.
					pkt.SetBytes(secretData.ToArray(), secretData.GetLength() - 2);
					buf.SetBytes(secretData.GetBytesFrom(secretData.GetLength() - 2), 2);
				}
				else
				{
					SymmetricAlgorithm sha = PgpHelper.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
					TextBuffer ek = new TextBuffer();
					if (GetS2kUsage() == 254 || GetS2kUsage() == 255)
						GetS2k().DeriveKey(ek, e, PgpHelper.GetSymmetricKeySize(GetSymmetricAlgorithm()));
					else
					{
						TextBuffer aic = new TextBuffer();
						PgpHelper.AppendStringBytes(aic, e);
						HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(HashMd5);
						PgpHelper.FinalizeHash(hash, aic.ToArray(), aic.GetLength());
						PgpHelper.AppendHashResult(hash, ek);
					}

					PgpHelper.SetCipherMode(sha, CipherMode.CFB);
					PgpHelper.SetPaddingMode(sha, PaddingMode.None);

					// The first block-size bytes of secretData are the IV, and the rest is
					// decrypted as one CFB run without padding.
					ICryptoTransform xtor = sha.CreateDecryptor(ek.ToArray(),
						StringUtil.SubArray(secretData.ToArray(), 0, PgpHelper.GetSymmetricBlockSize(sha) >> 3));

					pkt.SetArray(xtor.TransformFinalBlock(secretData.ToArray(), PgpHelper.GetSymmetricBlockSize(sha) >> 3, secretData.GetLength() - (PgpHelper.GetSymmetricBlockSize(sha) >> 3)));

					// The check length follows the usage: 20 bytes of SHA-1 for 254, and 2 bytes
					// otherwise; pkt is then cut to just the MPIs.
					buf.SetBytes(pkt.GetBytesFrom(pkt.GetLength() - (GetS2kUsage() == 254 ? 20 : 2)),
						GetS2kUsage() == 254 ? 20 : 2);
					pkt.SetLength(pkt.GetLength() - buf.GetLength());
				}

				// A wrong passphrase normally shows up here as a mismatched check, which raises
				// error 122.
				if (buf.GetLength() == 2)
				{
					TextBuffer chk2 = new TextBuffer();
					PgpHelper.AppendChecksum16(pkt.ToArray(), pkt.GetLength(), chk2);
					if (!buf.EqualsBytes(chk2.ToArray(), chk2.GetLength()))
						throw new EngineException(122, PgpHelper.GetErrorDescription(122));
				}
				else
				{
					HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(HashSha1);
					PgpHelper.FinalizeHash(hash, pkt.ToArray(), pkt.GetLength());

					TextBuffer chk = new TextBuffer();
					PgpHelper.AppendHashResult(hash, chk);

					if (!chk.EqualsBytes(buf.ToArray(), buf.GetLength()))
						throw new EngineException(122, PgpHelper.GetErrorDescription(122));
				}

				// The verified MPIs are read in the same order EncryptSecretData wrote them, and
				// each target is cleared first.
				Packet z5 = new Packet();
				z5.FillBody(pkt.ToArray(), pkt.GetLength());

				byte d = GetAlgorithm();
				switch (d)
				{
				case AlgorithmRsa:
				case AlgorithmRsaEncryptOnly:
				case AlgorithmRsaSignOnly:
					// Prime and SubgroupOrder are inherited buffers, so decryption overwrites them
					// along with rsaD and rsaU.
					rsaD.Clear();
					Prime.Clear();
					SubgroupOrder.Clear();
					rsaU.Clear();

					z5.ReadMpiTrimmed(rsaD);
					z5.ReadMpiTrimmed(Prime);
					z5.ReadMpiTrimmed(SubgroupOrder);
					z5.ReadMpiTrimmed(rsaU);
					break;

				case AlgorithmElGamal:
				case AlgorithmDsa:
					dsaX.Clear();
					z5.ReadMpiTrimmed(dsaX);
					break;

				case AlgorithmEcdh:
				case AlgorithmEdDsa:
				case AlgorithmEcdsa:
					eccSk.Clear();
					z5.ReadMpiTrimmed(eccSk);
					break;

				default:
					TextBuffer q = new TextBuffer();
					q.SetString("Unsupport public-key algorithms: ");
					q.AppendString(PgpHelper.GetPublicKeyAlgorithmName(GetAlgorithm()));
					throw new EngineException(109, q.GetString());
				}
			}
			catch (Exception exc)
			{
				// Every failure in this block, including error 109 for an unsupported algorithm,
				// is rethrown as error 122 with the cause kept inside.
				throw new EngineException(exc, 122, PgpHelper.GetErrorDescription(122));
			}
		}

		/// <summary>
		/// Handles the version 3 layout, in which each RSA number keeps a plaintext bit count and
		/// its body is encrypted on its own, with an MD5 key and one 2-byte checksum at the end.
		/// </summary>
		private void DecryptVersion3(string e)
		{
			// just RSA
			if (GetAlgorithm() != 1)
				throw new EngineException(109, "Version 3 key packet only support RSA public-key algorithm.");

			try
			{
				SymmetricAlgorithm sha = PgpHelper.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
				TextBuffer iv = new TextBuffer(), s2kdata = new TextBuffer(), s2ksum = new TextBuffer();
				// Layout: the IV fills the first cipher block, the MPIs with encrypted bodies
				// follow, and the last 2 bytes are the checksum.
				iv.SetBytes(secretData.ToArray(), PgpHelper.GetSymmetricBlockSize(sha) >> 3);
				s2kdata.SetBytes(secretData.GetBytesFrom(iv.GetLength()), secretData.GetLength() - iv.GetLength() - 2);
				s2ksum.SetBytes(secretData.GetBytesFrom(iv.GetLength() + s2kdata.GetLength()), 2);

				Packet eze = new Packet();
				eze.FillBody(s2kdata.ToArray(), s2kdata.GetLength());

				TextBuffer a = new TextBuffer(), b = new TextBuffer(), c = new TextBuffer(), d = new TextBuffer(), e2 = new TextBuffer();

				// Each call reads one MPI body as it stands in the packet, without trimming; the
				// four bodies are d, p, q and u in that order.
				eze.ReadMpi(a, false);
				eze.ReadMpi(b, false);
				eze.ReadMpi(c, false);
				eze.ReadMpi(d, false);

				TextBuffer key = new TextBuffer(), pw = new TextBuffer();
				PgpHelper.AppendStringBytes(pw, e);

				HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(HashMd5);
				PgpHelper.FinalizeHash(hash, pw.ToArray(), pw.GetLength());
				PgpHelper.AppendHashResult(hash, key);

				PgpHelper.SetCipherMode(sha, CipherMode.CFB);
				PgpHelper.SetPaddingMode(sha, PaddingMode.None); // no padding
				PgpHelper.SetSymmetricKey(sha, key.ToArray(), key.GetLength());
				PgpHelper.SetSymmetricIv(sha, iv.ToArray(), iv.GetLength());

				ICryptoTransform xtor = null;
				xtor = sha.CreateDecryptor();
				e2.Clear();
				e2.SetArray(xtor.TransformFinalBlock(a.ToArray(), 0, a.GetLength()));

				// The IV for the next number is the last block of this number's ciphertext, so it
				// must be taken before CopyFrom replaces a with plaintext.
				PgpHelper.SetSymmetricIv(sha, a.GetBytesFrom(a.GetLength() - iv.GetLength()), iv.GetLength());
				a.CopyFrom(e2);

				xtor = sha.CreateDecryptor();
				e2.Clear();
				e2.SetArray(xtor.TransformFinalBlock(b.ToArray(), 0, b.GetLength()));

				PgpHelper.SetSymmetricIv(sha, b.GetBytesFrom(b.GetLength() - iv.GetLength()), iv.GetLength());
				b.CopyFrom(e2);

				xtor = sha.CreateDecryptor();
				e2.Clear();
				e2.SetArray(xtor.TransformFinalBlock(c.ToArray(), 0, c.GetLength()));

				PgpHelper.SetSymmetricIv(sha, c.GetBytesFrom(c.GetLength() - iv.GetLength()), iv.GetLength());
				c.CopyFrom(e2);

				xtor = sha.CreateDecryptor();
				e2.Clear();
				e2.SetArray(xtor.TransformFinalBlock(d.ToArray(), 0, d.GetLength()));
				// d is the last number, so no IV is carried forward after it.
				d.CopyFrom(e2);

				// The plaintext numbers are serialized back into MPIs, because the checksum covers
				// the MPI encoding rather than the raw bodies.
				s2kdata.Clear();
				Packet.WriteMpi(s2kdata, a.ToArray(), a.GetLength());
				Packet.WriteMpi(s2kdata, b.ToArray(), b.GetLength());
				Packet.WriteMpi(s2kdata, c.ToArray(), c.GetLength());
				Packet.WriteMpi(s2kdata, d.ToArray(), d.GetLength());

				TextBuffer chk = new TextBuffer();
				PgpHelper.AppendChecksum16(s2kdata.ToArray(), s2kdata.GetLength(), chk);
				if (!s2ksum.EqualsBytes(chk.ToArray(), chk.GetLength()))
				{
					// On a checksum mismatch, a d whose byte length is not a multiple of 8 and
					// that passes the signing test below is still accepted, but p, q and u are
					// emptied.
					if ((a.GetLength() % 8) != 0 && IsRsaPrivateExponentValid(a.ToArray()))
					{
						b.Clear();
						c.Clear();
						d.Clear();
					}
					else
						throw new EngineException(122, PgpHelper.GetErrorDescription(122));
				}

				// The buffers are stored only after the check passes, so a failed check leaves the
				// earlier values in place.
				Prime.CopyFrom(b);
				SubgroupOrder.CopyFrom(c);
				rsaU.CopyFrom(d);
				rsaD.CopyFrom(a);
			}
			catch (Exception exc)
			{
				throw new EngineException(exc, 122, PgpHelper.GetErrorDescription(122));
			}
		}

		/// <summary>
		/// Tests a candidate private exponent against the public modulus and exponent by signing a
		/// fixed message and undoing the signature with DecryptValue; the result is true only if
		/// the original bytes come back. A CryptoException gives false, and other exceptions go up
		/// to the caller.
		/// </summary>
		private bool IsRsaPrivateExponentValid(byte[] e)
		{
			try
			{
				AsymmetricCipher rsa = (AsymmetricCipher)CipherFactory.Create("RSA");
				rsa.ImportParameters(new RSAParameters() {
					D = e,
					Exponent = GetExponent(),
					Modulus = GetModulus()
				});
				TextBuffer byt = new TextBuffer();
				byt.SetString("Hello Kitty");
				byte[] sig = rsa.Sign(byt.ToArray());
				byte[] v = rsa.DecryptValue(sig);
				return byt.EqualsArray(v);
			}
			catch (CryptoException)
			{
				return false;
			}
		}

		private void EncryptVersion3(string e)
		{
			if (GetAlgorithm() != 1)
				throw new EngineException(109, "Version 3 key packet only support RSA public-key algorithm.");

			// The cipher id is written as the usage octet, which is the branch where WriteBody
			// writes only the cipher octet and ParseBody reads it back as symmetricAlgorithm.
			SetS2kUsage(GetSymmetricAlgorithm());

			try
			{
				TextBuffer key = new TextBuffer(), pw = new TextBuffer();
				PgpHelper.AppendStringBytes(pw, e);
				HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(HashMd5);
				PgpHelper.FinalizeHash(hash, pw.ToArray(), pw.GetLength());
				PgpHelper.AppendHashResult(hash, key);

				TextBuffer iv = new TextBuffer();
				SymmetricAlgorithm sha = PgpHelper.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
				PgpHelper.AppendRandomBytes(iv, PgpHelper.GetSymmetricBlockSize(sha) >> 3);

				PgpHelper.SetCipherMode(sha, CipherMode.CFB);
				PgpHelper.SetPaddingMode(sha, PaddingMode.None); // no padding
				PgpHelper.SetSymmetricKey(sha, key.ToArray(), key.GetLength());
				PgpHelper.SetSymmetricIv(sha, iv.ToArray(), iv.GetLength());

				ICryptoTransform xtor = null;
				TextBuffer x = new TextBuffer();
				xtor = sha.CreateEncryptor();
				x.SetArray(xtor.TransformFinalBlock(GetRsaD(), 0, GetRsaDLength()));

				// The CFB chain matches DecryptVersion3: each number is encrypted with the last
				// block of the previous ciphertext as its IV.
				PgpHelper.SetSymmetricIv(sha, x.GetBytesFrom(x.GetLength() - iv.GetLength()), iv.GetLength());
				TextBuffer d = new TextBuffer();
				xtor = sha.CreateEncryptor();
				d.SetArray(xtor.TransformFinalBlock(GetPrime(), 0, GetPrimeLength()));

				PgpHelper.SetSymmetricIv(sha, d.GetBytesFrom(d.GetLength() - iv.GetLength()), iv.GetLength());
				TextBuffer a = new TextBuffer();
				xtor = sha.CreateEncryptor();
				a.SetArray(xtor.TransformFinalBlock(GetSubgroupOrder(), 0, GetSubgroupOrderLength()));

				PgpHelper.SetSymmetricIv(sha, a.GetBytesFrom(a.GetLength() - iv.GetLength()), iv.GetLength());
				TextBuffer b = new TextBuffer();
				xtor = sha.CreateEncryptor();
				b.SetArray(xtor.TransformFinalBlock(GetRsaU(), 0, GetRsaULength()));

				// Output layout: the IV, then each number as its plaintext bit count followed by
				// its ciphertext, in the order d, p, q, u.
				secretData.Clear();
				secretData.AppendBytes(iv.ToArray(), iv.GetLength());
				Packet.WriteBitCount(secretData, GetRsaD(), GetRsaDLength());
				secretData.AppendBytes(x.ToArray(), x.GetLength());
				Packet.WriteBitCount(secretData, GetPrime(), GetPrimeLength());
				secretData.AppendBytes(d.ToArray(), d.GetLength());
				Packet.WriteBitCount(secretData, GetSubgroupOrder(), GetSubgroupOrderLength());
				secretData.AppendBytes(a.ToArray(), a.GetLength());
				Packet.WriteBitCount(secretData, GetRsaU(), GetRsaULength());
				secretData.AppendBytes(b.ToArray(), b.GetLength());

				// The checksum covers the plaintext MPI encoding of all four numbers and is stored
				// unencrypted after them.
				TextBuffer chk = new TextBuffer();
				Packet.WriteMpi(chk, GetRsaD(), GetRsaDLength());
				Packet.WriteMpi(chk, GetPrime(), GetPrimeLength());
				Packet.WriteMpi(chk, GetSubgroupOrder(), GetSubgroupOrderLength());
				Packet.WriteMpi(chk, GetRsaU(), GetRsaULength());

				PgpHelper.AppendChecksum16(chk.ToArray(), chk.GetLength(), secretData);
				BeginWriting();
			}
			catch (Exception exc)
			{
				throw new EngineException(exc, 123, PgpHelper.GetErrorDescription(123));
			}
		}

		/// <summary>
		/// Only versions 3 and 4 pass; any other version fails with error 108 naming it.
		/// </summary>
		private void CheckVersion(int e)
		{
			if (e != 3 && e != 4)
			{
				TextBuffer h = new TextBuffer();
				h.SetString("Do not support version ");
				h.AppendInt(e);
				h.AppendString(" secret key or secret-subkey packet");
				throw new EngineException(108, h.GetString());
			}
		}

		/// <summary>
		/// Compares Prime and SubgroupOrder as numbers built from their bytes; EncryptSecretData
		/// uses the result to pick the order in which the primes are written.
		/// </summary>
		private bool IsPrimeLessThanSubgroupOrder()
		{
			BigDecimalText a, b;

			a = new BigDecimalText(1, Prime.ToArray());
			b = new BigDecimalText(1, SubgroupOrder.ToArray());

			return (a.CompareTo(b) < 0);
		}

		/// <summary>
		/// Sets x to a⁻¹ mod b; for a = 7 and b = 11 the result is 8.
		/// </summary>
		private void ComputeInverse(TextBuffer a, TextBuffer b, TextBuffer x)
		{
			BigDecimalText aa = new BigDecimalText(1, a.ToArray());
			BigDecimalText bb = new BigDecimalText(1, b.ToArray());

			x.SetArray(PgpHelper.ExportPublicKeyBytes(aa.ModInverse(bb)));
		}

		protected internal override void WriteBody(TextBuffer buf)
		{
			base.WriteBody(buf);

			// Recorded before any secret-key octet is appended, so it equals the length of the
			// public-key portion.
			bodyLength = buf.GetLength();

			// The header mirrors ParseBody: usage 0 gives one octet, 254 or 255 give usage, cipher
			// and S2K, and any other usage writes only the cipher octet, which must equal that
			// usage to read back the same.
			if (s2kUsage == 0)
				Packet.WriteNumber(buf, s2kUsage, 1);
			else if (s2kUsage == 254 || s2kUsage == 255)
			{
				Packet.WriteNumber(buf, s2kUsage, 1);
				Packet.WriteNumber(buf, symmetricAlgorithm, 1);
				Packet.WriteObject(buf, s2k);
			}
			else
				Packet.WriteNumber(buf, symmetricAlgorithm, 1);

			// A packet with no secretData cannot be written and fails with error 113; after
			// setting key fields, EncryptSecretData fills it.
			if (secretData.GetLength() <= 0)
				throw new EngineException(113, PgpHelper.GetErrorDescription(113));

			buf.AppendBytes(secretData.ToArray(), secretData.GetLength());
		}

		protected internal override void ParseBody()
		{
			base.ParseBody();

			// Read position just after the public part, the same offset WriteBody records.
			bodyLength = GetReadPosition();

			s2kUsage = ReadNumber(1);

			// Usage 0 forces the cipher to 0, and a usage outside 0, 254 and 255 is taken as the
			// cipher id itself.
			if (s2kUsage == 0)
				symmetricAlgorithm = 0;
			else if (s2kUsage == 254 || s2kUsage == 255)
			{
				symmetricAlgorithm = ReadNumber(1);
				ReadObject(s2k);
			}
			else
				symmetricAlgorithm = s2kUsage;

			// secretData is filled from the reader and stays in its serialized form until
			// DecryptSecretData parses it; the plaintext fields are not touched here.
			secretData.Clear();
			AppendBytes(secretData, -1);
		}

        public override string ToString()
		{
			// The base call appends the public part to the shared DisplayBuffer; its return value
			// is not used.
			base.ToString();

			DisplayBuffer.AppendString("\r\n\tS2K Usage: ");
			DisplayBuffer.AppendInt(GetS2kUsage());
			DisplayBuffer.AppendString("\r\n\tSecret-Key Encryption: ");
			if (GetS2kUsage() == 0)
				DisplayBuffer.AppendString("Unencrypted");
			else if (GetS2kUsage() == 254 || GetS2kUsage() == 255)
			{
				DisplayBuffer.AppendString("\r\n\t\tSymmetric Alg: ");
				DisplayBuffer.AppendString(PgpHelper.GetSymmetricAlgorithmName(GetSymmetricAlgorithm()));
				DisplayBuffer.AppendString("\r\n\t\tS2K: ");
				DisplayBuffer.AppendString(s2k.ToString());
			}
			else
			{
				DisplayBuffer.AppendString("\r\n\t\tSymmetric Alg: ");
				DisplayBuffer.AppendString(PgpHelper.GetSymmetricAlgorithmName(GetSymmetricAlgorithm()));
			}

			// Key values are printed only when rsaD or dsaX has bytes; otherwise only the length
			// of secretData is shown.
			if (GetRsaDLength() > 0|| GetDsaXLength() > 0)
			{
				byte b = GetAlgorithm();
				switch (b)
				{
				case AlgorithmRsa:
				case AlgorithmRsaEncryptOnly:
				case AlgorithmRsaSignOnly:
					DisplayBuffer.AppendString("\r\n\td: ");
					PgpHelper.AppendKeyId(GetRsaD(), GetRsaDLength(), DisplayBuffer);
					DisplayBuffer.AppendString("\r\n\tp: ");
					PgpHelper.AppendKeyId(GetPrime(), GetPrimeLength(), DisplayBuffer);
					DisplayBuffer.AppendString("\r\n\tq: ");
					PgpHelper.AppendKeyId(GetSubgroupOrder(), GetSubgroupOrderLength(), DisplayBuffer);
					DisplayBuffer.AppendString("\r\n\tu: ");
					PgpHelper.AppendKeyId(GetRsaU(), GetRsaULength(), DisplayBuffer);
					break;

				case AlgorithmElGamal:
				case AlgorithmDsa:
					DisplayBuffer.AppendString("\r\n\tx: ");
					PgpHelper.AppendKeyId(GetDsaX(), GetDsaXLength(), DisplayBuffer);
					break;

				case AlgorithmEcdh:
				case AlgorithmEdDsa:
				case AlgorithmEcdsa:
					DisplayBuffer.AppendString("\r\n\tsk: ");
					PgpHelper.AppendKeyId(GetEccSk(), GetEccSkLength(), DisplayBuffer);
					break;

				default:
					DisplayBuffer.AppendString("\r\n\tUnsupported public-key algorithm!!!");
					break;
				}
			}
			else
			{
				DisplayBuffer.AppendString("\r\n\t[Encrypted Data] len: ");
				DisplayBuffer.AppendInt(secretData.GetLength());
			}

			return DisplayBuffer.GetString();
		}
	}

    /// <summary>
    /// Same format and behavior as the secret key packet, written with tag 7.
    /// </summary>
    internal class SecretSubkeyPacket : SecretKeyPacket
	{
		public SecretSubkeyPacket()
			: base()
		{
			SetTag(7);
		}
	}
}
