/*
 * Loads a BitmapFont from a three-glyph XML description over a 64 by 32 texture. The tests check
 * glyph rectangles and UVs, text measuring and line splitting. They also check that
 * BitmapFontCollection loads its fonts and registers itself when its object activates.
 */
using Fenvaria;
using UnityEngine;
using Xunit;

public class LibraryBitmapFontTests : EngineTest
{
    const string FontXml = @"<font><common lineHeight='20' base='16'/><chars>
<char id='32' x='0' y='0' width='0' height='0' xoffset='0' yoffset='0' xadvance='5'/>
<char id='97' x='8' y='16' width='8' height='16' xoffset='1' yoffset='2' xadvance='10'/>
<char id='98' x='16' y='0' width='10' height='16' xoffset='0' yoffset='0' xadvance='12'/>
</chars></font>";

    static BitmapFont LoadFont()
    {
        return BitmapFont.Load(new TextAsset(FontXml), new Texture2D(64, 32));
    }

    [Fact]
    public void LoadsGlyphsAndMeasuresText()
    {
        var font = LoadFont();
        Assert.Equal(20f, font.lineHeight);
        var a = font.GlyphForChar('a');
        // Glyph a has y 16 in the XML but rect y 0, which is 32 - 16 - 16 on the 32-pixel-high
        // texture. Its uv is the rect divided by 64 by 32.
        Assert.Equal(new Rect(8, 0, 8, 16), a.rect);
        Assert.Equal(new Rect(0.125f, 0f, 0.125f, 0.5f), a.uv);
        Assert.Null(font.GlyphForChar('z'));
        // The width is the sum of the advances, a 10 + b 12 + space 5 + a 10 = 37, with the
        // unknown '?' adding nothing. The height is the line height, 20.
        Assert.True(font.MeasureText("ab a?") == new Vector2(37, 20));
    }

    [Fact]
    public void SplitsTextIntoLinesThatFit()
    {
        var font = LoadFont();
        // "aa bb" would be 49 wide, over 40, so bb starts a second line; "bb a" is 39 and fits.
        // Each word keeps one trailing space, and the doubled space is dropped.
        Assert.Equal(new[] { "aa ", "bb a " }, font.Split("aa  bb a", 40));
        Assert.Empty(font.Split("   ", 40));
    }

    [Fact]
    public void CollectionLoadsItsFontsOnAwake()
    {
        var g = new GameObject("fonts");
        g.SetActive(false);
        var collection = g.AddComponent<BitmapFontCollection>();
        collection.fonts = new[] { new BitmapFontCollection.Font { alias = "main", xml = new TextAsset(FontXml), texture = new Texture2D(64, 32) } };
        g.SetActive(true);
        Assert.Same(collection, BitmapFontCollection.instance);
        Assert.Equal(20f, collection.GetBitmapFont(0).lineHeight);
    }
}
