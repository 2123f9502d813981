using UnityEngine;

/// <summary>
/// A player-made custom character, also used as the plain dummy that shows an accessory on its own.
/// </summary>
public class CharacterCustom : CharacterBase
{
    [SerializeField] private SpriteRenderer m_accessory;

    public override bool InitTemplate()
    {
        if (m_accessory.NotNull())
        {
            m_accessory.enabled = false;
        }
        return base.InitTemplate();
    }

    /// <summary>
    /// Shows the accessory with the given item id ("acc.…") on the dummy; null or empty clears it.
    /// </summary>
    public void DummySetAccessory(string accessoryId)
    {
        if (m_accessory.NotNull())
        {
            m_accessory.enabled = accessoryId.NotNullOrEmpty();
        }
    }
}
