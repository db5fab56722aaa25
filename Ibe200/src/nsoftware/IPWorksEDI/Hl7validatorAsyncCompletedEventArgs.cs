using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The AsyncCompleted event raised when the AsyncResult operation completes.
    /// </summary>
    /// <remarks>
    ///   The AsyncCompleted event raised when the AsyncResult operation completes.
    /// </remarks>
    public class Hl7validatorAsyncCompletedEventArgs : EventArgs
    {
    /// <summary>
    /// The ErrorCode of the error that occurred.
    ///
    /// </summary>
    internal int _ErrorCode;
    
    /// <summary>
    /// A description of the error that occurred.
    ///
    /// </summary>
    internal string _Description;
  
    /// <summary>
    ///   The ErrorCode of the error that occurred.
    /// </summary>
    public int ErrorCode
    {
        // ErrorCode reads as zero when never set; this class defines no separate success flag, so
        // handlers should read it together with Description.
        get {
                return _ErrorCode;
              }
    }
	      
    /// <summary>
    ///   A description of the error that occurred.
    /// </summary>
    public string Description
    {
        // Unlike the other argument classes, this one has no Charset field; it carries only the
        // outcome of the asynchronous operation.
        get {
                return _Description;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorAsyncCompletedEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorAsyncCompletedEventArgs() {}

    }
}
