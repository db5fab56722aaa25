/*
 * A SEQUENCE of GeneralName children. Decoding builds each child through CreateChild. Encode
 * checks that each child is a GeneralName and raises error 222 at the first one that is not.
 */
namespace Ibe200.Database
{
    internal class GeneralNames : Asn1ConstructedElement
    {
        public GeneralNames() : base()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            for (int i = 0; i < Children.Size(); i++)
            {
                if (!(Children.Get(i) is GeneralName))
                {
                    throw new EngineException(222, "Type validation error in Extensions.");
                }
                ((GeneralName)Children.Get(i)).Encode(content);
            }
            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }
        /// <summary>
        /// Every child read from the data becomes a GeneralName, which picks its own form from the
        /// tag.
        /// </summary>
        protected internal override Asn1Element CreateChild()
        {
            return new GeneralName();
        }
    }
}
