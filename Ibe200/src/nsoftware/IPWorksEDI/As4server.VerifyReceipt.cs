/*
 * Verifies an AS4 receipt through the channel, either directly or on a thread-pool task. Both
 * paths run the once-per-instance license check first. The async path reports its outcome through
 * VerifyReceiptCompleted instead of throwing.
 */
namespace nsoftware.IPWorksEDI {
	public partial class As4server : Ibe200.Database.ICertEvents {
		/// <summary>
		/// Verifies an AS4 receipt.								<br/>
		///															<br/>
		///</summary>
		public void VerifyReceipt() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.VerifyReceipt();
			} catch (Ibe200.Database.EngineException ex) {
				throw new IPWorksEDIAs4serverException(ex);
			}
		}
		#region Async Version
		/* Begin Async Versions of Methods */

		public delegate void OnVerifyReceiptCompletedHandler(object sender, As4serverAsyncCompletedEventArgs e);
		public event OnVerifyReceiptCompletedHandler VerifyReceiptCompleted;



		/// <summary>
		/// Verifies an AS4 receipt.								<br/>
		///															<br/>
		///</summary>
		public System.Threading.Tasks.Task VerifyReceiptAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// A non-empty asyncMethodName means another Async method of this component has not
			// finished. All of them share this one name, so a second call throws until the running
			// one clears it.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "VerifyReceiptAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex = null;
				try {
					this.obj.VerifyReceipt();
				} catch (Ibe200.Database.EngineException _ex) {
					ex = _ex;
				} finally {
					// Cleared before the event is raised, so a handler may start the next async
					// call. ErrorCode stays 0 and Description stays null when no EngineException
					// occurred.
					asyncMethodName = "";
					if (VerifyReceiptCompleted != null) {
						As4serverAsyncCompletedEventArgs e = new As4serverAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						VerifyReceiptCompleted(this, e);
					}
				}
			});
		}


		/* End Async Versions of Methods */
		#endregion
	}
}
