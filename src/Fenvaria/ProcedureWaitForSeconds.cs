using UnityEngine;

namespace Fenvaria {
	/// <summary>
	/// Finishes after the given seconds of scaled time.
	/// </summary>
	public class ProcedureWaitForSeconds : Procedure {
		private float _seconds;
		private float _endTime;

		public ProcedureWaitForSeconds(float seconds) {
			_seconds = seconds;
		}

		public override void OnStart() {
			_endTime = Time.time + _seconds;
		}

		public override void OnUpdate() {
			if (Time.time >= _endTime) {
				Finish();
			}
		}
	}
}
