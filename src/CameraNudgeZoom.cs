using System;
using UnityEngine;

/// <summary>
/// A short nudge of the camera towards a point that springs back, with a slight zoom in while it
/// lasts.
/// </summary>
[Serializable]
public class CameraNudgeZoom
{
    [SerializeField] private float m_duration = 0.4f;
    [SerializeField] private float m_distance = 0.3f;
    [SerializeField] private float m_zoom = 0.05f;

    private Vector2 m_direction;
    private float m_timer = -1f;

    /// <summary>
    /// The offset to add to the camera position this frame.
    /// </summary>
    internal Vector2 Offset { get; private set; }

    /// <summary>
    /// How much to shrink the view this frame, as a fraction.
    /// </summary>
    internal float Zoom { get; private set; }

    public void StartNudge(Vector2 worldPos)
    {
        Vector2 from = Game.Camera.NotNull() ? (Vector2)Game.Camera.Position : Vector2.zero;
        m_direction = (worldPos - from).normalized;
        m_timer = 0f;
    }

    internal void UpdateNudge(float deltaTime)
    {
        if (m_timer < 0f)
        {
            Offset = Vector2.zero;
            Zoom = 0f;
            return;
        }

        m_timer += deltaTime;
        if (m_timer >= m_duration)
        {
            m_timer = -1f;
            Offset = Vector2.zero;
            Zoom = 0f;
            return;
        }

        // Out and back in one hump.
        float amount = Mathf.Sin(m_timer / m_duration * Mathf.PI);
        Offset = m_direction * (m_distance * amount);
        Zoom = m_zoom * amount;
    }
}
