/*
 * Holds a primary key with one signature over it and tracks whether that signature has been
 * checked. Callers load both with SetKeyAndSignature. Getters then read the signature's fields and
 * return fixed fallbacks when it is empty. VerifyRevocation moves the status on. Verification,
 * Clone and the status accessors share the status field, and the values 2 and 4 make later
 * verification calls return at once.
 */
namespace Ibe200.Database
{
    internal class KeyRevocationPacket : CloneableBase, System.ICloneable
    {
        /// <summary>
        /// Starts at 1. VerifyRevocation sets 2 on success, 4 when there is no signature, and 0
        /// when the issuer does not match the given key.
        /// </summary>
        private int _status;
        private PublicKeyPacket _primaryKey = new PublicKeyPacket();
        private SignaturePacket _signature = new SignaturePacket();
        private TextBuffer _fingerprintBuffer = new TextBuffer();
        private TextBuffer _keyIdBuffer = new TextBuffer();

        public KeyRevocationPacket()
        {
            this._status = 1;
            this._signature.Reset();
            this._primaryKey.Reset();
        }

        /// <summary>
        /// A null key leaves the current primary key untouched, but the signature is dereferenced
        /// and must not be null. The status goes back to 1 so that the new signature is checked
        /// again.
        /// </summary>
        internal void SetKeyAndSignature(PublicKeyPacket key, SignaturePacket signature)
        {
            if (key != null)
            {
                this._primaryKey.FillBody(key.GetEncoded(), key.GetEncodedLength());
            }
            this._signature.FillBody(signature.GetEncoded(), signature.GetEncodedLength());
            this._status = 1;
        }

        public bool IsKeyRevocation()
        {
            return this._signature.GetSignatureType() == 32;
        }

        public SignaturePacket GetRevocationSignature()
        {
            return this._signature;
        }

        public PublicKeyPacket GetPrimaryKey()
        {
            return this._primaryKey;
        }

        /// <summary>
        /// When the signature is empty, these getters return fixed fallbacks: the current timestamp
        /// here, then 1, 2 and 31 for the algorithm, hash and type.
        /// </summary>
        public long GetRevocationCreationTime()
        {
            if (PacketCodec.IsEmptyPacket(this._signature))
            {
                return PgpHelper.GetCurrentTimestamp();
            }
            return this._signature.GetCreationTime();
        }

        public int GetPublicKeyAlgorithmNumber()
        {
            if (PacketCodec.IsEmptyPacket(this._signature))
            {
                return 1;
            }
            return this._signature.GetPublicKeyAlgorithm();
        }

        public int GetHashAlgorithmNumber()
        {
            if (PacketCodec.IsEmptyPacket(this._signature))
            {
                return 2;
            }
            return this._signature.GetHashAlgorithm();
        }

        public int GetSignatureTypeNumber()
        {
            if (PacketCodec.IsEmptyPacket(this._signature))
            {
                return 31;
            }
            return this._signature.GetSignatureType();
        }

        public string GetEncodedKeyFingerprint()
        {
            // The field buffer is cleared and refilled on every call, so the returned text
            // reflects only this call's revocation key bytes.
            this._fingerprintBuffer.Clear();
            TextBuffer revocationKey = new TextBuffer();
            revocationKey.SetBytes(this._signature.GetRevocationKey());
            PgpHelper.AppendKeyId(revocationKey.GetBuffer(), revocationKey.GetLength(), this._fingerprintBuffer);
            return this._fingerprintBuffer.GetText();
        }

        public int GetRevocationStatus()
        {
            return this._status;
        }

        public void SetRevocationStatus(int status)
        {
            this._status = status;
        }

        public string GetKeyIdHex()
        {
            this._keyIdBuffer.Clear();
            PgpHelper.AppendKeyId(this._signature.GetIssuerKeyId(), 8, this._keyIdBuffer);
            return this._keyIdBuffer.GetText();
        }

        public int GetSignatureVersionNumber()
        {
            return this._signature.GetReasonCode();
        }

        public void WriteSignature(TextBuffer buffer)
        {
            buffer.AppendText(this._signature.GetReasonText());
        }

        /// <summary>
        /// The comparison is strict, so a signature created exactly at the given time returns
        /// false.
        /// </summary>
        public bool IsCreatedAfter(long time)
        {
            return this._signature.GetCreationTime() > time;
        }

        /// <summary>
        /// Only a key whose id matches the signature's 8-byte issuer id is used to verify. A
        /// different key sets status 0, which is not final, so a later call with the right key
        /// still verifies. A failed check throws code 119 and leaves the status unchanged.
        /// </summary>
        public void VerifyRevocation(PublicKeyPacket publicKey)
        {
            if (this._status != 2 && this._status != 4)
            {
                if (PacketCodec.IsEmptyPacket(this._signature))
                {
                    this._status = 4;
                    return;
                }
                TextBuffer keyId = new TextBuffer();
                publicKey.GetKeyId(keyId);
                if (keyId.Matches(this._signature.GetIssuerKeyId(), 8))
                {
                    if (!this._signature.VerifyKeySignature(publicKey, this._primaryKey))
                    {
                        throw new EngineException(119, "Revocation signature is not valid!");
                    }
                    this._status = 2;
                    return;
                }
                else
                {
                    this._status = 0;
                }
            }
        }

        public override object Clone()
        {
            KeyRevocationPacket copy = new KeyRevocationPacket();
            copy.SetKeyAndSignature(this._primaryKey, this._signature);
            // This must follow SetKeyAndSignature, which resets the status to 1. In the other
            // order the copy would lose the source's status.
            copy.SetRevocationStatus(this._status);
            return copy;
        }
    }
}
