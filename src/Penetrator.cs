/*
 * Springs an object out along its own up axis once the player first comes within triggerDistance,
 * with a tween and a randomly pitched sound. Each instance survives a percentage roll at start, so
 * only some placed objects become active.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Penetrator : MonoBehaviour {

	public LeanTweenType tweenType;
	public AudioClip audioClip;
	public bool killer;

	[Range(0, 100)]
	public int probability = 100;
	public float triggerDistance = 15;
	public float penetration = 2;
	public float duration = 0.5f;
	public float killingHeight = 1;

	private bool _triggered = false;
	private AudioSource _audioSource;

	private void Start() {
		_audioSource = GetComponent<AudioSource>();

		// Range(0,100) gives 0..99, so probability 100 always keeps it and 0 never does.
		if (UnityEngine.Random.Range(0, 100) >= probability) {
			// Only this component is removed, so the object stays in place but never moves.
			Destroy(this);
		}
	}

	private void Update() {
		if (_triggered) {
			return;
		}
		var diff = Main.instance.player.transform.position - transform.position;
		float magnitude = diff.magnitude;
		if (magnitude > triggerDistance) {
			return;
		}

		// Setting the flag before starting the tween means the move and sound happen once per
		// instance.
		_triggered = true;

		// The object travels penetration units along its up axis over duration seconds, using the
		// tween's ease type.
		LeanTween.move(gameObject, transform.position + penetration * transform.up, duration).setEase(tweenType);

		// The pitch varies between 0.9 and 1.2 so repeated triggers don't sound identical.
		_audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.2f);
		_audioSource.PlayOneShot(audioClip);
	}
}
