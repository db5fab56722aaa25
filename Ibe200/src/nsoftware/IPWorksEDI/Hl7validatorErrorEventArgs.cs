using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The Error event is fired when an error is encountered during parsing.
    /// </summary>
    /// <remarks>
    ///   The Error event is fired when an error is encountered during parsing.
    /// </remarks>
    public class Hl7validatorErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; handlers get only the error code and
        /// description.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The error code.
    ///
    /// </summary>
    /// <remarks>
    /// If the Error event is triggered when resolving the schema or loops in the schema, this will return 433.
    /// 
    /// If the Error event is triggered while the class is parsing the input, this property will return one of the following values:
    /// <ul>
    /// <li>-2003 Referential Integrity Violation:  A schema element that points to another schema element does not point to a valid element.  Aborts the parse and throws an exception.
    /// <li>-2002 Missing Element:  A required segment or loop could not be found.  Continues the parse and throws an exception at the end but leaves the result alone.
    /// <li>-2001 Wrong Number of Occurrences:  A required segment or loop was found either too many times or not enough times.  Continues the parse and throws an exception at the end but leaves the result alone.
    /// <li>-2000 Wrong Length:  An element length does not match what the schema says it should be.  Continues the parse and throws an exception at the end but leaves the result alone.
    /// <li>Format Not Valid:  In things like date and time, if the date cannot be parsed but skipelements is true, we'll keep going and throw an exception at the end.  If skipelements is false, this will abort the parse and throw an exception at that point.  Either way, the returned parse result will be missing that element.
    /// <ul>
    /// </remarks>
    internal int _ErrorCode;
    
    /// <summary>
    /// The description of the error.
    ///
    /// </summary>
    /// <remarks>
    /// If the Error event is triggered when resolving the schema or loops in the schema, this will return 'An HTTP Error occurred. This normally occurs when the specified schema could not be retrieved'.
    /// 
    /// If the Error event is triggered while the class is parsing the input, this property will return the error description.
    /// </remarks>
    internal string _Description;
  
    /// <summary>
    ///   The error code.
    /// </summary>
    public int ErrorCode
    {
        // The code 433 marks failures while resolving the schema or its loops; negative codes from
        // -2003 to -2000 mark parse problems.
        get {
                return _ErrorCode;
              }
    }
	      
    /// <summary>
    ///   The description of the error.
    /// </summary>
    public string Description
    {
        // The description is passed through as set, so handlers should not rely on it being
        // non-null; branch on the code, not on the wording.
        get {
                return _Description;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorErrorEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorErrorEventArgs() {}

    }
}
