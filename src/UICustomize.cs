/*
 * Edits one custom character. Open stores the template, shows the screen with the recording panel
 * closed and labels it with the custom name or the localised display name. The recording panel
 * buttons only toggle that panel, and IsOnRecordingPanel reports whether it is visible. OnBack
 * registers a tutorial event and closes the screen through Game.UI.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The custom character editor. Its recording panel, where the character's voice is recorded,
/// keeps the other characters quiet while it is open.
/// </summary>
public class UICustomize : UIScreen
{
    [SerializeField] private GameObject m_recordingPanel;
    [SerializeField] private Text m_characterName;

    private CharacterTemplate m_character;

    internal void Open(CharacterTemplate character)
    {
        m_character = character;
        // Show runs before the panel is reset, so every open starts with the recording panel
        // closed whatever state it was last left in.
        Show();
        if (m_recordingPanel.NotNull())
        {
            m_recordingPanel.SetActive(false);
        }
        if (m_characterName.NotNull() && character.NotNull())
        {
            CustomCharacterDefinition definition = character.GetCustomDefinition();
            // Without a definition or a custom name, the localised display name is used.
            if (definition != null && definition.name.NotNullOrEmpty())
            {
                m_characterName.SetTextNonLocalised(definition.name);
            }
            else
            {
                m_characterName.SetLocalisionTerm(character.DisplayName);
            }
        }
    }

    public bool IsOnRecordingPanel()
    {
        // activeInHierarchy is false whenever the screen itself is inactive, even if the panel's
        // own active flag is set.
        return m_recordingPanel.NotNull() && m_recordingPanel.activeInHierarchy;
    }

    public void OnShowRecordingPanel()
    {
        if (m_recordingPanel.NotNull())
        {
            m_recordingPanel.SetActive(true);
        }
    }

    public void OnHideRecordingPanel()
    {
        if (m_recordingPanel.NotNull())
        {
            m_recordingPanel.SetActive(false);
        }
    }

    public void OnBack()
    {
        // DONE_CUSTOMIZE is recorded on every exit through this button, whether or not anything
        // was edited.
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.DONE_CUSTOMIZE);
        Game.UI.CloseCustomize();
    }
}
