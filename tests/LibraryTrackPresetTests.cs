/*
 * Checks TrackPreset.GetRandomEntry. Entries are passed over when disabled, below their rampMin,
 * given probability 0, or without a part, and a period limits how often an entry returns. With
 * nothing eligible, the first entry comes back, and with no entries, null. Preset gives every
 * entry lacking a part one shared inactive TrackPart.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LibraryTrackPresetTests : EngineTest
{
    static TrackPreset Preset(params TrackPreset.Entry[] entries)
    {
        var prefab = new GameObject("part");
        prefab.SetActive(false); // no Awake: the part needs no anchor children
        var part = prefab.AddComponent<TrackPart>();
        foreach (var e in entries)
        {
            e.part = e.part ?? part;
        }
        var preset = new GameObject("preset").AddComponent<TrackPreset>();
        preset.entries = entries;
        return preset;
    }

    static string Draws(TrackPreset preset, float ramp, int n)
    {
        return string.Join(" ", Enumerable.Range(0, n).Select(i => preset.GetRandomEntry(ramp).Name));
    }

    [Fact]
    public void FiltersEntriesAndFallsBackToTheFirst()
    {
        var off = new TrackPreset.Entry { Name = "off" };
        var late = new TrackPreset.Entry { Name = "late", enabled = true, rampMin = 0.5f };
        var never = new TrackPreset.Entry { Name = "never", enabled = true, probability = 0f };
        var rare = new TrackPreset.Entry { Name = "rare", enabled = true, period = 2 };
        var preset = Preset(off, late, never, rare);
        // At ramp 0.2, late is below its rampMin 0.5 and never has probability 0. rare, with
        // period 2, is drawn only third and fifth, and the first entry fills the other draws.
        Assert.Equal("off off rare off rare", Draws(preset, 0.2f, 5));
        Assert.Contains("late", Draws(preset, 0.6f, 10));

        off.cycle = 5;
        Assert.Same(off, Preset(off).GetRandomEntry(0f)); // a single entry isn't filtered nor stamped
        Assert.Equal(5, off.cycle);
        Assert.Null(Preset().GetRandomEntry(0f));
        // Assigning entries directly skips Preset, so nopart keeps a null part and is never drawn.
        preset.entries = new[] { off, new TrackPreset.Entry { Name = "nopart", enabled = true } };
        Assert.Equal("off off", Draws(preset, 0f, 2));
    }

    [Fact]
    public void PicksByWeightLerpedByRamp()
    {
        var preset = Preset(new TrackPreset.Entry { Name = "a", enabled = true },
            new TrackPreset.Entry { Name = "b", enabled = true, weightMin = 0, weightMax = 9 });
        Assert.DoesNotContain("b", Draws(preset, 0f, 50));
        int bs = Draws(preset, 1f, 1000).Split(' ').Count(s => s == "b");
        // At ramp 0, b's weight is weightMin 0, so it is never drawn. At ramp 1, it is weightMax 9
        // and b must take 860 to 940 of 1000 draws.
        Assert.InRange(bs, 860, 940);
    }
}
