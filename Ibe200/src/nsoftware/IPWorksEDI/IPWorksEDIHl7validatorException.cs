/*
 * Defines an exception deriving from IPWorksEDIException that adds no members; each constructor
 * passes its arguments unchanged to the matching base constructor.
 */
using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
    public class IPWorksEDIHl7validatorException : IPWorksEDIException {

        public IPWorksEDIHl7validatorException()
                : base() {
        }

        public IPWorksEDIHl7validatorException(string msg)
                : base(msg) {
        }

        public IPWorksEDIHl7validatorException(string msg, Exception e)
                : base(msg, e) {
        }

    /// <summary>
    /// Being internal, only code in this assembly can build one from an EngineException.
    /// </summary>
    internal IPWorksEDIHl7validatorException(EngineException e)
      : base(e) { }
}

}
