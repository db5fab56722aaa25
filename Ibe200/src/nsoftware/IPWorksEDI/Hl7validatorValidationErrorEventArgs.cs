using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The ValidationError is fired when a schema validation has failed or an invalid element is specified.
    /// </summary>
    /// <remarks>
    ///   The ValidationError is fired when a schema validation has failed or an invalid element is specified.
    /// </remarks>
    public class Hl7validatorValidationErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; the other ten values are all exposed
        /// to handlers.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The error code.
    ///
    /// </summary>
    internal int _ErrorCode;
    
    /// <summary>
    /// The description of the error.
    ///
    /// </summary>
    internal string _Message;
    
    /// <summary>
    /// The number of the segment that the error is in.
    ///
    /// </summary>
    internal int _SegmentNumber;
    
    /// <summary>
    /// The SegmentTag that the error is in.
    ///
    /// </summary>
    internal string _SegmentTag;
    
    /// <summary>
    /// The technical error code.
    ///
    /// </summary>
    internal string _TechnicalErrorCode;
    
    /// <summary>
    /// The segment error code.
    ///
    /// </summary>
    internal string _SegmentErrorCode;
    
    /// <summary>
    /// The element error code.
    ///
    /// </summary>
    internal string _ElementErrorCode;
    
    /// <summary>
    /// The element position.
    ///
    /// </summary>
    internal int _ElementPosition;
    
    /// <summary>
    /// The line the problem is in.
    ///
    /// </summary>
    internal int _Line;
    
    /// <summary>
    /// The column the problem is in.
    ///
    /// </summary>
    internal int _Column;
  
    /// <summary>
    ///   The error code.
    /// </summary>
    public int ErrorCode
    {
        // ErrorCode is numeric, while the technical, segment and element error codes below are
        // strings; handlers can use both kinds.
        get {
                return _ErrorCode;
              }
    }
	      
    /// <summary>
    ///   The description of the error.
    /// </summary>
    public string Message
    {
        get {
                return _Message;
              }
    }
	      
    /// <summary>
    ///   The number of the segment that the error is in.
    /// </summary>
    public int SegmentNumber
    {
        // SegmentNumber, ElementPosition, Line and Column are ints, so any of them reads as zero
        // when the validator does not set it.
        get {
                return _SegmentNumber;
              }
    }
	      
    /// <summary>
    ///   The SegmentTag that the error is in.
    /// </summary>
    public string SegmentTag
    {
        get {
                return _SegmentTag;
              }
    }
	      
    /// <summary>
    ///   The technical error code.
    /// </summary>
    public string TechnicalErrorCode
    {
        // The three string codes may be null or empty when they do not apply; check before
        // comparing them.
        get {
                return _TechnicalErrorCode;
              }
    }
	      
    /// <summary>
    ///   The segment error code.
    /// </summary>
    public string SegmentErrorCode
    {
        get {
                return _SegmentErrorCode;
              }
    }
	      
    /// <summary>
    ///   The element error code.
    /// </summary>
    public string ElementErrorCode
    {
        get {
                return _ElementErrorCode;
              }
    }
	      
    /// <summary>
    ///   The element position.
    /// </summary>
    public int ElementPosition
    {
        get {
                return _ElementPosition;
              }
    }
	      
    /// <summary>
    ///   The line the problem is in.
    /// </summary>
    public int Line
    {
        // Line and Column place the problem in the input text, whereas SegmentNumber counts
        // segments; the two need not agree.
        get {
                return _Line;
              }
    }
	      
    /// <summary>
    ///   The column the problem is in.
    /// </summary>
    public int Column
    {
        get {
                return _Column;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorValidationErrorEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorValidationErrorEventArgs() {}

    }
}
