/*
 * Builds AchievementsManager instances over one shared Store and records each notify call as
 * "<what> <id>" in _achieved. The tests check counted, timed and capped triggers, that times
 * achieved are saved, and that a persistent tally survives a reload. Manager creates its object
 * inactive, so store, achievements and the handler are all set before the component wakes. Reusing
 * _store lets a later manager read what an earlier one saved.
 */
using System;
using System.Collections.Generic;
using Fenvaria;
using UnityEngine;
using Xunit;

public class LibraryAchievementsTests : EngineTest
{
    Store _store;
    readonly List<string> _achieved = new List<string>();

    AchievementsManager Manager(params Achievement[] achievements)
    {
        _store = _store ?? new GameObject("achievements").AddComponent<Store>();
        var g = new GameObject("manager");
        g.SetActive(false);
        var manager = g.AddComponent<AchievementsManager>();
        manager.store = _store;
        manager.achievements = achievements;
        // Each notify passes the achievement as its first argument; the handler records the event
        // and that achievement's id.
        manager.notify += (what, args) => _achieved.Add(what + " " + ((Achievement)args[0]).id);
        g.SetActive(true);
        return manager;
    }

    [Fact]
    public void TriggersAchieveWithinLimitsAndAreSaved()
    {
        // Four jumps reach the count of 3 once. The fall resets the tally, so the two jumps after
        // it fall short. Of the six later jumps, only one more streak counts, because
        // maxTimesAchieved 2 caps it.
        var streak = new Achievement { id = "streak", trigger = "jump", count = 3, timeframe = 1, reset = "fall", maxTimesAchieved = 2 };
        var first = new Achievement { id = "first", trigger = "jump", maxTimesAchieved = 1 };
        var manager = Manager(streak, first);
        Action<string> trigger = triggers => Array.ForEach(triggers.Split(' '), manager.Trigger);
        trigger("jump jump jump jump fall jump jump");
        Assert.Equal(new[] { "Achieved first", "Achieved streak" }, _achieved);
        trigger("jump jump jump jump jump jump");
        Assert.Equal(new[] { "Achieved first", "Achieved streak", "Achieved streak" }, _achieved);
        Assert.Equal(2, _store.Get<int>("achievement.streak.timesAchieved"));
        Assert.False(streak.canBeAchieved);

        // A manager over the same store loads the saved count of 2 into an achievement that only
        // names its id.
        var reloaded = new Achievement { id = "streak" };
        Manager(reloaded);
        Assert.Equal(2, reloaded.timesAchieved);
    }

    [Fact]
    public void PersistentTallySurvivesAReloadUntilItExpires()
    {
        // Combo builds a fresh achievement on each call. Its persistent tally of hits carries from
        // one manager to the next.
        Func<Achievement> Combo = () => new Achievement { id = "combo", trigger = "hit", count = 3, timeframe = 1, persistent = true };
        Manager(Combo()).Trigger("hit");
        Application.Quit(); // saves the tally of one

        var manager = Manager(Combo());
        manager.Trigger("hit");
        manager.Trigger("hit");
        Assert.Equal(new[] { "Achieved combo" }, _achieved);

        _store.Set("achievement.combo.timeStamps", DateTime.Now.AddHours(-2).Ticks + ";junk;" + DateTime.Now.Ticks + ";");
        var old = Combo();
        manager = Manager(old);
        // old starts with the one time achieved that was saved earlier. This hit makes a tally of
        // two, and the next makes three and a second achievement.
        manager.Trigger("hit");
        Assert.Equal(1, old.timesAchieved); // only one stamp was in range
        manager.Trigger("hit");
        Assert.Equal(2, old.timesAchieved);
    }
}
