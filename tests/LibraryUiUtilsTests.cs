/*
 * Exercises the UI and scene helpers against the test engine: placing a rect over a world point,
 * copying a UI template beside itself and finding its canvas, measuring renderer bounds, clearing
 * children, and a vector PID. Each test builds its scene by hand. Where destruction is deferred,
 * the test calls Engine.Step before checking that objects are gone.
 */
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LibraryUiUtilsTests : EngineTest
{
    [Fact]
    public void TrackWorldPointPlacesTheRectOverTheScreenPoint()
    {
        var camera = new GameObject("camera", typeof(Camera)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);
        var canvas = new GameObject("canvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(540, 960);
        var rt = new GameObject("marker").AddComponent<RectTransform>();
        // With a 540 by 960 canvas, the expected (280, 940) is the point's canvas position (270,
        // 960) shifted by the offsets 10 and -20.
        HUDUtils.TrackWorldPoint(canvas, rt, new Vector3(0, 5, 0), 10, -20);
        Assert.True(rt.anchoredPosition == new Vector2(280, 940));
    }

    [Fact]
    public void InstantiateUiCopiesBesideTheTemplateAndCanvasOfFindsTheCanvas()
    {
        var canvas = new GameObject("canvas").AddComponent<Canvas>();
        var panel = new GameObject("panel");
        panel.transform.SetParent(canvas.transform);
        var template = new GameObject("row", typeof(Text));
        template.transform.SetParent(panel.transform);
        template.transform.position = new Vector3(1, 2, 3);
        template.SetActive(false);

        // The template is inactive, yet the copy must come back active, under the same parent and
        // at the same world position.
        var copy = UIUtils.InstantiateUi<Text>(template);
        Assert.True(copy.gameObject.activeSelf);
        Assert.Same(panel.transform, copy.transform.parent);
        Assert.True(copy.transform.position == new Vector3(1, 2, 3));
        Assert.Same(canvas, UIUtils.CanvasOf(copy.gameObject));
        Assert.Same(canvas, UIUtils.CanvasOf(canvas.gameObject));
        Assert.Null(UIUtils.CanvasOf(new GameObject("loose")));

        // The template has no Image, so this call gives null. After the step the panel holds only
        // the template and the first copy.
        Assert.Null(UIUtils.InstantiateUi<Image>(template));
        Engine.Step(0.02f);
        Assert.Equal(2, panel.transform.childCount);
    }

    [Fact]
    public void BoundsOfEnclosesMeshRenderersAndDestroyChildrenEmptiesTheObject()
    {
        var root = new GameObject("root", typeof(MeshRenderer));
        var child = new GameObject("child", typeof(MeshRenderer));
        child.transform.SetParent(root.transform);
        child.transform.position = new Vector3(4, 0, 0);
        child.transform.localScale = new Vector3(1, 3, 1);
        new GameObject("sprite", typeof(SpriteRenderer)).transform.SetParent(root.transform);
        var bounds = GameObjectUtils.BoundsOf(root);
        // The root's unit box spans -0.5..0.5. The child at x 4 with y scale 3 spans 3.5..4.5 and
        // -1.5..1.5. The SpriteRenderer adds nothing.
        Assert.True(bounds.min == new Vector3(-0.5f, -1.5f, -0.5f) && bounds.max == new Vector3(4.5f, 1.5f, 0.5f));
        Assert.True(GameObjectUtils.BoundsOf(new GameObject("empty")).size == Vector3.zero);

        GameObjectUtils.DestroyChildren(root);
        // Children are detached at once but destroyed only after the step, when Unity's equality
        // reports the child as null.
        Assert.Equal(0, root.transform.childCount);
        Engine.Step(0.02f);
        Assert.True(child == null);
    }

    [Fact]
    public void Vector3PidSumsProportionalIntegralAndDerivative()
    {
        var pid = new Vector3PID(2f, 1f, 0.5f);
        // With gains 2, 1, 0.5 and dt 0.5: P is 2, the integral 0.5 gives I 0.5, and the
        // derivative (1 - 0) / 0.5 gives D 1, for a total of 3.5; so the previous error starts at
        // zero.
        Assert.True(pid.Update(new Vector3(1, 0, 0), 0.5f) == new Vector3(3.5f, 0, 0));
        // The integral grows to (1, -1) and the derivative is (0, -4), so x is 2 + 1 + 0 = 3 and y
        // is -4 - 1 - 2 = -7.
        Assert.True(pid.Update(new Vector3(1, -2, 0), 0.5f) == new Vector3(3f, -7f, 0));
    }
}
