/*
 * Checks time-driven toggles. The engine is stepped in 0.05 s frames up to each sample time and
 * the flags are read there. The tests cover Blinker on and off phases, BlinkSpriteRenderer and
 * BlinkTarget switching a renderer or an object, and SpritePulsateAlpha setting alpha from a sine.
 */
using System;
using System.Linq;
using Fenvaria;
using UnityEngine;
using Xunit;

public class LibraryBlinkTests : EngineTest
{
    // Steps to each time in 0.05 s frames and reads the flags there as 1 or 0.
    static string Sample(float[] times, params Func<bool>[] reads)
    {
        return string.Join(" ", times.Select(t =>
        {
            StepTo(t);
            return string.Concat(reads.Select(r => r() ? "1" : "0"));
        }));
    }

    static void StepTo(float t)
    {
        // The 1e-4 slack keeps float rounding in Time.time from adding one frame past the sample
        // time.
        while (Time.time < t - 1e-4f)
        {
            Engine.Step(0.05f);
        }
    }

    static Func<bool> Read(Blinker b)
    {
        // Read updates the blinker before reading on, so the flag reflects the current time.
        return () => { b.Update(); return b.on; };
    }

    [Fact]
    public void BlinkerFollowsOnAndOffPhases()
    {
        // The first blinker is on for 1 s and off for 2 s, so it is on again at 3.4. The second
        // flips every 0.5 s. The third, shifted by 0.5, is on from 0.5 to 1.5 and from 2.5 to 3.5.
        Assert.Equal("110 101 011 000 001 111", Sample(new[] { 0.25f, 0.75f, 1.1f, 1.75f, 2.9f, 3.4f },
            Read(new Blinker(1f, 2f)), Read(new Blinker(0.5f)), Read(new Blinker(1f, 1f, 0.5f))));
    }

    [Fact]
    public void BlinkSpriteRendererTogglesTheRenderer()
    {
        var blink = new GameObject("blink").AddComponent<BlinkSpriteRenderer>();
        blink.intervalOff = 0.5f;
        var renderer = blink.GetComponent<SpriteRenderer>();
        Assert.Equal("1 0 1", Sample(new[] { 0.55f, 1.25f, 1.55f }, () => renderer.enabled));
    }

    [Fact]
    public void BlinkTargetTogglesTheTarget()
    {
        var blink = new GameObject("blink").AddComponent<BlinkTarget>();
        var target = blink.target = new GameObject("target");
        blink.intervalOn = 0.5f;
        Assert.Equal("1 0 1", Sample(new[] { 0.35f, 0.75f, 1.75f }, () => target.activeSelf));
    }

    [Fact]
    public void SpritePulsateAlphaFollowsTheSine()
    {
        var pulse = new GameObject("pulse").AddComponent<SpritePulsateAlpha>();
        pulse.min = 0.2f;
        pulse.max = 0.8f;
        pulse.pulsation = 2f;
        var renderer = pulse.GetComponent<SpriteRenderer>();
        foreach (float t in new[] { 0.3f, 1f, 2f })
        {
            StepTo(t);
            // Alpha must equal min + (max - min) * sin(pulsation * time) to four decimals.
            Assert.Equal(0.2f + 0.6f * Mathf.Sin(2f * Time.time), renderer.color.a, 4);
        }
    }
}
