namespace nsoftware.IPWorksEDI {
	using System;
	using System.IO;
	public partial class As4server : Ibe200.Database.ICertEvents {
		/// <summary>
		/// Processes an AS4 request stream.
		/// </summary>
		/// <param name="inputStream"> The stream of request data </param>
		public void SetRequestStream(Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The caller's stream is wrapped for the engine rather than read up front. In the
				// async version it is read on another thread, so it must stay open and unused
				// until completion.
				this.obj.SetRequestStream(Core.StreamHelper.Wrap(inputStream));
			} catch (Ibe200.Database.EngineException ex) {
				throw new IPWorksEDIAs4serverException(ex);
			}
		}
		#region Async Version
		/* Begin Async Versions of Methods */

		public delegate void OnSetRequestStreamCompletedHandler(object sender, As4serverAsyncCompletedEventArgs e);
		public event OnSetRequestStreamCompletedHandler SetRequestStreamCompleted;



		/// <summary>
		/// Processes an AS4 request stream.
		/// </summary>
		/// <param name="inputStream"> The stream of request data </param>
		public System.Threading.Tasks.Task SetRequestStreamAsync(Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only one async call may run at a time on the instance.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SetRequestStreamAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex = null;
				try {
					// The stream is captured by the lambda; disposing it before
					// SetRequestStreamCompleted fires can break processing.
					this.obj.SetRequestStream(Core.StreamHelper.Wrap(inputStream));
				} catch (Ibe200.Database.EngineException _ex) {
					ex = _ex;
				} finally {
					asyncMethodName = "";
					if (SetRequestStreamCompleted != null) {
						As4serverAsyncCompletedEventArgs e = new As4serverAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						SetRequestStreamCompleted(this, e);
					}
				}
			});
		}


		/* End Async Versions of Methods */
		#endregion
	}
}
