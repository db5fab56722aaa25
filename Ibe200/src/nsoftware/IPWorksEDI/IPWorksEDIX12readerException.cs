/*
 * An exception type whose constructors pass a message, an inner exception or an engine exception
 * on to IPWorksEDIException.
 */
using System;

namespace nsoftware.IPWorksEDI
	{

  		public class IPWorksEDIX12readerException : IPWorksEDIException
		{	
			public IPWorksEDIX12readerException()
			{
			}

			public IPWorksEDIX12readerException(String msg) : base(msg)
			{
				
			}			
			
			public IPWorksEDIX12readerException(String msg, System.Exception e) : base(msg, e)
			{
				
			}			

			/// <summary>
			/// Internal, so only this assembly can wrap an EngineException.
			/// </summary>
			internal IPWorksEDIX12readerException(Ibe200.Database.EngineException ex) : base(ex)
			{
			}

		}
	
	}
