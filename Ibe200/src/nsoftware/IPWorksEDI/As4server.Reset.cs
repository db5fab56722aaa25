/*
 * Resets the AS4 channel after the once-per-instance license check, rethrowing engine failures as
 * the component's own exception type.
 */
namespace nsoftware.IPWorksEDI {
	public partial class As4server : Ibe200.Database.ICertEvents {
		/// <summary>
		/// Resets the component.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Reset();
			} catch (Ibe200.Database.EngineException ex) {
				throw new IPWorksEDIAs4serverException(ex);
			}
		}
	}
}
