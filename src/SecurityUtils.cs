using System;
using System.Text;
using UnityEngine;

public static class SecurityUtils {
	public static string defaultWorm = "YOUR_OBFUSCATION_KEY";

	public static string Obfuscate(string text, string key = null) {
		if (key == null) {
			key = defaultWorm;
		}
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(XorEncode(text, key));
		return Convert.ToBase64String(bytes);
	}

	public static string Unobfuscate(string text, string key = null) {
		if (key == null) {
			key = defaultWorm;
		}
		byte[] bytes = Convert.FromBase64String(text);
		return XorEncode(System.Text.Encoding.UTF8.GetString(bytes), key);
	}

	static string XorEncode(string text, string key) {
		if (key == null) {
			return text;
		}
		// The key is trimmed, so surrounding whitespace is ignored, and a key that is blank after
		// trimming returns the text unchanged.
		key = key.Trim();
		if (key.Length == 0) {
			return text;
		}
		StringBuilder newText = new StringBuilder();
		for (int i = 0; i < text.Length; i++) {
			char ch = text[i];
			uint t1 = ch;
			// The key repeats: with a three-character key, positions 0, 3 and 6 use key[0].
			int j = i % key.Length;
			char c2 = key[j];
			uint t2 = c2;
			uint key2 = t1 ^ t2;
			char newCh = (char)key2;
			newText.Append(newCh);
		}
		return newText.ToString();
	}
}
