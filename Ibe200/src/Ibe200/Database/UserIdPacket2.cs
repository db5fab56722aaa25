/*
 * Holds one user id with its current certification and a list of further signatures, and answers
 * preference and flag queries from that certification. SetCertification replaces the certification
 * unless the current one is newer than the incoming signature, in which case the incoming
 * signature joins the other list. Each entry in that list also has a type byte and a notation name
 * at the same index. Getters fall back to fixed values, or to the default arrays in
 * OpenPgpConstants, when there is no certification. A status field records verification, and the
 * values 2 and 4 end further checks.
 */
using Core;
namespace Ibe200.Database
{
    internal class UserIdPacket2 : CloneableBase, System.ICloneable
    {
        private int _status;
        private UserIdPacket _userId = new UserIdPacket();
        private SignaturePacket _certification = new SignaturePacket();
        private ObjectList _otherSignatures = new ObjectList();
        /// <summary>
        /// Holds one byte for each entry of _otherSignatures, and _notationNames holds one name for
        /// each. AddOtherSignature adds to all three together, keeping their lengths equal, and
        /// Clone copies all three.
        /// </summary>
        private TextBuffer _signatureTypes = new TextBuffer();
        private ColumnRow _notationNames = new ColumnRow();
        private TextBuffer _keyIdBuffer = new TextBuffer();

        public UserIdPacket2()
        {
            this._status = 1;
            this._certification.Reset();
        }

        public void SetUserId(UserIdPacket userId)
        {
            this._userId.FillBody(userId.GetEncoded(), userId.GetEncodedLength());
            this._status = 1;
        }

        public UserIdPacket GetUserId()
        {
            return this._userId;
        }

        public string GetUserIdText()
        {
            return this._userId.GetUserId();
        }

        public uint GetExpirationSeconds()
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                return 0u;
            }
            return this._certification.GetKeyExpirationTime();
        }

        /// <summary>
        /// Without a certification, the whole default array is appended. The counts 8, 7 and 4 in
        /// these three methods equal the lengths of the arrays they pass.
        /// </summary>
        public void WritePreferredSymmetric(TextBuffer buffer)
        {
            if (!PacketCodec.IsEmptyPacket(this._certification))
            {
                this._certification.WritePreferredSymmetricAlgorithms(buffer);
                return;
            }
            buffer.Append(OpenPgpConstants.SymmetricAlgorithmIds, 8);
        }

        public void WritePreferredHashes(TextBuffer buffer)
        {
            if (!PacketCodec.IsEmptyPacket(this._certification))
            {
                this._certification.WritePreferredHashAlgorithms(buffer);
                return;
            }
            buffer.Append(OpenPgpConstants.HashAlgorithmIds, 7);
        }

        public void WritePreferredCompression(TextBuffer buffer)
        {
            if (!PacketCodec.IsEmptyPacket(this._certification))
            {
                this._certification.WritePreferredCompressionAlgorithms(buffer);
                return;
            }
            buffer.Append(OpenPgpConstants.CompressionAlgorithmIds, 4);
        }

        public int GetKeyFlags()
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                return 0;
            }
            return this._certification.GetKeyFlags();
        }

        public int GetFeatures()
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                return 0;
            }
            return this._certification.GetFeatures();
        }

        public bool HasKeyFlags()
        {
            return !PacketCodec.IsEmptyPacket(this._certification) && this._certification.HasKeyFlags();
        }

        /// <summary>
        /// If the current certification is newer, the incoming signature goes to the other list
        /// with status stored as its type byte, and the status field is left alone. Otherwise the
        /// incoming signature overwrites the certification, and the old one is not kept. Example:
        /// with a current certification at 200, an incoming one at 100 is listed, while one at 200
        /// or 300 replaces it.
        /// </summary>
        public void SetCertification(SignaturePacket signature, int status)
        {
            if (!PacketCodec.IsEmptyPacket(this._certification) && this.IsNewer(signature))
            {
                this.AddOtherSignature(signature, status);
                return;
            }
            this._status = status;
            this._certification.FillBody(signature.GetEncoded(), signature.GetEncodedLength());
        }

        public void AddOtherSignature(SignaturePacket signature, int signatureType)
        {
            SignaturePacket copy = new SignaturePacket();
            copy.FillBody(signature.GetEncoded(), signature.GetEncodedLength());
            this._otherSignatures.Add(copy);
            // Only the low 8 bits are kept: 0x113 & 255 gives 0x13. Notation names start out
            // empty.
            this._signatureTypes.AppendByte((byte)(signatureType & 255));
            this._notationNames.Add("");
        }

        public bool IsNewerThan(UserIdPacket2 other)
        {
            return this.IsNewer(other._certification);
        }

        /// <summary>
        /// An empty certification is never newer, while an empty argument always loses to a present
        /// one. Equal creation times return false, so SetCertification then replaces the current
        /// certification.
        /// </summary>
        public bool IsNewer(SignaturePacket signature)
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                return false;
            }
            if (PacketCodec.IsEmptyPacket(signature))
            {
                return true;
            }
            return this._certification.GetCreationTime() > signature.GetCreationTime();
        }

        /// <summary>
        /// Appends to the caller's list: the certification first, when present, then the other
        /// signatures in the order they were added.
        /// </summary>
        public void CollectSignatures(ObjectList list)
        {
            if (!PacketCodec.IsEmptyPacket(this._certification))
            {
                list.Add(this._certification);
            }
            for (int i = 0; i < this._otherSignatures.GetCount(); i++)
            {
                Packet packet = (Packet)this._otherSignatures.GetItem(i);
                list.Add(packet);
            }
        }

        /// <summary>
        /// Only a missing certification is set up with type 19, default subpackets, key flags 15,
        /// the first default hash and status 2. An existing certification keeps its fields and
        /// status and has only its expiration replaced before it is signed again.
        /// </summary>
        public void SignUserId(SecretKeyPacket secretKey, string passphrase, uint expirationSeconds)
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                this._certification.SetSignatureType(19);
                this._certification.AddDefaultSubpackets(19);
                this._certification.SetKeyFlags(15);
                this._certification.SetHashAlgorithm(OpenPgpConstants.HashAlgorithmIds[0]);
                this._status = 2;
            }
            this._certification.SetKeyExpirationTime(expirationSeconds);
            this._certification.SignKey(secretKey, passphrase, this._userId);
        }

        public bool HasCertification()
        {
            return !PacketCodec.IsEmptyPacket(this._certification);
        }

        public long GetCreationTime()
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                return PgpHelper.GetCurrentTimestamp();
            }
            return this._certification.GetCreationTime();
        }

        /// <summary>
        /// Returns the certification's public-key algorithm, or 1 when there is no certification.
        /// </summary>
        public int GetHashAlgorithmId()
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                return 1;
            }
            return this._certification.GetPublicKeyAlgorithm();
        }

        /// <summary>
        /// Returns the certification's hash algorithm, or 2 when there is no certification.
        /// </summary>
        public int GetSignatureVersion()
        {
            if (PacketCodec.IsEmptyPacket(this._certification))
            {
                return 2;
            }
            return this._certification.GetHashAlgorithm();
        }

        public int GetOtherSignatureCount()
        {
            return this._otherSignatures.GetCount();
        }

        /// <summary>
        /// The bounds are checked against the signature list. The other indexed accessors check
        /// their own lists, which stay the same length as this one.
        /// </summary>
        public SignaturePacket GetOtherSignature(int index)
        {
            if (index < 0 || index >= this._otherSignatures.GetCount())
            {
                throw new EngineException(508, "Invalid index, should not happen!");
            }
            return (SignaturePacket)this._otherSignatures.GetItem(index);
        }

        public int GetSignatureTypeByte(int index)
        {
            if (index < 0 || index >= this._signatureTypes.GetLength())
            {
                throw new EngineException(508, "Invalid index, should not happen!");
            }
            // The stored byte comes back as an int from 0 to 255.
            return this._signatureTypes.GetBuffer()[index];
        }

        public void SetSignatureTypeByte(int index, int signatureType)
        {
            if (index < 0 || index >= this._signatureTypes.GetLength())
            {
                throw new EngineException(508, "Invalid index, should not happen!");
            }
            this._signatureTypes.SetByte(index, (byte)(signatureType & 255));
        }

        /// <summary>
        /// The key id buffer is cleared first. GetOtherSignature then checks the index, so a bad
        /// index throws 508 before anything is formatted.
        /// </summary>
        public string GetOtherSignatureKeyId(int index)
        {
            this._keyIdBuffer.Clear();
            PgpHelper.AppendKeyId(this.GetOtherSignature(index).GetIssuerKeyId(), 8, this._keyIdBuffer);
            return this._keyIdBuffer.GetText();
        }

        public string GetNotationName(int index)
        {
            if (index < 0 || index >= this._notationNames.GetCount())
            {
                throw new EngineException(508, "Invalid index, should not happen!");
            }
            return this._notationNames.GetItem(index);
        }

        public void SetNotationName(int index, string name)
        {
            if (index < 0 || index >= this._notationNames.GetCount())
            {
                throw new EngineException(508, "Invalid index, should not happen!");
            }
            this._notationNames.SetItem(index, name);
        }

        public long GetOtherSignatureTime(int index)
        {
            return this.GetOtherSignature(index).GetCreationTime();
        }

        public int GetOtherSignatureType(int index)
        {
            return this.GetOtherSignature(index).GetSignatureType();
        }

        public int GetOtherSignatureHashAlgorithm(int index)
        {
            return this.GetOtherSignature(index).GetPublicKeyAlgorithm();
        }

        public int GetOtherSignatureVersion(int index)
        {
            return this.GetOtherSignature(index).GetHashAlgorithm();
        }

        /// <summary>
        /// Unlike the subkey and revocation checks, the issuer id is not compared here, and the
        /// other signatures are not verified. Only the certification is checked against the given
        /// key over the user id.
        /// </summary>
        public void VerifyUserIdSignature(PublicKeyPacket publicKey)
        {
            if (this._status != 2 && this._status != 4)
            {
                if (PacketCodec.IsEmptyPacket(this._certification))
                {
                    this._status = 4;
                    return;
                }
                if (!this._certification.VerifyKeySignature(publicKey, this._userId))
                {
                    throw new EngineException(119, "UserId signature is not valid!");
                }
                this._status = 2;
            }
        }

        public override object Clone()
        {
            UserIdPacket2 copy = new UserIdPacket2();
            copy.SetUserId(this._userId);
            // SetUserId has just reset the status to 1. SetCertification restores the source's
            // status when it takes its replace branch.
            copy.SetCertification(this._certification, this._status);
            for (int i = 0; i < this._otherSignatures.GetCount(); i++)
            {
                SignaturePacket signatureCopy = new SignaturePacket();
                SignaturePacket signature = (SignaturePacket)this._otherSignatures.GetItem(i);
                signatureCopy.FillBody(signature.GetEncoded(), signature.GetEncodedLength());
                copy._otherSignatures.Add(signatureCopy);
            }
            // The type bytes, the notation names with their attached data, and the key id scratch
            // buffer are all copied, so their indexes line up with the copied signatures.
            copy._signatureTypes.SetData(this._signatureTypes.GetBuffer(), this._signatureTypes.GetLength());
            for (int j = 0; j < this._notationNames.GetCount(); j++)
            {
                copy._notationNames.AddWithData(this._notationNames.GetItem(j), this._notationNames.GetData(j));
            }
            copy._keyIdBuffer.SetData(this._keyIdBuffer.GetBuffer(), this._keyIdBuffer.GetLength());
            return copy;
        }
    }
}
