namespace nsoftware.IPWorksEDI {
	public partial class As4server : Ibe200.Database.ICertEvents {
		/// <summary>
		/// Processes an AS4 HTTP request.														<br/>
		///																						<br/>
		/// ParseRequest parses the current contents of the <see cref="IPWorksEDIAs4server.As4server.Request"/> property as an AS4 request.	<br/>
		/// The AS4 protocol is used to send and receive EDI messages between businesses over	<br/>
		/// the HTTP protocol. <see cref="IPWorksEDIAs4server.As4server"/> parses incoming AS4 requests and optionally stores information about the	<br/>
		/// request or returns responses to the requests.										<br/>
		///																						<br/>
		/// At a high level, this component can do the following:								<br/>
		///																						<br/>
		///  1. Read a received EDI document. This is done with the <see cref="IPWorksEDIAs4server.As4server.Request"/> property combination of <see cref="IPWorksEDIAs4server.As4server.RequestHeaders"/> and													<br/>
		///  1. Respond with an AS4 receipt. The EDI message has information to indicate how the transmission succeeded or failed.<br/>
		///     The configured <see cref="IPWorksEDIAs4server.As4server.IncomingDirectory"/> and <see cref="IPWorksEDIAs4server.As4server.IncomingReceipt"/> (and the <see cref="IPWorksEDIAs4server.As4server.SigningCert"/>                if the request is signed) properties are used to determine the type of response to send. If none of these<br/>
		///     is set, then there will be no response to the client.								<br/>
		///																						<br/>
		/// See the TestAS4Server demo for an actual implementation of a custom AS4 service.	<br/>
		/// </summary>
		public void ParseRequest() {
			// The licence check runs at most once per instance; after it, rtk_pass stays true even
			// if the check failed, because DoLicenseCheck sets it on a licence error too.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// ReadAndFinish both reads the request and produces whatever response the settings
				// call for, so a single call does the work of ReadRequest followed by
				// SendResponse.
				this.obj.ReadAndFinish();
			} catch (Ibe200.Database.EngineException ex) {
				// Engine errors are rewrapped so callers only ever see
				// IPWorksEDIAs4serverException from this public surface.
				throw new IPWorksEDIAs4serverException(ex);
			}
		}
		#region Async Version
		/* Begin Async Versions of Methods */

		private string asyncMethodName = "";

		/// <summary>
		/// Completion is reported through this event instead of a faulted task, so awaiting the
		/// returned task never throws an engine error.
		/// </summary>
		public delegate void OnParseRequestCompletedHandler(object sender, As4serverAsyncCompletedEventArgs e);
		public event OnParseRequestCompletedHandler ParseRequestCompleted;



		/// <summary>
		/// Processes an AS4 HTTP request.														<br/>
		///																						<br/>
		/// ParseRequest parses the current contents of the <see cref="IPWorksEDIAs4server.As4server.Request"/> property as an AS4 request.	<br/>
		/// The AS4 protocol is used to send and receive EDI messages between businesses over	<br/>
		/// the HTTP protocol. <see cref="IPWorksEDIAs4server.As4server"/> parses incoming AS4 requests and optionally stores information about the	<br/>
		/// request or returns responses to the requests.										<br/>
		///																						<br/>
		/// At a high level, this component can do the following:								<br/>
		///																						<br/>
		///  1. Read a received EDI document. This is done with the <see cref="IPWorksEDIAs4server.As4server.Request"/> property combination of <see cref="IPWorksEDIAs4server.As4server.RequestHeaders"/> and													<br/>
		///  1. Respond with an AS4 receipt. The EDI message has information to indicate how the transmission succeeded or failed.<br/>
		///     The configured <see cref="IPWorksEDIAs4server.As4server.IncomingDirectory"/> and <see cref="IPWorksEDIAs4server.As4server.IncomingReceipt"/> (and the <see cref="IPWorksEDIAs4server.As4server.SigningCert"/>                if the request is signed) properties are used to determine the type of response to send. If none of these<br/>
		///     is set, then there will be no response to the client.								<br/>
		///																						<br/>
		/// See the TestAS4Server demo for an actual implementation of a custom AS4 service.	<br/>
		/// </summary>
		public System.Threading.Tasks.Task ParseRequestAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// asyncMethodName is one slot shared by every async method on the instance, so only
			// one async operation of any kind may run at a time. The check and the assignment are
			// not atomic, so two threads starting at once can both get past it.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ParseRequestAsync";

			// The work runs on a thread pool thread, so event handlers fire there too and not on
			// the caller's context.
			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex = null;
				try {
					this.obj.ReadAndFinish();
				} catch (Ibe200.Database.EngineException _ex) {
					// The exception is kept rather than rethrown, so its code and message reach
					// the completion event; the task itself still completes normally.
					ex = _ex;
				} finally {
					// The slot is cleared before the completion handler runs, so a handler may
					// start the next async call.
					asyncMethodName = "";
					if (ParseRequestCompleted != null) {
						As4serverAsyncCompletedEventArgs e = new As4serverAsyncCompletedEventArgs();
						// When nothing failed, ErrorCode stays 0 and Description stays null.
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ParseRequestCompleted(this, e);
					}
				}
			});
		}


		/* End Async Versions of Methods */
		#endregion
	}
}
