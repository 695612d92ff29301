using UnityEngine;

/// <summary>
/// Useful methods for strings.
/// </summary>
public static class TextUtils
{
	/// <summary>
	/// Returns a/b, with a check on b for division by zero.
	/// </summary>
	public static float SafeRatio(int a, int b)
	{
		// A zero in either argument gives 0. For example, SafeRatio(3, 0) and SafeRatio(0, 5) both
		// return 0.
		if (a == 0 || b == 0)
			return 0;
		if (a == b)
			return 1;
		return ((float)a) / ((float)b);
	}

	/// <summary>
	/// Returns a/b, with a check on b for division by zero (result is confined in [0,1].
	/// </summary>
	public static float SafeRatio01(int a, int b)
	{
		return Mathf.Clamp01(SafeRatio(a, b));
	}
	
	/// <summary>
	/// Returns a/b as percentual value (100 based), with a check on b for division by zero.
	/// </summary>
	public static string Percentual(int a, int b, int digits = 0)
	{
		// With the "n" format the current culture sets the separators. For example, Percentual(1,
		// 3, 1) gives 33.3.
		return (SafeRatio(a, b) * 100f).ToString("n" + digits);
	}
}
