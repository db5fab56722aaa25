/*
 * Models a tag-4 one-pass signature packet holding a version, a signature type, hash and
 * public-key algorithm IDs, a key ID and a nested flag. WriteBody and ParseBody use the same byte
 * order, which puts the hash algorithm before the public-key algorithm. Getters call ProcessBody
 * first, and setters call BeginWriting only when the value actually changes. Version has no
 * setter, so it stays 3 unless parsed, and parsing rejects any other version.
 */
using System;
using System.Text;

namespace Ibe200.Database
{
    internal class OnePassSignaturePacket : Packet
    {

        private int version;
        private int signatureType;
        private int publicKeyAlgorithm;
        private int hashAlgorithm;
        private bool nested;

        private TextBuffer keyId = new TextBuffer();



        /// <summary>
        /// Defaults are version 3, signature type 0, public-key algorithm 1, hash algorithm 2 and
        /// not nested. The key ID starts empty, so WriteBody throws until SetKeyId gives it bytes.
        /// </summary>
        public OnePassSignaturePacket()
        {
            SetTag(4);
            version = 3;
            signatureType = 0;
            publicKeyAlgorithm = 1;
            hashAlgorithm = 2;
            nested = false;
        }


        public int GetVersion()
        {
            ProcessBody();
            return version;
        }


        public int GetSignatureType()
        {
            ProcessBody();
            return signatureType;
        }

        public void SetSignatureType(int type)
        {
            if (signatureType != type)
            {
                signatureType = type;
                BeginWriting();
            }
        }


        public int GetPublicKeyAlgorithm()
        {
            ProcessBody();
            return publicKeyAlgorithm;
        }

        public void SetPublicKeyAlgorithm(int algorithm)
        {
            if (publicKeyAlgorithm != algorithm)
            {
                publicKeyAlgorithm = algorithm;
                BeginWriting();
            }
        }


        public int GetHashAlgorithm()
        {
            ProcessBody();
            return hashAlgorithm;
        }

        public void SetHashAlgorithm(int algorithm)
        {
            if (hashAlgorithm != algorithm)
            {
                hashAlgorithm = algorithm;
                BeginWriting();
            }
        }


        public byte[] GetKeyId()
        {
            ProcessBody();
            return keyId.GetBytes();
        }

        /// <summary>
        /// EqualsBytes guards the rewrite, so setting the same bytes and length again does not call
        /// BeginWriting.
        /// </summary>
        public void SetKeyId(byte[] id, int length)
        {
            if (!keyId.EqualsBytes(id, length))
            {
                keyId.SetBytes(id, length);
                BeginWriting();
            }
        }


        public bool IsNested()
        {
            ProcessBody();
            return nested;
        }

        public void SetNested(bool value)
        {
            if (nested != value)
            {
                nested = value;
                BeginWriting();
            }
        }


        /// <summary>
        /// Writes one-byte fields around the key ID. An empty key ID raises error 114, but only
        /// after the first four bytes have already gone into output.
        /// </summary>
        protected internal override void WriteBody(TextBuffer output)
        {
            Packet.WriteNumber(output, version, 1);
            Packet.WriteNumber(output, signatureType, 1);
            Packet.WriteNumber(output, hashAlgorithm, 1);
            Packet.WriteNumber(output, publicKeyAlgorithm, 1);

            if (keyId.GetLength() <= 0)
            {
                throw new EngineException(114, PgpHelper.GetErrorDescription(114));
            }
            Packet.WriteKeyId(output, keyId.GetBytes(), keyId.GetLength());

            // The flag is inverted on the wire: nested true writes 0 and false writes 1. ParseBody
            // reverses this by treating 0 as nested.
            Packet.WriteNumber(output, (nested) ? 0x00 : 0x01, 1);
        }

        protected internal override void ParseBody()
        {
            version = ReadNumber(1);

            // Only version 3 is accepted; any other value throws error 108 before the rest of the
            // body is read.
            if (version != 3)
            {
                throw new EngineException(108, "Unsupport version of One-Pass Signature Packet.");
            }

            signatureType = ReadNumber(1);
            hashAlgorithm = ReadNumber(1);
            publicKeyAlgorithm = ReadNumber(1);
            keyId.Clear();
            AppendKeyId(keyId);
            nested = (ReadNumber(1) == 0);
        }


        public override string ToString()
        {
            base.ToString();
            DisplayBuffer.Append("\r\n\tVersion: ");
            DisplayBuffer.AppendInt(GetVersion());
            DisplayBuffer.Append("\r\n\tSignature Type: ");
            DisplayBuffer.AppendInt(GetSignatureType());
            DisplayBuffer.Append(", ");

            DisplayBuffer.Append(PgpHelper.GetSignatureTypeDescription(GetSignatureType()));
            DisplayBuffer.Append("\r\n\tHash Algorithm: ");
            DisplayBuffer.Append(PgpHelper.GetHashAlgorithmName(GetHashAlgorithm()));
            DisplayBuffer.Append("\r\n\tPublic-key Algorithm: ");
            DisplayBuffer.Append(PgpHelper.GetPublicKeyAlgorithmName(GetPublicKeyAlgorithm()));
            DisplayBuffer.Append("\r\n\tKeyId: ");
            // The key ID is shown with length 8, regardless of how many bytes GetKeyId returned.
            PgpHelper.AppendKeyId(GetKeyId(), 8, DisplayBuffer);
            DisplayBuffer.Append("\r\n\tNested: ");
            DisplayBuffer.Append((IsNested()) ? "True" : "False");
            return DisplayBuffer.GetText();
        }
    }
}
