/*
 * Shakes an object by adding a CameraShake offset to its starting local position every frame.
 * StartShake begins a cosine shake with a linear fade using the inspector values, and it can also
 * run on enable.
 */
using UnityEngine;

public class AnimateShake : MonoBehaviour
{
    [SerializeField] float m_magnitude;
    [SerializeField] float m_period;
    [SerializeField] float m_time;

    [SerializeField] bool m_triggerOnEnabled = false;

    Vector2 m_originalPosition;

    CameraShake m_shake = new CameraShake();


    void Awake()
    {
        m_originalPosition = (Vector2)transform.localPosition;
    }

    void OnEnable()
    {
        if (m_triggerOnEnabled)
        {
            StartShake();
        }
    }

    public void StartShake()
    {
        m_shake.StartShake(m_magnitude, m_period, m_time, CameraShake.ShakeFade.LINEAR, CameraShake.ShakeMovement.COS);
    }

    void Update()
    {
        m_shake.UpdateShake();
        // The position captured in Awake is reapplied here every frame, which overrides any other
        // movement of this object.
        transform.localPosition = m_originalPosition + m_shake.Offset;
    }
}
