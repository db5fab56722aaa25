namespace Ibe200.Database
{
    /// <summary>
    /// SEQUENCE (0x30) of Attribute entries.
    /// </summary>
    internal class PrivateKeyAttributes : Asn1ConstructedElement
    {
        public PrivateKeyAttributes() : base()
        {
            _Def = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            for (int i = 0; i < Children._zNE(); i++)
            {
                // A non-Attribute child aborts the whole encode with code 222.
                if (!(Children._ikd(i) is Attribute))
                {
                    throw new EngineException(222, "Type validation error in PrivateKeyAttributes.");
                }
                ((Attribute)Children._ikd(i)).Encode(content);
            }
            content._sJd(_Def);
            writer._7cD(content._JwB());
        }
        protected internal override Asn1Element CreateChild()
        {
            return new Attribute();
        }
    }
}
