using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The StartFunctionalGroup event is fired when a starting functional group tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The StartFunctionalGroup event is fired when a starting functional group tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorStartFunctionalGroupEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; handlers see only the tag, control
        /// number and segment.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The tag of the segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the segment tag. Ex: This would contain "GS" for the starting functional group.
    /// </remarks>
    internal string _Tag;
    
    /// <summary>
    /// The control number of the functional group.
    ///
    /// </summary>
    /// <remarks>
    /// This is the control number of the functional group. Ex: This would contain "11111" for the last element of the starting functional group segment: GS*HCACK*5150125517*11111 *20080602*1528*4*X*004010X098A.
    /// </remarks>
    internal string _ControlNumber;
    
    /// <summary>
    /// The full segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the full segment that was parsed. Ex: GS*HCACK*5150125517*11111**20080602*1528*4*X*004010X098A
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
    ///   The control number of the functional group.
    /// </summary>
    public string ControlNumber
    {
        // The control number is a string; a padded value such as "11111 " in the sample keeps its
        // trailing space.
        get {
                return _ControlNumber;
              }
    }
	      
    /// <summary>
    ///   The full segment.
    /// </summary>
    public string FullSegment
    {
        // The raw segment keeps empty elements, as "**" in the sample, so element positions stay
        // fixed when it is split.
        get {
                return _FullSegment;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorStartFunctionalGroupEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorStartFunctionalGroupEventArgs() {}

    }
}
