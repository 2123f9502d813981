using UnityEngine;

/// <summary>
/// Static data for one character. DisplayName is a localisation term.
/// </summary>
public class CharacterTemplate : EntityTemplateBase
{
    public enum OccurenceType
    {
        NORMAL,
        RARE,
        PREMIUM,
        SEASONAL,
        CUSTOM
    }

    [SerializeField] private string m_displayName;
    [SerializeField] private OccurenceType m_occurence;
    [SerializeField] private bool m_playable = true;
    [SerializeField] private bool m_customDummy;
    [SerializeField] private Sprite m_sprite;
    [SerializeField] private Sprite m_easterEggSprite;
    [SerializeField] private CustomCharacterDefinition m_customDefinition = new CustomCharacterDefinition();

    /// <summary>
    /// Index passed to Inventory.GetCharacterSet for the backgrounds and colours of this character.
    /// </summary>
    public int m_characterSet;

    public OccurenceType Occurence
    {
        get { return m_occurence; }
    }

    public string DisplayName
    {
        get { return m_displayName; }
    }

    public bool IsCustom
    {
        get { return m_occurence == OccurenceType.CUSTOM; }
    }

    public bool IsRare
    {
        get { return m_occurence == OccurenceType.RARE; }
    }

    public bool IsPlayable
    {
        get { return m_playable; }
    }

    internal Sprite Sprite
    {
        get { return m_sprite; }
    }

    internal Sprite EasterEggSprite
    {
        get { return m_easterEggSprite; }
        set { m_easterEggSprite = value; }
    }

    /// <summary>
    /// Only custom characters carry a definition; the others return null.
    /// </summary>
    public CustomCharacterDefinition GetCustomDefinition()
    {
        return IsCustom ? m_customDefinition : null;
    }

    /// <summary>
    /// The plain custom character used to show accessories on their own.
    /// </summary>
    public bool IsCustomDummy()
    {
        return m_customDummy;
    }

    internal void Setup(string id, string displayName, OccurenceType occurence, int characterSet, bool playable, bool customDummy)
    {
        SetId(id);
        m_displayName = displayName;
        m_occurence = occurence;
        m_characterSet = characterSet;
        m_playable = playable;
        m_customDummy = customDummy;
        if (m_customDefinition == null)
        {
            m_customDefinition = new CustomCharacterDefinition();
        }
    }
}
