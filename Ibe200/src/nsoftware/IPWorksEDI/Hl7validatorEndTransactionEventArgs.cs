using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The EndTransaction event is fired when an ending transaction tag is encountered in the transmission being processed.
    /// </summary>
    /// <remarks>
    ///   The EndTransaction event is fired when an ending transaction tag is encountered in the transmission being processed.
    /// </remarks>
    public class Hl7validatorEndTransactionEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; it is not part of the public surface
        /// of the event.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The tag of the segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the segment tag. Ex: This would contain "SE" for the ending transaction.
    /// </remarks>
    internal string _Tag;
    
    /// <summary>
    /// The control number of the transaction.
    ///
    /// </summary>
    /// <remarks>
    /// This is the control number of the transaction. Ex: This would contain "11111" for the last element of the ending transaction segment SE*3*11111.
    /// </remarks>
    internal string _ControlNumber;
    
    /// <summary>
    /// The count of elements in the transaction.
    ///
    /// </summary>
    /// <remarks>
    /// This is the count of elements in the ending transaction. Ex: This would contain "3" for the following ending transaction segment: SE*3*11111.
    /// </remarks>
    internal int _Count;
    
    /// <summary>
    /// The full segment.
    ///
    /// </summary>
    /// <remarks>
    /// This is the full segment that was parsed. Ex: SE*3*11111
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
        // The control number stays a string, so values such as "0011" keep their leading zeros
        // when matched against the starting segment.
        get {
                return _ControlNumber;
              }
    }
	      
    /// <summary>
    ///   The count of elements in the transaction.
    /// </summary>
    public int Count
    {
        // Count is an int and reads as zero when the parser never assigns it, so zero alone does
        // not mark an empty transaction.
        get {
                return _Count;
              }
    }
	      
    /// <summary>
    ///   The full segment.
    /// </summary>
    public string FullSegment
    {
        // For "SE*3*11111" the full segment holds both values: count 3 comes first and control
        // number 11111 follows it.
        get {
                return _FullSegment;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorEndTransactionEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorEndTransactionEventArgs() {}

    }
}
