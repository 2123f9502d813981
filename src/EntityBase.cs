using UnityEngine;

/// <summary>
/// Base of everything the EntityManager spawns. A despawned entity goes back to its pool
/// deactivated, and is reset by the next Spawn.
/// </summary>
public class EntityBase : MonoBehaviour
{
    private EntityManager m_manager;
    private string m_poolKey;
    private Transform m_transform;
    private float m_spawnTime;
    private bool m_spawned;
    private bool m_mirrored;

    /// <summary>
    /// Cached transform.
    /// </summary>
    public Transform Transform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = transform;
            }
            return m_transform;
        }
    }

    public Vector2 Position
    {
        get { return Transform.position; }
    }

    /// <summary>
    /// Time.timeSinceLevelLoad when this entity was last spawned.
    /// </summary>
    public float SpawnTime
    {
        get { return m_spawnTime; }
    }

    internal bool IsSpawned
    {
        get { return m_spawned; }
    }

    internal string PoolKey
    {
        get { return m_poolKey; }
    }

    internal void OnSpawned(EntityManager manager, string poolKey)
    {
        m_manager = manager;
        m_poolKey = poolKey;
        m_spawnTime = Time.timeSinceLevelLoad;
        m_spawned = true;
    }

    internal void OnReturnedToPool()
    {
        m_spawned = false;
    }

    /// <summary>
    /// Hands a spawned entity its template. Entities without templates accept any.
    /// </summary>
    internal virtual bool SetupTemplate(EntityTemplateBase template)
    {
        return true;
    }

    /// <summary>
    /// Returns the entity to its pool. Despawning twice does nothing.
    /// </summary>
    public void Despawn()
    {
        if (!m_spawned)
        {
            return;
        }

        if (m_manager.NotNull())
        {
            m_manager.Despawn(this);
        }
        else
        {
            m_spawned = false;
            OnDespawn();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirrors the entity left to right by flipping its x scale.
    /// </summary>
    public virtual void SetMirrored(bool mirror)
    {
        if (m_mirrored != mirror)
        {
            Vector3 scale = Transform.localScale;
            scale.x = -scale.x;
            Transform.localScale = scale;
        }
        m_mirrored = mirror;
    }

    /// <summary>
    /// Called as the entity goes back to its pool.
    /// </summary>
    public virtual void OnDespawn()
    {
    }

    /// <summary>
    /// Called on every level entity when the player revives.
    /// </summary>
    public virtual void OnRevive()
    {
    }
}
