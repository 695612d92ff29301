/*
 * Checks small per-frame components. Follow copies its target's position each step, LookAt turns
 * to face its target, and SelfDestruct destroys its object once its lifetime has passed.
 * CameraOrientationObserver reports the starting orientation and then each change.
 */
using System.Collections.Generic;
using Fenvaria;
using UnityEngine;
using Xunit;

public class LibraryTransformTests : EngineTest
{
    [Fact]
    public void FollowCopiesTheTargetPosition()
    {
        var target = new GameObject("target").transform;
        var follow = new GameObject("follower").AddComponent<Follow>();
        follow.target = target;
        target.position = new Vector3(1, 2, 3);
        Engine.Step(0.02f);
        Assert.Equal(new Vector3(1, 2, 3), follow.transform.position);
        // A step with no target must run without throwing.
        follow.target = null;
        Engine.Step(0.02f);
    }

    [Fact]
    public void LookAtTurnsTowardsTheTarget()
    {
        var target = new GameObject("target").transform;
        var look = new GameObject("looker").AddComponent<LookAt>();
        look.target = target;
        look.transform.position = new Vector3(0, 0, 5);
        target.position = new Vector3(10, 0, 5);
        Engine.Step(0.02f);
        // The target lies along +x at the same z, so forward becomes exactly Vector3.right.
        Assert.True(look.transform.forward == Vector3.right);
    }

    [Fact]
    public void SelfDestructEndsTheObjectAfterItsLifetime()
    {
        var g = new GameObject("temp");
        g.AddComponent<SelfDestruct>().lifetime = 0.5f;
        // 0.48 s is short of the 0.5 s lifetime, and 0.06 s more passes it. Unity's overloaded ==
        // makes a destroyed object compare equal to null.
        Engine.Run(0.48f);
        Assert.True(g != null);
        Engine.Run(0.06f);
        Assert.True(g == null);
    }

    [Fact]
    public void CameraOrientationObserverReportsStartAndChanges()
    {
        var observer = new GameObject("camera").AddComponent<CameraOrientationObserver>();
        var seen = new List<DeviceOrientation>();
        observer.orientationChanged += seen.Add;
        // The first step reports the starting Portrait. The change is reported once, though two
        // steps follow it.
        Engine.Step(0.02f);
        Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        Assert.Equal(new[] { DeviceOrientation.Portrait, DeviceOrientation.LandscapeLeft }, seen);
    }
}
