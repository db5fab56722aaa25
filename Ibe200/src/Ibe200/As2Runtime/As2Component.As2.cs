namespace Ibe200.Database
{
	partial class As2Component
	{
		/// <summary>Size of the buffers data is read and written in.</summary>
		protected internal const int DefaultBufferSize = 65536;

		/// <summary>The error an event handler left behind (SetEventError), for an engine that raises it itself.</summary>
		protected internal EngineException PendingError
		{
			get { return eventError; }
			set { eventError = value; }
		}

		/// <summary>Raises the error an event handler left behind, if any.</summary>
		public void DoEvents()
		{
			DoEvents(0);
		}

		/// <summary>Charset of the text handed to event handlers (an engine takes its owner's).</summary>
		public void SetCharset(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				charset = value;
			}
		}
	}
}
