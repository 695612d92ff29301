using System;
using UnityEngine;

/// <summary>
/// Colour themes: the theme changes daily and every changeDistance meters of a run
/// </summary>
public class ColorManager : MonoBehaviour
{
	public int offset;
	public bool changeDaily;
	public float changeDistance = 250;
	public bool playGhostHowlOnThemeChange;
	public Color[] colors;

	int _lastIndex = -1;
	float _lastMeters;

	/// <summary>
	/// offset, plus days since 1970 when changeDaily, plus one per changeDistance meters, wrapped
	/// to the colour count.
	/// </summary>
	int ThemeIndex()
	{
		int index = offset;
		if (changeDaily)
		{
			index += (DateTime.Now.Date - new DateTime(1970, 1, 1)).Days;
		}
		if (changeDistance > 0)
		{
			index += (int)Math.Floor(Main.instance.player.meters / changeDistance);
		}
		int n = colors.Length;
		return ((index % n) + n) % n;
	}

	/// <summary>
	/// Tints every renderer of the object and its children, inactive ones included.
	/// </summary>
	public void Apply(GameObject go)
	{
		if (colors == null || colors.Length == 0)
		{
			return;
		}
		Color color = colors[ThemeIndex()];
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
		{
			SpriteRenderer sr = r as SpriteRenderer;
			if (sr != null)
			{
				sr.color = color;
			}
			else
			{
				r.material.color = color;
			}
		}
	}

	/// <summary>
	/// Howls when the theme changes as a run's meters grow, not when they reset; outside a run the
	/// index is only tracked.
	/// </summary>
	void Update()
	{
		if (colors == null || colors.Length == 0)
		{
			return;
		}
		int index = ThemeIndex();
		float meters = Main.instance.player.meters;
		if (Main.instance.player.gameObject.activeSelf && index != _lastIndex && meters >= _lastMeters && playGhostHowlOnThemeChange)
		{
			Main.instance.PlayGhostHowl();
		}
		_lastIndex = index;
		_lastMeters = meters;
	}
}
