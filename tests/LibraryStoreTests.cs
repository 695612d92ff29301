/*
 * Checks Store. Typed values round-trip through ToXml and Merge, even under a culture with a
 * decimal comma, and malformed entries are skipped. Keys defined over dependencies cache their
 * result and report changes down the chain. A persistent store saves to PlayerPrefs on quit and
 * reloads over its defaults XML. NewStore sets persistent and defaultsXml while the object is
 * inactive, so both are in place before the component wakes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Fenvaria;
using UnityEngine;
using Xunit;

public class LibraryStoreTests : EngineTest
{
    static Store NewStore(string name, bool persistent = false, string defaults = null)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        var store = g.AddComponent<Store>();
        store.persistent = persistent;
        store.defaultsXml = defaults == null ? null : new TextAsset(defaults);
        g.SetActive(true);
        return store;
    }

    [Fact]
    public void TypedValuesRoundTripThroughXml()
    {
        var a = NewStore("a");
        var values = new object[] { 7, 2.5f, "text", true, new DateTime(2020, 2, 29, 13, 14, 15),
            new Vector2(1.5f, 2), new Vector3(1, 2, 3), new Vector4(1, 2, 3, 4) };
        for (int i = 0; i < values.Length; i++)
        {
            a.Set("k" + i, values[i]);
        }
        a.Set("x", new XElement("node", new XAttribute("n", "1")));
        a.Set("d", 1.5); // double has no codec: not saved

        var b = NewStore("b");
        var c = NewStore("c");
        // b merges under the current culture and c under de-DE. c still reads k5 as (1.5,2), so
        // reading does not depend on the current culture.
        b.Merge(a.ToXml());
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a device with a decimal comma
        try
        {
            c.Merge(a.ToXml());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        for (int i = 0; i < values.Length; i++)
        {
            // Get<object> returns each value with its original type: 7 must come back as an int,
            // not a float, to be equal.
            Assert.Equal(values[i], b.Get<object>("k" + i));
        }
        Assert.Equal(new Vector2(1.5f, 2), c.Get<Vector2>("k5"));
        Assert.Equal("1", b.Get<XElement>("x").Attribute("n").Value);
        Assert.False(b.HasKey("d"));

        // malformed entries are skipped; an unparseable int reads 0; only lowercase "true" is true
        b.Merge("<store><entry type='int' value='5'/><entry key='u' type='nope' value='1'/>"
            + "<entry key='k0' type='int' value='x'/><entry key='k3' type='bool' value='True'/><other key='o'/></store>");
        Assert.False(b.HasKey("u") || b.HasKey("o"));
        Assert.Equal(0, b.Get<int>("k0"));
        Assert.False(b.Get<bool>("k3"));
    }

    [Fact]
    public void ComputedValuesCacheAndInvalidateTheirDependents()
    {
        var store = NewStore("calc");
        int computed = 0;
        store.Set("a", 1);
        store.Set("b", 2);
        // Dependencies come as one string. "a, b" and "p;c" show that commas and semicolons both
        // separate keys.
        store.Define("sum", "a, b", s => { computed++; return s.Get<int>("a") + s.Get<int>("b"); });
        store.Define("twice", "sum", s => 2 * s.Get<int>("sum"));
        store.Define("p", "q", s => 0); // a cycle must not recurse forever
        store.Define("q", "p;c", s => 0);
        var changed = new List<string>();
        store.changed += changed.Add;

        // Reading twice computes and caches sum, so the direct read of sum after it does not run
        // the function again.
        Assert.Equal(6, store.Get<int>("twice"));
        Assert.Equal(3, store.Get<int>("sum"));
        Assert.Equal(1, computed);

        // Setting b reports sum and then twice as changed. The next read recomputes sum as 1 + 10
        // = 11 and twice as 22.
        store.Set("b", 10);
        Assert.Equal(new[] { "b", "sum", "twice" }, changed);
        Assert.Equal(22, store.Get<int>("twice"));
        Assert.Equal(2, computed);

        changed.Clear();
        // c feeds q, q feeds p, and p feeds q again, yet each key is reported once and the change
        // stops there.
        store.Set("c", 0);
        Assert.Equal(new[] { "c", "q", "p" }, changed);
    }

    [Fact]
    public void PersistentStoreReloadsSavedDataOverDefaults()
    {
        const string defaults = "<store><entry key='music' type='bool' value='true'/><entry key='volume' type='int' value='5'/></store>";
        var settings = NewStore("settings", true, defaults);
        var scratch = NewStore("scratch");
        settings.Set("volume", 9);
        scratch.Set("k", 1);
        settings.Set<string>("nick", null); // not saved, and the rest still is
        // Quitting saves only persistent stores: scratch has no PlayerPrefs key, and the saved
        // settings string does not contain the text "volume".
        Application.Quit();
        Assert.False(PlayerPrefs.HasKey("scratch"));
        Assert.DoesNotContain("volume", PlayerPrefs.GetString("settings"));

        // After the reset, PlayerPrefs still hold the save. The new store reads volume 9 over the
        // default 5 and still takes music from the defaults.
        Engine.Reset();
        var again = NewStore("settings", true, defaults);
        Assert.Equal(9, again.Get<int>("volume"));
        Assert.True(again.Get<bool>("music"));
        Assert.False(again.HasKey("nick"));

        // With this flag off, Persist writes the key in readable form.
        again.obfuscate = false;
        again.Set("volume", 3);
        again.Persist();
        Assert.Contains("volume", PlayerPrefs.GetString("settings"));
    }
}
