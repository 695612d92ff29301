/*
 * Loads a bitmap font from an XML descriptor and its texture. It keeps a glyph per character code
 * with texture coordinates and a sprite, then measures and word-wraps text by summing glyph
 * advances. Load is what fills the glyph table that MeasureText and Split read, and Split needs a
 * glyph for the space character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace Fenvaria {

public class BitmapFont
{
    private string _name;
    private Texture2D _texture;
    private float _lineHeight;
    private float _baseline;

    public float baselineAdjust;

    private Dictionary<int, KerningEntry> _kerning = new Dictionary<int, KerningEntry>();
    private Dictionary<int, Glyph> _glyphs = new Dictionary<int, Glyph>();
    private string[] _seps = new string[] { " " };

    public string name { get { return _name; } }
    public Texture2D texture { get { return _texture; } }
    public float lineHeight { get { return _lineHeight; } }
    /// <summary>
    /// baselineAdjust is added on read, so callers can shift text vertically without touching the
    /// parsed value.
    /// </summary>
    public float baseline { get { return _baseline + baselineAdjust; } }

    /// <summary>
    /// Width is the sum of xadvance over characters that have a glyph: unknown characters add
    /// nothing and no kerning is applied. Height is always lineHeight.
    /// </summary>
    public Vector2 MeasureText(string text) {
        float width = 0f;
        foreach(char c in text) {
            Glyph glyph = GlyphForChar(c);
            if(glyph == null) {
                continue;
            }
            width += glyph.xadvance;
        }
        return new Vector2(width, _lineHeight);
    }

    private string DeepCopy(string str) {
        return string.Copy(str);
    }

    // split text into lines that fit the given width
    public List<string> Split(string text, float width) {
        List<string> lines = new List<string>();
        // Only spaces separate words, and runs of spaces collapse. Text with no words returns an
        // empty list, and newlines stay inside words.
        string[] words = text.Split(_seps, StringSplitOptions.RemoveEmptyEntries);
        if(words.Length == 0) {
            return lines;
        }

        float spaceWidth = GlyphForChar(' ').xadvance;
        float lineWidth = 0f;
        string line = string.Empty;

        for(int n = 0; n < words.Length; n++) {
            string word = words[n] + " ";
            float wordWidth = MeasureText(word).x;
            // The trailing space of the newest word is not counted against the width. With width
            // 100 and space width 5, a line of 30 accepts a word measuring 75 with its space,
            // since 30 + 75 - 5 = 100.
            if(lineWidth + wordWidth - spaceWidth <= width) {
                line += word;
                lineWidth += wordWidth;
            }
            else {
                // A first word wider than the width starts the first line itself.
                if(line.Length > 0) {
                    lines.Add(DeepCopy(line));
                }
                line = word;
                lineWidth = wordWidth;
            }
        }

        // The last line is always added, and every line keeps a trailing space.
        lines.Add(DeepCopy(line));
        return lines;
    }

    public Glyph GlyphForChar(char c) {
        // Looks up by UTF-16 code unit and returns null for characters the font lacks.
        int id = c;
        if(_glyphs.ContainsKey(id)) {
            return _glyphs[id];
        }
        return null;
    }

    public static BitmapFont Load(TextAsset fontXml, Texture2D fontTexture) {
        BitmapFont font = new BitmapFont();
        font._name = "font";
        font._texture = fontTexture;

        float textureWidth = font._texture.width;
        float textureHeight = font._texture.height;

        XDocument doc = XDocument.Parse(fontXml.text);

        XElement common = doc.Root.Element("common");
        // Numbers are parsed with the invariant culture so decimal points read the same under
        // every device locale; a missing element or attribute throws.
        font._lineHeight = float.Parse(common.Attribute("lineHeight").Value, CultureInfo.InvariantCulture);
        font._baseline = float.Parse(common.Attribute("base").Value, CultureInfo.InvariantCulture);

        foreach(XElement xchar in doc.Root.Element("chars").Elements("char")) {
            Glyph glyph = new Glyph();
            glyph.id = int.Parse(xchar.Attribute("id").Value, CultureInfo.InvariantCulture);
            glyph.x = float.Parse(xchar.Attribute("x").Value, CultureInfo.InvariantCulture);
            glyph.y = float.Parse(xchar.Attribute("y").Value, CultureInfo.InvariantCulture);
            glyph.width = float.Parse(xchar.Attribute("width").Value, CultureInfo.InvariantCulture);
            glyph.height = float.Parse(xchar.Attribute("height").Value, CultureInfo.InvariantCulture);
            glyph.xoffset = float.Parse(xchar.Attribute("xoffset").Value, CultureInfo.InvariantCulture);
            glyph.yoffset = float.Parse(xchar.Attribute("yoffset").Value, CultureInfo.InvariantCulture);
            glyph.xadvance = float.Parse(xchar.Attribute("xadvance").Value, CultureInfo.InvariantCulture);

            float u0 = glyph.x / textureWidth;
            // The descriptor measures y from the top while UVs run from the bottom. With texture
            // height 256, a glyph at y 0 and height 32 gets v from 0.875 to 1 and rect y from 224.
            float v0 = 1f - (glyph.y + glyph.height) / textureHeight;
            float u1 = (glyph.x + glyph.width) / textureWidth;
            float v1 = 1f - glyph.y / textureHeight;
            glyph.uv = new Rect(u0, v0, u1 - u0, v1 - v0);

            float x0 = glyph.x;
            float y0 = font.texture.height - (glyph.y + glyph.height);
            float x1 = glyph.x + glyph.width;
            float y1 = font.texture.height - glyph.y;
            glyph.rect = new Rect(x0, y0, x1 - x0, y1 - y0);

            // Pivot at the glyph's bottom-left corner, at 100 texture pixels per world unit.
            glyph.sprite = Sprite.Create(fontTexture, glyph.rect, new Vector2(0f, 0f), 100f);

            font._glyphs[glyph.id] = glyph;
        }

        IEnumerable<XElement> kernings = doc.Root.Elements("kernings");
        // Entries are keyed by their first character, so a later entry with the same first
        // character replaces an earlier one.
        if(kernings != null) {
            foreach(XElement xkerning in kernings.Elements("kerning")) {
                KerningEntry entry = new KerningEntry();
                entry.first = int.Parse(xkerning.Attribute("first").Value, CultureInfo.InvariantCulture);
                entry.second = int.Parse(xkerning.Attribute("second").Value, CultureInfo.InvariantCulture);
                entry.amount = float.Parse(xkerning.Attribute("amount").Value, CultureInfo.InvariantCulture);
                font._kerning[entry.first] = entry;
            }
        }

        return font;
    }

    public class Glyph {
        public int id;
        public float x;
        public float y;
        public float width;
        public float height;
        public float xoffset;
        public float yoffset;
        public float xadvance;
        public Rect uv;
        public Rect rect;
        public Sprite sprite;
    }

    public class KerningEntry {
        public int first;
        public int second;
        public float amount;
    }
}

}
