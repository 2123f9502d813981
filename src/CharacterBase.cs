using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The swinging character. Attached, it swings below its node like a pendulum; a tap slings it off
/// along the rope through the node, and it flies under gravity until its hands come within a
/// node's catch radius. A player that falls below the camera's view, or below the level's floor,
/// dies. Only the player talks to the game state; other characters (render boxes, friend renders)
/// just hang or fall.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class CharacterBase : EntityTemplated<CharacterTemplate>
{
    [SerializeField] private SpriteRenderer m_body;
    [SerializeField] private GameObject m_arms;
    [SerializeField] private GameObject m_grabbers;
    [SerializeField] private SpriteRenderer m_hat;

    /// <summary>
    /// Distance from the hands (at the node) down to the character's centre.
    /// </summary>
    private const float ROPE_LENGTH = 1.2f;
    private const float SWING_AMPLITUDE = 20f;
    private const float SWING_PERIOD = 1.6f;
    /// <summary>
    /// Launch speed along the rope. About 5 units of climb when slung straight up.
    /// </summary>
    private const float SLING_SPEED = 10.5f;
    private const float DEATH_MARGIN = 1f;
    private const int GIB_COUNT = 6;
    private const float GIB_SPEED = 5f;
    private const float HEAD_START_SPEED = 24f;
    private const float HEAD_START_TIME = 1.5f;
    private const float ARRIVE_TIME = 0.35f;
    /// <summary>
    /// A touch that travels this far (pixels) before it lifts is a swipe.
    /// </summary>
    private const float SWIPE_PIXELS = 100f;

    private Rigidbody2D m_rigidbody;
    private GrabNode m_node;
    private GrabNode m_ignoreNode;
    private GrabNode m_lastNode;
    private float m_swingTime;
    private float m_swingAngle;
    private float m_swingAmplitude = SWING_AMPLITUDE;
    private bool m_dead;
    private Vector2 m_velocityDeath;
    private GameObject m_killer;
    private bool m_headStart;
    private float m_headStartTimer;
    private bool m_arriving;
    private float m_arriveTimer;
    private Vector2 m_arriveFrom;
    private GrabNode m_arriveNode;
    private Action m_onArrived;
    private bool m_hidden;
    private bool m_armsDisabled;
    private bool m_forceOnScreen;
    private HatDefines.HatId m_hatId = HatDefines.HatId.NONE;
    private bool m_swiping;
    private Vector2 m_swipeStart;

    #region Properties

    public Rigidbody2D Rigidbody
    {
        get
        {
            if (m_rigidbody == null)
            {
                m_rigidbody = GetComponent<Rigidbody2D>();
            }
            return m_rigidbody;
        }
    }

    /// <summary>
    /// The node held, or null while flying.
    /// </summary>
    public GrabNode Node
    {
        get { return IsAttached ? m_node : null; }
    }

    public bool IsAttached
    {
        get { return m_node.NotNull() && m_node.IsSpawned; }
    }

    public bool IsPlayer
    {
        get { return Game.Player == this; }
    }

    /// <summary>
    /// The player has a finger down on the screen.
    /// </summary>
    public bool Touching
    {
        get { return IsPlayer && IsSpawned && (Input.GetMouseButton(0) || Input.touchCount > 0); }
    }

    /// <summary>
    /// Held by the player's finger while hanging from a node.
    /// </summary>
    public bool IsGrabbed
    {
        get { return Touching && IsAttached; }
    }

    public Vector2 Velocity
    {
        get { return IsAttached ? SwingVelocity() : GetRigidbodyVelocity(); }
    }

    /// <summary>
    /// The velocity the character had when it died.
    /// </summary>
    public Vector2 VelocityDeath
    {
        get { return m_velocityDeath; }
    }

    #endregion

    #region Spawn

    private void Awake()
    {
        m_rigidbody = GetComponent<Rigidbody2D>();
    }

    public override bool InitTemplate()
    {
        m_node = null;
        m_ignoreNode = null;
        m_lastNode = null;
        m_dead = false;
        m_velocityDeath = Vector2.zero;
        m_killer = null;
        m_headStart = false;
        m_arriving = false;
        m_onArrived = null;
        m_swiping = false;
        m_hidden = false;
        m_armsDisabled = false;
        m_forceOnScreen = false;
        m_swingAmplitude = SWING_AMPLITUDE;
        Transform.localScale = Vector3.one;
        Transform.rotation = Quaternion.identity;

        Rigidbody.isKinematic = false;
        Rigidbody.gravityScale = 1f;
        Rigidbody.velocity = Vector2.zero;
        Rigidbody.interpolation = RigidbodyInterpolation2D.Interpolate;

        if (m_body.NotNull())
        {
            m_body.sprite = Template.Sprite;
            m_body.enabled = true;
        }
        ShowArms();
        SetGrabbersVisible(true);
        EquipHat(HatDefines.HatId.NONE);
        return true;
    }

    public override void OnDespawn()
    {
        DetachFromNode();
        DespawnPersistentParticles();
        if (Game.Player == this)
        {
            Game.Instance.SetPlayer(null);
        }
    }

    /// <summary>
    /// Spawns the character a prize string names (a character id). Other prizes give null.
    /// </summary>
    public static CharacterBase SpawnCharacterFromPrizeString(string prize, Vector3 position)
    {
        if (prize.NotNullOrEmpty() && (Game.Entities.HasTemplate(EntityManager.CHARACTER, prize) || Game.Entities.HasTemplate(EntityManager.CHARACTER_CUSTOM, prize)))
        {
            return Game.SpawnCharacter(prize, position);
        }
        return null;
    }

    /// <summary>
    /// Places the player for a session: hanging from the node, or at one of the spawn offsets from
    /// which it moves in to the node.
    /// </summary>
    public void InitSessionPlayer(GrabNode node, CharacterDefines.SpawnLocations location)
    {
        m_dead = false;
        m_headStart = false;
        m_onArrived = null;
        Rigidbody.velocity = Vector2.zero;
        if (node.IsNull())
        {
            return;
        }

        if (location == CharacterDefines.SpawnLocations.NODE)
        {
            Attach(node);
        }
        else
        {
            DetachFromNode();
            Rigidbody.isKinematic = true;
            m_arriveFrom = node.Position + SpawnOffset(location);
            Transform.position = m_arriveFrom;
            m_arriveNode = node;
            m_arriveTimer = 0f;
            m_arriving = true;
        }
    }

    /// <summary>
    /// Called once the character moving in from a spawn offset has attached to its node.
    /// </summary>
    internal void SetArrivalCallback(Action onArrived)
    {
        m_onArrived = onArrived;
    }

    internal static Vector2 SpawnOffset(CharacterDefines.SpawnLocations location)
    {
        switch (location)
        {
            case CharacterDefines.SpawnLocations.BELOW:
                return CharacterDefines.BELOW;
            case CharacterDefines.SpawnLocations.LEFT:
                return CharacterDefines.LEFT;
            case CharacterDefines.SpawnLocations.RIGHT:
                return CharacterDefines.RIGHT;
            default:
                return CharacterDefines.NODE;
        }
    }

    /// <summary>
    /// Despawns the character, and clears Game.Player if it was the player.
    /// </summary>
    public void DespawnPlayer()
    {
        if (Game.Player == this)
        {
            Game.Instance.SetPlayer(null);
        }
        Despawn();
    }

    #endregion

    #region Attach and detach

    /// <summary>
    /// Attaches without asking the game state.
    /// </summary>
    public void ForceAttach(GrabNode node)
    {
        m_arriving = false;
        m_headStart = false;
        Attach(node);
    }

    /// <summary>
    /// Lets go of the node without telling the game state. keepVelocity keeps the swing's motion;
    /// otherwise the character drops straight down.
    /// </summary>
    public void ForceDetach(bool keepVelocity = false)
    {
        if (!IsAttached)
        {
            return;
        }
        Vector2 velocity = keepVelocity ? SwingVelocity() : Vector2.zero;
        DetachFromNode();
        Rigidbody.velocity = velocity;
    }

    private void Attach(GrabNode node)
    {
        if (node.IsNull())
        {
            return;
        }
        if (node.Grabber.NotNull() && node.Grabber != this)
        {
            node.Grabber.ForceDetach(false);
        }
        DetachFromNode();

        m_node = node;
        m_lastNode = node;
        node.SetGrabber(this);
        Rigidbody.isKinematic = true;
        Rigidbody.velocity = Vector2.zero;

        // The swing picks up from where the character is relative to the node.
        Vector2 offset = Position - node.Position;
        float angle = offset.sqrMagnitude > 0.0001f ? Mathf.Atan2(offset.x, -offset.y) * Mathf.Rad2Deg : 0f;
        float phase = (float)Math.Asin(Mathf.Clamp(angle / m_swingAmplitude, -1f, 1f));
        m_swingTime = phase / (2f * Mathf.PI) * SWING_PERIOD;
        UpdateSwing(0f);
    }

    private void DetachFromNode()
    {
        if (m_node.NotNull())
        {
            if (m_node.Grabber == this)
            {
                m_node.SetGrabber(null);
            }
            m_ignoreNode = m_node;
        }
        m_node = null;
        Rigidbody.isKinematic = false;
    }

    /// <summary>
    /// Lets go on a tap and flies off along the rope through the node.
    /// </summary>
    private void Sling()
    {
        Vector2 direction = new Vector2(-Mathf.Sin(m_swingAngle * Mathf.Deg2Rad), Mathf.Cos(m_swingAngle * Mathf.Deg2Rad));
        DetachFromNode();
        Rigidbody.velocity = direction * SLING_SPEED;
        Game.Instance.OnCharacterTouch();
        Sound.Play(SoundDefines.MENU_WHOOSH);
        Game.State.CurrentState.OnNodeDetach(this);
    }

    private bool CanSling()
    {
        return IsPlayer && !m_dead && !m_arriving && Time.timeScale > 0f
            && Game.State.IsReady && !Game.UI.InMenus && !Game.UI.IsDialogBlocking;
    }

    #endregion

    #region Update

    private void Update()
    {
        if (!IsSpawned || m_dead)
        {
            return;
        }

        bool tapped = IsPlayer && TrackSwipe();

        if (m_arriving)
        {
            UpdateArrival();
            return;
        }

        if (m_node.NotNull() && !m_node.IsSpawned)
        {
            // The node went back to its pool under us.
            DetachFromNode();
        }

        if (IsAttached)
        {
            m_swingTime += Time.deltaTime;
            UpdateSwing(Time.deltaTime);
            if (tapped && CanSling())
            {
                Sling();
            }
            return;
        }

        if (m_headStart)
        {
            UpdateHeadStart();
            return;
        }

        if (IsPlayer)
        {
            TryCatch();
            CheckDeath();
        }
        else if (m_forceOnScreen)
        {
            // A render box's character catches its box's node.
            TryCatch();
        }
    }

    /// <summary>
    /// Swipes feed the easter-egg codes, one direction per swipe; a touch let go without swiping is
    /// a tap.
    /// </summary>
    private bool TrackSwipe()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_swiping = true;
            m_swipeStart = Input.mousePosition;
        }
        else if (m_swiping && !Input.GetMouseButton(0))
        {
            m_swiping = false;
            Vector2 delta = (Vector2)Input.mousePosition - m_swipeStart;
            if (delta.magnitude >= SWIPE_PIXELS)
            {
                MapDirection.Id direction;
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    direction = delta.x > 0f ? MapDirection.Id.RIGHT : MapDirection.Id.LEFT;
                }
                else
                {
                    direction = delta.y > 0f ? MapDirection.Id.UP : MapDirection.Id.DOWN;
                }
                bool advance;
                Game.Instance.TestCode(this, direction, out advance);
                return false;
            }
            return true;
        }
        return false;
    }

    private void UpdateSwing(float deltaTime)
    {
        m_swingAngle = m_swingAmplitude * Mathf.Sin(2f * Mathf.PI * m_swingTime / SWING_PERIOD);
        float radians = m_swingAngle * Mathf.Deg2Rad;
        Vector2 nodePos = m_node.Position;
        Transform.position = new Vector3(nodePos.x + Mathf.Sin(radians) * ROPE_LENGTH, nodePos.y - Mathf.Cos(radians) * ROPE_LENGTH, Transform.position.z);
        Transform.SetLocalRotZ(m_swingAngle);
    }

    private Vector2 SwingVelocity()
    {
        if (!IsAttached)
        {
            return Vector2.zero;
        }
        // d(angle)/dt of the sine swing, turned into the tangent speed at the rope's end.
        float omega = m_swingAmplitude * Mathf.Deg2Rad * (2f * Mathf.PI / SWING_PERIOD) * Mathf.Cos(2f * Mathf.PI * m_swingTime / SWING_PERIOD);
        float radians = m_swingAngle * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * (omega * ROPE_LENGTH);
    }

    private Vector2 HandPosition()
    {
        return Position + new Vector2(0f, ROPE_LENGTH);
    }

    /// <summary>
    /// Grabs the nearest node within reach of the hands. A refused node, and the node just left,
    /// are ignored until the hands are out of its reach.
    /// </summary>
    private void TryCatch()
    {
        Vector2 hands = HandPosition();
        if (m_ignoreNode.NotNull() && (!m_ignoreNode.IsSpawned || Vector2.Distance(hands, m_ignoreNode.Position) > m_ignoreNode.CatchRadius))
        {
            m_ignoreNode = null;
        }

        GrabNode nearest = null;
        float nearestDist = float.MaxValue;
        for (int i = 0; i < GrabNode.s_activeNodes.Count; i++)
        {
            GrabNode node = GrabNode.s_activeNodes[i];
            if (node == m_ignoreNode || !node.CanBeCaughtBy(this) || !node.gameObject.activeInHierarchy)
            {
                continue;
            }
            float dist = Vector2.Distance(hands, node.Position);
            if (dist <= node.CatchRadius && dist < nearestDist)
            {
                nearest = node;
                nearestDist = dist;
            }
        }

        if (nearest.NotNull())
        {
            Vector2 velocity = Rigidbody.velocity;
            // The node that starts the run holds no coin: the run's coins count from there.
            bool wasPlaying = Game.State.IsPlaying;
            Attach(nearest);
            Sound.Play(SoundDefines.UI_BUTTON_POP);
            if (IsPlayer && !Game.State.CurrentState.OnNodeAttach(this, nearest))
            {
                // Refused: carry on flying as if the node were not there.
                if (m_node == nearest)
                {
                    DetachFromNode();
                    Rigidbody.velocity = velocity;
                }
                m_ignoreNode = nearest;
            }
            else if (IsPlayer && wasPlaying && Game.State.InNormalGameState && Game.Level.TakeCoin(nearest))
            {
                CollectCoin(nearest.Position);
            }
        }
    }

    /// <summary>
    /// A run's coin; in the lucky sling it is the lucky sling's prize.
    /// </summary>
    private static void CollectCoin(Vector2 position)
    {
        if (Game.State.PrizeWheelMode)
        {
            Game.Inventory.AddCoins(1, ServerCurrency.TRANSACTION_SOURCE_LUCKY_SLING);
            Game.Entities.SpawnParticle(ParticleDefines.LUCKY_SLING_COINS, position);
        }
        else
        {
            Game.Inventory.AddCoins(1, ServerCurrency.TRANSACTION_SOURCE_SESSION);
        }
    }

    private void CheckDeath()
    {
        if (m_forceOnScreen)
        {
            return;
        }
        float bottom = Game.Camera.Position.y - Game.Camera.HalfHeight - DEATH_MARGIN;
        if (Position.y < bottom || Position.y < Game.Level.KillHeight)
        {
            m_killer = Game.Camera.CullZone;
            Die();
        }
    }

    /// <summary>
    /// What the character died against (the camera's cull zone for a fall); null for other ends.
    /// </summary>
    internal GameObject Killer
    {
        get { return m_killer; }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HitLevelPiece(other);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HitLevelPiece(collision.collider);
    }

    /// <summary>
    /// An obstacle, or a turn table's collision (tagged TurnTable), kills the player, who breaks
    /// into debris; not while a head start rockets it past the level.
    /// </summary>
    private void HitLevelPiece(Collider2D other)
    {
        if (!IsPlayer || m_dead || !IsSpawned || m_headStart || !(other.CompareTag("TurnTable") || other.GetComponentInParent<ObstacleBasic>().NotNull()))
        {
            return;
        }
        m_killer = other.gameObject;
        Vector2 velocity = Velocity;
        DetachFromNode();
        int sent = 0;
        for (int i = 0; i < GIB_COUNT; i++)
        {
            Gib gib = Game.Entities.Spawn(EntityManager.GIB, EntityManager.GIB_TEMPLATE, Position) as Gib;
            if (gib.NotNull())
            {
                gib.Send(Quaternion.Euler(0f, 0f, 360f * i / GIB_COUNT) * Vector3.up * GIB_SPEED, velocity);
                sent++;
            }
        }
        Debug.Log("Player: killed by " + other.name + ", " + sent + " gibs sent");
        Die();
    }

    private void Die()
    {
        m_dead = true;
        m_velocityDeath = Rigidbody.velocity;
        Rigidbody.velocity = Vector2.zero;
        Rigidbody.isKinematic = true;
        DespawnPersistentParticles();
        Sound.Play(SoundDefines.DEATH_FALL);
        Game.State.CurrentState.OnPlayerDie(this, false);
    }

    private void UpdateArrival()
    {
        if (m_arriveNode.IsNull() || !m_arriveNode.IsSpawned)
        {
            m_arriving = false;
            Rigidbody.isKinematic = false;
            return;
        }
        m_arriveTimer += Time.deltaTime;
        Vector2 hang = m_arriveNode.Position + CharacterDefines.NODE;
        Transform.position = Vector2.Lerp(m_arriveFrom, hang, m_arriveTimer / ARRIVE_TIME);
        if (m_arriveTimer >= ARRIVE_TIME)
        {
            m_arriving = false;
            Attach(m_arriveNode);
            Action onArrived = m_onArrived;
            m_onArrived = null;
            if (onArrived != null)
            {
                onArrived();
            }
        }
    }

    private void UpdateHeadStart()
    {
        m_headStartTimer += Time.deltaTime;
        Transform.position += new Vector3(0f, HEAD_START_SPEED * Time.deltaTime, 0f);
        if (m_headStartTimer >= HEAD_START_TIME)
        {
            // The boost ends climbing at sling speed, with the level filled in above.
            m_headStart = false;
            DespawnPersistentParticles();
            Rigidbody.isKinematic = false;
            Rigidbody.velocity = new Vector2(0f, SLING_SPEED);
            m_ignoreNode = null;
            Game.Level.CommenceLevelFill();
        }
    }

    #endregion

    #region Session events

    /// <summary>
    /// The first sling away from the start node.
    /// </summary>
    public void OnStartingSling()
    {
        // The run starts, even one that ends before its first catch.
        Game.State.OnRunStarted();
        Game.Instance.OnCharacterTouch();
        Sound.Play(SoundDefines.PACHINKO_LAUNCH);
    }

    /// <summary>
    /// True when this player has just left the start node, where a run's start actions belong.
    /// </summary>
    public bool ShouldTriggerStartGameActions()
    {
        return IsPlayer && !IsAttached && m_lastNode.NotNull() && m_lastNode.Template != null && m_lastNode.Template.Id == "tplStart";
    }

    /// <summary>
    /// Rockets straight up past the level for a moment, then carries on as a normal sling.
    /// </summary>
    public void DoBonusHeadStart()
    {
        Game.Inventory.OnHeadStartLaunched();
        DetachFromNode();
        m_headStart = true;
        m_headStartTimer = 0f;
        Rigidbody.isKinematic = true;
        Rigidbody.velocity = Vector2.zero;
        Sound.Play(SoundDefines.HEAD_START_LAUNCH);
        AttachParticle(ParticleDefines.HEAD_START_BONUS_FLAME);
    }

    public void OnWonInPachinko()
    {
        Sound.Play(SoundDefines.PACHINKO_PRIZE);
        Game.Entities.SpawnParticle(ParticleDefines.BUMPER_WIN, Transform.position);
    }

    public void DespawnPersistentParticles()
    {
        EntityParticle[] particles = GetComponentsInChildren<EntityParticle>(true);
        for (int i = 0; i < particles.Length; i++)
        {
            if (particles[i].IsPersistent)
            {
                particles[i].Despawn();
            }
        }
    }

    private void AttachParticle(string effectName)
    {
        EntityParticle particle = Game.Entities.SpawnParticle(effectName, Transform.position, null, Transform);
        if (particle.NotNull())
        {
            particle.SetPersistent();
        }
    }

    public void EasterEggTransform(CharacterTemplate template)
    {
        if (m_body.NotNull() && template.NotNull() && template.EasterEggSprite.NotNull())
        {
            m_body.sprite = template.EasterEggSprite;
        }
        Game.Entities.SpawnParticle(ParticleDefines.NEW_PRIZE_EFFECT, Transform.position);
    }

    #endregion

    #region Looks

    public bool IsOnStartNode()
    {
        return IsAttached && m_node.Template != null && m_node.Template.Id == "tplStart";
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
        if (m_body.NotNull())
        {
            m_body.enabled = !hidden;
        }
        if (m_hat.NotNull())
        {
            m_hat.enabled = !hidden && m_hatId != HatDefines.HatId.NONE;
        }
        if (m_arms.NotNull())
        {
            m_arms.SetActive(!hidden && !m_armsDisabled);
        }
    }

    /// <summary>
    /// Settles into the calm idle swing of the title screen.
    /// </summary>
    public void OverrideDisposition()
    {
        m_swingAmplitude = SWING_AMPLITUDE;
    }

    public void OnPhotoTaken()
    {
        Sound.Play(SoundDefines.CAMERA_FLASH);
    }

    public void SetGrabbersVisible(bool visible)
    {
        if (m_grabbers.NotNull())
        {
            m_grabbers.SetActive(visible);
        }
    }

    public void ForceArmsDisabled(bool disabled)
    {
        m_armsDisabled = disabled;
        if (m_arms.NotNull())
        {
            m_arms.SetActive(!disabled && !m_hidden);
        }
    }

    public void ShowArms()
    {
        if (m_arms.NotNull() && !m_armsDisabled)
        {
            m_arms.SetActive(!m_hidden);
        }
    }

    /// <summary>
    /// For render boxes: the character never dies off screen.
    /// </summary>
    public void SetForceOnScreen()
    {
        m_forceOnScreen = true;
    }

    public void SetVelocity(Vector2 velocity)
    {
        if (IsAttached)
        {
            DetachFromNode();
        }
        Rigidbody.isKinematic = false;
        Rigidbody.velocity = velocity;
    }

    public Vector2 GetRigidbodyVelocity()
    {
        return Rigidbody.velocity;
    }

    public void EquipHat(HatDefines.HatId hat)
    {
        m_hatId = hat;
        if (m_hat.NotNull())
        {
            m_hat.enabled = hat != HatDefines.HatId.NONE && !m_hidden;
        }
    }

    /// <summary>
    /// Puts on the hat the inventory has equipped for this character.
    /// </summary>
    public void SetUpHatForLocal()
    {
        EquipHat(Template == null ? HatDefines.HatId.NONE : Game.Inventory.GetEquippedHat(Template.Id));
    }

    /// <summary>
    /// Moves on to the next hat the character owns, wrapping round to no hat.
    /// </summary>
    public void EquipNextHat()
    {
        HatDefines.HatId[] hats = (HatDefines.HatId[])Enum.GetValues(typeof(HatDefines.HatId));
        int current = Array.IndexOf(hats, m_hatId);
        HatDefines.HatId next = HatDefines.HatId.NONE;
        for (int i = 1; i <= hats.Length; i++)
        {
            HatDefines.HatId candidate = hats[(current + i) % hats.Length];
            if (candidate == HatDefines.HatId.NONE || Game.Inventory.HasCharacterGotHat(Template, candidate))
            {
                next = candidate;
                break;
            }
        }
        EquipHat(next);
        Game.Inventory.SetHatEquipped(Template, next);
    }

    #endregion
}
