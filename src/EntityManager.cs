/*
 * Creates and recycles the game's entities. Init completes the template lists: serialized
 * templates are kept, and each content row whose id is missing gets a new template component on an
 * inactive holder object. Spawn maps an entity type to a prefab, a fallback component type and a
 * pool key, finds the template (circular tracks and obstacles have none), then takes an instance
 * from that key's pool or creates one and gives it the template. Despawn returns an entity, and
 * any spawned entities under it, to their pools. m_spawned tracks live entities for DespawnAll and
 * ReviveAll. Init must run before any lookup or Spawn, since they read the lists it completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns entities by entity type and template id, and particle effects by name, reusing
/// despawned ones from per-prefab pools. Templates the prefab does not hold are made at Init from
/// the content lists below.
/// </summary>
public class EntityManager : MonoBehaviour
{
    /// <summary>
    /// The entity type strings that Spawn and HasTemplate accept; most also serve as pool keys.
    /// </summary>
    public const string CHARACTER = "character";
    public const string CHARACTER_CUSTOM = "characterCustom";
    public const string GRAB_NODE = "grabNode";
    public const string TRACK_CIRCULAR = "trackCircular";
    public const string TURN_TABLE = "turnTable";
    public const string GIB = "gib";
    /// <summary>
    /// An obstacle; its template id is the obstacle kind's class name.
    /// </summary>
    public const string OBSTACLE = "obstacle";

    /// <summary>
    /// One serialized row from which Init builds a character template when no template has that id.
    /// </summary>
    [Serializable]
    private class CharacterContent
    {
        public string m_id;
        public string m_displayName;
        public CharacterTemplate.OccurenceType m_occurence;
        /// <summary>
        /// No constructor sets this, so every built-in row uses set 0 unless its serialized value
        /// says otherwise.
        /// </summary>
        public int m_characterSet;
        public bool m_playable = true;
        public bool m_customDummy;

        public CharacterContent()
        {
        }

        public CharacterContent(string id, string displayName, CharacterTemplate.OccurenceType occurence, bool playable = true, bool customDummy = false)
        {
            m_id = id;
            m_displayName = displayName;
            m_occurence = occurence;
            m_playable = playable;
            m_customDummy = customDummy;
        }
    }

    /// <summary>
    /// One serialized row from which Init builds a node template when no template has that id.
    /// </summary>
    [Serializable]
    private class NodeContent
    {
        public string m_id;
        public bool m_isStartNode;
        public bool m_lightOn = true;
        /// <summary>
        /// No constructor sets this, so every built-in node row uses a radius of 2 unless its
        /// serialized value says otherwise.
        /// </summary>
        public float m_catchRadius = 2f;

        public NodeContent()
        {
        }

        public NodeContent(string id, bool isStartNode, bool lightOn)
        {
            m_id = id;
            m_isStartNode = isStartNode;
            m_lightOn = lightOn;
        }
    }

    /// <summary>
    /// The plain node the level is built from.
    /// </summary>
    public const string NODE_TEMPLATE_LEVEL = "tplNode";
    /// <summary>
    /// Ids of the turn table and gib templates that Init creates when their serialized lists are
    /// empty.
    /// </summary>
    public const string TURN_TABLE_TEMPLATE = "tplTurnTable";
    public const string GIB_TEMPLATE = "tplGib";

    [Header("Prefabs")]
    [SerializeField] private CharacterBase m_characterPrefab;
    [SerializeField] private CharacterCustom m_characterCustomPrefab;
    [SerializeField] private GrabNode m_grabNodePrefab;
    [SerializeField] private StartNode m_startNodePrefab;
    [SerializeField] private LevelDecorationCircle m_trackCircularPrefab;
    [SerializeField] private EntityParticle m_particlePrefab;
    [SerializeField] private TurnTable m_turnTablePrefab;
    [SerializeField] private Gib m_gibPrefab;
    /// <summary>
    /// One of each obstacle kind.
    /// </summary>
    [SerializeField] private LevelEntity[] m_obstaclePrefabs;

    [Header("Templates")]
    [SerializeField] private List<CharacterTemplate> m_characterTemplates;
    [SerializeField] private List<GrabNodeTemplate> m_nodeTemplates;
    [SerializeField] private List<TurnTableTemplate> m_turnTableTemplates;
    [SerializeField] private List<GibTemplate> m_gibTemplates;

    [Header("Content")]
    [SerializeField] private List<CharacterContent> m_characterContent = new List<CharacterContent>
    {
        new CharacterContent(CharacterDefines.STARTING_CHARACTER, CharacterDefines.MONKEY_NAME, CharacterTemplate.OccurenceType.NORMAL),
        new CharacterContent(CharacterDefines.DEAN, "CHAR/DEAN", CharacterTemplate.OccurenceType.NORMAL),
        new CharacterContent(CharacterDefines.MATT, "CHAR/MATT", CharacterTemplate.OccurenceType.NORMAL),
        new CharacterContent(CharacterDefines.CHARACTER_TEMPLATE_RANDOM, "CHAR/MAGIC_ORB", CharacterTemplate.OccurenceType.PREMIUM),
        new CharacterContent(CharacterDefines.CHARACTER_TEMPLATE_EARTH, "CHAR/EARTH", CharacterTemplate.OccurenceType.PREMIUM),
        new CharacterContent(CharacterDefines.STARFISH_ID, CharacterDefines.STARFISH_NAME, CharacterTemplate.OccurenceType.SEASONAL),
        new CharacterContent(CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_0, "CHAR/CUSTOM_0", CharacterTemplate.OccurenceType.CUSTOM),
        new CharacterContent(CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_1, "CHAR/CUSTOM_1", CharacterTemplate.OccurenceType.CUSTOM),
        new CharacterContent(CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_2, "CHAR/CUSTOM_2", CharacterTemplate.OccurenceType.CUSTOM),
        new CharacterContent(CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_3, "CHAR/CUSTOM_3", CharacterTemplate.OccurenceType.CUSTOM),
        new CharacterContent("customDummy", "", CharacterTemplate.OccurenceType.CUSTOM, false, true),
        // Plain placeholders for the ordinary characters the prize machine gives, after the others so
        // the packed scores' character indices stay as they are.
        new CharacterContent("placeholder1", "CHAR/PLACEHOLDER_1", CharacterTemplate.OccurenceType.NORMAL),
        new CharacterContent("placeholder2", "CHAR/PLACEHOLDER_2", CharacterTemplate.OccurenceType.NORMAL),
    };

    /// <summary>
    /// Only tplStart is a start node; the shop offer and prize won nodes start with their light
    /// off.
    /// </summary>
    [SerializeField] private List<NodeContent> m_nodeContent = new List<NodeContent>
    {
        new NodeContent("tplStart", true, true),
        new NodeContent(NODE_TEMPLATE_LEVEL, false, true),
        new NodeContent("tplShopOffer", false, false),
        new NodeContent("tplCredits", false, true),
        new NodeContent("tplPrizeWon", false, false),
    };

    /// <summary>
    /// Every effect name in ParticleDefines (the folder prefixes are not effects).
    /// </summary>
    private static readonly string[] s_particleNames =
    {
        ParticleDefines.HEAD_START_FLAME, ParticleDefines.MAGIC_ORB_TRAIL, ParticleDefines.HEAD_START_BONUS_FLAME,
        ParticleDefines.BUMPER_RARE, ParticleDefines.BUMPER_RARE_FINAL, ParticleDefines.BOOSTER_FLAME,
        ParticleDefines.CHALLENGE_LIFE_POP, ParticleDefines.NEW_PRIZE_EFFECT, ParticleDefines.DAILY_STAR_GET,
        ParticleDefines.DAILY_NEW_BEST, ParticleDefines.DAILY_STAR_SMALL, ParticleDefines.DAILY_STAR_SMALL_BUILDUP,
        ParticleDefines.DAILY_STAR_BUILDUP, ParticleDefines.LOCK_BUILDUP, ParticleDefines.ROLLOVER_FLASH,
        ParticleDefines.STAR_TALLY, ParticleDefines.NEW_EVENT_CONFETTI, ParticleDefines.UPDATE_COUNTER,
        ParticleDefines.CUSTOM_BUNDLE_UNLOCK, ParticleDefines.ACCESSORY_EXPLODE, ParticleDefines.COIN_MULTIPLIER_BURST,
        ParticleDefines.PACHINKO_FLASH, ParticleDefines.BUMPER_FLASH, ParticleDefines.BUMPER_WIN,
        ParticleDefines.BUMPER_BIG_WIN, ParticleDefines.NODE_DUST, ParticleDefines.LEVEL_BUMP_BIG,
        ParticleDefines.LEVEL_BUMP_SMALL, ParticleDefines.LUCKY_SLING_COINS, ParticleDefines.REVIVE_START,
        ParticleDefines.REVIVE, ParticleDefines.COIN_MONKEY, ParticleDefines.BONUS_COINS_PARTICLE,
    };

    /// <summary>
    /// All effects share one prefab and one pool; each instance is told its effect by name when it
    /// plays.
    /// </summary>
    private const string PARTICLE_POOL = "particle";

    /// <summary>
    /// Despawned entities by pool key. A pool is created on its first despawn, so taking from a key
    /// with no pool creates a new instance.
    /// </summary>
    private readonly Dictionary<string, Stack<EntityBase>> m_pools = new Dictionary<string, Stack<EntityBase>>();
    /// <summary>
    /// Live entities in spawn order. Despawn removes from it, which is why DespawnAll and ReviveAll
    /// loop over a copy.
    /// </summary>
    private readonly List<EntityBase> m_spawned = new List<EntityBase>();
    private Transform m_templateHolder;

    /// <summary>
    /// All character templates, built-in and custom; filled at Init.
    /// </summary>
    public List<CharacterTemplate> CharacterTemplates
    {
        get { return m_characterTemplates; }
    }

    #region Init

    public void Init()
    {
        // A list left unset by serialization starts empty instead of null.
        if (m_characterTemplates == null)
        {
            m_characterTemplates = new List<CharacterTemplate>();
        }
        if (m_nodeTemplates == null)
        {
            m_nodeTemplates = new List<GrabNodeTemplate>();
        }

        // Removes missing references so the lookups can read Id on every entry.
        m_characterTemplates.RemoveAll(t => t == null);
        m_nodeTemplates.RemoveAll(t => t == null);

        for (int i = 0; i < m_characterContent.Count; i++)
        {
            CharacterContent content = m_characterContent[i];
            // An existing template with this id wins. Of two rows with the same id, the second
            // finds the template made from the first and is skipped.
            if (FindCharacterTemplate(content.m_id) == null)
            {
                // Every generated template is a component on the same holder object.
                CharacterTemplate template = TemplateHolder().gameObject.AddComponent<CharacterTemplate>();
                template.Setup(content.m_id, content.m_displayName, content.m_occurence, content.m_characterSet, content.m_playable, content.m_customDummy);
                if (content.m_id == CharacterDefines.DEAN || content.m_id == CharacterDefines.MATT)
                {
                    // The easter-egg form their codes turn them into (Game.TestCode): blank placeholder art.
                    Texture2D art = new Texture2D(1, 1) { name = content.m_id + "EasterEgg" };
                    template.EasterEggSprite = Sprite.Create(art, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
                }
                m_characterTemplates.Add(template);
            }
        }

        for (int i = 0; i < m_nodeContent.Count; i++)
        {
            NodeContent content = m_nodeContent[i];
            if (FindNodeTemplate(content.m_id) == null)
            {
                GrabNodeTemplate template = TemplateHolder().gameObject.AddComponent<GrabNodeTemplate>();
                template.Setup(content.m_id, content.m_isStartNode, content.m_lightOn, content.m_catchRadius);
                m_nodeTemplates.Add(template);
            }
        }

        // A plain turn table swinging a quarter turn and back, and plain physics debris.
        if (m_turnTableTemplates == null || m_turnTableTemplates.Count == 0)
        {
            TurnTableTemplate table = TemplateHolder().gameObject.AddComponent<TurnTableTemplate>();
            table.SetId(TURN_TABLE_TEMPLATE);
            table.m_moveType = TurnTableTemplate.MovementType.SWING;
            table.m_tableType = TurnTableTemplate.TableType.QUARTER;
            table.m_movements = new[] { new TurnerMovement { startAngle = 0f, endAngle = 90f } };
            m_turnTableTemplates = new List<TurnTableTemplate> { table };
        }
        if (m_gibTemplates == null || m_gibTemplates.Count == 0)
        {
            GibTemplate gib = TemplateHolder().gameObject.AddComponent<GibTemplate>();
            gib.SetId(GIB_TEMPLATE);
            m_gibTemplates = new List<GibTemplate> { gib };
        }

        Debug.Log("EntityManager: " + m_characterTemplates.Count + " character templates, " + m_nodeTemplates.Count + " node templates");
    }

    /// <summary>
    /// Templates live on an inactive holder: they are data only.
    /// </summary>
    private Transform TemplateHolder()
    {
        // Built on first use and deactivated before any template is added, so Unity starts no
        // template component. It is parented under the manager with its local values kept.
        if (m_templateHolder == null)
        {
            GameObject holder = new GameObject("templates");
            holder.SetActive(false);
            holder.transform.SetParent(transform, false);
            m_templateHolder = holder.transform;
        }
        return m_templateHolder;
    }

    #endregion

    #region Templates

    internal CharacterTemplate FindCharacterTemplate(string id)
    {
        // Ids that fail NotNullOrEmpty give null. The search is linear, and with duplicate ids the
        // first template wins.
        if (id.NotNullOrEmpty())
        {
            for (int i = 0; i < m_characterTemplates.Count; i++)
            {
                if (m_characterTemplates[i].Id == id)
                {
                    return m_characterTemplates[i];
                }
            }
        }
        return null;
    }

    internal GrabNodeTemplate FindNodeTemplate(string id)
    {
        if (id.NotNullOrEmpty())
        {
            for (int i = 0; i < m_nodeTemplates.Count; i++)
            {
                if (m_nodeTemplates[i].Id == id)
                {
                    return m_nodeTemplates[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// "character" holds the built-in characters, "characterCustom" the custom ones; "grabNode"
    /// every node template.
    /// </summary>
    public bool HasTemplate(string entityType, string templateId)
    {
        return FindTemplate(entityType, templateId) != null;
    }

    private EntityTemplateBase FindTemplate(string entityType, string templateId)
    {
        switch (entityType)
        {
            case CHARACTER:
            {
                CharacterTemplate template = FindCharacterTemplate(templateId);
                // The split uses IsCustom, so a custom id asked for as "character" gives null, and
                // the same holds the other way round.
                return template != null && !template.IsCustom ? template : null;
            }
            case CHARACTER_CUSTOM:
            {
                CharacterTemplate template = FindCharacterTemplate(templateId);
                return template != null && template.IsCustom ? template : null;
            }
            case GRAB_NODE:
                return FindNodeTemplate(templateId);
            case TURN_TABLE:
                return m_turnTableTemplates.Find(t => t.Id == templateId);
            case GIB:
                return m_gibTemplates.Find(t => t.Id == templateId);
        }
        // Circular tracks, obstacles and unknown types have no template and give null here, so
        // HasTemplate is false for them.
        return null;
    }

    #endregion

    #region Spawn

    public EntityBase Spawn(string entityType, string templateId, Vector3 position)
    {
        EntityTemplateBase template = null;
        EntityBase prefab;
        Type fallbackType;
        string poolKey;

        switch (entityType)
        {
            case CHARACTER:
                prefab = m_characterPrefab;
                fallbackType = typeof(CharacterBase);
                poolKey = CHARACTER;
                break;
            case CHARACTER_CUSTOM:
                prefab = m_characterCustomPrefab;
                fallbackType = typeof(CharacterCustom);
                poolKey = CHARACTER_CUSTOM;
                break;
            case GRAB_NODE:
            {
                // The start flag chooses both the prefab and a separate pool, so start nodes and
                // ordinary nodes never reuse each other's instances. An unknown id counts as an
                // ordinary node here and then fails the template lookup below.
                GrabNodeTemplate node = FindNodeTemplate(templateId);
                bool start = node != null && node.m_isStartNode;
                prefab = start ? m_startNodePrefab : m_grabNodePrefab;
                fallbackType = start ? typeof(StartNode) : typeof(GrabNode);
                poolKey = start ? "startNode" : GRAB_NODE;
                break;
            }
            case TRACK_CIRCULAR:
                prefab = m_trackCircularPrefab;
                fallbackType = typeof(LevelDecorationCircle);
                poolKey = TRACK_CIRCULAR;
                break;
            case TURN_TABLE:
                prefab = m_turnTablePrefab;
                fallbackType = typeof(TurnTable);
                poolKey = TURN_TABLE;
                break;
            case GIB:
                prefab = m_gibPrefab;
                fallbackType = typeof(Gib);
                poolKey = GIB;
                break;
            case OBSTACLE:
                // The templateId must equal the class name of an obstacle prefab's component. That
                // name is also the pool key, so each obstacle kind has its own pool.
                prefab = Array.Find(m_obstaclePrefabs, p => p.NotNull() && p.GetType().Name == templateId);
                if (prefab.IsNull())
                {
                    Debug.LogWarning("EntityManager.Spawn: no obstacle " + templateId);
                    return null;
                }
                fallbackType = prefab.GetType();
                poolKey = templateId;
                break;
            default:
                Debug.LogWarning("EntityManager.Spawn: unknown entity type " + entityType);
                return null;
        }

        // These two types spawn with a null template, which is what SetupTemplate then receives.
        if (entityType != TRACK_CIRCULAR && entityType != OBSTACLE)
        {
            template = FindTemplate(entityType, templateId);
            if (template == null)
            {
                Debug.LogWarning("EntityManager.Spawn: no " + entityType + " template " + templateId);
                return null;
            }
        }

        EntityBase entity = TakeFromPool(poolKey, prefab, fallbackType, position, null);
        // An obstacle also gets its prefab's object, its position and identity rotation before
        // template setup.
        if (entityType == OBSTACLE)
        {
            ((LevelEntity)entity).Init(prefab.gameObject, position, Quaternion.identity);
        }
        // An instance whose setup fails goes back to its pool instead of being destroyed.
        if (!entity.SetupTemplate(template))
        {
            Debug.LogWarning("EntityManager.Spawn: " + entityType + " " + templateId + " failed to initialise");
            Despawn(entity);
            return null;
        }
        return entity;
    }

    /// <summary>
    /// Plays a ParticleDefines effect. Unknown or empty names give null.
    /// </summary>
    public EntityParticle SpawnParticle(string particleName, Vector3 position, Quaternion? rotation = null, Transform parent = null)
    {
        // An empty or missing name gives null without a warning; an unknown name logs a warning
        // first.
        if (particleName.NotNullOrEmpty() == false)
        {
            return null;
        }
        if (Array.IndexOf(s_particleNames, particleName) < 0)
        {
            Debug.LogWarning("EntityManager.SpawnParticle: unknown effect " + particleName);
            return null;
        }

        EntityParticle particle = (EntityParticle)TakeFromPool(PARTICLE_POOL, m_particlePrefab, typeof(EntityParticle), position, parent);
        if (rotation.HasValue)
        {
            // Set after TakeFromPool, which resets rotation to identity.
            particle.Transform.rotation = rotation.Value;
        }
        particle.Play(particleName);
        return particle;
    }

    private EntityBase TakeFromPool(string poolKey, EntityBase prefab, Type fallbackType, Vector3 position, Transform parent)
    {
        EntityBase entity = null;
        Stack<EntityBase> pool;
        if (m_pools.TryGetValue(poolKey, out pool))
        {
            // Pops until it gets an entry that is not null or the pool runs out. A pooled instance
            // whose object was destroyed compares equal to null in Unity and is dropped.
            while (pool.Count > 0 && entity == null)
            {
                entity = pool.Pop();
            }
        }

        if (entity == null)
        {
            entity = Create(prefab, fallbackType);
        }

        // The entity goes under the given parent, or under the manager when none is given. Local
        // values are kept because the world position and rotation are set right after.
        entity.Transform.SetParent(parent.NotNull() ? parent : transform, false);
        entity.Transform.position = position;
        entity.Transform.rotation = Quaternion.identity;
        // Order: placed, activated, told its manager and pool key, then unmirrored. A reused
        // instance therefore starts from the same state as a new one.
        entity.gameObject.SetActive(true);
        entity.OnSpawned(this, poolKey);
        entity.SetMirrored(false);
        m_spawned.Add(entity);
        return entity;
    }

    private EntityBase Create(EntityBase prefab, Type fallbackType)
    {
        if (prefab.NotNull())
        {
            // The copy is parented under the manager.
            return Instantiate(prefab, transform);
        }
        // No prefab for this type: a bare object with the component, which fills in what it needs.
        GameObject go = new GameObject(fallbackType.Name);
        // The object is inactive when the component is added, so Awake waits until TakeFromPool
        // activates it after placing it.
        go.SetActive(false);
        go.transform.SetParent(transform, false);
        return (EntityBase)go.AddComponent(fallbackType);
    }

    #endregion

    #region Despawn

    internal void Despawn(EntityBase entity)
    {
        // A null or already despawned entity is ignored, so despawning twice never pushes the same
        // instance into a pool twice.
        if (entity.IsNull() || !entity.IsSpawned)
        {
            return;
        }

        // Order: the pool callback, removal from the live list, OnDespawn, then the children.
        entity.OnReturnedToPool();
        m_spawned.Remove(entity);
        entity.OnDespawn();

        // Anything spawned and parented under it goes back too, rather than sleeping inside it.
        EntityBase[] children = entity.GetComponentsInChildren<EntityBase>(true);
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i] != entity && children[i].IsSpawned)
            {
                children[i].Despawn();
            }
        }

        // Deactivated and moved back under the manager before being pushed onto the pool for its
        // PoolKey.
        entity.gameObject.SetActive(false);
        entity.Transform.SetParent(transform, false);

        Stack<EntityBase> pool;
        if (!m_pools.TryGetValue(entity.PoolKey, out pool))
        {
            pool = new Stack<EntityBase>();
            m_pools[entity.PoolKey] = pool;
        }
        pool.Push(entity);
    }

    public void DespawnAll()
    {
        // Loops over a copy because each Despawn removes the entity from m_spawned.
        EntityBase[] all = m_spawned.ToArray();
        for (int i = 0; i < all.Length; i++)
        {
            all[i].Despawn();
        }
    }

    /// <summary>
    /// Tells every spawned level entity that the player revived.
    /// </summary>
    internal void ReviveAll()
    {
        EntityBase[] all = m_spawned.ToArray();
        for (int i = 0; i < all.Length; i++)
        {
            // IsSpawned is checked for every entry, so an entity despawned earlier in the loop is
            // skipped.
            if (all[i].IsSpawned && all[i] is LevelEntity)
            {
                all[i].OnRevive();
            }
        }
    }

    #endregion
}
