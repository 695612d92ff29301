/*
 * Builds an endless track by chaining TrackPart instances end to end. Parts come either from
 * randomly chosen TrackPresets or, once SetMacro is given, from a fixed index sequence. Each
 * frame, Update drops the oldest parts while they lie more than 250 units from the player, then
 * refills to maxParts, so the track is a rolling window. A ramp value from 0 to 1, derived from
 * lengthBuilt, raises the chance of turns and shifts preset weights as the run goes on. Reset
 * reloads tuning values from Main's config and clears all state for a new run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Track manager
/// </summary>
public class Track : MonoBehaviour
{
	// presets

	[Header("Track Presets")]
	public TrackPreset preset1;
	public TrackPreset preset2;
	public TrackPreset preset3;
	public TrackPreset preset4;
	public TrackPreset preset5;
	public TrackPreset preset6;
	public TrackPreset preset7;
	public TrackPreset preset8;
	public TrackPreset preset9;
	public TrackPreset preset10;
	public TrackPreset preset11;
	public TrackPreset preset12;
	public TrackPreset preset13;
	public TrackPreset preset14;
	public TrackPreset preset15;
	public TrackPreset preset16;

	/// <summary>
	/// Holds the assigned presets in slot order with empty slots skipped, so an index here need not
	/// match the preset number.
	/// </summary>
	List<TrackPreset> _presets = new List<TrackPreset>();

	int _stairsLevelMin = -3;
	int _stairsLevelMax = 3;

	float rampStartDistance = 500;
	float rampEndDistance = 3000;

	TrackPreset _preset;
	/// <summary>
	/// Counts the parts still to draw from the current preset before its lead-out and the next
	/// preset draw.
	/// </summary>
	int _presetRemainingParts;
	List<TrackPart> _parts = new List<TrackPart>();
	/// <summary>
	/// Sum of the entry-to-front-exit lengths of every part placed since Reset. Purging parts does
	/// not reduce it, so it measures the distance run.
	/// </summary>
	public float lengthBuilt;

	float probabilityOfCornerGraceBlockStart;
	float probabilityOfCornerGraceBlockEnd;

	/// <summary>
	/// When set, holds part indices into the first preset; a negative value toggles direction
	/// instead of placing a part.
	/// </summary>
	int[] _macro;

	void Awake()
	{
		if (preset1)
		{
			_presets.Add(preset1);
		}
		if (preset2)
		{
			_presets.Add(preset2);
		}
		if (preset3)
		{
			_presets.Add(preset3);
		}
		if (preset4)
		{
			_presets.Add(preset4);
		}
		if (preset5)
		{
			_presets.Add(preset5);
		}

		if (preset6)
		{
			_presets.Add(preset6);
		}

		if (preset7)
		{
			_presets.Add(preset7);
		}

		if (preset8)
		{
			_presets.Add(preset8);
		}

		if (preset9)
		{
			_presets.Add(preset9);
		}

		if (preset10)
		{
			_presets.Add(preset10);
		}

		if (preset11)
		{
			_presets.Add(preset11);
		}

		if (preset12)
		{
			_presets.Add(preset12);
		}

		if (preset13)
		{
			_presets.Add(preset13);
		}

		if (preset14)
		{
			_presets.Add(preset14);
		}

		if (preset15)
		{
			_presets.Add(preset15);
		}

		if (preset16)
		{
			_presets.Add(preset16);
		}

		foreach (TrackPreset preset in _presets)
		{
			// Preset objects stay hidden, and only instantiated copies of their parts appear on
			// the track.
			preset.gameObject.SetActive(false);
		}
	}

	void Start()
	{
		CreateNeededParts();
	}

	public int direction { get; private set; }
	public int stairsLevel { get; private set; }

	/// <summary>
	/// Toggles between 0 (forward, +Z) and 1 (right, +X), so the track never turns back on itself.
	/// </summary>
	void ChangeDirection()
	{
		if (direction == 0)
		{
			direction = 1;
		}
		else
		{
			direction = 0;
		}
	}

	Vector3 directionVector
	{
		get
		{
			if (direction == 0)
				return Vector3.forward;
			return Vector3.right;
		}
	}

	public void Reset()
	{
		rampStartDistance = Main.instance.config.Get("RampStartDistance", 500f);
		rampEndDistance = Main.instance.config.Get("RampEndDistance", 6000f);
		probabilityOfCornerGraceBlockStart = Main.instance.config.Get("ProbabilityOfCornerGraceBlockStart", 80f);
		probabilityOfCornerGraceBlockEnd = Main.instance.config.Get("ProbabilityOfCornerGraceBlockEnd", 20f);

		Fenvaria.Log.print("rampstart->" + rampStartDistance);
		Fenvaria.Log.print("rampend->" + rampEndDistance);
		Fenvaria.Log.print("p1->" + probabilityOfCornerGraceBlockStart);
		Fenvaria.Log.print("p2->" + probabilityOfCornerGraceBlockEnd);

		foreach (var part in _parts)
		{
			Destroy(part.gameObject);
		}
		_parts.Clear();

		foreach (var preset in _presets)
		{
			preset.Reset();
		}

		// Clearing the preset makes the next part draw a fresh preset, so the leftover remaining
		// count no longer matters.
		_preset = null;
		direction = Random.Range(0, 100) < 50 ? 0 : 1;
		stairsLevel = 0;
		lengthBuilt = 0;
	}

	List<TrackPart> CreateMacro(int[] partIndices)
	{
		_preset = _presets[0];
		var macroParts = new List<TrackPart>();
		foreach (var n in partIndices)
		{
			if (n < 0)
			{
				ChangeDirection();
			}
			else
			{
				var part = _preset.GetPart(n);
				PlacePart(part);
				macroParts.Add(part);
			}
		}
		return macroParts;
	}

	TrackPart CreateOneMorePart(float ramp)
	{
		if (_presets.Count == 0)
			return null;

		// A preset ends when its count reaches zero. Its lead-out, if it has one, is placed on
		// this call, and a new preset is drawn on the following call.
		if (_preset == null || _presetRemainingParts == 0)
		{
			if (_preset != null && _preset.leadOut != null)
			{
				var part = Instantiate(_preset.leadOut.gameObject).GetComponent<TrackPart>();
				PlacePart(part);
				// A new preset is drawn after its lead-out.
				_preset = null;
				return part;
			}
			_preset = _presets[Random.Range(0, _presets.Count)];
			// Integer Random.Range excludes the max, so minParts 3 and maxParts 15 give 3 to 14
			// parts.
			_presetRemainingParts = Random.Range(_preset.minParts, _preset.maxParts);
			if (_preset.leadIn != null)
			{
				var part = Instantiate(_preset.leadIn.gameObject).GetComponent<TrackPart>();
				PlacePart(part);
				// The lead-in takes its own call and does not use up the count.
				return part;
			}
		}
		// A preset without a lead-in gives its first part at once.
		_presetRemainingParts--;
		var next = GetOneMorePart(ramp);
		PlacePart(next);
		return next;
	}

	TrackPart GetOneMorePart(float ramp)
	{
		// Redraws until the entry keeps stairsLevel within -3..3. For example, at level 3 a
		// StairsUp entry is rejected and another entry is drawn.
		while (true)
		{
			var entry = _preset.GetRandomEntry(ramp);
			if (entry.entryType == TrackPreset.Entry.EntryType.StairsUp)
			{
				if (stairsLevel >= _stairsLevelMax)
					continue;
				stairsLevel++;
			}
			else if (entry.entryType == TrackPreset.Entry.EntryType.StairsDown)
			{
				if (stairsLevel <= _stairsLevelMin)
					continue;
				stairsLevel--;
			}

			TrackPart part = entry.Instantiate();

			return part;
		}
	}

	public bool AlmostEqual(Vector3 a, Vector3 b)
	{
		return (a - b).magnitude < 0.01f;
	}

	void PlacePart(TrackPart part)
	{
		part.transform.SetParent(transform);
		part.transform.position = Vector3.zero;
		part.direction = direction;
		part.transform.forward = directionVector;

		Main.instance.colorManager.Apply(part.gameObject);

		if (_parts.Count > 0)
		{
			// the global out position of the tail is the local in position of the
			// incoming the tail...

			var tail = _parts[_parts.Count - 1];

			var tailOut = Vector3.zero;
			// If there is no turn, the part continues from the tail's front exit.
			if (tail.direction == direction)
			{
				tailOut = tail.pOutFrontWorld;
			}
			else if (part.direction == 1)
			{
				tailOut = tail.pOutRightWorld;
			}
			else
			{
				tailOut = tail.pOutLeftWorld;
			}
			// This is the entry point's offset from the pivot; subtracting it from the tail exit
			// lands the entry exactly on that exit.
			var partIn = part.pInWorld - part.transform.position;
			part.transform.position = tailOut - partIn;

			// to fix a collider precision bug
			part.transform.position -= 0.05f * directionVector;
		}

		_parts.Add(part);
		// L records where this part starts along the track.
		part.L = lengthBuilt;
		lengthBuilt += (part.pOutFrontWorld - part.pInWorld).magnitude;
	}

	public void SetMacro(int[] macro)
	{
		_macro = macro;
	}

	public void CreateNeededParts()
	{
		if (_macro != null)
		{
			// Whole macro passes are appended, so the part count can exceed maxParts by up to one
			// pass.
			while (_parts.Count < maxParts)
			{
				CreateMacro(_macro);
			}
		}
		else
		{
			while (_parts.Count < maxParts)
			{
				// With start 500, end 6000 and lengthBuilt 3250, the ramp is 2750 / 5500 = 0.5; it
				// stays 0 before the start and 1 after the end.
				var ramp = Mathf.Clamp01((lengthBuilt - rampStartDistance) / (rampEndDistance - rampStartDistance));
				var part = CreateOneMorePart(ramp);
				// Without presets there is nothing to lay.
				if (part == null)
				{
					break;
				}
				if (part.allowDirectionChange == true)
				{
					// At ramp 0.5, a turn happens with 65% chance.
					var turnProbability = Mathf.Lerp(40, 90, ramp);
					if (Random.RandomRange(0f, 100f) <= turnProbability)
					{
						// Up to two grace blocks can go before the turn along the old direction,
						// and one after it in the new direction, each with its own chance. At ramp
						// 0.5 and default tuning, that chance is 50%.
						var graceBlockProbability = Mathf.Lerp(probabilityOfCornerGraceBlockStart, probabilityOfCornerGraceBlockEnd, ramp);
						if (Random.RandomRange(0f, 100f) < graceBlockProbability)
						{
							CreateGraceBlock();
						}
						if (Random.RandomRange(0f, 100f) < graceBlockProbability)
						{
							CreateGraceBlock();
						}

						ChangeDirection();

						if (Random.RandomRange(0f, 100f) < graceBlockProbability)
						{
							CreateGraceBlock();
						}
					}
				}
			}
		}
	}

	void PurgeExpiredParts()
	{
		while (_parts.Count > 0)
		{
			var part = _parts[0];
			var diff = Main.instance.player.transform.position - part.transform.position;
			float dist = diff.magnitude;
			// Only the oldest parts are checked, and the loop stops at the first part within 250
			// units.
			if (dist > 250)
			{
				_parts.Remove(part);
				Destroy(part.gameObject);
			}
			else
			{
				break;
			}
		}
	}

	void Update()
	{
		PurgeExpiredParts();
		CreateNeededParts();
	}

	[Header("Settings")]
	public int maxParts = 40;

	void CreateGraceBlock()
	{
		// No grace block is placed while no preset is current, for example right after a lead-out.
		if (_preset == null)
			return;
		var part = Instantiate(_preset.graceBlock.gameObject).GetComponent<TrackPart>();
		PlacePart(part);
	}
}
