using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The StartInterchange event is fired when a starting interchange tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The StartInterchange event is fired when a starting interchange tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorStartInterchangeEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; it is not exposed to event handlers.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The tag of the segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the segment tag. Ex: This would contain "FTS" for the starting interchange.
    /// </remarks>
    internal string _Tag;
    
    /// <summary>
    /// The control number of the interchange.
    ///
    /// </summary>
    /// <remarks>
    /// This is the control number of the interchange. For example, this would contain "11111" for the last element of the starting interchange segment FTS*1555*12345*11111.
    /// </remarks>
    internal string _ControlNumber;
    
    /// <summary>
    /// The full segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the full segment that was parsed. Ex: FTS*1555*12345*11111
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
        // The control number is the last element of the starting segment: "11111" in
        // "FTS*1555*12345*11111".
        get {
                return _ControlNumber;
              }
    }
	      
    /// <summary>
    ///   The full segment.
    /// </summary>
    public string FullSegment
    {
        // The full segment is returned unparsed with all separators, so handlers can read the
        // elements that have no property of their own.
        get {
                return _FullSegment;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorStartInterchangeEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorStartInterchangeEventArgs() {}

    }
}
