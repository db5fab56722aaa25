namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The exception that is thrown when a component error occurs.
    /// </summary>
    public class IPWorksEDIFtpException : IPWorksEDIException {
        /// <summary>
        /// Creates a new instance of the class with default values.
        /// </summary>
        public IPWorksEDIFtpException() : base() { }
        /// <summary>
        /// Creates a new instance of the class using the specified error message.
        /// </summary>
        public IPWorksEDIFtpException(string msg) : base(msg) { }
        /// <summary>
        /// Creates a new instance of the class using the specified error message.
        /// </summary>
        public IPWorksEDIFtpException(string msg, System.Exception e) : base(msg, e) { }
        /// <summary>
        /// Internal, so only code in this assembly can build this exception from an engine error;
        /// how that error is carried over is left to the base constructor.
        /// </summary>
        internal IPWorksEDIFtpException(Ibe200.Database.EngineException e) : base(e) { }
    }
}
