/*
 * Enqueue queues pairs of remote host and data, and Flush sends each pair to the host in queued
 * order before emptying both lists. The two lists share indexes, so entry i of one belongs with
 * entry i of the other.
 */
using System;

namespace Ibe200.Database {
	// Class used to buffer data before it's sent to clients
	internal class PendingHeaders {
		// Constructor 
		internal PendingHeaders(HttpHost host, Object tag) {
			_host = host;
			_syncRoot = tag;
		}

		internal void Flush() {
			lock(_syncRoot) {
				int ostate;
				ostate = _state;
				_state = Idle;

				// Pairs are sent only from the Pending state. Because Flush always resets to Idle,
				// a second Flush with nothing queued sends nothing.
				if(ostate == Pending) {
					for(int i = 0; i < _data._zNE(); i++) {
						_host._geA(_remoteHosts._ikd(i).ToString(), _data._ikd(i).ToString());
					}
					_data.Clear();
					_remoteHosts.Clear();
				}
				HashtableHelper._ZXb(_syncRoot);
			}
		}

		internal bool IsIdle() {
			return _state == Idle;
		}

		internal void Enqueue(string strRemoteHost, string data) {
			_state = Pending;
			_remoteHosts.Add(strRemoteHost);
			_data.Add(data);
		}

		// Members
		private const int Idle = 0;
		private const int Pending = 1;

		private HttpHost _host;
		private Object _syncRoot;
		private int _state;

		private Core.ObjectList _remoteHosts = new Core.ObjectList();
		private Core.ObjectList _data = new Core.ObjectList();
	}
}
