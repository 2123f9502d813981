using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pachinko prize slots: a row of nodes across the bottom of the board, each over one prize.
/// The first node the falling player grabs picks the prize. A prize is either a character id or
/// "coins:N". The character slot holds a character the player hasn't got yet, or coins when there
/// is none left.
/// </summary>
public class PrizeRack : MonoBehaviour
{
    public const string COINS_PREFIX = "coins:";

    /// <summary>
    /// One entry per slot, left to right; 0 marks the character slot.
    /// </summary>
    [SerializeField] private int[] m_slotCoins = { 25, 50, 0, 50, 25 };
    [SerializeField] private int m_characterSlotFallbackCoins = 100;
    [SerializeField] private float m_slotSpacing = 2f;
    /// <summary>
    /// The node that catches the winner hangs this far under the winning slot.
    /// </summary>
    [SerializeField] private float m_prizeWonDrop = 2.5f;

    private readonly List<GrabNode> m_slotNodes = new List<GrabNode>();
    private readonly List<string> m_slotPrizes = new List<string>();
    private GrabNode m_prizeWonNode;

    internal int NumSlots
    {
        get { return m_slotCoins.Length; }
    }

    /// <summary>
    /// Spawns the slot nodes in a row centred on the given position, and fills the slots.
    /// </summary>
    internal void BuildBoard(Vector2 centre)
    {
        ClearBoard();
        float left = -(m_slotCoins.Length - 1) * 0.5f * m_slotSpacing;
        for (int i = 0; i < m_slotCoins.Length; i++)
        {
            GrabNode node = Game.Entities.Spawn(EntityManager.GRAB_NODE, EntityManager.NODE_TEMPLATE_LEVEL, centre + new Vector2(left + i * m_slotSpacing, 0f)) as GrabNode;
            m_slotNodes.Add(node);
        }
        FillSlots();
    }

    internal void ClearBoard()
    {
        for (int i = 0; i < m_slotNodes.Count; i++)
        {
            if (m_slotNodes[i].NotNullOrDespawned())
            {
                m_slotNodes[i].Despawn();
            }
        }
        m_slotNodes.Clear();
        m_slotPrizes.Clear();

        if (m_prizeWonNode.NotNullOrDespawned())
        {
            m_prizeWonNode.Despawn();
        }
        m_prizeWonNode = null;
    }

    /// <summary>
    /// The drop is starting: the slots are dealt again so the character slot is up to date.
    /// </summary>
    public void OnStartPachinko()
    {
        FillSlots();
        for (int i = 0; i < m_slotNodes.Count; i++)
        {
            if (m_slotNodes[i].NotNullOrDespawned())
            {
                m_slotNodes[i].TurnOnLight();
            }
        }
    }

    private void FillSlots()
    {
        m_slotPrizes.Clear();
        CharacterTemplate locked = Game.Inventory.GetRandomLockedNormal();
        for (int i = 0; i < m_slotCoins.Length; i++)
        {
            if (m_slotCoins[i] > 0)
            {
                m_slotPrizes.Add(COINS_PREFIX + m_slotCoins[i]);
            }
            else if (locked.NotNull())
            {
                m_slotPrizes.Add(locked.Id);
            }
            else
            {
                m_slotPrizes.Add(COINS_PREFIX + m_characterSlotFallbackCoins);
            }
        }
    }

    /// <summary>
    /// The prize under the grabbed node, or null (slotIndex -1) when the node is not a slot. A won
    /// slot lights up and a "tplPrizeWon" node appears under it to catch the winner.
    /// </summary>
    public string WinPrizeSlot(GrabNode node, out int slotIndex)
    {
        slotIndex = m_slotNodes.IndexOf(node);
        if (slotIndex < 0 || slotIndex >= m_slotPrizes.Count)
        {
            slotIndex = -1;
            return null;
        }

        for (int i = 0; i < m_slotNodes.Count; i++)
        {
            if (m_slotNodes[i].NotNullOrDespawned() && i != slotIndex)
            {
                m_slotNodes[i].TurnOffLight();
            }
        }

        Game.Entities.SpawnParticle(ParticleDefines.BUMPER_WIN, node.Transform.position);
        Sound.Play(SoundDefines.PACHINKO_PRIZE);

        if (m_prizeWonNode.NotNullOrDespawned())
        {
            m_prizeWonNode.Despawn();
        }
        m_prizeWonNode = Game.Entities.Spawn(EntityManager.GRAB_NODE, "tplPrizeWon", node.Position + new Vector2(0f, -m_prizeWonDrop)) as GrabNode;

        string prize = m_slotPrizes[slotIndex];
        Debug.Log("Pachinko prize slot " + slotIndex + ": " + prize);
        return prize;
    }
}
