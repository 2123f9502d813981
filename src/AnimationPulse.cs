/*
 * Scales an object from one size to another with LeanTween using an inspector curve. The tween
 * loops a set number of times and starts on enable or when AnimateObject is called.
 */
using UnityEngine;

public class AnimationPulse : MonoBehaviour
{
    public GameObject m_itemToAnimate = null;
    public Vector3 m_fromScaleSize;
    public Vector3 m_toScaleSize;
    public float m_moveTime;
    public int m_LoopCounter;
    public float m_delayBetweenRepeat;

    public AnimationCurve m_AnimationCurve;
    public bool animateOnAwake = true;

    void Start()
    {
    }

    void OnEnable()
    {
        if (animateOnAwake)
        {
            AnimateObject();
        }
    }

    public void AnimateObject()
    {
        
        // An inactive object is skipped, so nothing plays until AnimateObject runs again.
        if (m_itemToAnimate.NotNull() && m_itemToAnimate.activeInHierarchy)
        {


            LeanTween.scale(m_itemToAnimate,
                    m_toScaleSize,
                    m_moveTime)
                .setEase(m_AnimationCurve)
                .setFrom(m_fromScaleSize)
                .setLoopCount(m_LoopCounter)
                .setLoopType(LeanTweenType.linear);
        }
    }
    void OnDisable()
    {
        // Stops the tween but does not restore the scale.
        LeanTween.cancel(m_itemToAnimate);
    }
}
