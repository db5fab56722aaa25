namespace Ibe200.Database
{
    /// <summary>
    /// SEQUENCE (0x30) of OtherPrimeInfo entries.
    /// </summary>
    internal class OtherPrimeInfos : Asn1ConstructedElement
    {
        public OtherPrimeInfos() : base()
        {
            _Def = 48; // SEQUENCE                 
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            for (int i = 0; i < Children._zNE(); i++)
            {
                // A child of another type aborts with code 222.
                if (!(Children._ikd(i) is OtherPrimeInfo))
                {
                    throw new EngineException(222, "Type validation error in OtherPrimeInfos.");
                }
                ((OtherPrimeInfo)Children._ikd(i)).Encode(content);
            }

            content._sJd(_Def);
            writer._7cD(content._JwB());
        }

        protected internal override Asn1Element CreateChild()
        {
            return new OtherPrimeInfo();
        }
    }
}
