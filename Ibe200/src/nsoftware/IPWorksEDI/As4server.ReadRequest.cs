namespace nsoftware.IPWorksEDI {
	public partial class As4server : Ibe200.Database.ICertEvents {
		/// <summary>
		/// Reads an AS4 HTTP request.													<br/>
		///																				<br/>
		/// ReadRequest reads the current contents of the <see cref="IPWorksEDIAs4server.As4server.Request"/> property as an AS4 request. It<br/>
		/// then performs one of the following actions:									<br/>
		///																				<br/>
		/// * If the message is an AS4 receipt, <see cref="IPWorksEDIAs4server.As4server.OriginalSOAPMessage"/> is populated with the original request and <see cref="IPWorksEDIAs4server.As4server.IncomingReceipt"/> is populated with the incoming message.	<br/>
		/// * If the message is one or more AS4 Errors, <see cref="IPWorksEDIAs4server.As4server.Errors"/> is populated with the error information.<br/>
		/// * If the message is an AS4 data message, <see cref="IPWorksEDIAs4server.As4server.EDIData"/> is populated with the unpackaged data.			<br/>
		///																				<br/>
		/// ReadRequest is analagous to ParseRequest, except that no acknowledgement or response is sent when it is called.<br/>
		/// </summary>
		public void ReadRequest() {
			// Uses the same once-per-instance licence gate as every other public method.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Only parses; unlike ParseRequest, nothing is written back to the client.
				this.obj.ReadRequest();
			} catch (Ibe200.Database.EngineException ex) {
				throw new IPWorksEDIAs4serverException(ex);
			}
		}
		#region Async Version
		/* Begin Async Versions of Methods */

		public delegate void OnReadRequestCompletedHandler(object sender, As4serverAsyncCompletedEventArgs e);
		public event OnReadRequestCompletedHandler ReadRequestCompleted;



		/// <summary>
		/// Reads an AS4 HTTP request.													<br/>
		///																				<br/>
		/// ReadRequest reads the current contents of the <see cref="IPWorksEDIAs4server.As4server.Request"/> property as an AS4 request. It<br/>
		/// then performs one of the following actions:									<br/>
		///																				<br/>
		/// * If the message is an AS4 receipt, <see cref="IPWorksEDIAs4server.As4server.OriginalSOAPMessage"/> is populated with the original request and <see cref="IPWorksEDIAs4server.As4server.IncomingReceipt"/> is populated with the incoming message.	<br/>
		/// * If the message is one or more AS4 Errors, <see cref="IPWorksEDIAs4server.As4server.Errors"/> is populated with the error information.<br/>
		/// * If the message is an AS4 data message, <see cref="IPWorksEDIAs4server.As4server.EDIData"/> is populated with the unpackaged data.			<br/>
		///																				<br/>
		/// ReadRequest is analagous to ParseRequest, except that no acknowledgement or response is sent when it is called.<br/>
		/// </summary>
		public System.Threading.Tasks.Task ReadRequestAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// The guard is shared with the other async methods, so ReadRequestAsync fails while,
			// for example, ParseRequestAsync is still running.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ReadRequestAsync";

			// Engine exceptions are caught and turned into a ReadRequestCompleted event, so the
			// task never faults for them. Any other exception type would fault the task instead.
			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex = null;
				try {
					this.obj.ReadRequest();
				} catch (Ibe200.Database.EngineException _ex) {
					ex = _ex;
				} finally {
					// Cleared in finally so an engine failure cannot leave the component locked
					// against later async calls.
					asyncMethodName = "";
					if (ReadRequestCompleted != null) {
						As4serverAsyncCompletedEventArgs e = new As4serverAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ReadRequestCompleted(this, e);
					}
				}
			});
		}


		/* End Async Versions of Methods */
		#endregion
	}
}
