/*
 * Runs the player character of an auto-runner. Physics moves it along one of two axes, and it
 * turns, jumps, falls and dies on the track. Score and meters live in the session store and gems
 * in the settings store. XP fills a meter that adds armor pieces and finally sets the king-of-hell
 * state. Each frame, two ground raycasts decide whether movement, distance counting and milestones
 * apply or whether fall checks run instead. SafePoint objects record respawn spots that
 * Reset(true) later uses to continue a run.
 */
using System.Collections.Generic;
using Fenvaria;
using UnityEngine;

public class Player : MonoBehaviour {
	/// <summary>
	/// Records a respawn spot: where it was, the direction to run, when it was reached and the
	/// track part it belongs to.
	/// </summary>
	public class SafePosition {
		public Vector3 position;
		public int direction;
		public float time;
		public TrackPart trackPart;
	}

	[Header("Parts")]
	public GameObject ombra;
	public ParticleSystem trail;
	public GameObject[] armor;

	private Vector3 trailInitialPosition;

    /// <summary>
    /// XP collected from gems this run; it decides the meter fill and how many armor pieces show.
    /// </summary>
    private float _xp = 0f;

	public Animator animator;

	[Header("Audio Clips")]
	public AudioClip scream;
	public AudioClip he;
	public AudioClip mh;

	private AudioSource _audioSource;
	private Rigidbody _rigidbody;
	private Blinker invulnerabilityBlinker = new Blinker();
	private float invulnerabilityEndTime = 0;

	/// <summary>
	/// The XP needed to fill the meter, which Reset reads from config with 60 as fallback.
	/// </summary>
	private float xpToBecomeKingOfHell = 60;
	private float _ay;
	private float _turn;
	private Vector3 _lastPosition;
	private int _milestone = 0;
	private bool _screamed;
	private bool _turnedWhileNotGrounded = false;

	/// <summary>
	/// Safe spots reached in this run, oldest first; a fresh Reset clears them.
	/// </summary>
	private List<SafePosition> safePositions = new List<SafePosition>();

	public float xp {
		get {
			return _xp;
		}
		set {
			_xp = value;
		}
	}
	public bool isKingOfHell { get; private set; }
	public int score {
		get {
			return Main.instance.session.Get<int>("score");
		}
		set {
			Main.instance.session.Set("score", value);
		}
	}
	public float meters {
		get {
			return Main.instance.session.Get<float>("meters");
		}
		set {
			Main.instance.session.Set("meters", value);
		}
	}
	public int gems {
		get {
			return Main.instance.settings.Get<int>("gems");
		}
		set {
			Main.instance.settings.Set("gems", value);
		}
	}
	/// <summary>
	/// Meters mapped to 0..1 over the first 10000 m; for example, 2500 m gives 0.25.
	/// </summary>
	public float progress {
		get {
			return Mathf.Clamp01(meters / 10000f);
		}
	}
	public int direction {
		get;
		private set;
	}
	/// <summary>
	/// True until the time set by SetInvulnerable passes, and a later call replaces the end time
	/// instead of adding to it.
	/// </summary>
	public bool isInvulnerable {
		get {
			return Time.time < invulnerabilityEndTime;
		}
	}

	public void SetInvulnerable(float duration) {
		invulnerabilityEndTime = Time.time + duration;
	}
	public void SafeAt(Vector3 position, int dir, TrackPart trackPart) {
		SafePosition safePosition = new SafePosition();
		safePosition.position = position;
		safePosition.direction = dir;
		safePosition.time = Time.time;
		safePosition.trackPart = trackPart;
		safePositions.Add(safePosition);
	}

	public SafePosition GetSafePosition() {
		// Returns the most recent spot; it needs at least one recorded spot, since an empty list
		// throws here.
		return safePositions[safePositions.Count - 1];
	}

	private void ChangeDirection() {
		if (direction == 0) {
			direction = 1;
		} else {
			direction = 0;
		}
	}

	/// <summary>
	/// Direction 0 runs along +z and 1 along +x, so each turn swaps between the two axes.
	/// </summary>
	private Vector3 directionVector {
		get {
			if (direction == 0) {
				return Vector3.forward;
			}
			return Vector3.right;
		}
	}

	private void Awake() {
		_rigidbody = GetComponent<Rigidbody>();
		_audioSource = GetComponent<AudioSource>();

		invulnerabilityBlinker.intervalOn = 0.2f;
		invulnerabilityBlinker.intervalOff = 0.1f;

		trailInitialPosition = trail.transform.localPosition;
	}

	private void Start() {
		
	}
	public float speed {
		get {
			// Running speed rises from 25 to 28 with progress; at 5000 m it is 26.5.
			return Mathf.Lerp(25f, 28f, progress);
		}
	}
	public bool onGround {
		get;
		private set;
	}
	public float groundY {
		get;
		private set;
	}

	/// <summary>
	/// A fresh reset clears the run and drops the player from y 40 at the origin. A continue drops
	/// it from y 40 above the last safe spot, facing that spot's direction, with 5 seconds of
	/// invulnerability. Either way the velocity, trail and armor are reset.
	/// </summary>
	public void Reset(bool cont = false) {
		onGround = false;
		animator.SetBool("OnGround", false);

		xpToBecomeKingOfHell = Main.instance.config.Get<float>("XpToBecomeKingOfHell", 60);

		if (!cont) {
			// A Died still pending from an aborted run belongs to that run.
			CancelInvoke("TriggerDied");
			safePositions.Clear();

			// initial position
			transform.position = new Vector3(0, 40, 0);

			direction = Main.instance.track.direction;
			invulnerabilityEndTime = 0;
			_milestone = 1;
			score = 0;
			meters = 0;
			isKingOfHell = false;
			xp = 0;
		} else {
			SafePosition safe = GetSafePosition();
			var p = safe.position;
			p.y = 40;
			transform.position = p;
			direction = safe.direction;
			SetInvulnerable(5);
		}
		transform.forward = directionVector;

		_rigidbody.velocity = Vector3.zero;
		// Resetting this keeps the teleport from counting as distance run.
		_lastPosition = transform.position;

		trail.transform.SetParent(gameObject.transform);
		trail.transform.localPosition = trailInitialPosition;
		trail.enableEmission = true;

		for (var i=0; i<armor.Length; i++) {
			armor[i].SetActive(false);
		}

		// Marking the scream as done keeps the opening drop from playing it; landing clears the
		// flag.
		_screamed = true;
	}

	private void CheckOnGround() {
		onGround = false;
		bool left = false;
		// One ray starts 0.98 ahead and the other 0.98 behind along the running axis, both 0.5
		// above the feet. A hit closer than 2 counts as ground, so the player stays grounded while
		// either end is over track. When both hit, the rear ray's point sets groundY.
		var p = transform.position + Vector3.up * 0.5f + directionVector * 0.98f;
		Ray ray = new Ray(p, -Vector3.up);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit) && hit.distance < 2) {
			left = true;
			groundY = hit.point.y;
		}
		bool right = false;
		p = transform.position + Vector3.up * 0.5f - directionVector * 0.98f;
		ray = new Ray(p, -Vector3.up);
		if (Physics.Raycast(ray, out hit) && hit.distance < 2) {
			right = true;
			groundY = hit.point.y;
		}
		onGround = left || right;

		if (onGround) {
			// Landing re-arms the fall scream and allows one more mid-air turn.
			_screamed = false;
			_turnedWhileNotGrounded = false;
		}

		animator.SetBool("OnGround", onGround);
		if (onGround) {
			Main.instance.mainCamera.cameraMode = MainCamera.Mode.FollowPlayer;
		}
	}

	private void OnTriggerEnter(Collider other) {
		Trap trap = other.gameObject.GetComponent<Trap>();
		if (trap != null && !isInvulnerable) {
			Die(0);
		}
	}

	private void FixedUpdate() {
		CheckOnGround();

		if (onGround) {
			// Only x and z are set, so gravity and jump speed on y are kept.
			Vector3 move = speed * directionVector;
			Vector3 velocity = _rigidbody.velocity;
			velocity.x = move.x;
			velocity.z = move.z;
			_rigidbody.velocity = velocity;
		}
	}

	private void OnAnimatorMove() {
		if (!onGround) return;
		// The signed angle between facing and travel direction, smoothed and divided by 90, drives
		// the turn animation; a 90° lag gives 1.
		float ay = Vector3.Angle(transform.forward, directionVector);
		float sy = Mathf.Sign(Vector3.Dot(Vector3.Cross(transform.forward, directionVector), Vector3.up));
		ay *= sy;

		_turn = Mathf.Lerp(_turn, ay, 10f * Time.deltaTime);

		animator.SetFloat("Turn", _turn / 90);
	}

	/// <summary>
	/// Mode 0 plays an explosion and raises Died after 0.5 seconds; mode 1 raises it at once. The
	/// trail is detached first so it stays in the world after the player is hidden.
	/// </summary>
	public void Die(int mode = 0) {
		trail.transform.SetParent(null, true);
		trail.enableEmission = false;

		gameObject.SetActive(false);

		if (mode == 0) {
			var explosion = Instantiate(Main.instance.ombraExplodes1);
			explosion.transform.forward = transform.forward;
			explosion.transform.position = transform.position;

			Main.instance.colorManager.Apply(explosion);

			explosion.SetActive(true);

			Invoke("TriggerDied", 0.5f);
		} else if (mode == 1) {
			TriggerDied();
		}
	}

	private void TriggerDied() {
		Main.instance.Trigger("Died");
	}

	private void Update() {
		// In fullscreen controls, a tap on the left half turns and a tap on the right half jumps.
		if (Main.instance.settings.Get<bool>("controlsFullscreen", false) && Input.GetMouseButtonDown(0)) {
			float x = Input.mousePosition.x;
			if (x < Screen.width / 2) {
				Turn();
			} else {
				Jump();
			}
		}

		transform.forward = Vector3.Lerp(transform.forward, directionVector, 10 * Time.deltaTime);
		if (isInvulnerable) {
			invulnerabilityBlinker.Update();
			ombra.SetActive(invulnerabilityBlinker.on);
		} else {
			if (!ombra.activeSelf) {
				ombra.SetActive(true);
			}
		}

		if (onGround) {
			Vector3 diff = transform.position - _lastPosition;
			diff.y = 0;
			float delta = diff.magnitude;
			_lastPosition = transform.position;
			// Distance counts at half the horizontal travel, measured only on the ground.
			meters += 0.5f * delta;

			// For example, 30 XP of 60 fills half the meter and sets the trail emission to 50.
			float fillAmount = Mathf.Clamp01(xp / xpToBecomeKingOfHell);
			Main.instance.hellometer.fillAmount = fillAmount;

			// The king-of-hell events fire only once per run, on the first frame the meter is
			// full.
			if (!isKingOfHell) {
				if (fillAmount >= 1) {
					isKingOfHell = true;
					Main.instance.Trigger("KingOfHell");
					Main.instance.achievementsManager.Trigger("king_of_hell");
				}
			}

			// With 60 XP needed and 4 pieces, each piece costs 15, so 31 XP shows the first 2
			// pieces. Only newly shown pieces get a spark effect.
			float xpPerArmorPiece = xpToBecomeKingOfHell / armor.Length;
			int f = Mathf.Clamp(Mathf.FloorToInt(xp / xpPerArmorPiece), 0, armor.Length);
			for (var i=0; i<f; i++) {
				if (!armor[i].activeSelf) {
					armor[i].SetActive(true);

					var sparksFx = Instantiate(Main.instance.sparksFx1);
					sparksFx.transform.SetParent(armor[i].transform);

					Follow fo = sparksFx.GetComponent<Follow>();
					fo.target = armor[i].transform;
					LookAt lo = sparksFx.GetComponent<LookAt>();
					lo.target = Camera.main.transform;
				}
			}

			trail.emissionRate = Mathf.Lerp(0, 100, fillAmount);

			// Milestones come every 1000 m and raise "run-1k", "run-2k" and so on, then move the
			// threshold up by 1000.
			float milestone = _milestone * 1000;
			if (meters > milestone) {
				string key = "run-" + _milestone + "k";
				Log.print("[i] Milestone reached, triggering: " + key);
				Main.instance.achievementsManager.Trigger(key);
				_milestone++;

				Main.instance.achievementMessage.Show(4, ((int) milestone).ToString() + " " + Tr.anslate(".METERS"));
			}
		} else {
			animator.SetFloat("Jump", _rigidbody.velocity.y / 20);

			// Falling more than 20 units below the last ground plays the scream once. A later
			// frame more than 80 units away ends the run without an explosion.
			if (Mathf.Abs(groundY - transform.position.y) > 20 && !_screamed) {
				Main.instance.audioSource.PlayOneShot(scream, 0.55f);
				_screamed = true;
				return;
			} else if (Mathf.Abs(groundY - transform.position.y) > 80) {
				Die(1);
				return;
			}
		}

		if (Input.GetKeyDown(KeyCode.A)) {
			Turn();
		}
		if (Input.GetKeyDown(KeyCode.S)) {
			Jump();
		}
	}

	public void Turn() {
		// In the air only one turn is allowed until the player lands again, and every turn scores
		// a point.
		if (!onGround) {
			if (_turnedWhileNotGrounded) {
				return;
			}
			_turnedWhileNotGrounded = true;
		}
		ChangeDirection();
		score++;
	}

	public void Jump() {
		if (!onGround) return;
		_rigidbody.velocity = new Vector3(_rigidbody.velocity.x, 30, _rigidbody.velocity.z);
		// Clearing the flag at once blocks a second jump before the next ground check.
		onGround = false;
		_audioSource.PlayOneShot(he);
	}

	public void Collect(Powerup powerup) {
		// Gems add one to the stored gem count and add their value as XP, plus 5 score while king
		// of hell. Immortal souls give 10 seconds of invulnerability.
		if (powerup.powerupType == Powerup.PowerupType.Gem) {
			gems++;
			xp += powerup.value;

			if (isKingOfHell) {
				score += 5;
				Main.instance.DoFloatingText("+5", powerup.transform.position);
			}
		} else if (powerup.powerupType == Powerup.PowerupType.ImmortalSoul) {
			SetInvulnerable(10);
		}
	}
}
