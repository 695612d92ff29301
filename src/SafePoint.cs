/*
 * Records a respawn spot for the player the first time they come within 6 units horizontally. It
 * uses the direction of the TrackPart on its parent, which must exist.
 */
using UnityEngine;

public class SafePoint : MonoBehaviour {
	private bool Check() {
		var diff = (Main.instance.player.transform.position - transform.position);
		diff.y = 0;
		if (diff.magnitude < 6) {
			return true;
		}
		return false;
	}

	private void Start() {

	}

	private void Update() {
		if (Check()) {
			TrackPart trackPart = transform.parent.GetComponent<TrackPart>();
			Main.instance.player.SafeAt(
				transform.position,
				trackPart.direction,
				trackPart
			);
			// Removing only this component makes each safe point record once per spawn.
			Destroy(this);
		}
	}
}
