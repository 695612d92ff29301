/*
 * Checks RepeatSpriteBoundary on a 400 by 200 sprite at 100 pixels per unit, which is 4 by 2 world
 * units. It hides the original renderer and fills the boundary with gridX by gridY scaled child
 * copies. GetSpriteAlignment names the pivot, and a pivot other than top right logs an error.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LibraryRepeatSpriteTests : EngineTest
{
    static GameObject SpriteObject(Vector2 pivot)
    {
        var g = new GameObject("sprite");
        g.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(400, 200), new Rect(0, 0, 400, 200), pivot, 100);
        return g;
    }

    [Fact]
    public void TilesTheSpriteIntoScaledChildCopies()
    {
        var g = SpriteObject(new Vector2(1, 1));
        g.transform.position = new Vector3(10, 20, 0);
        // The object stays inactive while gridX and gridY are set, so the component sees them when
        // it wakes.
        g.SetActive(false);
        var repeat = g.AddComponent<RepeatSpriteBoundary>();
        repeat.gridX = 4;
        repeat.gridY = 2;
        g.SetActive(true);
        Engine.Step(0.02f);

        Assert.False(g.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(8, g.transform.childCount);
        var tiles = Enumerable.Range(0, 8).Select(i => g.transform.GetChild(i)).ToArray();
        // Each of the 4 by 2 tiles is scaled to 1/4 by 1/2, so one tile fills one grid cell.
        Assert.All(tiles, t => Assert.True(t.localScale == new Vector3(0.25f, 0.5f, 1f)));
        Assert.True(tiles[0].position == new Vector3(10, 20, 0));
        // Pivot (1,1) anchors the grid's top right at (10,20). Each tile is 4/4 = 1 unit wide and
        // 2/2 = 1 unit high, so the last tile sits 3 left and 1 down, at (7,19).
        Assert.True(tiles[7].position == new Vector3(7, 19, 0));
        Assert.DoesNotContain("pivot", printed);
        Assert.Null(GameObject.Find("New Game Object")); // the template copy is gone
    }

    [Fact]
    public void SpriteAlignmentComesFromThePivot()
    {
        var pivots = new[] { new Vector2(0, 1), new Vector2(0.5f, 1), new Vector2(0, 0.5f), new Vector2(1, 0.5f),
            new Vector2(0.5f, 0.5f), new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(1, 0) };
        Assert.Equal("TopLeft TopCenter LeftCenter RightCenter Center BottomLeft BottomCenter BottomRight",
            string.Join(" ", pivots.Select(p => RepeatSpriteBoundary.GetSpriteAlignment(SpriteObject(p)))));
        SpriteObject(new Vector2(0.5f, 0.5f)).AddComponent<RepeatSpriteBoundary>();
        Assert.Contains("[error] You forgot change the sprite pivot to Top Right.", printed);
    }
}
