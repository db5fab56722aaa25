namespace nsoftware.IPWorksEDI {
	public partial class As4server : Ibe200.Database.ICertEvents {
		/// <summary>
		/// Sends an AS4 acknowledgement response.					<br/>
		///															<br/>
		/// If the message received by ParseRequest/ReadRequest		<br/>
		/// or SetRequestStream requires an acknowledgement,		<br/>
		/// it will be available in the <see cref="IPWorksEDIAs4server.As4server.Response"/>	<br/>
		/// property. SendAckResponse will send the acknowledgement	<br/>
		/// to the client and then reset the component.				<br/>
		/// </summary>
		public void SendAckResponse() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Send the acknowledgement held in Response; the summary states the component is
				// reset afterwards, so read anything needed before calling.
				this.obj.SendAck();
			} catch (Ibe200.Database.EngineException ex) {
				throw new IPWorksEDIAs4serverException(ex);
			}
		}
		#region Async Version
		/* Begin Async Versions of Methods */

		public delegate void OnSendAckResponseCompletedHandler(object sender, As4serverAsyncCompletedEventArgs e);
		public event OnSendAckResponseCompletedHandler SendAckResponseCompleted;



		/// <summary>
		/// Sends an AS4 acknowledgement response.					<br/>
		///															<br/>
		/// If the message received by ParseRequest/ReadRequest		<br/>
		/// or SetRequestStream requires an acknowledgement,		<br/>
		/// it will be available in the <see cref="IPWorksEDIAs4server.As4server.Response"/>	<br/>
		/// property. SendAckResponse will send the acknowledgement	<br/>
		/// to the client and then reset the component.				<br/>
		/// </summary>
		public System.Threading.Tasks.Task SendAckResponseAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// A running async call of any kind makes this throw InvalidOperationException.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SendAckResponseAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex = null;
				try {
					// Failures come back as SendAckResponseCompleted with a nonzero ErrorCode, not
					// as a faulted task.
					this.obj.SendAck();
				} catch (Ibe200.Database.EngineException _ex) {
					ex = _ex;
				} finally {
					// The slot is freed even when the send failed.
					asyncMethodName = "";
					if (SendAckResponseCompleted != null) {
						As4serverAsyncCompletedEventArgs e = new As4serverAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						SendAckResponseCompleted(this, e);
					}
				}
			});
		}


		/* End Async Versions of Methods */
		#endregion
	}
}
