/*
 * Uses the same per-frame Blinker timing, but switches a whole target GameObject active and
 * inactive, so target must be assigned before Update runs.
 */
using UnityEngine;

namespace Fenvaria {
	public class BlinkTarget : MonoBehaviour {
		public GameObject target;
		public bool on = true;
		public float intervalOn = 1f;
		public float intervalOff = 1f;
		public float offset;

		private Blinker _blinker = new Blinker();

		private void Update() {
			_blinker.offset = offset;
			_blinker.intervalOn = intervalOn;
			_blinker.intervalOff = intervalOff;
			_blinker.Update();
			target.SetActive(_blinker.on);
		}
	}
}
