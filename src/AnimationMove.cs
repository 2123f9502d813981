/*
 * Moves an object between two local positions every frame. SHAWING makes repeating one-second
 * eased trips with a pause between them, and HOVER drifts continuously on a sine wave whose period
 * is m_delayBetweenRepeat. Enabling or disabling the component resets the object to the start
 * position.
 */
using System.Linq;
using UnityEngine;

public class AnimationMove : MonoBehaviour
{
    public GameObject m_itemToAnimate = null;
    public Vector3 m_fromPosition;
    public Vector3 m_toPosition;
    public float m_delayBetweenRepeat;

    float m_progress;

    public enum MoveSyle { SHAWING, HOVER};

    [SerializeField] MoveSyle m_moveStyle = MoveSyle.SHAWING; //Shawings by default

    void OnEnable()
    {
        Init();
    }

    void Init()
    {
        // Starting SHAWING at -0.5 holds the object at the start for half a second, because the
        // eased input is clamped to zero.
        m_progress = m_moveStyle == MoveSyle.SHAWING ? -0.5f : 0;
        m_itemToAnimate.transform.localPosition = m_fromPosition;
    }

    void OnDisable()
    {
        Init();
    }

    void Update()
    {
        m_progress += Time.deltaTime;

        switch (m_moveStyle)
        {
            case MoveSyle.SHAWING:
                float p = LeanTween.easeInOutCubic(0,1,Mathf.Max(0,m_progress));

                m_itemToAnimate.transform.localPosition = Vector3.Lerp(m_fromPosition, m_toPosition, p);

                if (m_progress >= 1)
                {
                    // The negative progress becomes the wait before the next trip, and the object
                    // snaps back to the start meanwhile.
                    m_progress = -m_delayBetweenRepeat;
                }
                break;
            case MoveSyle.HOVER:
                if (m_delayBetweenRepeat > 0)
                {
                    // Wrapping keeps progress within one period, and at zero the sine term is
                    // zero.
                    m_progress = m_progress % m_delayBetweenRepeat;
                    m_itemToAnimate.transform.localPosition = Vector3.Lerp(m_fromPosition, m_toPosition, Mathf.Sin(m_progress * Mathf.PI * 2 / m_delayBetweenRepeat).Map(-1,1,0,1));
                }
                else
                {
                    m_itemToAnimate.transform.localPosition = m_fromPosition;
                }
                break;
        }

    }
}
