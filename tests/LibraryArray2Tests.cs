/*
 * Checks Array2Graphics. Ortho maps a world rectangle onto the cell grid, and writes through that
 * mapping skip cells outside the array. FillQuad and FillTriangle rasterize only counter-clockwise
 * shapes. ByteArrayVisualizer paints each byte as a gray texel in a texture the size of the array.
 */
using System.Linq;
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LibraryArray2Tests : EngineTest
{
    // The set cells, row by row from the bottom.
    static string Filled(Array2<byte> a)
    {
        return string.Join(" ", from j in Enumerable.Range(0, a.height) from i in Enumerable.Range(0, a.width)
                                where a.Get(i, j) != 0 select i + "," + j);
    }

    [Fact]
    public void OrthoMapsWorldOntoCellsAndIgnoresCellsOutside()
    {
        var g = new Array2Graphics<byte>(new Array2<byte>(10, 4));
        g.Ortho(-5f, 0f, 5f, 2f);
        // The rectangle (-5,0)-(5,2) spans 10 by 2 world units over 10 by 4 cells, so x maps to
        // x+5 and y to 2y: (0,1) becomes (5,2).
        Assert.True(g.Map(new Vector2(0f, 1f)) == new Vector2(5f, 2f));
        // (-2.5,1.9) maps to (2.5,3.8), which floors to cell (2,3).
        Assert.Equal(new Coord2i(2, 3), g.MapToCell(new Vector2(-2.5f, 1.9f)));
        // The 0.5 offsets give cell point (2.5,3.5), which maps back to world (-2.5,1.75).
        Assert.True(g.UnmapFromCell(new Coord2i(2, 3), 0.5f, 0.5f) == new Vector2(-2.5f, 1.75f));

        // (4.5,0.1) maps to cell (9,0). (6,0) maps to x 11, past the last column, so its value is
        // dropped, as is the direct write at column -1.
        g.Set(new Vector2(4.5f, 0.1f), 7);
        g.Set(new Vector2(6f, 0f), 9);
        g.array.Set(-1, 0, 9);
        Assert.Equal("9,0", Filled(g.array));
    }

    [Fact]
    public void FillQuadCoversItsCellsOnlyWhenWoundCounterClockwise()
    {
        var g = new Array2Graphics<byte>(new Array2<byte>(8, 8));
        var quad = new[] { new Vector3(2, 2), new Vector3(5, 2), new Vector3(5, 4), new Vector3(2, 4) };
        // The quad spans x 2 to 5 and y 2 to 4. It fills columns 2 to 4 and rows 2 to 3, leaving
        // out the cells past its right and top edges.
        g.FillQuad(quad, 1);
        Assert.Equal("2,2 3,2 4,2 2,3 3,3 4,3", Filled(g.array));

        g.Clear(0);
        System.Array.Reverse(quad);
        g.FillQuad(quad, 1);
        Assert.Empty(Filled(g.array));

        g.FillTriangle(new Vector3(0, 0), new Vector3(4, 0), new Vector3(0, 4), 1);
        Assert.Equal("0,0 1,0 2,0 3,0 0,1 1,1 2,1 0,2 1,2 0,3", Filled(g.array));
    }

    [Fact]
    public void ByteArrayVisualizerPaintsGrayTexels()
    {
        var visualizer = new GameObject("grid").AddComponent<ByteArrayVisualizer>();
        var array = new Array2<byte>(4, 3);
        array.Set(1, 2, 255);
        visualizer.array = array;
        Engine.Step(0.02f);
        var texture = (Texture2D)visualizer.GetComponent<RawImage>().texture;
        Assert.Equal((4, 3), (texture.width, texture.height));
        // Byte 255 paints white and 0 paints black. After the array changes, the texel follows on
        // the next step.
        Assert.Equal(new Color(1, 1, 1), texture.GetPixel(1, 2));
        Assert.Equal(new Color(0, 0, 0), texture.GetPixel(0, 0));

        array.Set(0, 0, 255);
        Engine.Step(0.02f);
        Assert.Equal(new Color(1, 1, 1), texture.GetPixel(0, 0));
    }
}
