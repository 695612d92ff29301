/*
 * Shows and hides the attached SpriteRenderer on a repeating timer. Each frame it copies the
 * inspector timing fields into a private Blinker, lets it compute the phase, and applies its on
 * flag to the renderer's enabled.
 */
using UnityEngine;

namespace Fenvaria {
	[RequireComponent(typeof(SpriteRenderer))]
	public class BlinkSpriteRenderer : MonoBehaviour {
		public bool on = true;
		public float intervalOn = 1f;
		public float intervalOff = 1f;
		public float offset;

		private SpriteRenderer _spriteRenderer;
		private Blinker _blinker = new Blinker();

		private void Awake() {
			_spriteRenderer = GetComponent<SpriteRenderer>();
		}

		private void Update() {
			_blinker.offset = offset;
			_blinker.intervalOn = intervalOn;
			_blinker.intervalOff = intervalOff;
			_blinker.Update();
			_spriteRenderer.enabled = _blinker.on;
		}
	}
}
