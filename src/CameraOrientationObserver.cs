/*
 * Polls the device orientation each frame and raises orientationChanged whenever it differs from
 * the last value seen. Check resets that stored value and fires the event regardless, and Start
 * calls it once so listeners added before Start receive the initial orientation.
 */
using UnityEngine;
using System;
using Fenvaria;

[RequireComponent(typeof(Camera))]
public class CameraOrientationObserver : MonoBehaviour {
	private DeviceOrientation _lastOrientation;
	private DeviceOrientation _currentOrientation;

	public event Action<DeviceOrientation> orientationChanged;

	public DeviceOrientation GetOrientation() {
		return Input.deviceOrientation;
	}

	private void Start() {
		Check();
	}

	private void Update() {
		_currentOrientation = GetOrientation();
		if (_currentOrientation != _lastOrientation) {
			_lastOrientation = _currentOrientation;
			if (orientationChanged != null) {
				orientationChanged(_currentOrientation);
			}
		}
	}

	public void Check() {
		// Both fields are synced here so the next Update sees no change and does not fire a second
		// time.
		_lastOrientation = _currentOrientation = GetOrientation();
		if (orientationChanged != null) {
			orientationChanged(_currentOrientation);
		}
	}
}
