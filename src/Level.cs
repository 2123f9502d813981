using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level: the title's start node, the column of nodes filled in above the camera during a
/// run, the daily challenge course, the pachinko board below the title, the background and the
/// camera targets. Nodes are entities; the level only decides where they go.
/// </summary>
public class Level : MonoBehaviour
{
    [Header("Parts")]
    [SerializeField] private HeadStartLevelEffect m_headStartLevelEffect;
    [SerializeField] private FriendKongRender m_friendKongRender;
    [SerializeField] private PrizeRack m_prizeRack;
    [SerializeField] private CharSelectLevel m_charSelect;
    [SerializeField] private ChallengeColors m_challengeColors = new ChallengeColors();
    [SerializeField] private Transform m_background;
    [SerializeField] private GameObject m_passage;

    [Header("Camera targets")]
    [SerializeField] private Transform m_camTargetPachinkoStart;
    [SerializeField] private Transform m_camTargetPachinkoWin;
    [SerializeField] private Transform m_camTargetPachinkoLose;
    [SerializeField] private Transform m_camTargetCharSelect;

    [Header("Layout")]
    [SerializeField] private Vector2 m_startNodePosition = new Vector2(0f, -3f);
    [SerializeField] private float m_nodeSpacing = 4f;
    [SerializeField] private float m_nodeStepX = 1.2f;
    [SerializeField] private float m_levelHalfWidth = 2.5f;
    /// <summary>
    /// How far above the top of the view nodes are filled in.
    /// </summary>
    [SerializeField] private float m_fillAhead = 4f;
    /// <summary>
    /// How far below the bottom of the view nodes are culled.
    /// </summary>
    [SerializeField] private float m_cullBelow = 3f;
    /// <summary>
    /// Every this many nodes of a run, a turn table or an obstacle stands beside the gap below the
    /// node, this far to the side of it.
    /// </summary>
    [SerializeField] private int m_pieceEvery = 3;
    [SerializeField] private float m_pieceSide = 2f;
    [SerializeField] private int m_challengeLength = 12;
    [SerializeField] private Vector2 m_pachinkoOrigin = new Vector2(0f, -60f);
    [SerializeField] private float m_pachinkoStartHeight = 5f;
    [SerializeField] private float m_pachinkoFloor = 6f;
    [SerializeField] private float m_backgroundParallax = 0.5f;

    private StartNode m_startNode;
    private Vector2 m_startNodeCurrentPos;
    private readonly List<GrabNode> m_nodes = new List<GrabNode>();
    private readonly List<EntityBase> m_pieces = new List<EntityBase>();
    private static readonly string[] s_obstacles = { nameof(ObstacleBasic), nameof(ObstacleDeathGun), nameof(ObstacleSquasher), nameof(LevelProjectile), nameof(ObstacleSaw), nameof(ChainChomp) };
    private int m_filled;
    private GrabNode m_finishNode;
    private float m_nextNodeY;
    private float m_coinHeight;
    private float m_lastNodeX;
    private bool m_filling;
    private bool m_fillPaused;
    private bool m_hidden;
    private float m_killHeight = float.NegativeInfinity;
    private float m_backgroundOffset;

    #region Properties

    public HeadStartLevelEffect HeadStartLevelEffect
    {
        get { return m_headStartLevelEffect; }
    }

    public FriendKongRender FriendKongRender
    {
        get { return m_friendKongRender; }
    }

    public PrizeRack PrizeRack
    {
        get { return m_prizeRack; }
    }

    public CharSelectLevel CharSelect
    {
        get { return m_charSelect; }
    }

    public ChallengeColors ChallengeColors
    {
        get { return m_challengeColors; }
    }

    public Transform CamTargetPachinkoStart
    {
        get { return m_camTargetPachinkoStart; }
    }

    public Transform CamTargetPachinkoWin
    {
        get { return m_camTargetPachinkoWin; }
    }

    public Transform CamTargetPachinkoLose
    {
        get { return m_camTargetPachinkoLose; }
    }

    public Transform CamTargetCharSelect
    {
        get { return m_camTargetCharSelect; }
    }

    /// <summary>
    /// A player below this height has fallen out of the level (the pachinko board's floor).
    /// </summary>
    internal float KillHeight
    {
        get { return m_killHeight; }
    }

    /// <summary>
    /// Where the player hangs on the title's start node: distance is measured from here.
    /// </summary>
    internal float StartHeight
    {
        get { return m_startNodePosition.y + CharacterDefines.NODE.y; }
    }

    #endregion

    #region Init

    public void Init()
    {
        PlaceCameraTargets();
        PlaceStartNode(m_startNodePosition);
        m_nextNodeY = m_startNodePosition.y + m_nodeSpacing;
        m_lastNodeX = m_startNodePosition.x;
    }

    public void PostInit()
    {
        m_backgroundOffset = 0f;
        LateUpdateLevel();
    }

    private void PlaceCameraTargets()
    {
        // The camera looks a few units above whatever it follows, so these sit below what they show.
        SetPosition(m_camTargetPachinkoStart, m_pachinkoOrigin + new Vector2(0f, -1f));
        SetPosition(m_camTargetPachinkoWin, m_pachinkoOrigin + new Vector2(0f, -4f));
        SetPosition(m_camTargetPachinkoLose, m_pachinkoOrigin + new Vector2(0f, -1f));
        SetPosition(m_camTargetCharSelect, m_startNodePosition);
    }

    private static void SetPosition(Transform target, Vector2 position)
    {
        if (target.NotNull())
        {
            target.position = position;
        }
    }

    #endregion

    #region Start node

    /// <summary>
    /// The start node, spawned again if something despawned it.
    /// </summary>
    public StartNode GetStartNode()
    {
        if (m_startNode.IsNull() || !m_startNode.IsSpawned)
        {
            m_startNode = Game.Entities.Spawn(EntityManager.GRAB_NODE, "tplStart", m_startNodeCurrentPos) as StartNode;
            if (m_startNode.NotNull())
            {
                m_startNode.SetHidden(m_hidden);
            }
        }
        return m_startNode;
    }

    private void PlaceStartNode(Vector2 position)
    {
        m_startNodeCurrentPos = position;
        StartNode node = GetStartNode();
        if (node.NotNull())
        {
            if (node.Grabber.NotNull())
            {
                node.Grabber.ForceDetach(false);
            }
            node.Transform.position = position;
        }
    }

    #endregion

    #region Sessions

    public void ClearLevel()
    {
        for (int i = 0; i < m_nodes.Count; i++)
        {
            if (m_nodes[i].NotNull() && m_nodes[i].IsSpawned)
            {
                m_nodes[i].Despawn();
            }
        }
        m_nodes.Clear();
        ClearPieces();
        m_finishNode = null;
        if (m_prizeRack.NotNull())
        {
            m_prizeRack.ClearBoard();
        }
        m_filling = false;
        m_fillPaused = false;
        m_killHeight = float.NegativeInfinity;
    }

    /// <summary>
    /// A normal run: only the start node until the player takes hold of it.
    /// </summary>
    public void InitSession()
    {
        ClearLevel();
        PlaceStartNode(m_startNodePosition);
        ResetFill(m_startNodePosition);
    }

    /// <summary>
    /// The daily challenge: a fixed course above the start node, the same all day (its layout
    /// follows the challenge's name), with the last node as the finish.
    /// </summary>
    internal void InitSessionChallenge()
    {
        ClearLevel();
        PlaceStartNode(m_startNodePosition);

        System.Random random = new System.Random(CourseSeed(Game.DailyChallengeManager.CurrentChallengeName));
        float x = m_startNodePosition.x;
        for (int i = 1; i <= m_challengeLength; i++)
        {
            float step = ((float)random.NextDouble() * 2f - 1f) * m_nodeStepX;
            x = Mathf.Clamp(x + step, -m_levelHalfWidth, m_levelHalfWidth);
            GrabNode node = SpawnNode(new Vector2(x, m_startNodePosition.y + i * m_nodeSpacing));
            if (i == m_challengeLength)
            {
                m_finishNode = node;
            }
        }
    }

    internal bool IsChallengeFinish(GrabNode node)
    {
        return node.NotNull() && node == m_finishNode;
    }

    private static int CourseSeed(string name)
    {
        // FNV-1a, so the course is the same on every run and every device.
        unchecked
        {
            int hash = (int)2166136261;
            if (name != null)
            {
                for (int i = 0; i < name.Length; i++)
                {
                    hash = (hash ^ name[i]) * 16777619;
                }
            }
            return hash;
        }
    }

    public void InitSessionPachinko()
    {
        ClearLevel();
        PlaceCameraTargets();
        PlaceStartNode(m_pachinkoOrigin + new Vector2(0f, m_pachinkoStartHeight));
        if (m_prizeRack.NotNull())
        {
            m_prizeRack.BuildBoard(m_pachinkoOrigin);
        }
        m_killHeight = m_pachinkoOrigin.y - m_pachinkoFloor;
    }

    /// <summary>
    /// The drop is about to start: the board is rebuilt if anything cleared it since.
    /// </summary>
    public void StartSessionPachinko()
    {
        GetStartNode();
        m_killHeight = m_pachinkoOrigin.y - m_pachinkoFloor;
        Sound.Play(SoundDefines.PACHINKO_ROLLUP);
    }

    #endregion

    #region Filling

    /// <summary>
    /// Starts filling nodes in above the camera. After a pause (the head start), filling picks up
    /// just above the player instead of where it stopped.
    /// </summary>
    public void CommenceLevelFill()
    {
        if (m_fillPaused && Game.Player.NotNullOrDespawned())
        {
            m_nextNodeY = Mathf.Max(m_nextNodeY, Game.Player.Position.y + m_nodeSpacing * 0.75f);
            m_lastNodeX = Mathf.Clamp(Game.Player.Position.x, -m_levelHalfWidth, m_levelHalfWidth);
        }
        m_fillPaused = false;
        m_filling = true;
    }

    public void PauseLevelFill()
    {
        m_filling = false;
        m_fillPaused = true;
    }

    /// <summary>
    /// Clears what is left of an earlier run above the start node. During a run it does nothing.
    /// </summary>
    public void ClearLevelAboveStart()
    {
        if (Game.State.IsPlaying)
        {
            return;
        }
        for (int i = 0; i < m_nodes.Count; i++)
        {
            if (m_nodes[i].NotNull() && m_nodes[i].IsSpawned && m_nodes[i] != m_finishNode && m_nodes[i].Grabber.IsNull())
            {
                m_nodes[i].Despawn();
            }
        }
        m_nodes.RemoveAll(n => n.IsNull() || !n.IsSpawned);
        ClearPieces();
        if (m_finishNode.IsNull() && Game.State.NormalMode)
        {
            ResetFill(m_startNodeCurrentPos);
        }
    }

    private void ResetFill(Vector2 from)
    {
        m_coinHeight = from.y;
        m_filled = 0;
        m_nextNodeY = from.y + m_nodeSpacing;
        m_lastNodeX = from.x;
        m_filling = false;
        m_fillPaused = false;
    }

    private void Fill()
    {
        float top = Game.Camera.Position.y + Game.Camera.HalfHeight + m_fillAhead;
        while (m_nextNodeY < top)
        {
            float x = Mathf.Clamp(m_lastNodeX + Random.Range(-m_nodeStepX, m_nodeStepX), -m_levelHalfWidth, m_levelHalfWidth);
            SpawnNode(new Vector2(x, m_nextNodeY));
            if (++m_filled % m_pieceEvery == 0)
            {
                float midX = (x + m_lastNodeX) * 0.5f;
                SpawnPiece(new Vector2(midX + (midX > 0f ? -m_pieceSide : m_pieceSide), m_nextNodeY - m_nodeSpacing * 0.5f));
            }
            m_lastNodeX = x;
            m_nextNodeY += m_nodeSpacing;
        }
    }

    /// <summary>
    /// Each node above the highest one caught so far holds a coin: true when catching this node
    /// takes it.
    /// </summary>
    internal bool TakeCoin(GrabNode node)
    {
        if (node.Position.y <= m_coinHeight)
        {
            return false;
        }
        m_coinHeight = node.Position.y;
        return true;
    }

    private GrabNode SpawnNode(Vector2 position)
    {
        GrabNode node = Game.Entities.Spawn(EntityManager.GRAB_NODE, EntityManager.NODE_TEMPLATE_LEVEL, position) as GrabNode;
        if (node.NotNull())
        {
            node.SetHidden(m_hidden);
            m_nodes.Add(node);
        }
        return node;
    }

    /// <summary>
    /// A turn table or one of the obstacle kinds, picked at random.
    /// </summary>
    private void SpawnPiece(Vector2 position)
    {
        int kind = Random.Range(0, s_obstacles.Length + 1);
        EntityBase piece = kind < s_obstacles.Length
            ? Game.Entities.Spawn(EntityManager.OBSTACLE, s_obstacles[kind], position)
            : Game.Entities.Spawn(EntityManager.TURN_TABLE, EntityManager.TURN_TABLE_TEMPLATE, position);
        if (piece.NotNull())
        {
            m_pieces.RemoveAll(p => !p.IsSpawned);
            m_pieces.Add(piece);
            Debug.Log("Level: " + (kind < s_obstacles.Length ? s_obstacles[kind] : "TurnTable") + " at " + position);
        }
    }

    private void ClearPieces()
    {
        for (int i = 0; i < m_pieces.Count; i++)
        {
            m_pieces[i].Despawn();
        }
        m_pieces.Clear();
    }

    private void Cull()
    {
        float bottom = Game.Camera.Position.y - Game.Camera.HalfHeight - m_cullBelow;
        for (int i = m_nodes.Count - 1; i >= 0; i--)
        {
            GrabNode node = m_nodes[i];
            if (node.IsNull() || !node.IsSpawned)
            {
                m_nodes.RemoveAt(i);
            }
            else if (node.Position.y < bottom && node.Grabber.IsNull())
            {
                node.Despawn();
                m_nodes.RemoveAt(i);
            }
        }
    }

    #endregion

    #region Updates

    /// <summary>
    /// Each frame of a normal run: drop what fell behind and record the height reached.
    /// </summary>
    public void UpdateLevel()
    {
        Cull();
        if (Game.Player.NotNullOrDespawned())
        {
            Game.State.Score.SetHeight(Game.Player.Position.y - StartHeight);
        }
    }

    /// <summary>
    /// After the camera has moved: fill in ahead of it and keep the background with it.
    /// </summary>
    public void LateUpdateLevel()
    {
        if (m_filling)
        {
            Fill();
        }

        if (m_background.NotNull() && Game.Camera.NotNull())
        {
            Vector3 position = m_background.position;
            position.y = Game.Camera.Position.y * m_backgroundParallax + m_backgroundOffset;
            m_background.position = position;
        }
    }

    /// <summary>
    /// Keeps the background where it was on screen after the camera jumps by deltaY.
    /// </summary>
    public void ShiftBackgroundPanels(float deltaY)
    {
        m_backgroundOffset += deltaY * (1f - m_backgroundParallax);
    }

    public void ShowPassage(bool show)
    {
        if (m_passage.NotNull())
        {
            m_passage.SetActive(show);
        }
    }

    public void Show()
    {
        SetHidden(false);
    }

    public void Hide()
    {
        SetHidden(true);
    }

    private void SetHidden(bool hidden)
    {
        m_hidden = hidden;
        if (m_background.NotNull())
        {
            m_background.gameObject.SetActive(!hidden);
        }
        if (m_startNode.NotNull() && m_startNode.IsSpawned)
        {
            m_startNode.SetHidden(hidden);
        }
        for (int i = 0; i < m_nodes.Count; i++)
        {
            if (m_nodes[i].NotNull() && m_nodes[i].IsSpawned)
            {
                m_nodes[i].SetHidden(hidden);
            }
        }
    }

    #endregion

    #region Revive

    /// <summary>
    /// The spawned node nearest to where the player died, or null.
    /// </summary>
    public GrabNode GetReviveNode(Vector2 deathPosition)
    {
        GrabNode best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < m_nodes.Count; i++)
        {
            GrabNode node = m_nodes[i];
            if (node.NotNull() && node.IsSpawned && node.gameObject.activeInHierarchy)
            {
                float dist = Vector2.Distance(node.Position, deathPosition);
                if (dist < bestDist)
                {
                    best = node;
                    bestDist = dist;
                }
            }
        }
        if (best == null && m_startNode.NotNull() && m_startNode.IsSpawned)
        {
            best = m_startNode;
        }
        return best;
    }

    /// <summary>
    /// The revive begins: obstacles clear away and the camera may come back down to the node.
    /// </summary>
    public void OnPlayerRevivedStart(GrabNode reviveNode)
    {
        Game.Entities.ReviveAll();
        Game.Camera.ResetMinHeight();
        if (reviveNode.NotNullOrDespawned())
        {
            Game.Entities.SpawnParticle(ParticleDefines.NODE_DUST, reviveNode.Transform.position);
        }
    }

    /// <summary>
    /// The player is back: the level carries on filling.
    /// </summary>
    public void OnPlayerRevivedAppear()
    {
        m_fillPaused = false;
        m_filling = true;
    }

    #endregion
}
