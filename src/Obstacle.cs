/*
 * Awards a one-time score bonus when the player comes within 6 units of this object horizontally.
 * The award adds to the player's score and shows a floating "+bonus" text.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour {
	public int bonus = 1;

	private void Start() {
		
	}

	private void Update() {
		if (Check()) {
			Main.instance.player.score += bonus;
			Main.instance.DoFloatingText("+" + bonus, transform.position);
			// Only this component is removed, so the object stays in the scene but can't pay out
			// again.
			Destroy(this);
		}
	}

	private bool Check() {
		var diff = (Main.instance.player.transform.position - transform.position);
		// Zeroing y makes jumping over the obstacle still count.
		diff.y = 0;
		if (diff.magnitude < 6) {
			return true;
		}
		return false;
	}
}
