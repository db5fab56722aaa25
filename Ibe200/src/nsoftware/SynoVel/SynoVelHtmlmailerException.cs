/*
 * Defines a SynoVelException subclass whose four constructors each forward their arguments
 * unchanged to the matching base constructor and add no state of their own.
 */
using System;
namespace nsoftware.SynoVel {
	/// <summary>
	/// Exception class for HtmlMailer component.
	/// </summary>
	public class SynoVelHtmlmailerException : SynoVelException
	{
		public SynoVelHtmlmailerException() :base()
		{

		}

		public SynoVelHtmlmailerException(String msg) : base(msg)
		{

		}

		public SynoVelHtmlmailerException(String msg, Exception e) : base(msg, e)
		{

		}

		/// <summary>
		/// Only code in the same assembly can build this exception from an
		/// Ibe200.Database.EngineException.
		/// </summary>
		internal SynoVelHtmlmailerException (Ibe200.Database.EngineException e) : base(e)
		{

		}
	}
}
