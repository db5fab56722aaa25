namespace nsoftware.IPWorksEDI
{
    using System;
    using Ibe200.Database;

    /// <summary>
    /// Exceptions thrown by the IPWorksEDIImap component.
    /// </summary>
    public class IPWorksEDIImapException : IPWorksEDIException
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IPWorksEDIImapException() : base() { }

        /// <summary>
        /// Constructor to wrap messages.
        /// </summary>
        public IPWorksEDIImapException(String msg) : base(msg) { }

        /// <summary>
        /// Constructor to wrap messages and other exceptions.
        /// </summary>
        public IPWorksEDIImapException(String msg, Exception e) : base(msg, e) { }

        /// <summary>
        /// Constructor to wrap native error messages.
        /// </summary>
        internal IPWorksEDIImapException(EngineException e) : base(e) { }
        #endregion
    }
}
