using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating score text
/// </summary>
public class FloatingText : MonoBehaviour
{
	public Text label;

	public string text
	{
		get { return label.text; }
		set { label.text = value; }
	}
}
