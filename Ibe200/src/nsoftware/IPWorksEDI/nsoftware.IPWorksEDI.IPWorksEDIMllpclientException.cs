using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
    ///<summary>
    /// Gets thrown when the class encounters an unexpected error.
    /// This exception is thrown when IPWorks EDI encounters an unexpected error.
    ///</summary>
    public class IPWorksEDIMllpclientException : IPWorksEDIException {

        public IPWorksEDIMllpclientException(): base() { }

        public IPWorksEDIMllpclientException(String msg): base(msg) { }

        /// <summary>
        /// Hands the causing exception to the shared base type.
        /// </summary>
        public IPWorksEDIMllpclientException(String msg, Exception e): base(msg, e) { }

        /// <summary>
        /// Internal, so only code in this assembly can raise this type from an EngineException.
        /// </summary>
        internal IPWorksEDIMllpclientException(EngineException e): base(e) { }

    }
}
