/*
 * Wraps an inspector-set AnimationCurve so other components can sample it.
 */
using UnityEngine;

public class AnimationCurvePrefab : MonoBehaviour
{
    [SerializeField] AnimationCurve m_curve;

    public float Evaluate(float input)
    {
        return m_curve.Evaluate(input);
    }
}
