/*
 * Holds the settings a Gib reads on spawn and in flight: sprite, move type, spread and scale
 * mapping, lifetime, rotation and mass.
 */
using System;
using UnityEngine;

public class GibTemplate : EntityTemplateBase
{
    public enum MoveType
    {
        PHYSICS,
        PHYSICS_STICKY,
        SPLAT
    }

    public Sprite m_sprite;
    public GibTemplate.MoveType m_moveType;
    [SerializeField]
    public RangeNormaliser m_distanceToScale;
    [SerializeField]
    public RandomRange m_spread;
    public float m_velocityInherit;
    /// <summary>
    /// Runtime spawn count shared by every Gib of this template.
    /// </summary>
    [NonSerialized]
    public int m_spawnNum;
    public Color m_color = Color.white;
    public float m_lifeTime = 3f;
    public float m_scaleVariation = 0.4f;
    [SerializeField]
    public float m_randomRotation = 1f;
    public float m_mass = 1f;
}
