/*
 * Checks the string-level helpers: reading XML attributes and simple dictionaries with fallbacks,
 * reversible keyed text encoding, and ratio and percentage formatting that never divides by zero.
 * The dictionary case switches the current culture to German and restores it in a finally block,
 * so a failed parse cannot leak the culture into later tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Xunit;

public class LibraryUtilsTests : EngineTest
{
    [Fact]
    public void XmlUtilsReadAttributesWithDefaults()
    {
        var e = XElement.Parse("<e list='a,,b' badInt='1.5' f='2.5' badF='z' t='true' caps='True'/>");
        // Empty entries between commas are dropped, and a missing attribute gives null rather than
        // an empty array.
        Assert.Equal(new[] { "a", "b" }, XmlUtils.GetStringsAttrib(e, "list"));
        Assert.Null(XmlUtils.GetStringsAttrib(e, "none"));
        Assert.Equal(-1, XmlUtils.GetIntAttrib(e, "badInt", -1));
        Assert.Equal(2.5f, XmlUtils.GetFloatAttrib(e, "f"));
        Assert.Equal(-1f, XmlUtils.GetFloatAttrib(e, "badF", -1f));
        Assert.True(XmlUtils.GetBoolAttrib(e, "t"));
        // A present value other than exactly "true" reads as false even when the default is true;
        // only a missing attribute falls back.
        Assert.False(XmlUtils.GetBoolAttrib(e, "caps", true));
        Assert.True(XmlUtils.GetBoolAttrib(e, "none", true));

        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a device with a decimal comma
        Dictionary<string, object> d;
        try
        {
            // Untyped children stay strings, a bad int becomes 0, and an unknown type is left out.
            // The value 1.5 must still parse under a decimal-comma culture.
            d = XmlUtils.ParseSimpleDictionary(XElement.Parse(
                "<d><name>Ann</name><age type='int'>30</age><bad type='int'>x</bad><h type='float'>1.5</h><ok type='bool'>true</ok><v type='vec'>1</v></d>"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal("Ann", d["name"]);
        Assert.Equal(30, d["age"]);
        Assert.Equal(0, d["bad"]);
        Assert.Equal(1.5f, d["h"]);
        Assert.Equal(true, d["ok"]);
        Assert.False(d.ContainsKey("v"));
    }

    [Fact]
    public void ObfuscationRoundTripsAndABlankKeyOnlyEncodes()
    {
        const string text = "<store>ü</store>";
        string hidden = SecurityUtils.Obfuscate(text);
        string plain = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        // The encoded text must differ from plain UTF-8 Base64 and still round-trip a non-ASCII
        // character.
        Assert.NotEqual(plain, hidden);
        Assert.Equal(text, SecurityUtils.Unobfuscate(hidden));
        // A key with surrounding spaces must decode text encoded with the trimmed key.
        Assert.Equal(text, SecurityUtils.Unobfuscate(SecurityUtils.Obfuscate(text, "other"), " other "));
        // A whitespace-only key leaves the text as plain Base64.
        Assert.Equal(plain, SecurityUtils.Obfuscate(text, "  "));
    }

    [Fact]
    public void RatiosGuardAgainstZero()
    {
        Assert.Equal(0f, TextUtils.SafeRatio(3, 0));
        Assert.Equal(0f, TextUtils.SafeRatio(0, 5));
        Assert.Equal(0.25f, TextUtils.SafeRatio(1, 4));
        // SafeRatio01 clamps into 0..1, so 5 / 2 gives 1 and -1 / 2 gives 0.
        Assert.Equal(1f, TextUtils.SafeRatio01(5, 2));
        Assert.Equal(0f, TextUtils.SafeRatio01(-1, 2));
        // The expected string is formatted in the current culture, so the test holds under any
        // decimal separator.
        Assert.Equal(33.3f.ToString("n1"), TextUtils.Percentual(1, 3, 1));
        Assert.Equal("0", TextUtils.Percentual(1, 0));
    }
}
