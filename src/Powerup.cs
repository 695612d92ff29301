/*
 * Gives itself to the player once the player comes within triggerDistance in full 3D distance. The
 * player applies the effect by type. Then this object gets a SelfDestruct with lifetime 0 and
 * spawns a collect effect at its own position and facing.
 */
using UnityEngine;

public class Powerup : MonoBehaviour {
	public enum PowerupType {
		Gem,
		EyeOfEvil,
		ImmortalSoul,
	}

	public PowerupType powerupType;
	public float value = 1;
	public float triggerDistance = 10;
	private bool _collected = false;

	private void Start() {
		
	}

	private void Update() {
		if (!_collected) {
			var diff = Main.instance.player.transform.position - transform.position;
			float magnitude = diff.magnitude;
			if (magnitude < triggerDistance) {
				Collect();
			}
		}
	}

	private void Collect() {
		// Setting the flag first stops Update from collecting again before removal.
		_collected = true;
		Main.instance.player.Collect(this);

		var sd = gameObject.AddComponent<SelfDestruct>();
		sd.lifetime = 0;

		var gemCollect = Instantiate(Main.instance.gemCollect);
		gemCollect.SetActive(true);
		gemCollect.transform.forward = transform.forward;
		gemCollect.transform.position = transform.position;
	}
}
