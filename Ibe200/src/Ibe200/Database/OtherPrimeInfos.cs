/*
 * Holds a list of OtherPrimeInfo children as one SEQUENCE (tag 48). Encode type-checks and writes
 * each child in list order, then wraps the result, and CreateChild returns a new, empty
 * OtherPrimeInfo on each call.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// SEQUENCE (0x30) of OtherPrimeInfo entries.
    /// </summary>
    internal class OtherPrimeInfos : Asn1ConstructedElement
    {
        public OtherPrimeInfos() : base()
        {
            Tag = 48; // SEQUENCE                 
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            // With no children the loop is skipped and an empty SEQUENCE is written.
            for (int i = 0; i < Children.Size(); i++)
            {
                // A child of another type aborts with code 222.
                if (!(Children.Get(i) is OtherPrimeInfo))
                {
                    throw new EngineException(222, "Type validation error in OtherPrimeInfos.");
                }
                ((OtherPrimeInfo)Children.Get(i)).Encode(content);
            }

            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }

        protected internal override Asn1Element CreateChild()
        {
            return new OtherPrimeInfo();
        }
    }
}
