using UnityEngine;

/// <summary>
/// A pooled particle effect. It plays when spawned and goes back to the pool after its life time,
/// unless it was made persistent, in which case its owner despawns it.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class EntityParticle : EntityBase
{
    [SerializeField] private ParticleSystem m_subEmitter;
    [SerializeField] private float m_lifeTime = 2f;

    private ParticleSystem m_particle;
    private bool m_persistent;

    /// <summary>
    /// The effect's root particle system; its first child is the sub-emitter.
    /// </summary>
    public ParticleSystem Particle
    {
        get
        {
            if (m_particle == null)
            {
                m_particle = GetComponent<ParticleSystem>();
            }
            return m_particle;
        }
    }

    internal bool IsPersistent
    {
        get { return m_persistent; }
    }

    private void Awake()
    {
        if (m_subEmitter == null)
        {
            GameObject sub = new GameObject("subEmitter");
            sub.transform.SetParent(transform, false);
            m_subEmitter = sub.AddComponent<ParticleSystem>();
        }
    }

    internal void Play(string effectName)
    {
        m_persistent = false;
        name = effectName;
        // A caller may have moved the sub-emitter out; it comes back with each spawn.
        if (m_subEmitter.NotNull() && m_subEmitter.transform.parent != transform)
        {
            m_subEmitter.transform.SetParent(transform, false);
        }
        Particle.Play();
        if (m_subEmitter.NotNull())
        {
            m_subEmitter.Play();
        }
    }

    /// <summary>
    /// Keeps the effect alive until it is despawned.
    /// </summary>
    internal void SetPersistent()
    {
        m_persistent = true;
    }

    private void Update()
    {
        if (IsSpawned && !m_persistent && Time.timeSinceLevelLoad - SpawnTime > m_lifeTime)
        {
            Despawn();
        }
    }

    public override void OnDespawn()
    {
        Particle.Stop();
        if (m_subEmitter.NotNull())
        {
            m_subEmitter.Stop();
        }
        m_persistent = false;
    }
}
