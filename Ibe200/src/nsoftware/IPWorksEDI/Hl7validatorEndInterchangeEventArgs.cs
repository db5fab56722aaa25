using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The EndInterchange event is fired when an ending interchange tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The EndInterchange event is fired when an ending interchange tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorEndInterchangeEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; handlers see only the tag, control
        /// number and full segment.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The tag of the segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the segment tag. Ex: This would contain "FTS" for the ending interchange.
    /// </remarks>
    internal string _Tag;
    
    /// <summary>
    /// The control number of the interchange.
    ///
    /// </summary>
    /// <remarks>
    /// This is the control number of the interchange. For example, this will contain "1235" for the following truncated ending interchange segment: FTS*1235.
    /// </remarks>
    internal string _ControlNumber;
    
    /// <summary>
    /// The full segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the full segment that was parsed. Ex: FTS*1235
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
    ///   The control number of the interchange.
    /// </summary>
    public string ControlNumber
    {
        // The control number is kept as a string, so leading zeros and padding survive; compare it
        // as text, not as a number.
        get {
                return _ControlNumber;
              }
    }
	      
    /// <summary>
    ///   The full segment.
    /// </summary>
    public string FullSegment
    {
        // The raw segment text is returned unchanged; for "FTS*1235" the control number is the
        // element after the tag.
        get {
                return _FullSegment;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorEndInterchangeEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorEndInterchangeEventArgs() {}

    }
}
