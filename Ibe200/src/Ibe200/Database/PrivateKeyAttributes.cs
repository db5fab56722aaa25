/*
 * Holds a list of Attribute children as one SEQUENCE (tag 48). Encode type-checks and writes each
 * child in list order, then wraps the result, and CreateChild returns a new Attribute on each
 * call.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// SEQUENCE (0x30) of Attribute entries.
    /// </summary>
    internal class PrivateKeyAttributes : Asn1ConstructedElement
    {
        public PrivateKeyAttributes() : base()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            for (int i = 0; i < Children.Size(); i++)
            {
                // A non-Attribute child aborts the whole encode with code 222.
                if (!(Children.Get(i) is Attribute))
                {
                    throw new EngineException(222, "Type validation error in PrivateKeyAttributes.");
                }
                ((Attribute)Children.Get(i)).Encode(content);
            }
            content.WrapInTag(Tag);
            // Only this line touches the caller's writer, so a type error thrown earlier leaves it
            // unchanged.
            writer.Write(content.ToArray());
        }
        protected internal override Asn1Element CreateChild()
        {
            return new Attribute();
        }
    }
}
