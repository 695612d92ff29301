/*
 * Decides whether the internet is usable and finishes with a bool. OnStart reads Unity's
 * reachability: it fails at once when nothing is reachable, or when only carrier data is available
 * and that is disallowed, and succeeds at once when no ping is requested. Otherwise it starts a
 * ping, and OnUpdate finishes true when the ping completes or false once the timeout elapses.
 */
using UnityEngine;

namespace Fenvaria {
	internal class ProcedureCheckForInternet : ProcedureWithResult<bool> {
		private bool _allowCarrierDataNetwork;
		private bool _doPing;
		private float _pingTimeout;
		private Ping _ping;
		private float _pingStartTime;
		private string _pingAddress = "8.8.8.8";

		public ProcedureCheckForInternet(bool allowCarrierDataNetwork = true, bool doPing = true, float pingTimeout = 2) {
			_allowCarrierDataNetwork = allowCarrierDataNetwork;
			_doPing = doPing;
			_pingTimeout = pingTimeout;
		}

		public override void OnStart() {
			bool open;
			switch (Application.internetReachability) {
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				open = true;
				break;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				open = _allowCarrierDataNetwork;
				break;
			default:
				open = false;
				break;
			}
			if (!open) {
				InternetIsNotAvailable();
			}
			else if (_doPing) {
				_ping = new Ping(_pingAddress);
				_pingStartTime = Time.time;
			}
			else {
				InternetAvailable();
			}
		}

		public override void OnUpdate() {
			if (_ping != null) {
				// pingDone records whether this frame settled the result, so _ping is cleared and
				// later updates do nothing.
				bool pingDone = true;
				if (_ping.isDone) {
					InternetAvailable();
				}
				else if (Time.time - _pingStartTime < _pingTimeout) {
					pingDone = false;
				}
				else {
					InternetIsNotAvailable();
				}

				if (pingDone) {
					_ping = null;
				}
			}
		}

		private void InternetIsNotAvailable() {
			Debug.Log("No Internet :(");
			Finish(false);
		}

		private void InternetAvailable() {
			Debug.Log("Internet is available! ;)");
			Finish(true);
		}
	}
}
