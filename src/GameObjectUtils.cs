using UnityEngine;

/// <summary>
/// One helper merges the world bounds of every MeshRenderer under an object; the other removes all
/// of its children.
/// </summary>
public static class GameObjectUtils {
	public static Bounds BoundsOf(GameObject g) {
		MeshRenderer[] renderers = g.GetComponentsInChildren<MeshRenderer>();
		if (renderers.Length == 0) {
			// With no renderers, the result is a zero-size box at the origin.
			return new Bounds();
		}
		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; ++i) {
			bounds.Encapsulate(renderers[i].bounds);
		}
		return bounds;
	}

	public static void DestroyChildren(GameObject g) {
		while (g.transform.childCount != 0) {
			GameObject c = g.transform.GetChild(0).gameObject;
			// Detaching drops childCount at once; Destroy is deferred in play mode, so without
			// this the loop would not end.
			c.transform.parent = null;
			if (Application.isPlaying) {
				Object.Destroy(c);
			}
			else {
				Object.DestroyImmediate(c);
			}
		}
	}
}
