// Stand-in for the LeanTween tweening plug-in (scheduler, tween factories, easing maths): working replacement.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed,
    linear,
    easeOutQuad,
    easeInQuad,
    easeInOutQuad,
    easeInCubic,
    easeOutCubic,
    easeInOutCubic,
    easeInQuart,
    easeOutQuart,
    easeInOutQuart,
    easeInQuint,
    easeOutQuint,
    easeInOutQuint,
    easeInSine,
    easeOutSine,
    easeInOutSine,
    easeInExpo,
    easeOutExpo,
    easeInOutExpo,
    easeInCirc,
    easeOutCirc,
    easeInOutCirc,
    easeInBounce,
    easeOutBounce,
    easeInOutBounce,
    easeInBack,
    easeOutBack,
    easeInOutBack,
    easeInElastic,
    easeOutElastic,
    easeInOutElastic,
    easeSpring,
    easeShake,
    punch,
    once,
    clamp,
    pingPong,
    animationCurve
}

public class LeanTween : MonoBehaviour
{
    static readonly List<LTDescr> s_tweens = new List<LTDescr>();
    static LeanTween s_instance;

    #region Scheduler

    /// <summary>
    /// Unlike LeanTween, this stub does not keep the ticking object with DontDestroyOnLoad, so
    /// loading a scene destroys it and drops every running tween.
    /// </summary>
    public static void init()
    {
        if (s_instance != null)
        {
            return;
        }
        // The ticking object is gone (first use, or a scene reset destroyed it): its tweens went with it.
        s_tweens.Clear();
        GameObject go = new GameObject("~LeanTween");
        s_instance = go.AddComponent<LeanTween>();
    }

    void Update()
    {
        if (this != s_instance)
        {
            return;
        }
        float dt = Time.deltaTime;
        foreach (LTDescr tween in Current())
        {
            // A callback earlier in this frame may have cancelled it.
            if (!tween.m_removed)
            {
                tween.Tick(dt);
            }
        }
    }

    static LTDescr[] Current()
    {
        if (s_instance == null)
        {
            s_tweens.Clear();
        }
        return s_tweens.ToArray();
    }

    /// <summary>
    /// There is no cap on live tweens here; LeanTween preallocates a fixed number of tweens, which
    /// init can set, and logs an error when they run out.
    /// </summary>
    static LTDescr Add(LTDescr tween)
    {
        init();
        s_tweens.Add(tween);
        return tween;
    }

    internal static void Remove(LTDescr tween)
    {
        tween.m_removed = true;
        s_tweens.Remove(tween);
    }

    public static void cancel(GameObject gameObject)
    {
        cancel(gameObject, false);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (ReferenceEquals(gameObject, null))
        {
            return;
        }
        foreach (LTDescr tween in Current())
        {
            if (ReferenceEquals(tween.m_target, gameObject) && !tween.m_removed)
            {
                Remove(tween);
                if (callOnComplete)
                {
                    tween.CallOnComplete();
                }
            }
        }
    }

    public static void cancelAll(bool callComplete)
    {
        foreach (LTDescr tween in Current())
        {
            if (!tween.m_removed)
            {
                Remove(tween);
                if (callComplete)
                {
                    tween.CallOnComplete();
                }
            }
        }
    }

    public static void pause(GameObject gameObject)
    {
        SetPaused(gameObject, true);
    }

    public static void resume(GameObject gameObject)
    {
        SetPaused(gameObject, false);
    }

    static void SetPaused(GameObject gameObject, bool paused)
    {
        foreach (LTDescr tween in Current())
        {
            if (!ReferenceEquals(gameObject, null) && ReferenceEquals(tween.m_target, gameObject))
            {
                tween.m_paused = paused;
            }
        }
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        LTDescr tween = new LTDescr(LTDescr.Kind.Call, null, delayTime);
        tween.m_onComplete = callback;
        return Add(tween);
    }

    #endregion

    #region Tweens

    static LTDescr Tween(LTDescr.Kind kind, Component component, int axis, Vector3 to, float time)
    {
        LTDescr tween = new LTDescr(kind, component, time);
        tween.m_axis = axis;
        tween.m_to = to;
        return Add(tween);
    }

    static LTDescr Tween(LTDescr.Kind kind, GameObject gameObject, int axis, Vector3 to, float time)
    {
        return Tween(kind, ReferenceEquals(gameObject, null) ? null : gameObject.transform, axis, to, time);
    }

    static LTDescr Tint(LTDescr.Kind kind, Component component, Color to, float time)
    {
        LTDescr tween = new LTDescr(kind, component, time);
        tween.m_toColor = to;
        return Add(tween);
    }

    public static LTDescr move(GameObject gameObject, Vector2 to, float time)
    {
        return Tween(LTDescr.Kind.Position2D, gameObject, -1, to, time);
    }

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        return Tween(LTDescr.Kind.Anchored, rectTrans, -1, to, time);
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Position, gameObject, 0, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Position, gameObject, 1, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveY(RectTransform rectTrans, float to, float time)
    {
        return Tween(LTDescr.Kind.Anchored, rectTrans, 1, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveZ(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Position, gameObject, 2, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Tween(LTDescr.Kind.LocalPosition, gameObject, -1, to, time);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.LocalPosition, gameObject, 0, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.LocalPosition, gameObject, 1, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.LocalPosition, gameObject, 2, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Tween(LTDescr.Kind.Scale, gameObject, -1, to, time);
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return Tween(LTDescr.Kind.Scale, rectTrans, -1, to, time);
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Scale, gameObject, 0, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Scale, gameObject, 1, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr scaleZ(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Scale, gameObject, 2, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        return Tween(LTDescr.Kind.Euler, gameObject, -1, to, time);
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Tween(LTDescr.Kind.LocalEuler, gameObject, -1, to, time);
    }

    public static LTDescr rotateX(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Euler, gameObject, 0, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr rotateY(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Euler, gameObject, 1, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.Euler, gameObject, 2, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr tween = Tween(LTDescr.Kind.AroundWorld, gameObject, -1, new Vector3(add, 0f, 0f), time);
        tween.m_rotationAxis = axis;
        return tween;
    }

    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr tween = Tween(LTDescr.Kind.AroundLocal, gameObject, -1, new Vector3(add, 0f, 0f), time);
        tween.m_rotationAxis = axis;
        return tween;
    }

    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return Tween(LTDescr.Kind.SpriteAlpha, gameObject, -1, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        return Tween(LTDescr.Kind.GraphicAlpha, rectTrans, -1, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float alpha, float time)
    {
        return Tween(LTDescr.Kind.CanvasAlpha, canvasGroup, -1, new Vector3(alpha, 0f, 0f), time);
    }

    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        return Tint(LTDescr.Kind.SpriteColor, ReferenceEquals(gameObject, null) ? null : gameObject.transform, to, time);
    }

    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        return Tint(LTDescr.Kind.GraphicColor, rectTrans, to, time);
    }

    public static LTDescr textColor(RectTransform rectTransform, Color to, float time)
    {
        return Tint(LTDescr.Kind.TextColor, rectTransform, to, time);
    }

    #endregion

    #region Easing

    public static float easeInOutCubic(float start, float end, float val)
    {
        return EvaluateTween(LeanTweenType.easeInOutCubic, start, end, val);
    }

    public static float easeOutBounce(float start, float end, float val)
    {
        return EvaluateTween(LeanTweenType.easeOutBounce, start, end, val);
    }

    public static float easeOutExpo(float start, float end, float val)
    {
        return EvaluateTween(LeanTweenType.easeOutExpo, start, end, val);
    }

    public static float EvaluateTween(LeanTweenType type, float start, float end, float val)
    {
        return start + (end - start) * Ease(type, val);
    }

    /// <summary>Eased progress for normalised time t (0 gives 0, 1 gives 1); loop types and notUsed are linear.</summary>
    internal static float Ease(LeanTweenType type, float t)
    {
        const float back = 1.70158f;
        const float backInOut = back * 1.525f;
        const float pi = Mathf.PI;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(2f - 2f * t, 2f) / 2f;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 3f) / 2f;
            case LeanTweenType.easeInQuart: return t * t * t * t;
            case LeanTweenType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
            case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 4f) / 2f;
            case LeanTweenType.easeInQuint: return t * t * t * t * t;
            case LeanTweenType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
            case LeanTweenType.easeInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 5f) / 2f;
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * pi / 2f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * pi / 2f);
            case LeanTweenType.easeInOutSine: return (1f - Mathf.Cos(pi * t)) / 2f;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, 10f - 20f * t)) / 2f;
            case LeanTweenType.easeInCirc: return 1f - Root(1f - t * t);
            case LeanTweenType.easeOutCirc: return Root(1f - (t - 1f) * (t - 1f));
            case LeanTweenType.easeInOutCirc:
                return t < 0.5f ? (1f - Root(1f - 4f * t * t)) / 2f : (Root(1f - Mathf.Pow(2f - 2f * t, 2f)) + 1f) / 2f;
            case LeanTweenType.easeInBounce: return 1f - BounceOut(1f - t);
            case LeanTweenType.easeOutBounce: return BounceOut(t);
            case LeanTweenType.easeInOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
            case LeanTweenType.easeInBack: return (back + 1f) * t * t * t - back * t * t;
            case LeanTweenType.easeOutBack: return 1f + (back + 1f) * Mathf.Pow(t - 1f, 3f) + back * Mathf.Pow(t - 1f, 2f);
            case LeanTweenType.easeInOutBack:
                if (t < 0.5f)
                {
                    return Mathf.Pow(2f * t, 2f) * ((backInOut + 1f) * 2f * t - backInOut) / 2f;
                }
                return (Mathf.Pow(2f * t - 2f, 2f) * ((backInOut + 1f) * (2f * t - 2f) + backInOut) + 2f) / 2f;
            case LeanTweenType.easeInElastic:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * 2f * pi / 3f);
            case LeanTweenType.easeOutElastic:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * 2f * pi / 3f) + 1f;
            case LeanTweenType.easeInOutElastic:
                if (t <= 0f || t >= 1f)
                {
                    return t <= 0f ? 0f : 1f;
                }
                float wave = Mathf.Sin((20f * t - 11.125f) * 2f * pi / 4.5f);
                return t < 0.5f ? -Mathf.Pow(2f, 20f * t - 10f) * wave / 2f : Mathf.Pow(2f, 10f - 20f * t) * wave / 2f + 1f;
            // Damped oscillations: spring settles on the end value, punch and shake swing about the start and return to it.
            case LeanTweenType.easeSpring: return 1f - Mathf.Cos(4.5f * pi * t) * Mathf.Exp(-6f * t);
            // punch and easeShake are plain formulas in this stub, and so is easeSpring above;
            // LeanTween drives punch and shake with fixed AnimationCurves and uses a different
            // spring formula, so the shapes differ.
            case LeanTweenType.punch: return Mathf.Sin(3f * pi * t) * (1f - t);
            case LeanTweenType.easeShake: return Mathf.Sin(8f * pi * t) * (1f - t);
            default: return t;
        }
    }

    static float Root(float f)
    {
        return Mathf.Sqrt(Mathf.Max(0f, f));
    }

    static float BounceOut(float t)
    {
        const float k = 7.5625f;
        const float d = 2.75f;
        if (t < 1f / d)
        {
            return k * t * t;
        }
        if (t < 2f / d)
        {
            t -= 1.5f / d;
            return k * t * t + 0.75f;
        }
        if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            return k * t * t + 0.9375f;
        }
        t -= 2.625f / d;
        return k * t * t + 0.984375f;
    }

    #endregion
}
