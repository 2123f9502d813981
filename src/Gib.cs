/*
 * Drives a piece of debris configured by a GibTemplate. InitTemplate resets its state for a new
 * spawn, Send launches it, and Update despawns it once the template lifetime passes. PHYSICS
 * pieces just fly and PHYSICS_STICKY pieces freeze on their first collision. SPLAT pieces are
 * placed by a raycast, wait a distance-based delay, grow to a target scale and shrink away near
 * the end of their life.
 */
using System;
using UnityEngine;

public class Gib : EntityTemplated<GibTemplate>
{
    private SpriteRenderer m_sprite;
    private Rigidbody2D m_body;
    private Collider2D m_col;
    private bool m_hasSplat;
    private float m_delay;
    private int m_levelMask;
    private float m_ticker;
    private float m_targetScale;

    private const float SPLAT_SCALE_TIME = 0.2f;
    private const float FADE_TIME = 1f;
    private const float SPLAT_TIME = 0.1f;

    private void Awake()
    {
        this.m_sprite = gameObject.GetComponent<SpriteRenderer>();
        this.m_body = gameObject.GetComponent<Rigidbody2D>();
        this.m_col = gameObject.GetComponent<Collider2D>();
        this.m_levelMask = LayerMask.GetMask(
            "Level",
            "Bounds"
        );
    }

    /// <summary>
    /// SPLAT pieces start kinematic at scale zero, hidden until Update grows them after the splat.
    /// The template counter is shared by all its gibs, so the collider ends up enabled on every
    /// second spawn for any move type: spawn 1 off, spawn 2 on.
    /// </summary>
    public override bool InitTemplate()
    {
        this.m_body.gravityScale = 1f;
        this.m_body.mass = Template.m_mass;
        this.m_sprite.sprite = Template.m_sprite;
        this.m_hasSplat = false;
        this.m_body.isKinematic = false;
        this.m_body.velocity = Vector2.zero;
        this.m_delay = 0f;
        this.m_ticker = 0f;
        this.m_targetScale = 1f;
        this.m_sprite.color = Template.m_color;
        if (Template.m_moveType == GibTemplate.MoveType.SPLAT)
        {
            this.m_body.isKinematic = true;
            this.m_col.enabled = false;
            Transform.SetLocalScale(0f);
        }
        else
        {
            Transform.SetLocalScale(1f);
        }
        // A rotation factor of 1 gives -180 to 180 degrees, and 0.5 gives -90 to 90.
        this.Transform.SetLocalRotZ(UnityEngine.Random.Range(
            -180f * Template.m_randomRotation,
            180f * Template.m_randomRotation));
        ++Template.m_spawnNum;
        this.m_col.enabled = Template.m_spawnNum % 2 == 0;
        return true;
    }

    private void Update()
    {
        // Despawns once more than m_lifeTime seconds have passed since spawning.
        if (Time.timeSinceLevelLoad - Template.m_lifeTime > SpawnTime)
        {
            this.Despawn();
            return;
        }
        if (Template.m_moveType == GibTemplate.MoveType.SPLAT)
        {
            float fadeTime = Template.m_lifeTime - FADE_TIME;
            if (!this.m_hasSplat)
            {
                if (Time.timeSinceLevelLoad > this.SpawnTime + this.m_delay)
                {
                    this.Splat();
                }
            }
            else
            {
                // The ticker runs from the splat. Scale grows linearly over 0.2 s, so 0.1 s gives
                // half the target, and shrinks toward zero once the ticker passes the lifetime
                // minus one second.
                this.m_ticker += Time.deltaTime;
                if (this.m_ticker < SPLAT_SCALE_TIME)
                {
                    this.transform.SetLocalScale(this.m_targetScale * (this.m_ticker / SPLAT_SCALE_TIME).ClampToCeiling(1f));
                }
                else if (this.m_ticker > fadeTime)
                {
                    this.transform.SetLocalScale(this.m_targetScale.Lerp(0f, ((this.m_ticker - fadeTime) / FADE_TIME).ClampToFloor(0f)));
                }
            }
        }
    }

    public void Send(Vector2 direction, Vector2 inheritedVelocity)
    {
        if (Template.m_moveType == GibTemplate.MoveType.SPLAT)
        {
            float randomValue = UnityEngine.Random.Range(0f, 1f);
            float spreadDistance = Template.m_spread.GetValue(randomValue);
            // Only SPLAT uses inherited velocity, scaled by m_velocityInherit; PHYSICS types take
            // direction alone as their velocity.
            Vector2 sendDirection = direction + inheritedVelocity * Template.m_velocityInherit;
            RaycastHit2D hit = Physics2D.Raycast(this.Position, sendDirection,
                spreadDistance, this.m_levelMask);
            if (hit.collider != null)
            {
                this.Transform.position = hit.point;
                // The delay grows with hit distance: a hit 2 units away with a spread maximum of 4
                // gives 0.1 * 2 / 4 = 0.05 s.
                this.m_delay = SPLAT_TIME * (hit.distance / Template.m_spread.Max);
            }
            else
            {
                // With no hit, the gib lands along sendDirection, scaled by that vector's length,
                // but no farther than the spreadDistance the raycast checked.
                Vector2 offset = Vector2.ClampMagnitude(sendDirection, 1f) * spreadDistance;
                this.Transform.position = this.Transform.position.ToVector2() + offset;
                this.m_delay = SPLAT_TIME * offset.magnitude / Template.m_spread.Max;
            }
            // Scale follows the rolled spread distance, not the hit distance. A variation of 0.4
            // adds up to 40 percent.
            this.m_targetScale = Template.m_distanceToScale.GetOutput(spreadDistance);
            if (Template.m_scaleVariation > 0f)
            {
                this.m_targetScale += this.m_targetScale * UnityEngine.Random.Range(0f, Template.m_scaleVariation);
                return;
            }
        }
        else
        {
            this.m_body.velocity = direction;
        }
    }

    /// <summary>
    /// Only sticky pieces react, and only to their first collision, which stops all motion and
    /// gravity.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (!this.m_hasSplat && Template.m_moveType == GibTemplate.MoveType.PHYSICS_STICKY)
        {
            this.m_body.velocity = Vector2.zero;
            this.m_body.angularVelocity = 0f;
            this.m_body.gravityScale = 0f;
            this.Splat();
        }
    }

    private void Splat()
    {
        this.m_sprite.sprite = Template.m_sprite;
        this.m_body.isKinematic = true;
        this.m_hasSplat = true;
    }
}
