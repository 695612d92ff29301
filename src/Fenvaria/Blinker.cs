/*
 * Derives an on/off square wave from Time.time: each period is intervalOn seconds on, then
 * intervalOff seconds off, shifted by offset.
 */
using UnityEngine;

namespace Fenvaria {
	public class Blinker {
		public bool on = true;
		public float intervalOn = 1f;
		public float intervalOff = 1f;
		public float offset;


		public Blinker() {
		}
		

		public Blinker(float intervalOn, float intervalOff = 0f, float offset = 0f, bool on = true) {
			this.on = on;
			this.intervalOn = intervalOn;
			// An intervalOff of 0 means an even duty cycle equal to intervalOn.
			this.intervalOff = intervalOff == 0f ? intervalOn : intervalOff;
			this.offset = offset;
		}


		public void Update() {
			float t = Time.time - offset;
			// Example: on 1, off 3, time 5.5 gives q 1.375, fraction 0.375, times 4 is 1.5, so
			// off.
			float q = t / (intervalOn + intervalOff);
			q -= Mathf.Floor(q);
			q *= intervalOn + intervalOff;
			on = (q < intervalOn);
		}
	}
}
