/*
 * Exception type for the Hl7 translator; each constructor passes its arguments unchanged to the
 * matching IPWorksEDIException constructor.
 */
namespace nsoftware.IPWorksEDI
{
    public class IPWorksEDIHl7translatorException : IPWorksEDIException
    {
        public IPWorksEDIHl7translatorException() { }
        public IPWorksEDIHl7translatorException(string msg) : base(msg) { }
        public IPWorksEDIHl7translatorException(string msg, System.Exception e) : base(msg, e) { }
        /// <summary>
        /// Internal, so only code in this assembly can build one from an EngineException.
        /// </summary>
        internal IPWorksEDIHl7translatorException(Ibe200.Database.EngineException e) : base(e) { }
    }
}
