using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The EndLoop event is fired when an end loop tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The EndLoop event is fired when an end loop tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorEndLoopEventArgs : EventArgs
    {
        /// <summary>
        /// This class carries no public data beyond the base EventArgs; handlers learn only that a
        /// loop ended, and Charset stays internal.
        /// </summary>
        internal string Charset;


 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorEndLoopEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorEndLoopEventArgs() {}

    }
}
