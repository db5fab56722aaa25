using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The EndFunctionalGroup event is fired when an ending functional group tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The EndFunctionalGroup event is fired when an ending functional group tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorEndFunctionalGroupEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; it travels with the arguments and is
        /// not exposed to handlers.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The tag of the segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the segment tag. Ex: This would contain "GE" for the ending functional group.
    /// </remarks>
    internal string _Tag;
    
    /// <summary>
    /// The control number of the functional group.
    ///
    /// </summary>
    /// <remarks>
    /// This is the control number of the functional group. Ex: This would contain "11111" for the last element of the ending functional group segment: GE*3*11111.
    /// </remarks>
    internal string _ControlNumber;
    
    /// <summary>
    /// The count of elements in the functional group.
    ///
    /// </summary>
    /// <remarks>
    /// This is the count of elements in the ending functional group. Ex: This would contain "3" for the following ending functional group segment: GE*3*11111.
    /// </remarks>
    internal int _Count;
    
    /// <summary>
    /// The full segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the full segment that was parsed. Ex: GE*3*11111
    /// </remarks>
    internal string _FullSegment;
  
    /// <summary>
    ///   The tag of the segment.
    /// </summary>
    public string Tag
    {
        // The getter returns the stored field as is, so a tag the parser never assigned reads as
        // null, not an empty string.
        get {
                return _Tag;
              }
    }
	      
    /// <summary>
    ///   The control number of the functional group.
    /// </summary>
    public string ControlNumber
    {
        get {
                return _ControlNumber;
              }
    }
	      
    /// <summary>
    ///   The count of elements in the functional group.
    /// </summary>
    public int Count
    {
        // Count is an int, so a value the parser never sets reads as zero; zero does not by itself
        // mean the group ended with no elements.
        get {
                return _Count;
              }
    }
	      
    /// <summary>
    ///   The full segment.
    /// </summary>
    public string FullSegment
    {
        // FullSegment keeps the raw segment text, separators included, so handlers can reparse it,
        // as with "GE*3*11111" giving count 3 and control number 11111.
        get {
                return _FullSegment;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorEndFunctionalGroupEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorEndFunctionalGroupEventArgs() {}

    }
}
