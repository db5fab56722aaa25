using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    ///   The ResolveSchema event is fired when the ISA element is found in the input stream.
    /// </summary>
    /// <remarks>
    ///   The ResolveSchema event is fired when the ISA element is found in the input stream.
    /// </remarks>
    public class Hl7validatorResolveSchemaEventArgs : EventArgs
    {
        /// <summary>
        /// Charset is internal and no shown member reads it; only the transaction code and standard
        /// version are public.
        /// </summary>
        internal string Charset;

    /// <summary>
    /// The type of the transaction.
    ///
    /// </summary>
    /// <remarks>
    /// This contains the type of the transaction parsed. Ex: This contains "  X12.835-4010.835-X093.835-4010" if the ResolveSchema event is triggered by the following inbound segment: ISA*00*          *00*          *01*123456789      *01*9876541        *150713*0814*U*00405*1\*1*P*>~.
    /// </remarks>
    internal string _TransactionCode;
    
    /// <summary>
    /// The standard and version of the transaction.
    ///
    /// </summary>
    /// <remarks>
    /// This contains the standard and version of the transaction. Ex: This contains "X12.835-4010" if the ResolveSchema event is triggered by the following inbound segment: ISA*00*          *00*          *01*123456789      *01*9876541        *150713*0814*U*00405*1\*1*P*>~.
    /// </remarks>
    internal string _StandardVersion;
  
    /// <summary>
    ///   The type of the transaction.
    /// </summary>
    public string TransactionCode
    {
        // Both values are plain strings taken from the interchange header, and any leading spaces
        // are kept, so trim before comparing.
        get {
                return _TransactionCode;
              }
    }
	      
    /// <summary>
    ///   The standard and version of the transaction.
    /// </summary>
    public string StandardVersion
    {
        // For the sample header in the remarks, the standard and version read "X12.835-4010", the
        // prefix of the transaction code.
        get {
                return _StandardVersion;
              }
    }
	      

 

		/// <summary>
		///Initializes a new instance of the <see cref = "Hl7validatorResolveSchemaEventArgs" /> class with default settings.
		/// </summary>
        public Hl7validatorResolveSchemaEventArgs() {}

    }
}
