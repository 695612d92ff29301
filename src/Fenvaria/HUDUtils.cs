/*
 * Places a UI element over a world position: it projects the point through Camera.main into
 * pixels, then scales those pixels to the canvas rect's size and adds the offsets as
 * anchoredPosition.
 */
using UnityEngine;

namespace Fenvaria {
	public static class HUDUtils {
		public static void TrackWorldPoint(Canvas canvas, RectTransform rt, Vector3 worldPoint, float offsetX, float offsetY) {
			var screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
			RectTransform canvasRect = canvas.transform as RectTransform;
			float width = canvasRect.rect.width, height = canvasRect.rect.height;
			float x = (screenPoint.x / Screen.width) * width + offsetX;
			float y = (screenPoint.y / Screen.height) * height + offsetY;
			rt.anchoredPosition = new Vector2(x, y);
		}
	}
}
