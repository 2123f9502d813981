using UnityEngine;

/// <summary>
/// The follow camera. It eases towards a point a little above its target, framed left, right or
/// centre. On the title it never drops below its resting height; during a normal or daily run it
/// never comes back down, so a player who falls leaves the view.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public enum OffsetType
    {
        NORMAL,
        LEFT,
        RIGHT
    }

    private enum CollisionMode
    {
        MAIN_TITLE,
        GAME
    }

    [SerializeField] private float m_startPos = 0f;
    [SerializeField] private float m_orthographicSize = 8f;
    /// <summary>
    /// Share of the remaining distance covered each 60th of a second.
    /// </summary>
    [SerializeField] private float m_lerpFactor = 0.1f;
    /// <summary>
    /// How far above its target the camera looks.
    /// </summary>
    [SerializeField] private float m_lookAhead = 3f;
    [SerializeField] private float m_passageOffset = 1.5f;
    [SerializeField] private CameraNudgeZoom m_nudgeZoom = new CameraNudgeZoom();

    private const float DEPTH = -10f;

    private Camera m_camera;
    private Transform m_target;
    private bool m_followX;
    private float? m_lerpOverride;
    private OffsetType m_offsetType = OffsetType.NORMAL;
    private CollisionMode m_collision = CollisionMode.MAIN_TITLE;
    private Vector3 m_basePosition;
    private float m_minHeight = float.NegativeInfinity;

    public Vector3 Position
    {
        get { return transform.position; }
    }

    /// <summary>
    /// The camera's resting height on the title.
    /// </summary>
    public float StartPos
    {
        get { return m_startPos; }
    }

    public OffsetType CurrentOffsetType
    {
        get { return m_offsetType; }
    }

    public CameraNudgeZoom NudgeZoom
    {
        get { return m_nudgeZoom; }
    }

    private GameObject m_cullZone;

    internal GameObject CullZone
    {
        get { return m_cullZone; }
    }

    /// <summary>
    /// Half the height of the view in world units.
    /// </summary>
    internal float HalfHeight
    {
        get { return m_orthographicSize; }
    }

    public void Init()
    {
        m_camera = GetComponent<Camera>();
        if (m_camera == null)
        {
            m_camera = gameObject.AddComponent<Camera>();
        }
        m_camera.orthographic = true;
        m_camera.orthographicSize = m_orthographicSize;
        if (m_nudgeZoom == null)
        {
            m_nudgeZoom = new CameraNudgeZoom();
        }

        m_basePosition = new Vector3(OffsetX(m_offsetType), m_startPos, DEPTH);
        transform.position = m_basePosition;
        // Below the view: what a falling player dies against.
        m_cullZone = new GameObject("cull");
        m_cullZone.tag = "Cull";
        m_cullZone.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Follows target (null stops following). snap jumps there now; lerpFactor overrides the follow
    /// speed until the next SetTarget; followX follows the target sideways too instead of keeping
    /// the passage framing.
    /// </summary>
    public void SetTarget(Transform target, bool snap = false, float? lerpFactor = null, bool followX = false)
    {
        m_target = target;
        m_lerpOverride = lerpFactor;
        m_followX = followX;
        if (snap && target.NotNull())
        {
            m_basePosition = Desired();
            ApplyPosition();
        }
    }

    /// <summary>
    /// A temporary follow speed, until the next SetTarget.
    /// </summary>
    public void OverrideLerpFactor(float lerpFactor)
    {
        m_lerpOverride = lerpFactor;
    }

    public void SetupPassageOffset(OffsetType offset, bool instant)
    {
        m_offsetType = offset;
        if (instant)
        {
            m_basePosition.x = OffsetX(offset);
            ApplyPosition();
        }
    }

    /// <summary>
    /// Lets the camera come back down again after a run.
    /// </summary>
    public void ResetMinHeight()
    {
        m_minHeight = float.NegativeInfinity;
    }

    /// <summary>
    /// Free movement for the pachinko board below the title.
    /// </summary>
    public void SetCollisionGame()
    {
        m_collision = CollisionMode.GAME;
    }

    /// <summary>
    /// The title: the camera stays at or above its resting height.
    /// </summary>
    public void SetCollisionMainTitle()
    {
        m_collision = CollisionMode.MAIN_TITLE;
    }

    public void ShiftPosition(float deltaY)
    {
        m_basePosition.y += deltaY;
        if (!float.IsNegativeInfinity(m_minHeight))
        {
            m_minHeight += deltaY;
        }
        ApplyPosition();
    }

    public void LateUpdateCamera()
    {
        float deltaTime = Time.deltaTime;
        Vector3 desired = m_target.NotNull() ? Desired() : new Vector3(OffsetX(m_offsetType), m_basePosition.y, DEPTH);
        desired = Clamp(desired);

        float lerp = m_lerpOverride.HasValue ? m_lerpOverride.Value : m_lerpFactor;
        float t = 1f - Mathf.Pow(1f - Mathf.Clamp01(lerp), deltaTime * 60f);
        m_basePosition = Vector3.Lerp(m_basePosition, desired, t);

        if (IsRunClimbing())
        {
            // From where the camera is heading, so after a reset it may still come down to its target.
            m_minHeight = Mathf.Max(m_minHeight, desired.y);
        }

        m_nudgeZoom.UpdateNudge(deltaTime);
        ApplyPosition();
    }

    private Vector3 Desired()
    {
        Vector3 target = m_target.position;
        float x = m_followX ? target.x : OffsetX(m_offsetType);
        return Clamp(new Vector3(x, target.y + m_lookAhead, DEPTH));
    }

    private Vector3 Clamp(Vector3 desired)
    {
        if (m_collision == CollisionMode.MAIN_TITLE && !Game.State.IsPlaying)
        {
            desired.y = Mathf.Max(desired.y, m_startPos);
        }
        if (IsRunClimbing())
        {
            desired.y = Mathf.Max(desired.y, m_minHeight);
        }
        return desired;
    }

    /// <summary>
    /// During a normal or daily run the camera only climbs.
    /// </summary>
    private static bool IsRunClimbing()
    {
        return Game.State.IsPlaying && !Game.State.PachinkoMode;
    }

    private float OffsetX(OffsetType offset)
    {
        switch (offset)
        {
            case OffsetType.LEFT:
                return -m_passageOffset;
            case OffsetType.RIGHT:
                return m_passageOffset;
            default:
                return 0f;
        }
    }

    private void ApplyPosition()
    {
        Vector2 nudge = m_nudgeZoom != null ? m_nudgeZoom.Offset : Vector2.zero;
        transform.position = new Vector3(m_basePosition.x + nudge.x, m_basePosition.y + nudge.y, DEPTH);
        if (m_camera.NotNull())
        {
            float zoom = m_nudgeZoom != null ? m_nudgeZoom.Zoom : 0f;
            m_camera.orthographicSize = m_orthographicSize * (1f - zoom);
        }
    }
}
