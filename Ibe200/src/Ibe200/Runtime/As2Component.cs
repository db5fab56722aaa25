using System.Threading;

namespace Ibe200.Database
{
	/// <summary>
	/// Root of the engine objects behind the public components: the lock object the component
	/// shares with its engine, configuration by name (Config), the error hook, and the error that
	/// an event handler leaves behind for the running operation.
	/// </summary>
	partial class As2Component
	{
		/// <summary>Line end written between header lines and listing lines.</summary>
		protected internal const string CrLf = "\r\n";

		/// <summary>Error codes shared by the engines (values chosen for this library).</summary>
		protected internal const int ErrorNotImplemented = 1050;
		protected internal const int ErrorReadFailed = 1051;
		protected internal const int ErrorWriteFailed = 1052;

		protected internal object syncRoot;
		private string charset = "UTF-8";
		private EngineException eventError;

		/// <summary>Ordinal comparison of two texts: 0 when equal.</summary>
		protected internal int CompareText(string a, string b)
		{
			return string.CompareOrdinal(a, b);
		}

		/// <summary>Length of a text; 0 for null.</summary>
		protected internal int TextLength(string text)
		{
			return text == null ? 0 : text.Length;
		}

		public As2Component(object syncRoot)
		{
			this.syncRoot = syncRoot;
		}

		public object GetSyncRoot()
		{
			return syncRoot;
		}

		public void SetSyncRoot(object value)
		{
			syncRoot = value;
		}

		/// <summary>Charset of the text handed to event handlers.</summary>
		public string GetCharset()
		{
			return charset;
		}

		/// <summary>
		/// "Name" reads a setting, "Name=Value" changes it and returns "". Each engine handles its
		/// own names in ApplyProperty.
		/// </summary>
		public string Config(string configurationString)
		{
			return ApplyProperty(new ConfigItem(configurationString));
		}

		/// <summary>
		/// Setting handler: overrides answer their own names and pass the rest to the base. Names
		/// that no engine knows read as "" and are ignored when set.
		/// </summary>
		protected internal virtual string ApplyProperty(ConfigItem item)
		{
			return "";
		}

		/// <summary>Error hook: an engine reports a non-fatal error here.</summary>
		public virtual void ReportError(int code, string description)
		{
		}

		/// <summary>
		/// Keeps an error thrown inside an event handler; the running operation raises it at its
		/// next DoEvents.
		/// </summary>
		public void SetEventError(EngineException error)
		{
			eventError = error;
		}

		/// <summary>
		/// Gives way for the given milliseconds, then raises the error an event handler left behind,
		/// if any.
		/// </summary>
		public void DoEvents(int milliseconds)
		{
			if (milliseconds > 0)
			{
				Thread.Sleep(milliseconds);
			}
			EngineException error = eventError;
			if (error != null)
			{
				eventError = null;
				throw error;
			}
		}

		/// <summary>Hook for engines that buffer output; finish asks them to complete it.</summary>
		public virtual void Flush(bool finish)
		{
		}

		public virtual void Dispose()
		{
		}
	}
}
