using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RepeatSpriteBoundary : MonoBehaviour
{
	public float gridX;

	public float gridY;

	private SpriteRenderer sprite;

	/// <summary>
	/// Tiles the sprite into copies filling its bounds; the pivot must be top-right because tiles
	/// extend down and left.
	/// </summary>
	private void Awake()
	{
		this.sprite = base.GetComponent<SpriteRenderer>();
		if (!GetSpriteAlignment(base.gameObject).Equals(SpriteAlignment.TopRight)) {
			Debug.LogError("You forgot change the sprite pivot to Top Right.");
		}
		// Tile size in world units with this object's scale removed; a grid value of 0 keeps the
		// sprite's own size on that axis.
		Vector2 vector = new Vector2(this.sprite.bounds.size.x / base.transform.localScale.x, this.sprite.bounds.size.y / base.transform.localScale.y);
		Vector3 one = new Vector3(1f, 1f, 1f);
		if (this.gridX != 0f) {
			// gridX splits the width into that many tiles, with each copy's scale set to match;
			// e.g. width 8 and gridX 4 gives 2-unit tiles.
			float num = this.sprite.bounds.size.x / this.gridX;
			one.x = num / vector.x;
			vector.x = num;
		}
		if (this.gridY != 0f) {
			float num = this.sprite.bounds.size.y / this.gridY;
			one.y = num / vector.y;
			vector.y = num;
		}
		GameObject gameObject = new GameObject();
		SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
		gameObject.transform.position = base.transform.position;
		spriteRenderer.sprite = this.sprite.sprite;
		// Bounds are rounded, so fractional remainders can add or drop a row or column.
		for (int i = 0; (float)i * vector.y < Mathf.Round(this.sprite.bounds.size.y); i++) {
			for (int j = 0; (float)j * vector.x < Mathf.Round(this.sprite.bounds.size.x); j++) {
				GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject);
				gameObject2.transform.position = base.transform.position - new Vector3(vector.x * (float)j, vector.y * (float)i, 0f);
				gameObject2.transform.localScale = one;
				gameObject2.transform.parent = base.transform;
			}
		}
		UnityEngine.Object.Destroy(gameObject);
		this.sprite.enabled = false;
	}

	/// <summary>
	/// Reads alignment from the offset of a BoxCollider2D fitted to the sprite, then removes the
	/// collider.
	/// </summary>
	public static SpriteAlignment GetSpriteAlignment(GameObject SpriteObject)
	{
		BoxCollider2D boxCollider2D = SpriteObject.AddComponent<BoxCollider2D>();
		float x = boxCollider2D.offset.x;
		float y = boxCollider2D.offset.y;
		UnityEngine.Object.Destroy(boxCollider2D);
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
		return SpriteAlignment.Custom;
	}
}
