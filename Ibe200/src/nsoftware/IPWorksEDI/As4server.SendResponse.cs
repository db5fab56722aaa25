namespace nsoftware.IPWorksEDI {
	public partial class As4server : Ibe200.Database.ICertEvents {
		/// <summary>
		/// Sends an AS4 response.													<br/>
		///																			<br/>
		/// If the incoming message requires a response, that response				<br/>
		/// will be available after parsing the request in the <see cref="IPWorksEDIAs4server.As4server.Response"/><br/>
		/// property. A call to SendResponse will return that response				<br/>
		/// to the client and reset the component.									<br/>
		///																			<br/>
		/// When AS4Server is used to send files by configuring the					<br/>
		/// <see cref="IPWorksEDIAs4server.As4server.ServiceType"/>, <see cref="IPWorksEDIAs4server.As4server.ConversationId"/>, and others then calling SendResponse the output will be a valid		<br/>
		/// AS4 request including the ConversationId and message elements.			<br/>
		/// </summary>
		public void SendResponse() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Sends the prepared response and resets the component, so read any values needed
				// from the parsed request first.
				this.obj.SendResponse();
			} catch (Ibe200.Database.EngineException ex) {
				throw new IPWorksEDIAs4serverException(ex);
			}
		}
		#region Async Version
		/* Begin Async Versions of Methods */

		public delegate void OnSendResponseCompletedHandler(object sender, As4serverAsyncCompletedEventArgs e);
		public event OnSendResponseCompletedHandler SendResponseCompleted;



		/// <summary>
		/// Sends an AS4 response.													<br/>
		///																			<br/>
		/// If the incoming message requires a response, that response				<br/>
		/// will be available after parsing the request in the <see cref="IPWorksEDIAs4server.As4server.Response"/><br/>
		/// property. A call to SendResponse will return that response				<br/>
		/// to the client and reset the component.									<br/>
		///																			<br/>
		/// When AS4Server is used to send files by configuring the					<br/>
		/// <see cref="IPWorksEDIAs4server.As4server.ServiceType"/>, <see cref="IPWorksEDIAs4server.As4server.ConversationId"/>, and others then calling SendResponse the output will be a valid		<br/>
		/// AS4 request including the ConversationId and message elements.			<br/>
		/// </summary>
		public System.Threading.Tasks.Task SendResponseAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// All async methods share the same guard, so a pending ParseRequestAsync or
			// SendAckResponseAsync blocks this one.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SendResponseAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex = null;
				try {
					// With ServiceType, ConversationId and related settings configured, the output
					// is an outgoing AS4 request rather than a reply.
					this.obj.SendResponse();
				} catch (Ibe200.Database.EngineException _ex) {
					ex = _ex;
				} finally {
					asyncMethodName = "";
					// If no handler is attached, an engine failure here goes unreported, since the
					// task still completes successfully.
					if (SendResponseCompleted != null) {
						As4serverAsyncCompletedEventArgs e = new As4serverAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						SendResponseCompleted(this, e);
					}
				}
			});
		}


		/* End Async Versions of Methods */
		#endregion
	}
}
