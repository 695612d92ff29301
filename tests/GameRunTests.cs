/*
 * Checks a run from the track up. Play boots and starts a run on a track whose macro lists preset1
 * entries, Parts reads the laid parts in child order, and PutAhead drops copies of preset prefab
 * children in the player's path. Tests then step time with Do and compare position, direction,
 * score, gems, armor and achievements with expected values or ranges. Several tests set meters or
 * position directly to reach a milestone, a colour change or track cleanup without a long run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A run: the track, the player's moves, what ends a run and what happens along it.
/// </summary>
public class GameRunTests : GameTest
{
    /// <summary>
    /// Boots and plays on a track of the given preset1 entries until the player has landed.
    /// </summary>
    void Play(params int[] macro)
    {
        Boot();
        main.track.SetMacro(macro);
        Do("Play");
        Do("wait 1.6");
        Assert.True(main.player.onGround);
    }

    /// <summary>
    /// Direction 0 runs along +z and direction 1 along +x.
    /// </summary>
    Vector3 Forward { get { return main.player.direction == 0 ? Vector3.forward : Vector3.right; } }

    Vector3 Position { get { return main.player.transform.position; } }

    List<TrackPart> Parts()
    {
        var parts = new List<TrackPart>();
        for (int i = 0; i < main.track.transform.childCount; i++)
        {
            // Only children carrying a TrackPart count; any other child of the track is skipped.
            TrackPart part = main.track.transform.GetChild(i).GetComponent<TrackPart>();
            if (part != null)
            {
                parts.Add(part);
            }
        }
        return parts;
    }

    /// <summary>
    /// A copy of a prefab child from one of a preset's parts (preset2 unless given), placed in the
    /// player's way.
    /// </summary>
    GameObject PutAhead(int entry, string child, float distance, float side = 0f, TrackPreset preset = null)
    {
        // The child is found by name inside the prefab, so that name must exist in the chosen
        // entry's part.
        GameObject prefab = (preset ?? main.track.preset2).entries[entry].part.transform.Find(child).gameObject;
        GameObject copy = Object.Instantiate(prefab);
        // With forward along +z this is +x, and with forward along +x it is -z, so a negative side
        // places the copy to the player's left.
        Vector3 right = Vector3.Cross(Vector3.up, Forward);
        // The copy keeps the prefab's own height and takes the player's ground position, so it
        // sits on the track at the given distance ahead.
        copy.transform.position = new Vector3(Position.x, prefab.transform.localPosition.y, Position.z) + distance * Forward + side * right;
        return copy;
    }

    [Fact]
    public void RunLaysTrackLandsRunsCountsMetersAndPurgesBehind()
    {
        Play(0);
        List<TrackPart> parts = Parts();
        Assert.Equal(main.track.maxParts, parts.Count);
        Vector3 start = Position;
        float meters = main.player.meters;
        Do("wait 0.5");
        Vector3 moved = Position - start;
        // This means about 22 to 28 units per second along the heading, with no sideways drift.
        Assert.InRange(Vector3.Dot(moved, Forward), 11f, 14f);
        Assert.Equal(0f, Vector3.Cross(moved, Forward).magnitude, 2);
        // Meters are half the distance: 12 units forward add 6 meters.
        Assert.Equal(Vector3.Dot(moved, Forward) / 2f, main.player.meters - meters, 1);

        // Jumping 260 units ahead makes the track drop the parts left behind and lay new ones.
        main.player.transform.position += 260f * Forward;
        Assert.Contains("state=PlayState", Do("wait 0.2"));
        // A destroyed Unity object tests false, so the first part is gone while the thirty-first
        // remains.
        Assert.False(parts[0]);
        Assert.True(parts[30]);
        // Every remaining part is within 260 units of the player, and the count is back at
        // maxParts.
        Assert.All(Parts(), p => Assert.True((p.transform.position - Position).magnitude <= 250f + 10f));
        Assert.Equal(main.track.maxParts, Parts().Count);
    }

    [Fact]
    public void KeysAndTapsTurnAndJumpAndFallingOffEndsTheRun()
    {
        Play(0);
        int direction = main.player.direction;
        Do("press A");
        Assert.Equal(1 - direction, main.player.direction);
        Do("press A");
        Assert.Equal(direction, main.player.direction);
        // While controlsFullscreen is off, the tap at x=100 does not turn, so the score stays at 2
        // from the two key presses. With it on, each of the next two taps turns, and the direction
        // returns to the start.
        Do("tap 100 500");
        Assert.Equal(2, main.player.score);
        main.settings.Set("controlsFullscreen", true);
        Do("tap 100 500");
        Do("tap 100 500");
        Assert.Equal(4, main.player.score);
        Assert.Equal(direction, main.player.direction);

        // A tap at x=1000 jumps: the player leaves the ground moving upward.
        Do("tap 1000 500");
        Assert.False(main.player.onGround);
        Assert.True(main.player.GetComponent<Rigidbody>().velocity.y > 0f);
        float y = Position.y;
        Do("wait 0.1");
        Assert.True(Position.y > y + 1f);
        // In the air only one of the two presses takes effect: the direction ends flipped and the
        // score rises from 4 to 5.
        Do("press A");
        Do("press A");
        Assert.Equal(1 - direction, main.player.direction);
        Assert.Equal(5, main.player.score);
        Assert.Contains("state=PlayState", Do("wait 1"));
        Assert.Contains("state=GameoverState page=GameoverPage", Do("wait 2.5"));
        Assert.False(main.player.gameObject.activeSelf);
    }

    [Fact]
    public void TrapEndsTheRunUnlessTheSoulMadeThePlayerInvulnerable()
    {
        Play(0);
        // Collecting the soul from preset1 entry 3 makes the player invulnerable, so the trap 5
        // units ahead does not end the run.
        Powerup soul = main.track.preset1.entries[3].part.GetComponentsInChildren<Powerup>(true)[0];
        main.player.Collect(soul);
        Assert.True(main.player.isInvulnerable);
        PutAhead(1, "Trap", 5f);
        Assert.Contains("state=PlayState", Do("wait 1.5"));
        Assert.True(main.player.gameObject.activeSelf);

        // With invulnerability set to zero, the next trap deactivates the player within 0.4 s.
        main.player.SetInvulnerable(0f);
        PutAhead(1, "Trap", 5f);
        Do("wait 0.4");
        Assert.False(main.player.gameObject.activeSelf);
        Assert.Contains("state=GameoverState", Do("wait 1"));
    }

    [Fact]
    public void GemsGiveXpLightArmorAndKingOfHellIsReported()
    {
        Boot();
        // Opening achievements signs in, so the King of Hell report later succeeds.
        Do("Achievements");
        int gems = main.player.gems;
        main.track.SetMacro(new int[] { 1 });
        Do("Play");
        Do("wait 1.6");
        // Frames run until the player has 30 xp, for at most 50 frames.
        for (int i = 0; i < 50 && main.player.xp < 30f; i++)
        {
            Do("");
        }
        Assert.InRange(main.player.gems - gems, 6, 11);
        // Each gem gives 5 xp, so 6 gems give 30.
        Assert.Equal(5f * (main.player.gems - gems), main.player.xp);
        Do("");
        int lit = main.player.armor.Count(a => a.activeSelf);
        // One armor piece lights per 15 xp, up to 4: 30 xp lights 2 and 45 lights 3. The range of
        // 2 to 3 allows up to 59 xp.
        Assert.Equal(Mathf.Min(4, Mathf.FloorToInt(main.player.xp / 15f)), lit);
        Assert.InRange(lit, 2, 3);
        Assert.False(main.player.isKingOfHell);
        Assert.False(main.achievementMessage.panel.activeSelf);

        // Another 1.5 s of gems makes the player King of Hell, lights all armor, and shows and
        // reports achievement 5.
        Do("wait 1.5");
        Assert.True(main.player.isKingOfHell);
        Assert.All(main.player.armor, a => Assert.True(a.activeSelf));
        Assert.True(main.achievementMessage.panel.activeSelf);
        Assert.Equal("KING OF HELL", main.achievementMessage.label.text);
        Assert.True(main.achievementsManager.achievements[5].hasBeenAchieved);
        Assert.Contains("report progress achievementId " + GPG_FA_SCHIFO_Constants.achievement_become_king_of_hell + " progress 100 ok? True", printed);
    }

    [Fact]
    public void ObstaclesGiveTheirBonusWithFloatingText()
    {
        Play(2);
        int score = main.player.score;
        Do("wait 0.5");
        // Bonuses come in steps of 2, so the score stays even.
        Assert.True(main.player.score >= score + 2);
        Assert.Equal(0, main.player.score % 2);
        GameObject text = GameObject.Find("FloatingText(Clone)");
        Assert.NotNull(text);
        Assert.Equal("+2", text.GetComponent<FloatingText>().text);

        Vector3 start = Position;
        // A rock 5 units ahead and a spike 30 units ahead do not end the run; the player still
        // covers over 40 units in 2 s.
        PutAhead(2, "Rock", 5f, 0f, main.track.preset1);
        PutAhead(2, "Spike", 30f);
        Assert.Contains("state=PlayState", Do("wait 2"));
        Assert.True(Vector3.Dot(Position - start, Forward) > 40f);
    }

    [Fact]
    public void SafePointsAreRecordedWhereThePlayerPassed()
    {
        Play(0);
        Do("wait 0.5");
        Player.SafePosition safe = main.player.GetSafePosition();
        Vector3 behind = Position - safe.position;
        behind.y = 0f;
        // Measured along the heading on the ground, the safe point lies between 6 units ahead of
        // and 12 units behind the player.
        Assert.InRange(Vector3.Dot(behind, Forward), -6f, 12f);
        Assert.Equal(main.player.direction, safe.direction);
        Assert.True(safe.trackPart);
        // The recorded part is still a child of the track.
        Assert.Equal(main.track.transform, safe.trackPart.transform.parent);
    }

    [Fact]
    public void MilestonesFireOnceEvery1000Meters()
    {
        Play(0);
        // At 995 meters, half a second of running crosses 1000.
        main.player.meters = 995f;
        Do("wait 0.5");
        Assert.Equal(1, main.achievementsManager.achievements[0].timesAchieved);
        Assert.True(main.achievementMessage.panel.activeSelf);
        Assert.Equal("1000 METERS", main.achievementMessage.label.text);
        Assert.Contains("Milestone reached, triggering: run-1k", printed);
        Do("wait 0.5");
        // Split gives one more piece than there are matches, so this counts the trigger lines;
        // there is still only one after another half second.
        Assert.Equal(1, printed.Split("triggering: run-1k").Length - 1);
        Assert.False(main.achievementsManager.achievements[1].hasBeenAchieved);

        // 1995 crosses 2000 in the same way and reaches the second milestone.
        main.player.meters = 1995f;
        Do("wait 0.5");
        Assert.True(main.achievementsManager.achievements[1].hasBeenAchieved);
        Assert.Equal("2000 METERS", main.achievementMessage.label.text);
    }

    [Fact]
    public void SpikesRiseWhenThePlayerComesNear()
    {
        Play(0);
        // The spike goes 40 units ahead and 1.5 to the left, far enough that the first 0.3 s
        // leaves it unmoved.
        GameObject spike = PutAhead(2, "Spike", 40f, -1.5f);
        float y = spike.transform.position.y;
        Do("wait 0.3");
        Assert.Equal(y, spike.transform.position.y);
        Do("wait 1.5");
        // After 1.8 s in all, the spike has risen by its penetration and played its sound.
        Assert.Equal(y + spike.GetComponent<Penetrator>().penetration, spike.transform.position.y, 3);
        Assert.Contains("[sound] spikes", printed);
    }

    [Fact]
    public void MobWalksItsPatrol()
    {
        Boot();
        GameObject part = Object.Instantiate(main.track.preset2.entries[3].part.gameObject);
        // The part is placed at 500, 500, away from the laid track.
        part.transform.position = new Vector3(500f, 0f, 500f);
        Transform mob = part.transform.Find("Mob");
        // This point is 10 units back along the part's local z. In 3 s the mob must come at least
        // 3 units closer to it, but stay more than 1 unit away.
        Vector3 b = part.transform.TransformPoint(new Vector3(0f, 0f, -10f));
        float distance = (b - mob.position).magnitude;
        Engine.Run(3f);
        Assert.InRange((b - mob.position).magnitude, 1f, distance - 3f);
    }

    [Fact]
    public void ColourThemeChangesWithDistanceAndHowls()
    {
        Play(0);
        var probe = new GameObject("probe", typeof(MeshRenderer));
        // The probe's material takes the current theme, so its colour can be compared after the
        // change.
        main.colorManager.Apply(probe);
        Color before = probe.GetComponent<MeshRenderer>().material.color;
        int howls = printed.Split("[sound] ghostHowl").Length;
        Do("wait 0.5");
        Assert.Equal(howls, printed.Split("[sound] ghostHowl").Length);

        // This is changeDistance - 1, 249 with the booted 250, so the next half second crosses it,
        // howls once and changes the theme.
        main.player.meters = main.colorManager.changeDistance - 1f;
        Do("wait 0.5");
        Assert.Equal(howls + 1, printed.Split("[sound] ghostHowl").Length);
        main.colorManager.Apply(probe);
        Assert.NotEqual(before, probe.GetComponent<MeshRenderer>().material.color);

        // Aborting and starting a new run adds no howl at the new run's start.
        Do("Back");
        Do("Abort");
        Do("wait 1");
        Do("Play");
        Do("wait 1.6");
        Assert.Equal(howls + 1, printed.Split("[sound] ghostHowl").Length);
    }

    [Fact]
    public void MacroLaysItsPartsInOrderWithTurnsAndRepeats()
    {
        // The four macro entries lay 42 parts, each a clone of the Plain prefab.
        Play(0, -1, 0, 0);
        List<TrackPart> parts = Parts();
        Assert.Equal(42, parts.Count);
        Assert.All(parts, p => Assert.Equal("Plain(Clone)", p.name));
        int d = parts[0].direction;
        int[] pattern = { d, 1 - d, 1 - d, 1 - d, d, d, d, 1 - d };
        Assert.Equal(pattern, parts.Take(8).Select(p => p.direction).ToArray());
        for (int i = 1; i < parts.Count; i++)
        {
            TrackPart tail = parts[i - 1];
            TrackPart part = parts[i];
            Vector3 forward = part.direction == 0 ? Vector3.forward : Vector3.right;
            // The tail's exit depends on the turn: the front exit when the direction is unchanged,
            // the right exit when turning to direction 1, the left exit otherwise.
            Vector3 tailOut = tail.direction == part.direction ? tail.pOutFrontWorld : part.direction == 1 ? tail.pOutRightWorld : tail.pOutLeftWorld;
            // Each part's entry point, pushed 0.05 forward, must meet the tail's exit within 0.01,
            // and the part must face along its direction.
            Assert.True((part.pInWorld + 0.05f * forward - tailOut).magnitude < 0.01f, "part " + i);
            Assert.True((forward - part.transform.forward).magnitude < 0.001f);
        }
    }

    [Fact]
    public void RandomTrackCyclesPresetsThroughLeadOutsAndLeadIns()
    {
        Boot();
        // A Track with no presets must lay nothing without throwing; a thrown game message would
        // fail the test in Dispose.
        new GameObject("bare").AddComponent<Track>().CreateNeededParts(); // no presets, no parts
        main.track.preset2.leadIn = null; // from here preset2 starts with its first part
        int laid = Parts().Count;
        main.track.maxParts = 300;
        main.track.CreateNeededParts();
        List<string> names = Parts().Select(p => p.name).ToList();
        // These are the allowed successors of a lead-out: the first part of any preset2 entry,
        // since preset2 has no lead-in now, or preset1's lead-in.
        List<string> firsts = main.track.preset2.entries.Select(e => e.part.name + "(Clone)").Append("Preset1LeadIn(Clone)").ToList();
        Assert.True(names.Count >= 300);
        Assert.Contains("Trap(Clone)", names);
        Assert.Contains("Obstacle(Clone)", names);
        Assert.Contains("Preset1LeadOut(Clone)", names);
        Assert.Contains("Preset2LeadOut(Clone)", names);
        // Starting at laid - 1 also checks the seam between the parts laid at boot and the new
        // ones.
        for (int i = laid - 1; i + 1 < names.Count; i++)
        {
            if (names[i].Contains("LeadOut"))
            {
                Assert.Contains(names[i + 1], firsts);
            }
        }
    }
}
