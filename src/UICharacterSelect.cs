/*
 * Builds a page list of characters on each Show and chooses the opening page from the session kind
 * that Game.Level.CharSelect.BeginSession returns. Refresh then redraws the name, the lock marker
 * and the buttons for the current page. The next and previous buttons wrap around the list. Select
 * only succeeds for unlocked characters. The theme bundle flag is one-shot: after the page is
 * drawn it opens the purchases screen once and is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Character select: pages through the playable characters, shows which are unlocked, and picks
/// one for the title. It can open on a particular page when a title prompt asked for it.
/// </summary>
public class UICharacterSelect : UIScreen
{
    [SerializeField] private Text m_characterName;
    [SerializeField] private GameObject m_locked;
    [SerializeField] private UIButton m_selectButton;
    [SerializeField] private UIButton m_customizeButton;

    private readonly List<CharacterTemplate> m_pages = new List<CharacterTemplate>();
    private int m_page;
    private bool m_skipToThemeBundle;

    /// <summary>
    /// The next time it opens, character select goes straight on to the theme bundle in the shop.
    /// </summary>
    public void SetSkipToThemeBundle()
    {
        m_skipToThemeBundle = true;
    }

    public override void Show()
    {
        base.Show();
        // The tutorial event is registered every time the screen is shown.
        Game.Save.FirstTimeEvents.RegisterTutorialEvent(HintDefines.SEEN_CHARACTER_SELECT);
        // Pages must be rebuilt before the start page is searched, because FindPage and Current
        // index into m_pages.
        BuildPages();

        // BeginSession is called once per Show, and its result only decides which page opens
        // first.
        switch (Game.Level.CharSelect.BeginSession())
        {
            case CharSelectLevel.StartPage.CUSTOM:
                m_page = FindPage(t => t.IsCustom);
                break;
            case CharSelectLevel.StartPage.EARTH_BUNDLE:
                m_page = FindPage(t => t.Id == CharacterDefines.CHARACTER_TEMPLATE_EARTH);
                break;
            case CharSelectLevel.StartPage.PREMIUM:
                m_page = FindPage(t => t.Occurence == CharacterTemplate.OccurenceType.PREMIUM);
                break;
            default:
                // The default case opens on the character currently selected for the title.
                m_page = FindPage(t => t.Id == Game.Instance.GetSelectedCharacter());
                break;
        }
        Refresh();

        if (m_skipToThemeBundle)
        {
            // The flag is cleared before the purchases screen opens, so a later Show opens
            // normally.
            m_skipToThemeBundle = false;
            TeltaVanAnalytics.TrackIAPEntryPoint("THEME_BUNDLE_PROMPT");
            Game.UI.ShowPurchases(false, this);
        }
    }

    public void OnNext()
    {
        Turn(1);
    }

    public void OnPrevious()
    {
        Turn(-1);
    }

    /// <summary>
    /// Takes the shown character to the title, if it is unlocked.
    /// </summary>
    public void OnSelect()
    {
        CharacterTemplate character = Current();
        // Current returns null when there are no pages. Locked characters are refused here even
        // though Refresh already disables the select button.
        if (character.IsNull() || !Game.Inventory.IsCharacterUnlocked(character.Id))
        {
            Sound.Play(SoundDefines.UI_GANK);
            return;
        }
        Sound.Play(SoundDefines.CHARACTER_ROLLOVER);
        Game.Instance.SetSelectedCharacter(character.Id);
        Game.Inventory.SetLastUsedCharacter(character);
        Game.UI.CloseCharacterSelect();
    }

    public void OnBack()
    {
        Game.UI.CloseCharacterSelect();
    }

    /// <summary>
    /// Opens the editor on the shown custom character.
    /// </summary>
    public void OnCustomize()
    {
        CharacterTemplate character = Current();
        if (character.NotNull() && character.IsCustom)
        {
            Game.UI.ShowCustomize(character);
        }
    }

    private void BuildPages()
    {
        m_pages.Clear();
        List<CharacterTemplate> templates = Game.Entities.CharacterTemplates;
        for (int i = 0; i < templates.Count; i++)
        {
            // Only playable templates that are not custom dummies become pages, so page indices do
            // not match indices in Game.Entities.CharacterTemplates.
            if (templates[i].IsPlayable && !templates[i].IsCustomDummy())
            {
                m_pages.Add(templates[i]);
            }
        }
    }

    private int FindPage(System.Predicate<CharacterTemplate> match)
    {
        int page = m_pages.FindIndex(match);
        // When no template matches, for example when there is no custom character, the first page
        // is used.
        return page < 0 ? 0 : page;
    }

    private CharacterTemplate Current()
    {
        return m_page >= 0 && m_page < m_pages.Count ? m_pages[m_page] : null;
    }

    private void Turn(int step)
    {
        if (m_pages.Count == 0)
        {
            return;
        }
        // Adding the count keeps the left side non-negative, because C# % keeps the sign. With 5
        // pages, page 0 and step -1 gives (0 - 1 + 5) % 5 = 4, and page 4 and step +1 gives 0.
        m_page = (m_page + step + m_pages.Count) % m_pages.Count;
        Sound.Play(SoundDefines.MENU_WHOOSH);
        Refresh();
    }

    private void Refresh()
    {
        CharacterTemplate character = Current();
        if (character.IsNull())
        {
            return;
        }
        bool unlocked = Game.Inventory.IsCharacterUnlocked(character.Id);
        if (m_characterName.NotNull())
        {
            // A custom character shows its own unlocalised name when it has one, and otherwise its
            // localised display name.
            if (character.IsCustom && character.GetCustomDefinition().name.NotNullOrEmpty())
            {
                m_characterName.SetTextNonLocalised(character.GetCustomDefinition().name);
            }
            else
            {
                m_characterName.SetLocalisionTerm(character.DisplayName);
            }
        }
        if (m_locked.NotNull())
        {
            m_locked.SetActive(!unlocked);
        }
        if (m_selectButton.NotNull())
        {
            m_selectButton.ButtonEnabled = unlocked;
        }
        if (m_customizeButton.NotNull())
        {
            // The parent of the customize button is toggled, so the button's container also
            // disappears for non-custom characters.
            m_customizeButton.transform.parent.gameObject.SetActive(character.IsCustom);
        }
    }
}
