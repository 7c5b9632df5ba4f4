// Stand-in for LeanTween: tweens of a local position or of a value, with delay, ease in/out expo,
// OnUpdate and OnComplete, advanced each frame by a component on a kept GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal Func<float> from;
    internal Action<float> apply;
    internal float start, to, time, passed;
    internal bool begun;
    internal Func<float, float> ease = t => t;
    internal Action onComplete;
    internal Action<float> onUpdate;

    public float delay;

    public LTDescr setEaseOutExpo() { ease = t => t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t); return this; }
    public LTDescr setEaseInExpo() { ease = t => t <= 0 ? 0 : Mathf.Pow(2, 10 * (t - 1)); return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }

    /// <summary>Advances the tween; true once it has finished.</summary>
    internal bool Advance(float dt)
    {
        passed += dt;
        if (passed < delay) return false;
        if (!begun) { begun = true; start = from(); }
        float t = time <= 0 ? 1 : Mathf.Clamp01((passed - delay) / time);
        float value = start + (to - start) * ease(t);
        apply?.Invoke(value);
        onUpdate?.Invoke(value);
        if (t < 1) return false;
        onComplete?.Invoke();
        return true;
    }
}

public class LeanTween : MonoBehaviour
{
    static LeanTween runner;
    readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(LTDescr d)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        runner.tweens.Add(d);
        return d;
    }

    void Update()
    {
        foreach (var d in tweens.ToArray())
            if (d.Advance(Time.deltaTime)) tweens.Remove(d);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr { to = to, time = time, from = () => t.localPosition.x, apply = v => t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z) });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr { to = to, time = time, from = () => t.localPosition.y, apply = v => t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z) });
    }

    /// <summary>
    /// The gameObject argument is ignored in this stub. LeanTween ties the tween to that object, so
    /// LeanTween.cancel on it stops the tween.
    /// </summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time) =>
        Add(new LTDescr { to = to, time = time, from = () => from });
}

public static class LeanTweenExtensions
{
    public static LTDescr LeanMoveLocalY(this Transform transform, float to, float time) => LeanTween.moveLocalY(transform.gameObject, to, time);
}
