/*
 * Pairs one user attribute packet with the signatures made over it. The attribute is filled from a
 * source packet's encoding rather than kept by reference. Signatures are appended in order and
 * handed out by CollectSignatures, and Clone rebuilds both parts from encoded bytes.
 */
using Core;
namespace Ibe200.Database
{
    internal class UserAttributePacket : CloneableBase, System.ICloneable
    {
        private UserAttributePacket2 _attribute = new UserAttributePacket2();
        private ObjectList _signatures = new ObjectList();
        public UserAttributePacket()
        {
            this._attribute.Reset();
        }

        internal void SetUserAttribute(UserAttributePacket2 attribute)
        {
            this._attribute.FillBody(attribute.GetEncoded(), attribute.GetEncodedLength());
        }

        public UserAttributePacket2 GetUserAttribute()
        {
            return this._attribute;
        }

        public void AddSignature(SignaturePacket signature)
        {
            this._signatures.Add(signature);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it.
        /// </summary>
        public void CollectSignatures(ObjectList list)
        {
            for (int i = 0; i < this._signatures.GetCount(); i++)
            {
                Packet packet = (Packet)this._signatures.GetItem(i);
                list.Add(packet);
            }
        }

        /// <summary>
        /// Each signature is refilled into a new SignaturePacket, so the clone's list holds its own
        /// objects and not the source's.
        /// </summary>
        public override object Clone()
        {
            UserAttributePacket copy = new UserAttributePacket();
            copy.SetUserAttribute(this._attribute);
            for (int i = 0; i < this._signatures.GetCount(); i++)
            {
                SignaturePacket signatureCopy = new SignaturePacket();
                SignaturePacket signature = (SignaturePacket)this._signatures.GetItem(i);
                signatureCopy.FillBody(signature.GetEncoded(), signature.GetEncodedLength());
                copy._signatures.Add(signatureCopy);
            }
            return copy;
        }
    }
}
