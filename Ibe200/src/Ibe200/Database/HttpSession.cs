/*
 * Appends received bytes to a text buffer while the session is active (via SetActive).
 * Connectionless data starting with "GET " is handed to the owning HttpHost along with its remote
 * host. Start calls Stop first, so it can be called on a session that is already running.
 */
using System;

namespace Ibe200.Database {
	internal class HttpSession : SessionBase {
		// Methods
		public HttpSession(HttpHost host, Object tag) :
			base(host, tag) {
			_host = host;
			base._F8A(true);
			base._hPd(65536);
		}

		public void SetActive(bool enabled) {
			_isActive = enabled;
		}
		
		public bool IsActive() {
			return _isActive;
		}
		
		public void Start(string localAddress, int localPort) {
			Stop();
			base._1VE();
			if(!StringUtil._DRA(localAddress)) {
				base._BDC(localAddress);
			}
			base._NtE(true);
			base._STc(true);
			base._p9e(true);
		}

		public void Stop() {
			// Cleared first so OnDataReceived drops any data that arrives during shutdown.
			_isActive = false;
			base._p9e(false);
			base._crd(false, false);
			while(!base._lOE()) {
				_host._9LC();
				base._hEB(20);
			}
			base._STc(false);
		}

		protected internal override void OnDataReceived(string remoteHost, byte[] buffer, bool isConnectionless) {
			if((_isActive) && (buffer.Length > 0)) {
				_buffer._81E(buffer);
				// Connection-oriented data stays in the buffer unparsed; only connectionless data
				// is checked for a request.
				if(!isConnectionless) {
					return;
				}
				if(_buffer._k0B("GET ")) {
					_buffer._z3B(4, _buffer._Wsd(" "));
					_host._geA(remoteHost, _buffer._Aac());
				}
				_buffer._nyB();
			}
		}

		protected internal override bool KeepAlive() {
			return true;
		}

		protected internal override void AllowConnection(string remoteHost, int remotePort, bool[] accept) {
			accept[0] = true;
		}

		// Fields
		private HttpHost _host;
		private bool _isActive;
		private TextBuffer _buffer = new TextBuffer();
	}
}
