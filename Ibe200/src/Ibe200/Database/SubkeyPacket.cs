/*
 * Holds one subkey with its binding signature and any further signatures, and checks them against
 * a primary key. SetPublicKey picks a secret or public subkey class from the source key's tag.
 * SetBindingSignature and AddSubkeySignature fill in the signatures, and VerifySubkeyBinding,
 * IsExpired and the key getters read them back. A status field records verification, and the
 * values 2 and 4 stop repeated checks. CopyTo and Clone rebuild every packet on the target from
 * encoded bytes, optionally forcing a public subkey.
 */
using Core;
namespace Ibe200.Database
{
    internal class SubkeyPacket : CloneableBase, System.ICloneable
    {
        /// <summary>
        /// Null until SetPublicKey runs. The key getters, IsSecretKeyPacket and the id and
        /// fingerprint methods dereference it without a check.
        /// </summary>
        private PublicKeyPacket _publicKey;
        private int _status;
        private SignaturePacket _bindingSignature = new SignaturePacket();
        private ObjectList _signatures = new ObjectList();
        private TextBuffer _keyIdBuffer = new TextBuffer();
        private TextBuffer _fingerprintBuffer = new TextBuffer();

        public SubkeyPacket()
        {
            this._status = 1;
            this._bindingSignature.Reset();
            this._publicKey = null;
        }

        /// <summary>
        /// Tag 7 gives a SecretSubkeyPacket and any other tag gives a PublicSubkeyPacket. Either
        /// way, the new object is filled from the source's encoding, so the field never holds the
        /// argument itself.
        /// </summary>
        public void SetPublicKey(PublicKeyPacket key)
        {
            if (key.GetTag() == 7)
            {
                this._publicKey = new SecretSubkeyPacket();
            }
            else
            {
                this._publicKey = new PublicSubkeyPacket();
            }
            this._publicKey.FillBody(key.GetEncoded(), key.GetEncodedLength());
        }

        public PublicKeyPacket GetPublicKey()
        {
            return this._publicKey;
        }

        public void SetBindingSignature(SignaturePacket signature)
        {
            this._bindingSignature.FillBody(signature.GetEncoded(), signature.GetEncodedLength());
        }

        public bool HasKeyFlags()
        {
            return this._bindingSignature.HasKeyFlags();
        }

        public int GetKeyFlags()
        {
            return this._bindingSignature.GetKeyFlags();
        }

        public bool IsSecretKeyPacket()
        {
            return this._publicKey.GetTag() == 7;
        }

        public void AddSubkeySignature(SignaturePacket signature)
        {
            this._signatures.Add(signature);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it: first the binding signature, when it
        /// is not empty, then the other signatures in the order they were added.
        /// </summary>
        public void CollectSubkeySignatures(ObjectList list)
        {
            if (!PacketCodec.IsEmptyPacket(this._bindingSignature))
            {
                list.Add(this._bindingSignature);
            }
            for (int i = 0; i < this._signatures.GetCount(); i++)
            {
                Packet packet = (Packet)this._signatures.GetItem(i);
                list.Add(packet);
            }
        }

        /// <summary>
        /// The expiration is written to the binding signature before SignKey is called on that same
        /// packet. The status field is not changed here.
        /// </summary>
        public void SignSubkey(SecretKeyPacket secretKey, string passphrase, uint expirationSeconds)
        {
            this._bindingSignature.SetKeyExpirationTime(expirationSeconds);
            this._bindingSignature.SignKey(secretKey, passphrase, this.GetPublicKey());
        }

        /// <summary>
        /// Computes the key id into a temporary buffer, then formats it into the reusable field
        /// buffer, which is cleared first so that no earlier result remains.
        /// </summary>
        public string GetKeyId()
        {
            this._keyIdBuffer.Clear();
            TextBuffer keyId = new TextBuffer();
            this._publicKey.GetKeyId(keyId);
            PgpHelper.AppendKeyId(keyId.GetBuffer(), keyId.GetLength(), this._keyIdBuffer);
            return this._keyIdBuffer.GetText();
        }

        public void WriteFingerprint(TextBuffer buffer)
        {
            this._publicKey.ComputeFingerprint(buffer);
        }

        /// <summary>
        /// Follows the same pattern as GetKeyId, using the fingerprint bytes and a separate field
        /// buffer.
        /// </summary>
        public string GetFingerprint()
        {
            this._fingerprintBuffer.Clear();
            TextBuffer fingerprint = new TextBuffer();
            this._publicKey.ComputeFingerprint(fingerprint);
            PgpHelper.AppendKeyId(fingerprint.GetBuffer(), fingerprint.GetLength(), this._fingerprintBuffer);
            return this._fingerprintBuffer.GetText();
        }

        public string GetCurveName()
        {
            return PgpHelper.GetCurveName(this._publicKey.GetCurveId());
        }

        public int GetAlgorithm()
        {
            return this._publicKey.GetAlgorithm();
        }

        public int GetKeyLength()
        {
            return this._publicKey.GetKeyBits();
        }

        public long GetKeyCreationTime()
        {
            return this._publicKey.GetCreationTime();
        }

        public uint GetKeyExpirationSeconds()
        {
            return this._bindingSignature.GetKeyExpirationTime();
        }

        /// <summary>
        /// The binding signature must be issued by the primary key, and a different issuer id
        /// throws the same 119 error as a failed check. Extra signatures from other issuers are
        /// skipped rather than rejected. The status becomes 2 only after every checked signature
        /// passes. After a throw it keeps its old value, so a later call checks again.
        /// </summary>
        public void VerifySubkeyBinding(PublicKeyPacket primaryKey)
        {
            if (this._status != 2 && this._status != 4)
            {
                if (PacketCodec.IsEmptyPacket(this._bindingSignature))
                {
                    this._status = 4;
                    return;
                }
                TextBuffer keyId = new TextBuffer();
                primaryKey.GetKeyId(keyId);
                if (!keyId.Matches(this._bindingSignature.GetIssuerKeyId(), 8) || !this._bindingSignature.VerifyKeySignature(primaryKey, this._publicKey))
                {
                    throw new EngineException(119, "Subkey signature is not valid!");
                }
                for (int i = 0; i < this._signatures.GetCount(); i++)
                {
                    SignaturePacket signature = (SignaturePacket)this._signatures.GetItem(i);
                    if (keyId.Matches(signature.GetIssuerKeyId(), 8) && !signature.VerifyKeySignature(primaryKey, this._publicKey))
                    {
                        throw new EngineException(119, "Subkey signature is not valid!");
                    }
                }
                this._status = 2;
            }
        }

        /// <summary>
        /// Looks for type 40 only among the extra signatures. The binding signature is not
        /// examined.
        /// </summary>
        public bool HasRevocationSignature()
        {
            for (int i = 0; i < this._signatures.GetCount(); i++)
            {
                if (((SignaturePacket)this._signatures.GetItem(i)).GetSignatureType() == 40)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The expiration is in seconds and is multiplied by 1000 before it is added to the
        /// creation time. Example: a creation time of 1,000,000 with 3600 seconds gives a limit of
        /// 4,600,000, and the key counts as expired only once the current timestamp exceeds that.
        /// An expiration of zero never expires.
        /// </summary>
        public bool IsExpired()
        {
            long creationTime = this.GetKeyCreationTime();
            long expirationSeconds = this.GetKeyExpirationSeconds();
            return expirationSeconds > 0L && PgpHelper.GetCurrentTimestamp() > creationTime + expirationSeconds * 1000L;
        }

        /// <summary>
        /// Writes into the argument: its list is cleared and then receives this object's items
        /// themselves, without the FillBody copies that CopyTo makes.
        /// </summary>
        public void CopySubkeySignaturesFrom(SubkeyPacket target)
        {
            ObjectList targetSignatures = target._signatures;
            ObjectList sourceSignatures = this._signatures;
            targetSignatures.Clear();
            for (int i = 0; i < sourceSignatures.GetCount(); i++)
            {
                targetSignatures.Add((Packet)sourceSignatures.GetItem(i));
            }
        }

        /// <summary>
        /// Passing false keeps a secret subkey as secret in the copy.
        /// </summary>
        public override object Clone()
        {
            SubkeyPacket copy = new SubkeyPacket();
            this.CopyTo(copy, false);
            return copy;
        }

        /// <summary>
        /// With publicOnly set, or with a key that is not tag 7, the target gets a
        /// PublicSubkeyPacket built from the encoded bytes up to GetBodyLength. Otherwise the
        /// secret subkey goes to SetPublicKey, which refills it by tag. Signatures are appended to
        /// the target's list, so any entries already there remain.
        /// </summary>
        public void CopyTo(SubkeyPacket target, bool publicOnly)
        {
            target._status = this._status;
            if (this._publicKey != null)
            {
                if (publicOnly || this._publicKey.GetTag() != 7)
                {
                    PublicSubkeyPacket publicSubkey = new PublicSubkeyPacket();
                    publicSubkey.FillBody(this._publicKey.GetEncoded(), this._publicKey.GetBodyLength());
                    target.SetPublicKey(publicSubkey);
                }
                else
                {
                    target.SetPublicKey(this._publicKey);
                }
            }
            target.SetBindingSignature(this._bindingSignature);
            for (int i = 0; i < this._signatures.GetCount(); i++)
            {
                SignaturePacket signatureCopy = new SignaturePacket();
                SignaturePacket signature = (SignaturePacket)this._signatures.GetItem(i);
                signatureCopy.FillBody(signature.GetEncoded(), signature.GetEncodedLength());
                target._signatures.Add(signatureCopy);
            }
        }
    }
}
