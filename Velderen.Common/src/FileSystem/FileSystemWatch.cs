/*
 * Provides a base for folder watchers and a wait handle over a native change notification.
 * Subclasses supply Folder and Filter, implement Start and Stop, and report files through
 * FireEvent, which raises EventFired. Toggling Enabled drives Start and Stop. MatchPattern tests a
 * file name against a watcher filter, and ChangeEvent holds a notification handle that callers can
 * wait on and re-arm with Next.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Globalization;

namespace Velderen.Common.FileSystem
{
	/// <summary>
	/// FileSystemWatcher class definition
	/// </summary>
	public abstract class FileSystemWatch : IDisposable 
    {
        public event FileChangedHandler EventFired;
        
        protected bool			enabled = false;

        public abstract string Folder { get; }
        public abstract string Filter { get; }

        /// <summary>
        /// Start runs only when the value goes from false to true, and Stop only when it goes from
        /// true to false, so setting the same value twice does nothing. Both run before the field
        /// changes, so enabled still holds the old value inside them, and if either throws the
        /// field keeps it.
        /// </summary>
        public bool Enabled 
        {
	        get
	        {
		        return enabled;
	        }
	        set
	        {
		        if (value == true && enabled == false)
		        {
			        Start();
		        }

		        if (enabled == true && value == false)
		        {
			        Stop();
		        }

		        enabled = value;
	        }
        }

       
		/// <summary>
		/// Call all functions related to event when event occurs
		/// </summary>
		protected void FireEvent(string fileName) 
		{
			// With no subscribers the event is skipped rather than invoked on null.
			if (EventFired != null) 
                EventFired(this, new FileEventArgs(fileName));
		}
        
		/// <summary>
		/// Only the file-name part of relativePath is matched, so a filter cannot select by folder.
		/// Both strings are upper-cased invariantly before the reflected call, so that match
		/// ignores case like the regex fallback.
		/// </summary>
		public static bool MatchPattern(string filter, string relativePath)
		{
			string fileName = System.IO.Path.GetFileName(relativePath);

            // Mono has no PatternMatcher: there the wildcard match below is used.
            Type type = Type.GetType("System.IO.PatternMatcher, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", false, true);

			if (null != type) 
			{
				object ret = type.InvokeMember("StrictMatchPattern",
					BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null,
					new object[2] { filter.ToUpper(CultureInfo.InvariantCulture), fileName.ToUpper(CultureInfo.InvariantCulture) });
							
				return (bool)ret;
			}

			// "*.*" means every file, as for FileSystemWatcher; otherwise * and ? are wildcards.
			return filter == "*.*" || System.Text.RegularExpressions.Regex.IsMatch(fileName,
				"^" + System.Text.RegularExpressions.Regex.Escape(filter).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
				System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
		}


        public void Dispose() 
		{
            Dispose(true);
        }

        protected abstract void Stop();
        protected abstract void Start();

        protected virtual void Dispose(bool disposing) 
		{}
	}

	internal class ChangeEvent  : WaitHandle 
	{
		private readonly NotifyFilters notifyFilters;
		public ChangeEvent(string path, bool watchSubdirectories, NotifyFilters notifyFilters) 
		{
			this.notifyFilters = notifyFilters;
			// An invalid handle means creation failed, and the last Win32 error is turned into an
			// exception.
			this.SafeWaitHandle = NativeMethods.FindFirstChangeNotification(path, watchSubdirectories, this.notifyFilters);
			if (this.SafeWaitHandle.IsInvalid)
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
		}

		public void Next(ChangesHandler handler) 
		{
			// The handle is re-armed before the handler runs. The handler gets the filters given
			// to the constructor, not the kind of change that occurred.
			bool ret = NativeMethods.FindNextChangeNotification(this.SafeWaitHandle);
			if (!ret)
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			else if (null != handler)
				handler(this.notifyFilters);
		}

		protected override void Dispose(bool disposing) 
		{
			if (disposing)
			{
				// The notification is closed only when disposing; the handle is then marked invalid so
				// Close does not release it a second time.
				if (!this.SafeWaitHandle.IsInvalid)
				{
					NativeMethods.FindCloseChangeNotification(this.SafeWaitHandle);
					this.SafeWaitHandle.SetHandleAsInvalid();
				}

				this.SafeWaitHandle.Close();
			}
			base.Dispose(disposing);
		}
	}
}
