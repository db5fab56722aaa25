using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The StartLoop event is fired when a start loop tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The StartLoop event is fired when a start loop tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorStartLoopEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; Name is the only public value of this
        /// event.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The name of the loop.
    ///
    /// </summary>
    /// <remarks>
    /// This is the name of the loop in UN/EDIFACT and HL7.  This contains an empty string for X12 and FinTex.
    /// </remarks>
    internal string _Name;
  
    /// <summary>
    ///   The name of the loop.
    /// </summary>
    public string Name
    {
        // Name is empty for X12 and FinTex, where loops carry no name, so an empty string is
        // expected there and not a failure.
        get {
                return _Name;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorStartLoopEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorStartLoopEventArgs() {}

    }
}
