/*
 * Maps a rectangle of continuous space onto the cells of an Array2 and draws into it. Points
 * convert to and from cell coordinates through an affine matrix, and quads and triangles are
 * rasterized into cells with an integer edge-function scan. The constructor maps one unit per cell
 * from the origin; Ortho replaces that mapping.
 */
using UnityEngine;

namespace Fenvaria {

public class Array2Graphics<T>
{
    public readonly Array2<T> array;

    private Matrix4x4 _transform;
    private Matrix4x4 _inverseTransform;

    public Array2Graphics(Array2<T> array) {
        this.array = array;
        Ortho(0f, 0f, array.width, array.height);
    }

    /// <summary>
    /// Maps x0..x1 onto 0..width and y0..y1 onto 0..height. For width 10 over x 0..5, a cell is 0.5
    /// wide, so x = 1.2 maps to 2.4 and falls in cell 2.
    /// </summary>
    public void Ortho(float x0, float y0, float x1, float y1) {
        float areaWidth = x1 - x0;
        float areaHeight = y1 - y0;
        float cellWidth = areaWidth / array.width;
        float cellHeight = areaHeight / array.height;
        _transform = Matrix4x4.TRS(new Vector3(-x0 / cellWidth, -y0 / cellHeight, 0f), Quaternion.identity, new Vector3(1f / cellWidth, 1f / cellHeight, 1f));
        _inverseTransform = _transform.inverse;
    }

    public Vector2 Map(Vector2 p) {
        return _transform.MultiplyPoint(p);
    }

    public Coord2i MapToCell(Vector2 p) {
        Vector3 mapped = _transform.MultiplyPoint(p);
        return new Coord2i(Mathf.FloorToInt(mapped.x), Mathf.FloorToInt(mapped.y));
    }

    public Vector2 Unmap(Vector2 p) {
        return _inverseTransform.MultiplyPoint(p);
    }

    /// <summary>
    /// di and dj are fractions within the cell; 0.5 and 0.5 give the cell centre.
    /// </summary>
    public Vector2 UnmapFromCell(Coord2i c, float di = 0f, float dj = 0f) {
        return Unmap(new Vector2(c.i + di, c.j + dj));
    }

    public void Set(Vector2 p, T value) {
        Vector2 mapped = _transform.MultiplyPoint(p);
        int i = Mathf.FloorToInt(mapped.x);
        int j = Mathf.FloorToInt(mapped.y);
        array.Set(i, j, value);
    }

    public void Clear(T value) {
        for(int y = 0; y < array.height; y++) {
            for(int x = 0; x < array.width; x++) {
                array.Set(x, y, value);
            }
        }
    }

    /// <summary>
    /// Splits the quad along the 0-2 diagonal into two triangles that keep the quad's winding.
    /// </summary>
    public void FillQuad(Vector3[] quad, T value) {
        FillTriangle(quad[0], quad[1], quad[2], value);
        FillTriangle(quad[2], quad[3], quad[0], value);
    }

    public void FillTriangle(Vector3 p1, Vector3 p2, Vector3 p3, T value) {
        // Vertex order is reversed here. A cell is set only where all three edge values are
        // positive, so the winding of the input decides whether the triangle fills.
        Vector3 v1 = _transform.MultiplyPoint(p3);
        Vector3 v2 = _transform.MultiplyPoint(p2);
        Vector3 v3 = _transform.MultiplyPoint(p1);

        // 28.4 fixed-point coordinates
        int y1 = Mathf.RoundToInt(16f * v1.y);
        int y2 = Mathf.RoundToInt(16f * v2.y);
        int y3 = Mathf.RoundToInt(16f * v3.y);
        int x1 = Mathf.RoundToInt(16f * v1.x);
        int x2 = Mathf.RoundToInt(16f * v2.x);
        int x3 = Mathf.RoundToInt(16f * v3.x);

        int dx12 = x1 - x2;
        int dx23 = x2 - x3;
        int dx31 = x3 - x1;
        int dy12 = y1 - y2;
        int dy23 = y2 - y3;
        int dy31 = y3 - y1;

        // A one-cell step is 16 fixed units, so shifting the deltas by 4 gives the change of each
        // edge value per cell, and the loops need only additions.
        int fdx12 = dx12 << 4;
        int fdx23 = dx23 << 4;
        int fdx31 = dx31 << 4;
        int fdy12 = dy12 << 4;
        int fdy23 = dy23 << 4;
        int fdy31 = dy31 << 4;

        // bounding rectangle
        int minx = (Mathf.Min(x1, x2, x3) + 15) >> 4;
        // Adding 15 before the shift rounds up to whole cells, so 40 (2.5 cells) becomes 3. The
        // loops stop before maxx and maxy.
        int maxx = (Mathf.Max(x1, x2, x3) + 15) >> 4;
        int miny = (Mathf.Min(y1, y2, y3) + 15) >> 4;
        int maxy = (Mathf.Max(y1, y2, y3) + 15) >> 4;

        // half-edge constants
        int c1 = dy12 * x1 - dx12 * y1;
        int c2 = dy23 * x2 - dx23 * y2;
        int c3 = dy31 * x3 - dx31 * y3;

        // top-left fill convention
        if(dy12 < 0 || (dy12 == 0 && dx12 > 0)) {
            c1++;
        }
        if(dy23 < 0 || (dy23 == 0 && dx23 > 0)) {
            c2++;
        }
        if(dy31 < 0 || (dy31 == 0 && dx31 > 0)) {
            c3++;
        }

        // Edge values at the first sample point (minx, miny). The +1 applied above lets sample
        // points lying exactly on top or left edges pass the strict test.
        int cy1 = c1 + dx12 * (miny << 4) - dy12 * (minx << 4);
        int cy2 = c2 + dx23 * (miny << 4) - dy23 * (minx << 4);
        int cy3 = c3 + dx31 * (miny << 4) - dy31 * (minx << 4);

        for(int y = miny; y < maxy; y++) {
            int cx1 = cy1;
            int cx2 = cy2;
            int cx3 = cy3;

            for(int x = minx; x < maxx; x++) {
                if(cx1 > 0 && cx2 > 0 && cx3 > 0) {
                    array.Set(x, y, value);
                }
                cx1 -= fdy12;
                cx2 -= fdy23;
                cx3 -= fdy31;
            }

            cy1 += fdx12;
            cy2 += fdx23;
            cy3 += fdx31;
        }
    }
}

}
