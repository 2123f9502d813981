using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node a character swings from. Only one character holds a node at a time.
/// </summary>
public class GrabNode : EntityTemplated<GrabNodeTemplate>
{
    /// <summary>
    /// Every spawned node, for characters looking for something to catch.
    /// </summary>
    internal static readonly List<GrabNode> s_activeNodes = new List<GrabNode>();

    [SerializeField] private SpriteRenderer m_sprite;
    [SerializeField] private GameObject m_light;

    private const string DEFAULT_SORTING_LAYER = "Default";

    private CharacterBase m_grabber;
    private bool m_renderMode;

    /// <summary>
    /// The character holding this node, or null.
    /// </summary>
    public CharacterBase Grabber
    {
        get { return m_grabber; }
    }

    internal float CatchRadius
    {
        get { return Template != null ? Template.m_catchRadius : 2f; }
    }

    /// <summary>
    /// Render-mode nodes hold only the character of their render scene, and a held node can't be
    /// caught again.
    /// </summary>
    internal bool CanBeCaughtBy(CharacterBase character)
    {
        return IsSpawned && m_renderMode != character.IsPlayer && m_grabber == null;
    }

    public override bool InitTemplate()
    {
        m_grabber = null;
        m_renderMode = false;
        SetHidden(false);
        SetNodeSortingLayer(DEFAULT_SORTING_LAYER);
        if (Template.m_lightOn)
        {
            TurnOnLight();
        }
        else
        {
            TurnOffLight();
        }

        if (!s_activeNodes.Contains(this))
        {
            s_activeNodes.Add(this);
        }
        return true;
    }

    public override void OnDespawn()
    {
        s_activeNodes.Remove(this);
        if (m_grabber.NotNull() && m_grabber.Node == this)
        {
            m_grabber.ForceDetach(false);
        }
        m_grabber = null;
    }

    internal void SetGrabber(CharacterBase grabber)
    {
        m_grabber = grabber;
    }

    /// <summary>
    /// A node in render mode is only scenery for the render boxes: characters never catch it.
    /// </summary>
    public void SetRenderMode(bool renderMode)
    {
        m_renderMode = renderMode;
    }

    public void TurnOffLight()
    {
        if (m_light.NotNull())
        {
            m_light.SetActive(false);
        }
    }

    public void TurnOnLight()
    {
        if (m_light.NotNull())
        {
            m_light.SetActive(true);
        }
    }

    public void SetNodeSortingLayer(string sortingLayer)
    {
        if (m_sprite.NotNull())
        {
            m_sprite.sortingLayerName = sortingLayer;
        }
    }

    /// <summary>
    /// Hides the node's sprite while the level is hidden behind a menu; the node stays spawned.
    /// </summary>
    internal void SetHidden(bool hidden)
    {
        if (m_sprite.NotNull())
        {
            m_sprite.enabled = !hidden;
        }
    }
}
