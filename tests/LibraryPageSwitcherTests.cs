/*
 * Builds pages as RectTransform children of a PageSwitcher and checks that exactly one page is
 * active after each Show. An instant show runs its callback at once and drops a pending
 * transition's callback. An animated show ends its transition between 0.2 and 0.3 s and calls back
 * later. PageSwitcherSlideshow advances on its interval.
 */
using System.Linq;
using Fenvaria;
using UnityEngine;
using Xunit;

public class LibraryPageSwitcherTests : EngineTest
{
    static GameObject[] AddPages(Component owner, int count)
    {
        return Enumerable.Range(0, count).Select(i =>
        {
            var page = new GameObject("page" + i);
            page.AddComponent<RectTransform>().SetParent(owner.transform);
            return page;
        }).ToArray();
    }

    static int Shown(GameObject[] pages)
    {
        // Shown fails the test unless exactly one page is active, then returns that page's index.
        Assert.Single(pages, p => p.activeSelf);
        return System.Array.FindIndex(pages, p => p.activeSelf);
    }

    [Fact]
    public void ShowsOnePageAndEndsTheTransitionOnce()
    {
        var switcher = new GameObject("pages").AddComponent<PageSwitcher>();
        var pages = AddPages(switcher, 3);
        int done = 0, dropped = 0;

        switcher.Show(0, true, () => dropped++);
        // A show without animation finishes before Show returns. The animated show's callback is
        // dropped and never runs.
        switcher.Show(1, false, () => done++); // replaces the pending transition
        Assert.Equal(1, Shown(pages));
        Assert.Equal(1, done);
        Assert.False(switcher.isTransitioning);

        switcher.Show((RectTransform)pages[2].transform, true, () => done++);
        Assert.Equal(2, Shown(pages));
        // The transition is still running at 0.2 s and over by 0.3 s, yet its callback has not run
        // at 0.3 s. It has run by 0.8 s.
        Engine.Run(0.2f);
        Assert.True(switcher.isTransitioning);
        Assert.Equal(1, done);
        Engine.Run(0.1f);
        Assert.False(switcher.isTransitioning);
        Engine.Run(0.5f);
        Assert.Equal(2, done);
        Assert.Equal(0, dropped);
    }

    [Fact]
    public void SlideshowAdvancesAndWraps()
    {
        var slideshow = new GameObject("slides").AddComponent<PageSwitcherSlideshow>();
        var pages = AddPages(slideshow, 3);
        slideshow.interval = 1f;
        // From 0.5 s on, each further second shows the next page: 1, 2, then back to 0 and 1.
        Engine.Run(0.5f);
        Assert.Equal(new[] { 1, 2, 0, 1 }, Enumerable.Range(0, 4).Select(i => { Engine.Run(1f); return Shown(pages); }));
    }
}
