/*
 * A SEQUENCE whose children must all be Asn1Identifier objects. The base class builds children on
 * decode through CreateChild. Encode checks the type of each child and raises error 222 at the
 * first mismatch, before the wrapper is written.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// Sequence of key purpose object identifiers.
    /// </summary>
    internal class ExtendedKeyUsage : Asn1ConstructedElement
    {
        public ExtendedKeyUsage() : base()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            for (int i = 0; i < Children.Size(); i++)
            {
                // A child of the wrong type stops encoding partway through; nothing from this
                // element has reached the writer at that point.
                if (!(Children.Get(i) is Asn1Identifier))
                {
                    throw new EngineException(222, "Type validation error in ExtKeyUsage.");
                }
                ((Asn1Identifier)Children.Get(i)).Encode(content);
            }
            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }
        /// <summary>
        /// Called by the base decoder for each child, so every decoded entry becomes an identifier.
        /// </summary>
        protected internal override Asn1Element CreateChild()
        {
            return new Asn1Identifier();
        }
    }
}
