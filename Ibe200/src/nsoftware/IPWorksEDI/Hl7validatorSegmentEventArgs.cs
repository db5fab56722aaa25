using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The Segment event is fired when the segment being currently parsed has been resolved or a segment has been created by the user using CreateSegment.
    /// </summary>
    /// <remarks>
    ///   The Segment event is fired when the segment being currently parsed has been resolved or a segment has been created by the user using CreateSegment.
    /// </remarks>
    public class Hl7validatorSegmentEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; the four public properties below are
        /// all strings.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The segment tag.
    ///
    /// </summary>
    /// <remarks>
    /// This contains the tag of the segment currently parsed.  For example, if the ISA segment is being parsed, the Tag property will contain "ISA".  This property will be an empty string if a envelope or loop segment is being parsed or the input stream is missing a valid ISA segment.
    /// </remarks>
    internal string _Tag;
    
    /// <summary>
    /// The segment name.
    ///
    /// </summary>
    /// <remarks>
    /// This contains the name of the segment currently parsed.  This actually is the tag for a standard segment.  For example, if the ISA segment is being parsed, the Name property will contain "ISA".  If a loop or envelope segment is being parsed, this property will contain the name of the segment.  For example: "Interchange Header."  This property will be an empty string if a valid ISA cannot be found in the input stream.
    /// </remarks>
    internal string _Name;
    
    /// <summary>
    /// The name of the loop the segment is associated with.
    ///
    /// </summary>
    /// <remarks>
    /// This contains the name of the loop associated with the current segment.  This is an empty string if the segment is not part of a loop.  This property is useful for classes that need to contextualize a segment into where it is in the schema.
    /// 
    /// In HL7, this is just the current group that the current segment belongs to.
    /// </remarks>
    internal string _LoopName;
    
    /// <summary>
    /// The contents of the entire segment.
    ///
    /// </summary>
    /// <remarks>
    /// This property contains the entire segment as a string.  All the element terminators, element separators, and sub-element separators are included in the string.  This includes envelope and loop segments.
    /// 
    /// In the case of HL7, this will contain the entire message as-is.  All line breaks and whitespace are kept intact.
    /// </remarks>
    internal string _FullSegment;
  
    /// <summary>
    ///   The segment tag.
    /// </summary>
    public string Tag
    {
        // Tag may be empty for envelope or loop segments, or when no valid ISA was found; check
        // Name in those cases.
        get {
                return _Tag;
              }
    }
	      
    /// <summary>
    ///   The segment name.
    /// </summary>
    public string Name
    {
        // For standard segments Name equals the tag; for envelope and loop segments it holds a
        // descriptive name instead.
        get {
                return _Name;
              }
    }
	      
    /// <summary>
    ///   The name of the loop the segment is associated with.
    /// </summary>
    public string LoopName
    {
        // LoopName is empty when the segment lies in no loop, so an empty value is a normal
        // result, not an error.
        get {
                return _LoopName;
              }
    }
	      
    /// <summary>
    ///   The contents of the entire segment.
    /// </summary>
    public string FullSegment
    {
        // For HL7 input this holds the whole message with line breaks and whitespace kept, so it
        // can be far larger than one segment.
        get {
                return _FullSegment;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorSegmentEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorSegmentEventArgs() {}

    }
}
