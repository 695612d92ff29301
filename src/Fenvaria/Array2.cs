/*
 * Stores a fixed width-by-height grid indexed as (i, j), with i along the width. Reads outside the
 * grid return default(T), and writes outside it are ignored.
 */
namespace Fenvaria {

public class Array2<T> : IArray2<T>
{
    private T[,] _array;
    private int _width;
    private int _height;

    public Array2(int w, int h) {
        _width = w;
        _height = h;
        _array = new T[_width, _height];
    }

    public int width { get { return _width; } }
    public int height { get { return _height; } }

    /// <summary>
    /// Upper bounds are exclusive: valid i runs from 0 to width-1.
    /// </summary>
    public bool IsValidCoord(int i, int j) {
        return 0 <= i && i < _width && 0 <= j && j < _height;
    }

    public T Get(int i, int j) {
        if(IsValidCoord(i, j)) {
            return _array[i, j];
        }
        return default(T);
    }

    public void Set(int i, int j, T obj) {
        if(IsValidCoord(i, j)) {
            _array[i, j] = obj;
        }
    }
}

}
