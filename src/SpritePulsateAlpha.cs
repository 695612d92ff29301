/*
 * Pulses a sprite's alpha with a sine wave over time. With pulsation 1, one full cycle takes about
 * 6.28 seconds.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpritePulsateAlpha : MonoBehaviour {
	public float pulsation = 1f;

	public float min;

	public float max = 1f;

	private SpriteRenderer _sr;

	private void Start() {
		_sr = GetComponent<SpriteRenderer>();
	}

	private void Update() {
		Color c = _sr.color;
		c.a = min + (max - min) * Mathf.Sin(pulsation * Time.time);
		_sr.color = c;
	}
}
