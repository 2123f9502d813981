// Stand-in for LeanTween's LTDescr (one tween: delay, ease, loops, completion, reading and writing its target): working replacement.
using System;
using UnityEngine;
using UnityEngine.UI;

public class LTDescr
{
    internal enum Kind
    {
        Call,
        Position,
        Position2D,
        LocalPosition,
        Anchored,
        Scale,
        Euler,
        LocalEuler,
        AroundWorld,
        AroundLocal,
        SpriteAlpha,
        GraphicAlpha,
        CanvasAlpha,
        SpriteColor,
        GraphicColor,
        TextColor
    }

    // Frame times summed in floats fall a hair short of whole seconds; within this a pass counts as done.
    const float TIME_TOLERANCE = 1e-4f;

    readonly Kind m_kind;
    readonly Component m_component;
    readonly float m_time;
    internal readonly GameObject m_target;
    // -1 tweens the whole vector; 0, 1, 2 tweens one axis, its value held in x.
    internal int m_axis = -1;
    internal Vector3 m_to;
    internal Color m_toColor;
    internal Vector3 m_rotationAxis;
    internal Action m_onComplete;
    internal bool m_paused;
    internal bool m_removed;

    Vector3 m_from;
    Color m_fromColor;
    bool m_hasFrom;
    float m_delay;
    float m_passed;
    bool m_started;
    bool m_reverse;
    int m_passesLeft;
    LeanTweenType m_ease = LeanTweenType.linear;
    AnimationCurve m_curve;
    LeanTweenType m_loopType = LeanTweenType.once;
    int m_loopCount;
    bool m_recursive = true;
    Quaternion m_startRotation;

    internal LTDescr(Kind kind, Component component, float time)
    {
        m_kind = kind;
        m_component = component;
        m_target = ReferenceEquals(component, null) ? null : component.gameObject;
        m_time = time;
    }

    #region Setters

    public LTDescr setDelay(float delay)
    {
        m_delay = delay;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        m_ease = easeType;
        m_curve = null;
        return this;
    }

    public LTDescr setEase(AnimationCurve easeCurve)
    {
        m_curve = easeCurve;
        return this;
    }

    public LTDescr setEaseInBack()
    {
        return setEase(LeanTweenType.easeInBack);
    }

    public LTDescr setEaseInOutSine()
    {
        return setEase(LeanTweenType.easeInOutSine);
    }

    public LTDescr setEaseOutElastic()
    {
        return setEase(LeanTweenType.easeOutElastic);
    }

    public LTDescr setEaseOutQuad()
    {
        return setEase(LeanTweenType.easeOutQuad);
    }

    public LTDescr setEaseOutSine()
    {
        return setEase(LeanTweenType.easeOutSine);
    }

    public LTDescr setFrom(float from)
    {
        return setFrom(new Vector3(from, 0f, 0f));
    }

    public LTDescr setFrom(Vector3 from)
    {
        m_from = from;
        m_hasFrom = true;
        return this;
    }

    /// <summary>Restarts from the start value each pass; forever unless setLoopCount gave a count.</summary>
    public LTDescr setLoopClamp()
    {
        m_loopType = LeanTweenType.clamp;
        if (m_loopCount == 0)
        {
            m_loopCount = -1;
        }
        return this;
    }

    /// <summary>Number of passes; 0 or less loops forever.</summary>
    public LTDescr setLoopCount(int loopCount)
    {
        m_loopCount = loopCount;
        if (m_loopType == LeanTweenType.once)
        {
            m_loopType = LeanTweenType.clamp;
        }
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        return setLoopPingPong(0);
    }

    /// <summary>Out and back the given number of times; 0 or less loops forever.</summary>
    public LTDescr setLoopPingPong(int loops)
    {
        m_loopType = LeanTweenType.pingPong;
        m_loopCount = loops > 0 ? loops * 2 : -1;
        return this;
    }

    /// <summary>once plays a single pass, pingPong reverses each pass, any other type restarts each pass.</summary>
    public LTDescr setLoopType(LeanTweenType loopType)
    {
        m_loopType = loopType;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        m_onComplete = onComplete;
        return this;
    }

    public LTDescr setRecursive(bool useRecursion)
    {
        m_recursive = useRecursion;
        return this;
    }

    #endregion

    #region Running

    internal void Tick(float dt)
    {
        if (m_kind != Kind.Call && m_component == null)
        {
            // The target was destroyed: the tween goes without a callback.
            LeanTween.Remove(this);
            return;
        }
        if (m_paused)
        {
            return;
        }
        if (m_delay > 0f)
        {
            m_delay -= dt;
            if (m_delay > TIME_TOLERANCE)
            {
                return;
            }
            dt = Mathf.Max(0f, -m_delay);
            m_delay = 0f;
        }
        if (!m_started)
        {
            Begin();
        }
        m_passed += dt;
        if (m_passed + TIME_TOLERANCE < m_time)
        {
            Apply(m_passed / m_time);
            return;
        }
        if (m_passesLeft == 1)
        {
            Apply(1f);
            LeanTween.Remove(this);
            CallOnComplete();
            return;
        }
        if (m_passesLeft > 1)
        {
            m_passesLeft--;
        }
        if (m_loopType == LeanTweenType.pingPong)
        {
            m_reverse = !m_reverse;
        }
        m_passed = m_time > 0f ? Mathf.Max(0f, (m_passed - m_time) % m_time) : 0f;
        Apply(m_time > 0f ? m_passed / m_time : 0f);
    }

    internal void CallOnComplete()
    {
        if (m_onComplete == null)
        {
            return;
        }
        try
        {
            m_onComplete();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>Runs once the delay is over: the start value is taken from the target now unless setFrom gave one.</summary>
    void Begin()
    {
        m_started = true;
        m_passesLeft = m_loopType == LeanTweenType.once ? 1 : (m_loopCount > 0 ? m_loopCount : -1);
        if (m_kind == Kind.Call)
        {
            return;
        }
        if (IsColour)
        {
            m_fromColor = ReadColour();
            return;
        }
        if (m_kind == Kind.AroundWorld)
        {
            m_startRotation = m_component.transform.rotation;
        }
        else if (m_kind == Kind.AroundLocal)
        {
            m_startRotation = m_component.transform.localRotation;
        }
        if (!m_hasFrom)
        {
            Vector3 current = Read();
            m_from = m_axis < 0 ? current : new Vector3(GetAxis(current, m_axis), 0f, 0f);
        }
        if (m_kind == Kind.Position2D)
        {
            m_to.z = m_from.z;
        }
    }

    void Apply(float ratio)
    {
        if (m_kind == Kind.Call)
        {
            return;
        }
        float t = m_reverse ? 1f - ratio : ratio;
        float e = m_curve != null ? m_curve.Evaluate(t) : LeanTween.Ease(m_ease, t);
        if (IsColour)
        {
            Color a = m_fromColor;
            Color b = m_toColor;
            WriteColour(new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e));
            return;
        }
        Write(m_from + (m_to - m_from) * e);
    }

    #endregion

    #region Target

    bool IsColour
    {
        get { return m_kind == Kind.SpriteColor || m_kind == Kind.GraphicColor || m_kind == Kind.TextColor; }
    }

    T[] Components<T>()
    {
        return m_recursive ? m_component.GetComponentsInChildren<T>(true) : m_component.GetComponents<T>();
    }

    Vector3 Read()
    {
        Transform transform = m_component.transform;
        switch (m_kind)
        {
            case Kind.Position:
            case Kind.Position2D:
                return transform.position;
            case Kind.LocalPosition:
                return transform.localPosition;
            case Kind.Anchored:
                return ((RectTransform)transform).anchoredPosition;
            case Kind.Scale:
                return transform.localScale;
            case Kind.Euler:
                return transform.eulerAngles;
            case Kind.LocalEuler:
                return transform.localEulerAngles;
            case Kind.SpriteAlpha:
                SpriteRenderer[] sprites = Components<SpriteRenderer>();
                return new Vector3(sprites.Length > 0 ? sprites[0].color.a : m_to.x, 0f, 0f);
            case Kind.GraphicAlpha:
                Graphic[] graphics = Components<Graphic>();
                return new Vector3(graphics.Length > 0 ? graphics[0].color.a : m_to.x, 0f, 0f);
            case Kind.CanvasAlpha:
                return new Vector3(((CanvasGroup)m_component).alpha, 0f, 0f);
            default:
                // rotateAround counts degrees added from zero.
                return Vector3.zero;
        }
    }

    void Write(Vector3 value)
    {
        Transform transform = m_component.transform;
        if (m_axis >= 0)
        {
            value = SetAxis(Read(), m_axis, value.x);
        }
        switch (m_kind)
        {
            case Kind.Position:
            case Kind.Position2D:
                transform.position = value;
                break;
            case Kind.LocalPosition:
                transform.localPosition = value;
                break;
            case Kind.Anchored:
                ((RectTransform)transform).anchoredPosition = value;
                break;
            case Kind.Scale:
                transform.localScale = value;
                break;
            case Kind.Euler:
                transform.eulerAngles = value;
                break;
            case Kind.LocalEuler:
                transform.localEulerAngles = value;
                break;
            case Kind.AroundWorld:
                transform.rotation = Quaternion.AngleAxis(value.x, m_rotationAxis) * m_startRotation;
                break;
            case Kind.AroundLocal:
                transform.localRotation = m_startRotation * Quaternion.AngleAxis(value.x, m_rotationAxis);
                break;
            // Only SpriteRenderer colours are faded here; LeanTween's alpha also fades the
            // material colour of other renderers.
            case Kind.SpriteAlpha:
                foreach (SpriteRenderer sprite in Components<SpriteRenderer>())
                {
                    Color c = sprite.color;
                    c.a = value.x;
                    sprite.color = c;
                }
                break;
            case Kind.GraphicAlpha:
                foreach (Graphic graphic in Components<Graphic>())
                {
                    Color c = graphic.color;
                    c.a = value.x;
                    graphic.color = c;
                }
                break;
            case Kind.CanvasAlpha:
                ((CanvasGroup)m_component).alpha = value.x;
                break;
        }
    }

    Color ReadColour()
    {
        switch (m_kind)
        {
            case Kind.SpriteColor:
                SpriteRenderer[] sprites = Components<SpriteRenderer>();
                return sprites.Length > 0 ? sprites[0].color : m_toColor;
            case Kind.GraphicColor:
                Graphic[] graphics = Components<Graphic>();
                return graphics.Length > 0 ? graphics[0].color : m_toColor;
            default:
                Text[] texts = Components<Text>();
                return texts.Length > 0 ? texts[0].color : m_toColor;
        }
    }

    void WriteColour(Color colour)
    {
        switch (m_kind)
        {
            case Kind.SpriteColor:
                foreach (SpriteRenderer sprite in Components<SpriteRenderer>())
                {
                    sprite.color = colour;
                }
                break;
            case Kind.GraphicColor:
                foreach (Graphic graphic in Components<Graphic>())
                {
                    graphic.color = colour;
                }
                break;
            default:
                foreach (Text text in Components<Text>())
                {
                    text.color = colour;
                }
                break;
        }
    }

    static float GetAxis(Vector3 v, int axis)
    {
        return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }

    static Vector3 SetAxis(Vector3 v, int axis, float value)
    {
        if (axis == 0)
        {
            v.x = value;
        }
        else if (axis == 1)
        {
            v.y = value;
        }
        else
        {
            v.z = value;
        }
        return v;
    }

    #endregion
}
