using System;
using UnityEngine;

/// <summary>
/// Maps an input range linearly onto an output range, clamped at both ends.
/// </summary>
[Serializable]
public class RangeNormaliser
{
    [SerializeField] float m_inputMin = 0f;
    [SerializeField] float m_inputMax = 1f;
    [SerializeField] float m_outputMin = 0f;
    [SerializeField] float m_outputMax = 1f;

    public RangeNormaliser()
    {
    }

    public RangeNormaliser(float inputMin, float inputMax, float outputMin, float outputMax)
    {
        m_inputMin = inputMin;
        m_inputMax = inputMax;
        m_outputMin = outputMin;
        m_outputMax = outputMax;
    }

    public float GetOutput(float input)
    {
        return Mathf.Lerp(m_outputMin, m_outputMax, Mathf.InverseLerp(m_inputMin, m_inputMax, input));
    }
}
