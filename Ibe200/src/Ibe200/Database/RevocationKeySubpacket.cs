/*
 * Holds a revocation-key subpacket as a class byte, an algorithm byte and fingerprint bytes, in
 * that order in both WriteBody and ParseBody. Getters call ProcessBody first so a parsed body is
 * decoded before a field is read, and setters call BeginWriting so the encoding is rebuilt from
 * the fields. SetSensitive builds on SetRevocationClass, and ToString reads every value through
 * the getters.
 */
using Ibe200.Database;

namespace Ibe200.Database
{
	/// <summary>
	/// Revocation key subpacket (tag 12) made of a class byte, an algorithm byte and the
	/// fingerprint.
	/// </summary>
	internal class RevocationKeySubpacket : Packet
	{
		private const int SensitiveClass = 64;

		/// <summary>
		/// SetSensitive(true) stores 128 | 64 = 192 and SetSensitive(false) stores 128, so clearing
		/// sensitivity also drops any other class bits.
		/// </summary>
		private const int DefaultClass = 128;

		int revocationClass;
		int keyAlgorithm;

		private TextBuffer fingerprint = new TextBuffer();

		public RevocationKeySubpacket()
		{
			SetSubpacketTag(12, false);

			// A new subpacket has class 0, so IsSensitive reports false until a class is set.
			revocationClass = 0;
			keyAlgorithm = 0;
		}

		public int GetRevocationClass()
		{
			ProcessBody();
			return revocationClass;
		}

		public void SetRevocationClass(int value)
		{
			if (revocationClass != value)
			{
				revocationClass = value;
				BeginWriting();
			}
		}

		public bool IsSensitive()
		{
			// Any class with the 64 bit set counts as sensitive, whatever other bits it carries.
			return (GetRevocationClass() & SensitiveClass) != 0;
		}

		public void SetSensitive(bool sensitive)
		{
			SetRevocationClass(sensitive ? (DefaultClass | SensitiveClass) : DefaultClass);
		}

		public int GetKeyAlgorithm()
		{
			ProcessBody();
			return keyAlgorithm;
		}

		public void SetKeyAlgorithm(int value)
		{
			if (keyAlgorithm != value)
			{
				keyAlgorithm = value;
				BeginWriting();
			}
		}

		public byte[] GetFingerprint()
		{
			ProcessBody();
			return fingerprint._J3E();
		}

		public int GetFingerprintLength()
		{
			ProcessBody();
			return fingerprint._MYd();
		}

		public void SetFingerprint(byte[] value, int length)
		{
			// Unlike the other setters, this one calls BeginWriting even when the fingerprint is
			// unchanged.
			fingerprint._q3(value, length);
			BeginWriting();
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteNumber(output, revocationClass, 1);
			Packet.WriteNumber(output, keyAlgorithm, 1);
			output._D1C(fingerprint._J3E(), fingerprint._MYd());
		}

		protected internal override void ParseBody()
		{
			revocationClass = ReadNumber(1);
			keyAlgorithm = ReadNumber(1);
			fingerprint._nyB();
			// Parsing always reads 20 fingerprint bytes, while writing emits whatever length was
			// set.
			AppendBytes(fingerprint, 20);
		}

		public override string ToString()
		{
			// The base result is discarded; the returned text is read back from DisplayBuffer.
			base.ToString();
			DisplayBuffer._ENd("\r\n\t\t\tClass: ");
			DisplayBuffer._NvB(GetRevocationClass());
			DisplayBuffer._ENd("\r\n\t\t\tPublic-key Algorithm: ");
			DisplayBuffer._ENd(PgpHelper.GetPublicKeyAlgorithmName(GetKeyAlgorithm()));
			DisplayBuffer._ENd("\r\n\t\t\tFingerprint: ");
			PgpHelper.AppendKeyId(GetFingerprint(), GetFingerprintLength(), DisplayBuffer);
			return DisplayBuffer._Aac();
		}
	}
}
