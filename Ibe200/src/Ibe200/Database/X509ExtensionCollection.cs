/*
 * A SEQUENCE of X509Extension children. CreateChild supplies each child during decoding. Encode
 * checks every child's type and raises error 222 at the first child that is not an X509Extension.
 */
namespace Ibe200.Database
{
    internal class X509ExtensionCollection : Asn1ConstructedElement
    {
        public X509ExtensionCollection() : base()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            for (int i = 0; i < Children.Size(); i++)
            {
                if (!(Children.Get(i) is X509Extension))
                {
                    throw new EngineException(222, "Type validation error in Extensions.");
                }
                ((X509Extension)Children.Get(i)).Encode(content);
            }
            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }
        /// <summary>
        /// Every decoded child becomes an X509Extension, which handles its own optional critical
        /// flag.
        /// </summary>
        protected internal override Asn1Element CreateChild()
        {
            return new X509Extension();
        }
    }
}
