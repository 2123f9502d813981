using UnityEngine;

/// <summary>
/// The circular track drawn behind a tunnel turntable. It sits wherever its owner parents it.
/// </summary>
public class LevelDecorationCircle : EntityBase
{
    [SerializeField] private SpriteRenderer m_track;

    public override void OnDespawn()
    {
        if (m_track.NotNull())
        {
            m_track.enabled = true;
        }
    }
}
