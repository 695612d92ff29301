// Replacement for the LeanTween library, which no package serves: move, scale, rotate and alpha tweens on scaled time.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only three of the library's many ease types exist here.
/// </summary>
public enum LeanTweenType { notUsed, easeOutQuad, easeInOutQuad }

public class LTDescr
{
    public Action onComplete;
    internal GameObject target;
    internal float time;
    internal float passed;
    internal LeanTweenType ease;
    // Applies the tween at an eased fraction; 1 sets the exact end value.
    internal Action<float> step;

    public LTDescr setEase(LeanTweenType ease)
    {
        this.ease = ease;
        return this;
    }

    internal float Eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            default: return t;
        }
    }
}

// The runner: the first tween puts one on a new GameObject, again after it was destroyed.
public class LeanTween : MonoBehaviour
{
    static LeanTween runner;
    readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        Transform tr = go.transform;
        Vector3 from = tr.position;
        return Add(go, time, t => tr.position = t >= 1f ? to : Vector3.Lerp(from, to, t));
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        Transform tr = go.transform;
        Vector3 from = tr.localScale;
        return Add(go, time, t => tr.localScale = t >= 1f ? to : Vector3.Lerp(from, to, t));
    }

    public static LTDescr rotate(GameObject go, Vector3 to, float time)
    {
        Transform tr = go.transform;
        Quaternion from = tr.rotation;
        Quaternion end = Quaternion.Euler(to);
        return Add(go, time, t => tr.rotation = t >= 1f ? end : Quaternion.Slerp(from, end, t));
    }

    public static LTDescr alpha(GameObject go, float to, float time)
    {
        var fades = new List<Action<float>>();
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
        {
            if (r is SpriteRenderer s)
            {
                fades.Add(Fade(to, () => s.color, c => s.color = c));
            }
            else
            {
                Material m = r.material;
                fades.Add(Fade(to, () => m.color, c => m.color = c));
            }
        }
        foreach (Graphic g in go.GetComponentsInChildren<Graphic>())
        {
            fades.Add(Fade(to, () => g.color, c => g.color = c));
        }
        return Add(go, time, t => fades.ForEach(f => f(t)));
    }

    static Action<float> Fade(float to, Func<Color> get, Action<Color> set)
    {
        float from = get().a;
        return t =>
        {
            Color c = get();
            c.a = t >= 1f ? to : from + (to - from) * t;
            set(c);
        };
    }

    static LTDescr Add(GameObject go, float time, Action<float> step)
    {
        if (runner == null)
        {
            runner = new GameObject("LeanTween").AddComponent<LeanTween>();
        }
        var d = new LTDescr { target = go, time = time, step = step };
        runner.tweens.Add(d);
        return d;
    }

    private void Update()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.target == null)
            {
                tweens.Remove(d);
                continue;
            }
            d.passed += Time.deltaTime;
            if (d.passed < d.time)
            {
                d.step(d.Eased(d.passed / d.time));
                continue;
            }
            d.step(1f);
            tweens.Remove(d);
            d.onComplete?.Invoke();
        }
    }
}
