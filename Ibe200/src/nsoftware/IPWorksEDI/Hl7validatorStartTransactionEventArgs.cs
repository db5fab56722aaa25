using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The StartTransaction event is fired when a starting transaction tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The StartTransaction event is fired when a starting transaction tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorStartTransactionEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; handlers see the tag, control number,
        /// code and segment.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The tag of the segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the segment tag. Ex: This would contain "ST" for the starting transaction.
    /// </remarks>
    internal string _Tag;
    
    /// <summary>
    /// The control number of the transaction.
    ///
    /// </summary>
    /// <remarks>
    /// This is the control number of the transaction. Ex: This would contain "11111" for the last element of the starting transaction segment ST*100*11111.
    /// </remarks>
    internal string _ControlNumber;
    
    /// <summary>
    /// The version of the transaction.
    ///
    /// </summary>
    /// <remarks>
    /// This is the version of the transaction.
    /// </remarks>
    internal string _Code;
    
    /// <summary>
    /// The full segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the full segment that was parsed. Ex: ST*100*11111
    /// </remarks>
    internal string _FullSegment;
  
    /// <summary>
    ///   The tag of the segment.
    /// </summary>
    public string Tag
    {
        get {
                return _Tag;
              }
    }
	      
    /// <summary>
    ///   The control number of the transaction.
    /// </summary>
    public string ControlNumber
    {
        // The control number stays a string so it can be matched as text with the control number
        // of the ending transaction.
        get {
                return _ControlNumber;
              }
    }
	      
    /// <summary>
    ///   The version of the transaction.
    /// </summary>
    public string Code
    {
        // Code is described as the version of the transaction; it comes from the starting segment,
        // as in "ST*100*11111".
        get {
                return _Code;
              }
    }
	      
    /// <summary>
    ///   The full segment.
    /// </summary>
    public string FullSegment
    {
        // The raw segment keeps every separator, so elements with no property of their own can
        // still be read from it.
        get {
                return _FullSegment;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorStartTransactionEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorStartTransactionEventArgs() {}

    }
}
