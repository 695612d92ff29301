/*
 * Holds one family of track parts and picks among them by weighted random draw. An Entry passes
 * only if it is enabled, its ramp window covers the current ramp, its period has elapsed and a
 * percent roll succeeds. A passing entry's weight is interpolated between weightMin and weightMax
 * by ramp. GetRandomEntry advances a per-preset draw counter that the period rule reads, while
 * GetPart gives indexed access for fixed sequences.
 */
using System.Collections.Generic;
using UnityEngine;
using Fenvaria;

public class TrackPreset : MonoBehaviour
{
	[System.Serializable]
	public class Entry
	{
		public enum EntryType
		{
			Generic, StairsUp, StairsDown
		}

		public string Name;
		public TrackPart part;
		public bool enabled;
		public EntryType entryType;

		[Range(0f, 1f)]
		public float rampMin;
		[Range(0f, 1f)]
		public float rampMax = 1;

		public int weightMin = 1;
		public int weightMax = 1;

		public int extraWeight;

		[HideInInspector]
		public int cumulativeSum;

		/// <summary>
		/// Holds the draw count at this entry's last pick. For example, an entry picked at draw 5
		/// with period 3 can be picked again from draw 8.
		/// </summary>
		[HideInInspector]
		public int cycle;
		public int period;

		[Range(0f, 100f)]
		public float probability = 100;

		public bool allowedInWarmupZone = true;

		public int weight = 1;

		public TrackPart Instantiate()
		{
			return Object.Instantiate(part.gameObject).GetComponent<TrackPart>();
		}
	}

	// prefabs
	[Header("Lead in & out")]
	public TrackPart leadIn;
	public TrackPart leadOut;

	[Header("Grace block (v.2.0.0)")]
	public TrackPart graceBlock;

	[Header("Entries table")]
	public Entry[] entries;

	[Header("Length")]
	public int minParts = 3;
	public int maxParts = 15;

	int _cycle;

	void Start()
	{
		gameObject.SetActive(false);
	}

	public TrackPart GetPart(int n)
	{
		if (0 > n || n >= entries.Length)
		{
			Debug.LogError("Wrong part index: " + n);
			return null;
		}

		var entry = entries[n];

		return Instantiate(entry.part.gameObject).GetComponent<TrackPart>();
	}

	public void Reset()
	{
		foreach (var entry in entries)
		{
			entry.cycle = 0;
		}
	}

	public Entry GetRandomEntry(float ramp)
	{
		if (entries == null)
		{
			return null;
		}
		if (entries.Length == 0)
		{
			return null;
		}

		// A single entry is returned directly, without any of the filters.
		if (entries.Length == 1)
		{
			return entries[0];
		}

		var selected = new List<Entry>();
		int totSum = 0;

		foreach (var entry in entries)
		{
			if (entry.part == null)
				continue;
			if (entry.enabled == false)
				continue;

			if (!(entry.rampMin <= ramp && ramp <= entry.rampMax))
				continue;

			if (_cycle < entry.cycle + entry.period)
				continue;

			if (Random.Range(0f, 100f) > entry.probability)
				continue;

			int nWeight = Mathf.RoundToInt(Mathf.Lerp(entry.weightMin, entry.weightMax, ramp));
			totSum += nWeight;

			entry.cumulativeSum = totSum;
			selected.Add(entry);
		}

		Entry picked = null;
		// With weights 2 and 3, the cumulative sums are 2 and 5, and n falls in 0..4. The first
		// sum above n wins, so n=3 picks the second entry; an entry of weight zero never wins.
		int n = Random.Range(0, totSum);
		for (int i = 0; i < selected.Count; i++)
		{
			var entry = selected[i];
			if (entry.cumulativeSum > n)
			{
				picked = entry;
				break;
			}
		}

		if (picked == null)
		{
			// This is reached when no entry passed or all weights were zero, and the first entry
			// is used.
			picked = entries[0];
		}
		picked.cycle = _cycle;
		_cycle++;
		return picked;
	}
}
