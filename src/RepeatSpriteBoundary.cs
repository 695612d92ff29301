/*
 * Fills a sprite renderer's area with copies of its sprite on a grid, then hides the original
 * renderer. The copies are offset left and down from the object's position, so a top-right pivot
 * is expected.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RepeatSpriteBoundary : MonoBehaviour
{
	public float gridX;

	public float gridY;

	private SpriteRenderer sprite;

	private void Awake()
	{
		sprite = GetComponent<SpriteRenderer>();
		if (!GetSpriteAlignment(gameObject).Equals(SpriteAlignment.TopRight)) {
			Debug.LogError("You forgot change the sprite pivot to Top Right.");
		}
		// Dividing the world bounds by the scale gives the sprite's unscaled tile size. A nonzero
		// grid count instead splits the bounds into that many tiles and shrinks each copy to fit.
		Vector2 tileSize = new Vector2(sprite.bounds.size.x / transform.localScale.x, sprite.bounds.size.y / transform.localScale.y);
		Vector3 tileScale = new Vector3(1f, 1f, 1f);
		if (gridX != 0f) {
			float tileWidth = sprite.bounds.size.x / gridX;
			// For example, bounds 8 wide at scale 2 give a tile size of 4. With gridX 4 the tile
			// width is 2 and the copy scale 0.5, so the loop below places 4 columns.
			tileScale.x = tileWidth / tileSize.x;
			tileSize.x = tileWidth;
		}
		if (gridY != 0f) {
			float tileHeight = sprite.bounds.size.y / gridY;
			tileScale.y = tileHeight / tileSize.y;
			tileSize.y = tileHeight;
		}
		GameObject tile = new GameObject();
		SpriteRenderer spriteRenderer = tile.AddComponent<SpriteRenderer>();
		tile.transform.position = transform.position;
		spriteRenderer.sprite = sprite.sprite;
		// The rounded bounds stop the last row or column from being added because of float error;
		// a partial tile still gets one more copy.
		for (int i = 0; i * tileSize.y < Mathf.Round(sprite.bounds.size.y); i++) {
			for (int j = 0; j * tileSize.x < Mathf.Round(sprite.bounds.size.x); j++) {
				GameObject copy = Instantiate(tile);
				copy.transform.position = transform.position - new Vector3(tileSize.x * j, tileSize.y * i, 0f);
				copy.transform.localScale = tileScale;
				// Parenting after positioning keeps the world placement, and the copies move with
				// this object.
				copy.transform.parent = transform;
			}
		}
		// The template served only as a source for Instantiate.
		Destroy(tile);
		sprite.enabled = false;
	}

	/// <summary>
	/// Reads alignment from the offset of a BoxCollider2D fitted to the sprite, then removes the
	/// collider.
	/// </summary>
	public static SpriteAlignment GetSpriteAlignment(GameObject spriteObject)
	{
		BoxCollider2D boxCollider2D = spriteObject.AddComponent<BoxCollider2D>();
		// The fitted collider's offset points from the pivot to the sprite centre, so negative x
		// and y mean the pivot lies at the top right.
		float x = boxCollider2D.offset.x;
		float y = boxCollider2D.offset.y;
		Destroy(boxCollider2D);
		if (x > 0f && y < 0f) {
			return SpriteAlignment.TopLeft;
		}
		if (x < 0f && y < 0f) {
			return SpriteAlignment.TopRight;
		}
		if (x == 0f && y < 0f) {
			return SpriteAlignment.TopCenter;
		}
		if (x > 0f && y == 0f) {
			return SpriteAlignment.LeftCenter;
		}
		if (x < 0f && y == 0f) {
			return SpriteAlignment.RightCenter;
		}
		if (x > 0f && y > 0f) {
			return SpriteAlignment.BottomLeft;
		}
		if (x < 0f && y > 0f) {
			return SpriteAlignment.BottomRight;
		}
		if (x == 0f && y > 0f) {
			return SpriteAlignment.BottomCenter;
		}
		if (x == 0f && y == 0f) {
			return SpriteAlignment.Center;
		}
		// Custom is returned only if no case matches, for example when an offset is NaN.
		return SpriteAlignment.Custom;
	}
}
