using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {

[RequireComponent(typeof(RawImage))]
public class ByteArrayVisualizer : MonoBehaviour
{
    private Array2<byte> _array;
    private Color[] _texels;
    private Texture2D _texture;

    /// <summary>
    /// Setting the array makes a new texture sized to the grid, destroying the previous one; the
    /// texture and texels are recreated only when the array is reassigned.
    /// </summary>
    public Array2<byte> array {
        get { return _array; }
        set {
            _array = value;
            Destroy(_texture);
            _texture = new Texture2D(_array.width, _array.height, TextureFormat.RGB24, false);
            _texels = new Color[_array.width * _array.height];
            GetComponent<RawImage>().texture = _texture;
        }
    }

    private void Update() {
        Refresh();
    }

    private void OnDestroy() {
        Destroy(_texture);
    }

    private void Refresh() {
        if(_array == null || _texture == null || _texels == null) {
            return;
        }

        for(int y = 0; y < _array.height; y++) {
            for(int x = 0; x < _array.width; x++) {
                // Row y of the grid fills texel row y, which SetPixels lays out starting from the
                // bottom.
                int index = y * _array.width + x;
                float gray = _array.Get(x, y) / 255f;
                _texels[index] = new Color(gray, gray, gray);
            }
        }

        _texture.SetPixels(_texels);
        _texture.Apply();
    }
}

}
