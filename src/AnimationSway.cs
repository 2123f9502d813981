/*
 * Rocks an object back and forth between two Euler rotations with a ping-pong LeanTween, after a
 * delay. It is eased by the curve when one is set and by the tween type otherwise, and its
 * rotation is put back when the component is disabled.
 */
using UnityEngine;

public class AnimationSway : MonoBehaviour
{
    public GameObject m_itemToAnimate = null;
    public Quaternion m_startingRotation;
    public Vector3 m_fromRotationDegrees;
    public Vector3 m_toRotationDegrees;
    public float m_moveTime;
    public float m_delayBetweenRepeat;

    public AnimationCurve m_animationCurve;
    public LeanTweenType m_leanTweenType;

    void Start()
    {
    }

    void OnEnable()
    {
        if (m_itemToAnimate.NotNull())
        {
            // The world rotation is stored before tweening so that OnDisable can restore it.
            m_startingRotation = m_itemToAnimate.transform.rotation;
        }
        AnimateObject();
    }

    void AnimateObject()
    {
        if (m_itemToAnimate.NotNull())
        {
            // The two branches differ only in the ease passed to setEase.
            if (m_animationCurve.IsNull())
            {
                LeanTween.rotate(m_itemToAnimate,
                        m_toRotationDegrees,
                        m_moveTime)
                .setEase(m_leanTweenType)
                .setFrom(m_fromRotationDegrees)
                .setDelay(m_delayBetweenRepeat)
                .setLoopPingPong();
            }
            else
            {
                LeanTween.rotate(m_itemToAnimate,
                        m_toRotationDegrees,
                        m_moveTime)
                .setEase(m_animationCurve)
                .setFrom(m_fromRotationDegrees)
                .setDelay(m_delayBetweenRepeat)
                .setLoopPingPong();
            }
        }
    }
    void OnDisable()
    {
        if (m_itemToAnimate.NotNull())
        {
            // Cancelling before restoring keeps a running tween from rotating the object away
            // again.
            LeanTween.cancel(m_itemToAnimate);
            m_itemToAnimate.transform.rotation = m_startingRotation;
        }
    }
}
