/*
 * Holds the fonts assigned in the inspector and turns each into a BitmapFont once, exposing the
 * component through a static instance set in its constructor. ExecuteInEditMode lets Awake and
 * Start load fonts in the editor too, and DontDestroyOnLoad keeps the object across scene loads.
 */
using System;
using UnityEngine;

namespace Fenvaria {

[ExecuteInEditMode]
public class BitmapFontCollection : MonoBehaviour
{
    private static BitmapFontCollection _instance;

    public Font[] fonts;

    private bool _fontsLoaded;

    public BitmapFontCollection() {
        _instance = this;
    }

    public static BitmapFontCollection instance { get { return _instance; } }

    public BitmapFont GetBitmapFont(int index) {
        return fonts[index].bitmapFont;
    }

    private void LoadFonts() {
        // Start repeats the Awake call, so the flag stops a second load. A null or empty array
        // leaves the flag false, so a later call tries again.
        if(_fontsLoaded) {
            return;
        }
        if(fonts == null) {
            return;
        }
        if(fonts.Length == 0) {
            return;
        }

        foreach(Font font in fonts) {
            font.bitmapFont = BitmapFont.Load(font.xml, font.texture);
        }
        _fontsLoaded = true;
    }

    private void Awake() {
        DontDestroyOnLoad(gameObject);
        LoadFonts();
    }

    private void Start() {
        LoadFonts();
    }

    private void Update() {
    }

    [Serializable]
    public class Font {
        public string alias;
        public TextAsset xml;
        public Texture2D texture;

        [HideInInspector]
        public BitmapFont bitmapFont;
    }
}

}
