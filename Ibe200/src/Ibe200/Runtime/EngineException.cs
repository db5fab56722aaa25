using System;

namespace Ibe200.Database
{
	/// <summary>
	/// Error raised by the engine: a numeric code and a description. The public components wrap it
	/// in their own exception types and keep the code.
	/// </summary>
	public class EngineException : Exception
	{
		private readonly int code;
		private readonly string description;

		public EngineException(string description) : this(0, description)
		{
		}

		/// <summary>
		/// Wraps another exception: an engine error keeps its code, anything else gets code 0.
		/// </summary>
		public EngineException(Exception inner) : this(inner, (inner is EngineException) ? ((EngineException)inner).GetCode() : 0, GetMessage(inner))
		{
		}

		/// <summary>Wraps another exception with a new description; an engine error keeps its code.</summary>
		public EngineException(Exception inner, string description) : this(inner, (inner is EngineException) ? ((EngineException)inner).GetCode() : 0, description)
		{
		}

		public EngineException(int code, string description) : base(description)
		{
			this.code = code;
			this.description = description;
		}

		public EngineException(Exception inner, int code, string description) : base(description, inner)
		{
			this.code = code;
			this.description = description;
		}

		public int GetCode()
		{
			return code;
		}

		public string GetDescription()
		{
			return description;
		}

		/// <summary>
		/// The text of any exception: an engine error's description, otherwise its message.
		/// </summary>
		public static string GetMessage(Exception ex)
		{
			if (ex == null)
			{
				return "";
			}
			if (ex is EngineException)
			{
				return ((EngineException)ex).GetDescription();
			}
			return ex.Message;
		}

		/// <summary>As GetMessage; withType puts the exception's type name before a message that is not an engine error's.</summary>
		public static string GetMessage(Exception ex, bool withType)
		{
			if (!withType || ex == null || ex is EngineException)
			{
				return GetMessage(ex);
			}
			return ex.GetType().Name + ": " + ex.Message;
		}
	}
}
