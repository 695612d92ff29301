/*
 * Loads a translation source in which .name lines open keys, braces nest them, and lines prefixed
 * by a locale give texts. The tests check Tr.anslate with locale fallback, case, format arguments,
 * multi-line texts, merging, unknown keys and malformed sources. Dispose resets the locale to en
 * and clears the tables, so tests cannot affect each other.
 */
using UnityEngine;
using Xunit;

public class LibraryTrTests : EngineTest
{
    const string Source = @"
# a comment
.menu {
  .start
  en Start game
  de Spiel starten
  .hello
  en hello {0}
  .pause {
    .title
    en paused
  }
}
.player
en player
de Spieler
.credits
en line one
en line two
";

    public override void Dispose()
    {
        Tr.SetTargetLocale("en");
        Tr.Clear();
        base.Dispose();
    }

    [Fact]
    public void TranslatesBlocksWithLocaleFallbackCaseAndArguments()
    {
        Tr.LoadFromString(Source);
        // de-AT has no texts of its own, so lookups fall back to de.
        Tr.SetTargetLocale("de-AT");
        Assert.Equal("Spiel starten", Tr.anslate(".menu.start"));
        // An argument that is itself a key is translated before it is formatted in.
        Assert.Equal("hello Spieler", Tr.anslate(".menu.hello", ".player"));
        Tr.SetTargetLocale("en-GB");
        // The key's case carries into the result: .Player gives "Player", and .MENU.HELLO below
        // gives "HELLO 3".
        Assert.Equal("Player", Tr.anslate(".Player"));
        Assert.Equal("paused", Tr.anslate(".menu.pause.title"));
        Assert.Equal("HELLO 3", Tr.anslate(".MENU.HELLO", 3));
        // Two en lines under one key join with a newline.
        Assert.Equal("line one\nline two", Tr.anslate(".credits"));
        Tr.SetTargetLocale("fr");
        // fr has no text for this key, so en is used, and the surrounding spaces of the key are
        // ignored.
        Assert.Equal("Start game", Tr.anslate(" .menu.start "));
        Assert.Equal("plain 7", Tr.anslate("plain {0}", 7));
        Assert.Equal(string.Empty, Tr.anslate(null));

        // Merge adds an fr text to .player and keeps the keys already loaded.
        Tr.Merge(".player\nfr joueur");
        Assert.Equal("joueur", Tr.anslate(".player"));
        Assert.Equal("Start game", Tr.anslate(".menu.start"));
    }

    [Fact]
    public void UnresolvedKeysAndMalformedSources()
    {
        Tr.LoadFromString(Source);
        // An unknown key comes back lowercased.
        Assert.Equal(".no.such", Tr.anslate(".No.Such"));
        Assert.Equal("key not set", Assert.Throws<UnityException>(() => Tr.LoadFromString("en orphan text")).Message);
        Assert.Equal("context stack underflow", Assert.Throws<UnityException>(() => Tr.LoadFromString("}")).Message);
    }
}
