using UnityEngine;

namespace Fenvaria {
	/// <summary>
	/// Sends Debug.Log output only when a static flag, which starts false, is set.
	/// </summary>
	public static class Log {
		public static bool enabled = false;

		public static void print(object message) {
			if (enabled) {
				UnityEngine.Debug.Log(message);
			}
		}
	}
}
