using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A timed message panel with optional icon
/// </summary>
public class AchievementMessage : MonoBehaviour
{
	public GameObject panel;
	public Text label;
	public Image icon;

	/// <summary>
	/// A new message restarts the delay; the icon shows only when one is given.
	/// </summary>
	public void Show(float seconds, string text, Sprite icon = null)
	{
		panel.SetActive(true);
		label.text = text;
		if (icon != null)
		{
			this.icon.sprite = icon;
		}
		this.icon.gameObject.SetActive(icon != null);
		CancelInvoke();
		Invoke("Hide", seconds);
	}

	void Hide()
	{
		panel.SetActive(false);
	}
}
