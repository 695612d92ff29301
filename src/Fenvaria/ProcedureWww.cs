/*
 * Downloads a URL with Unity's WWW and finishes on timeout or when the request is done. success is
 * set only when no error was reported, and text is returned only after success.
 */
using UnityEngine;

namespace Fenvaria {
	internal class ProcedureWww : Procedure {
		public readonly string url;
		public readonly float timeout;
		private WWW _www;
		private bool _success;
		/// <summary>
		/// A value of -1 marks not started or not ended, and timeElapsed checks these before
		/// computing.
		/// </summary>
		private float _startTime = -1;
		private float _endTime = -1;
		
		public ProcedureWww(string url, float timeout = -1) {
			this.url = url;
			this.timeout = timeout;
		}

		public float startTime { get {
				return _startTime;
			} }

		public float endTime { get {
				return _endTime;
			} }

		public float timeElapsed { get {
				if (_startTime < 0) {
					return -1;
				}
				if (_endTime < 0) {
					return Time.time - _startTime;
				}
				return _endTime - _startTime;
			} }

		public WWW www { get {
				return _www;
			}
		}

		public bool success { get {
				return _success;
			}
		}

		public string error { get {
				if (_www == null) {
					return null;
				}
				return _www.error;
			} }

		public float progress { get {
				if (_www == null) {
					return 0;
				}
				return _www.progress;
			} }

		public string text { get {
				if (_www != null && _success) {
					return _www.text;
				}
				return null;
			} }

		public override void OnStart() {
			_startTime = Time.time;
			_www = new WWW(url);
		}

		public override void OnUpdate() {
			// A timeout of zero or less disables this check. A timed-out request leaves _endTime
			// at -1, so timeElapsed keeps growing.
			if (timeout > 0 && Time.time - _startTime > timeout) {
				_success = false;
				Finish();
				Debug.LogWarning("[!] ProcedureWww timed out after " + timeout + " seconds");
			}
			else if (_www.isDone) {
				_endTime = Time.time;
				if (_www.error == null) {
					_success = true;
				}
				else {
					Debug.LogError("[!] ProcedureWww: www.error: " + _www.error);
				}
				Finish();
			}
		}
	}
}
