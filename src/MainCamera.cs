/*
 * Places an orthographic camera each frame, either trailing the player at a fixed offset or easing
 * toward a set target point. The offset is the player-to-camera vector captured once in Start, so
 * both modes keep the camera's starting placement relative to what it watches. The view size also
 * switches between landscape and portrait screens.
 */
using UnityEngine;

public class MainCamera : MonoBehaviour {
	public enum Mode {
		FollowPlayer,
		TrackTarget,
	}

	private Vector3 _offset;
	private Camera _camera;
	private CameraOrientationObserver _cameraOrientationObserver;

	public Mode cameraMode;
	public Vector3 target;

	private void Start() {
		_camera = GetComponent<Camera>();

		// Subtracting this offset from a followed point later gives back the same relative
		// placement as at start.
		_offset = Main.instance.player.transform.position - transform.position;

		_cameraOrientationObserver = GetComponent<CameraOrientationObserver>();
		_cameraOrientationObserver.orientationChanged += HandleOrientationChanged;
	}

	private void HandleOrientationChanged(DeviceOrientation orientation) {
	}

	private void LateUpdate() {
		float size = 32;
		// Landscape screens get size 24 and portrait screens 40, so the 32 above never survives.
		if (Screen.width > Screen.height) {
			size = 24;
		} else {
			size = 40;
		}
		if (size != _camera.orthographicSize) {
			_camera.orthographicSize = size;
		}

		if (cameraMode == Mode.FollowPlayer) {
			var player = Main.instance.player;
			Vector3 newPosition = player.transform.position;
			// Camera height is halfway between the ground and the player, so a jump lifts the view
			// only partly.
			float y = player.groundY + 0.5f * (newPosition.y - player.groundY);
			newPosition.y = y;
			transform.position = newPosition - _offset;
		} else if (cameraMode == Mode.TrackTarget) {
			// Each frame closes 5% of the remaining gap toward the target's camera position.
			transform.position = Vector3.Lerp(transform.position, target - _offset, 0.05f);
		}
	}
}
