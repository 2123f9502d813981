/*
 * Holds the player's ownership state in one JSON blob under the inventory save key, loaded lazily
 * by EnsureLoaded and rewritten by WriteState after each change, alongside one ServerCurrency per
 * code that keeps its own save. Init must run after the character templates exist: it seeds the
 * starting character and theme, prunes stale ids after a version update, loads coins and builds
 * the unlocked list that live-event trials later widen. UpdateInventory, called each frame, sends
 * unsynced currency changes at most every SYNC_INTERVAL seconds, and cloud sync and gifts merge
 * server items into the same state.
 */
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

/// <summary>
/// What the player owns: characters, hats, themes, consumable bonuses and coins. Coins are a
/// ServerCurrency ("cn") that is spent and earned locally and settled with the server through
/// BackendManager.SyncTransactions. Everything is kept in the save.
/// Item ids: a character id, a theme id, "hat.&lt;character&gt;.&lt;HatId&gt;", "acc.&lt;accessory&gt;".
/// </summary>
public class Inventory : MonoBehaviour
{
    /// <summary>
    /// Used both as the key into m_currencies and as the server's currency code; TotalCoins and the
    /// coin-specific branches compare against it.
    /// </summary>
    private const string CURRENCY_COINS = "cn";

    private const string SAVE_KEY = "inventory";
    private const string HAT_PREFIX = "hat.";
    private const string ACCESSORY_PREFIX = "acc.";
    /// <summary>
    /// Seconds between two attempts to settle the coins with the server.
    /// </summary>
    private const float SYNC_INTERVAL = 10f;

    /// <summary>
    /// Serialized with JsonUtility, so only its public fields persist. bonuses is indexed by the
    /// GameBonus int value, and equippedHats holds characterId.HatId entries without the hat
    /// prefix.
    /// </summary>
    [Serializable]
    private class SaveState
    {
        public List<string> characters = new List<string>();
        public List<string> hats = new List<string>();
        public List<string> equippedHats = new List<string>();
        public List<string> themes = new List<string>();
        public string selectedTheme = "";
        public int[] bonuses = new int[0];
        public string lastUsedCharacter = "";
        /// <summary>
        /// pendingGift and lastAppliedGift hold raw gift JSON; comparing the raw text is how a
        /// repeated gift is recognised.
        /// </summary>
        public string pendingGift = "";
        public string lastAppliedGift = "";
    }

    /// <summary>
    /// The starting character and theme count as owned whatever the save holds.
    /// </summary>
    [SerializeField] private string m_startingCharacter = CharacterDefines.STARTING_CHARACTER;
    [SerializeField] private string m_startingTheme = "themeWildWest";
    [SerializeField] private int m_startingCoins = 0;

    /// <summary>
    /// Each theme id here is also an inventory item id; the first entry is the fallback when the
    /// starting theme is missing.
    /// </summary>
    [SerializeField]
    private List<ThemeTemplate> m_themes = new List<ThemeTemplate>
    {
        new ThemeTemplate("themeWildWest", "THEME/WILD_WEST", "Themes/WildWest"),
        new ThemeTemplate("themeUnderTheSea", "THEME/UNDER_THE_SEA", "Themes/UnderTheSea"),
        new ThemeTemplate("themeWinterWonderland", "THEME/WINTER_WONDERLAND", "Themes/WinterWonderland"),
        new ThemeTemplate("themeDreamtime", "THEME/DREAMTIME", "Themes/Dreamtime"),
        new ThemeTemplate("themeOuterSpace", "THEME/OUTER_SPACE", "Themes/OuterSpace"),
        new ThemeTemplate("themeCarnival", "THEME/CARNIVAL", "Themes/Carnival"),
        new ThemeTemplate("themePirateShip", "THEME/PIRATE_SHIP", "Themes/PirateShip"),
        new ThemeTemplate("themeSpookyVillage", "THEME/SPOOKY_VILLAGE", "Themes/SpookyVillage")
    };

    /// <summary>
    /// Indexed by CharacterTemplate.m_characterSet; an unknown index reads the first set.
    /// </summary>
    [SerializeField]
    private List<CharacterSet> m_characterSets = new List<CharacterSet>
    {
        new CharacterSet("default"),
        new CharacterSet(CharacterDefines.STARFISH_SET)
    };

    /// <summary>
    /// OnThemeChangedAction fires on every ApplyTheme, from SetTheme or SetThemeToSelected;
    /// OnCurrenciesUpdated fires after balance, bonus, gift and sync changes.
    /// </summary>
    public Action<ThemeTemplate> OnThemeChangedAction = null;
    public Action OnCurrenciesUpdated = null;

    private SaveState m_state = null;
    /// <summary>
    /// Replaced at Init by the entity list, so before then every lookup by id finds nothing.
    /// </summary>
    private List<CharacterTemplate> m_templates = new List<CharacterTemplate>();
    /// <summary>
    /// Rebuilt by RefreshUnlocked and includes trial characters, unlike the ownership counts.
    /// </summary>
    private readonly List<CharacterTemplate> m_unlockedCharacters = new List<CharacterTemplate>();
    /// <summary>
    /// Ids lent by a live event; they count as unlocked unless ignoreTrial is set, and they are
    /// never written to the save.
    /// </summary>
    private readonly List<string> m_trialItems = new List<string>();
    /// <summary>
    /// One ServerCurrency per code, created on first use by LoadCurrency.
    /// </summary>
    private readonly Dictionary<string, ServerCurrency> m_currencies = new Dictionary<string, ServerCurrency>();
    private ThemeTemplate m_currentTheme = null;
    private BackendManager.CloudGiftInfo m_pendingGift = null;

    /// <summary>
    /// Coin balance before the latest change; OnRunEnded instead sets it to the total minus the
    /// run's coins before the title counts up.
    /// </summary>
    private int m_totalCoinsPrev = 0;
    private int m_sessionCoins = 0;
    /// <summary>
    /// Counts down in unscaled seconds, so a zero time scale does not stop syncing.
    /// </summary>
    private float m_syncTimer = 0f;
    /// <summary>
    /// Set at run start so OnRunEnded reports only normal, non prize-wheel runs.
    /// </summary>
    private bool m_normalRun = false;
    private bool m_versionUpdated = false;
    /// <summary>
    /// Holds back UpdateInventory and trial refreshes until Init has loaded coins and templates.
    /// </summary>
    private bool m_inited = false;

    #region Properties

    public int TotalCoins
    {
        get { return GetCurrency(CURRENCY_COINS); }
    }

    public int TotalCoinsPrev
    {
        get { return m_totalCoinsPrev; }
    }

    public int SessionCoins
    {
        get { return m_sessionCoins; }
    }

    /// <summary>
    /// Counts every playable ordinary template, owned or not.
    /// </summary>
    public int TotalCharactersNonRare
    {
        get
        {
            int count = 0;
            for (int i = 0; i < m_templates.Count; i++)
            {
                CharacterTemplate t = m_templates[i];
                if (t.NotNull() && !t.IsRare && !t.IsCustom && t.IsPlayable)
                {
                    count++;
                }
            }
            return count;
        }
    }

    public List<CharacterTemplate> UnlockedCharacters
    {
        get { return m_unlockedCharacters; }
    }

    public List<ThemeTemplate> Themes
    {
        get { return m_themes; }
    }

    public ThemeTemplate CurrentTheme
    {
        get
        {
            // Lazily falls back to the default theme without firing OnThemeChangedAction.
            if (m_currentTheme == null)
            {
                m_currentTheme = GetDefaultTheme();
            }
            return m_currentTheme;
        }
    }

    #endregion

    #region Life cycle

    public void OnVersionUpdatePreInit()
    {
        // Ids saved by an older version are checked against the current content at Init.
        m_versionUpdated = true;
    }

    public void Init()
    {
        EnsureLoaded();

        // Templates come from the entity manager; if it is absent the list is empty and every
        // later lookup by id fails.
        m_templates = Game.Entities.NotNull() && Game.Entities.CharacterTemplates != null ? Game.Entities.CharacterTemplates : new List<CharacterTemplate>();

        // The starting character and theme are re-added if the save lacks them; the theme only if
        // it exists in m_themes.
        if (!m_state.characters.Contains(m_startingCharacter))
        {
            m_state.characters.Add(m_startingCharacter);
        }
        if (GetTheme(m_startingTheme) != null && !m_state.themes.Contains(m_startingTheme))
        {
            m_state.themes.Add(m_startingTheme);
        }
        // Pruning runs only when OnVersionUpdatePreInit was called before Init.
        if (m_versionUpdated)
        {
            PruneUnknownItems();
        }

        LoadCurrency(CURRENCY_COINS, m_startingCoins);
        // Previous equals the total so nothing counts up at start.
        m_totalCoinsPrev = TotalCoins;
        m_inited = true;

        // Trial items set before Init are picked up here, and WriteState stores the seeded and
        // pruned ids.
        RefreshUnlocked();
        WriteState();
    }

    /// <summary>
    /// The live events have set their trial items by now.
    /// </summary>
    public void InitPostLiveEvents()
    {
        RefreshUnlocked();
        // Trial themes may have changed, so a current theme that is neither owned nor lent falls
        // back to the default.
        if (m_currentTheme != null && !IsThemeUnlocked(m_currentTheme.Id, false))
        {
            SetTheme(GetDefaultTheme().Id, null);
        }
    }

    public void OnVersionUpdatePostInit()
    {
        ThemeTemplate selected = GetTheme(m_state.selectedTheme);
        // A saved selection that no longer exists or is no longer unlocked is reset to the
        // default, which SetTheme both applies and stores.
        if (m_state.selectedTheme.NotNullOrEmpty() && (selected == null || !IsThemeUnlocked(selected.Id, false)))
        {
            SetTheme(GetDefaultTheme().Id, null);
        }
        m_versionUpdated = false;
    }

    public void SetThemeToSelected()
    {
        EnsureLoaded();
        ThemeTemplate selected = GetTheme(m_state.selectedTheme);
        // Applies without writing the save, so the stored selection stays as it was even while the
        // default is shown.
        if (selected == null || !IsThemeUnlocked(selected.Id, false))
        {
            selected = GetDefaultTheme();
        }
        ApplyTheme(selected);
    }

    /// <summary>
    /// Coins changed locally are settled with the server every few seconds.
    /// </summary>
    public void UpdateInventory()
    {
        if (!m_inited)
        {
            return;
        }

        // While the timer runs nothing is sent; once it reaches zero a sync goes out only if none
        // is in flight, some currency has unsynced changes and the backend is connected, and only
        // then does the timer restart.
        if (m_syncTimer > 0f)
        {
            m_syncTimer -= Time.unscaledDeltaTime;
        }
        else if (!ServerCurrency.IsSyncing && NeedsCurrencySync() && Game.Backend.NotNull() && Game.Backend.IsConnected())
        {
            m_syncTimer = SYNC_INTERVAL;
            Game.Backend.SyncTransactions(m_currencies, OnSyncTransactions);
        }
    }

    public void Save()
    {
        // Returns before writing anything, currencies included, when the state was never loaded.
        if (m_state == null)
        {
            return;
        }
        WriteState();
        foreach (ServerCurrency currency in m_currencies.Values)
        {
            currency.Save();
        }
    }

    public void Destroy()
    {
        Save();
        // Clearing the callbacks drops the references to listeners, so they receive no further
        // events.
        OnThemeChangedAction = null;
        OnCurrenciesUpdated = null;
    }

    #endregion

    #region Characters

    /// <summary>
    /// With ignoreTrial, only characters the player owns count, not ones lent by a live event.
    /// </summary>
    public bool IsCharacterUnlocked(string characterId, bool ignoreTrial = false)
    {
        if (characterId.IsNullOrEmpty())
        {
            return false;
        }
        EnsureLoaded();
        // The starting character counts as owned even when missing from the list.
        if (m_state.characters.Contains(characterId) || characterId == m_startingCharacter)
        {
            return true;
        }
        return !ignoreTrial && m_trialItems.Contains(characterId);
    }

    /// <summary>
    /// Owned playable characters other than paid and custom ones.
    /// </summary>
    public int GetNumUnlockedNonPremium()
    {
        int count = 0;
        for (int i = 0; i < m_templates.Count; i++)
        {
            CharacterTemplate t = m_templates[i];
            // PREMIUM and custom characters are excluded, and trials do not count.
            if (t.NotNull() && t.IsPlayable && !t.IsCustom && t.Occurence != CharacterTemplate.OccurenceType.PREMIUM && IsCharacterUnlocked(t.Id, true))
            {
                count++;
            }
        }
        return count;
    }

    public int NumUnlockedCharacters()
    {
        int count = 0;
        for (int i = 0; i < m_templates.Count; i++)
        {
            CharacterTemplate t = m_templates[i];
            // Counts owned playable characters, rare, premium and custom ones included.
            if (t.NotNull() && t.IsPlayable && IsCharacterUnlocked(t.Id, true))
            {
                count++;
            }
        }
        return count;
    }

    public void SetLastUsedCharacter(CharacterTemplate character)
    {
        if (character.IsNull())
        {
            return;
        }
        EnsureLoaded();
        m_state.lastUsedCharacter = character.Id;
        // Reported to analytics on every call, even for the same character.
        TeltaVanAnalytics.PostKongUsed(character.Id);
        WriteState();
    }

    public CharacterTemplate GetCharacterByIndex(int index)
    {
        // An out-of-range index falls back to the starting character, which is null if its
        // template is missing.
        if (index >= 0 && index < m_templates.Count && m_templates[index].NotNull())
        {
            return m_templates[index];
        }
        return GetCharacterById(m_startingCharacter);
    }

    public CharacterTemplate GetCharacterById(string id)
    {
        if (id.IsNullOrEmpty())
        {
            return null;
        }
        for (int i = 0; i < m_templates.Count; i++)
        {
            if (m_templates[i].NotNull() && m_templates[i].Id == id)
            {
                return m_templates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A character that exists and the player does not own (a trial does not count as owning).
    /// </summary>
    public bool IsCharacterInLockedList(string characterId)
    {
        return GetCharacterById(characterId).NotNull() && !IsCharacterUnlocked(characterId, true);
    }

    /// <summary>
    /// fromServer: the server already holds the item, so it is not reported back.
    /// </summary>
    public void UnlockCharacter(string characterId, bool fromServer, int count)
    {
        // count only gates the call: any positive count unlocks the character once, and an unknown
        // id is ignored.
        if (count <= 0 || GetCharacterById(characterId).IsNull())
        {
            return;
        }
        EnsureLoaded();
        // An owned character changes nothing and is not sent to the server again.
        if (!m_state.characters.Contains(characterId))
        {
            m_state.characters.Add(characterId);
            RefreshUnlocked();
            WriteState();
            if (!fromServer && Game.Backend.NotNull())
            {
                // No callback is passed, so the server's answer is not checked.
                Game.Backend.WinItem(characterId, null);
            }
        }
    }

    public bool HasUnlockedRares()
    {
        for (int i = 0; i < m_templates.Count; i++)
        {
            CharacterTemplate t = m_templates[i];
            if (t.NotNull() && t.IsRare && IsCharacterUnlocked(t.Id, true))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasLockedNormalKongsAvailable()
    {
        return GetLockedCharacters(false, false).Count > 0;
    }

    public bool HasLockedRareKongsAvailable()
    {
        return GetLockedCharacters(true, false).Count > 0;
    }

    /// <summary>
    /// includePremium: characters sold for money are also drawn from.
    /// </summary>
    public CharacterTemplate GetRandomLockedRare(bool includePremium)
    {
        // Returns null when nothing is left to draw.
        return PickRandom(GetLockedCharacters(true, includePremium));
    }

    public CharacterTemplate GetRandomLockedNormal()
    {
        return PickRandom(GetLockedCharacters(false, false));
    }

    /// <summary>
    /// Every character the prize machine can give is owned.
    /// </summary>
    public bool AllCharactersWon()
    {
        return !HasLockedNormalKongsAvailable() && !HasLockedRareKongsAvailable();
    }

    /// <summary>
    /// Once the ordinary characters are all won, the prize machine gives its special prizes; the
    /// player is told once.
    /// </summary>
    public bool NeedsPachinkoSpecialPrompt()
    {
        // True only after the prize machine was seen and before the special prompt was registered,
        // while no ordinary locked character remains but a rare one does.
        return m_inited
            && !Game.Save.FirstTimeEvents.IsTutorialEventRegistered("pachinkoSpecial")
            && Game.Save.FirstTimeEvents.IsTutorialEventRegistered("seenPachinko")
            && !HasLockedNormalKongsAvailable()
            && HasLockedRareKongsAvailable();
    }

    public CharacterSet GetCharacterSet(int setIndex)
    {
        // An empty list gets a default set so index 0 always exists; index 5 with two sets returns
        // set 0.
        if (m_characterSets.Count == 0)
        {
            m_characterSets.Add(new CharacterSet("default"));
        }
        if (setIndex >= 0 && setIndex < m_characterSets.Count && m_characterSets[setIndex] != null)
        {
            return m_characterSets[setIndex];
        }
        return m_characterSets[0];
    }

    #endregion

    #region Hats

    public bool HasCharacterGotHat(CharacterTemplate character, HatDefines.HatId hat)
    {
        // NONE counts as owned for every character, a null one included.
        if (hat == HatDefines.HatId.NONE)
        {
            return true;
        }
        if (character.IsNull())
        {
            return false;
        }
        EnsureLoaded();
        return m_state.hats.Contains(GetHatItemId(character.Id, hat));
    }

    public void UnlockHat(CharacterTemplate character, HatDefines.HatId hat)
    {
        if (character.IsNull() || hat == HatDefines.HatId.NONE)
        {
            return;
        }
        EnsureLoaded();
        string itemId = GetHatItemId(character.Id, hat);
        // UnlockHat always reports a new hat to the server; it has no fromServer flag, so cloud
        // sync adds hats straight to the list instead.
        if (!m_state.hats.Contains(itemId))
        {
            m_state.hats.Add(itemId);
            WriteState();
            if (Game.Backend.NotNull())
            {
                Game.Backend.WinItem(itemId, null);
            }
        }
    }

    public void SetHatEquipped(CharacterTemplate character, HatDefines.HatId hat)
    {
        if (character.IsNull())
        {
            return;
        }
        EnsureLoaded();
        string prefix = character.Id + ".";
        // Any entry for this character is removed before the new one is added, so each character
        // has at most one equipped hat; equipping NONE or an unowned hat leaves it bare.
        m_state.equippedHats.RemoveAll(entry => entry.StartsWith(prefix));
        if (hat != HatDefines.HatId.NONE && HasCharacterGotHat(character, hat))
        {
            m_state.equippedHats.Add(prefix + hat);
        }
        WriteState();
    }

    /// <summary>
    /// The character has a hat of its own to switch to.
    /// </summary>
    public bool HasOtherHats(CharacterTemplate character)
    {
        if (character.IsNull())
        {
            return false;
        }
        // Enumerates every HatId, so a new enum member is included without further changes.
        foreach (HatDefines.HatId hat in Enum.GetValues(typeof(HatDefines.HatId)))
        {
            if (hat != HatDefines.HatId.NONE && HasCharacterGotHat(character, hat))
            {
                return true;
            }
        }
        return false;
    }

    public CharacterTemplate GetRandomUnlockedKongWithLockedHats()
    {
        return PickRandom(GetUnlockedWithLockedHats());
    }

    /// <summary>
    /// hatName is the hat's term key.
    /// </summary>
    public bool GetRandomLockedHatForRandomKong(out string kongId, out string hatName, out string hatId)
    {
        kongId = null;
        hatName = null;
        hatId = null;
        CharacterTemplate character = GetRandomUnlockedKongWithLockedHats();
        if (character.IsNull())
        {
            return false;
        }
        List<HatDefines.HatId> locked = GetLockedHats(character);
        if (locked.Count == 0)
        {
            return false;
        }
        // The int overload of Random.Range excludes its upper bound, so every index is valid.
        HatDefines.HatId hat = locked[UnityEngine.Random.Range(0, locked.Count)];
        kongId = character.Id;
        hatId = hat.ToString();
        hatName = "HAT/" + hatId;
        return true;
    }

    internal HatDefines.HatId GetEquippedHat(string characterId)
    {
        EnsureLoaded();
        string prefix = characterId + ".";
        foreach (string entry in m_state.equippedHats)
        {
            HatDefines.HatId hat;
            // Entries whose suffix does not parse as a HatId are skipped; with none found the
            // character wears NONE.
            if (entry.StartsWith(prefix) && Enum.TryParse(entry.Substring(prefix.Length), out hat))
            {
                return hat;
            }
        }
        return HatDefines.HatId.NONE;
    }

    #endregion

    #region Themes

    public bool IsThemeUnlocked(string themeId, bool ignoreTrial)
    {
        if (themeId.IsNullOrEmpty())
        {
            return false;
        }
        EnsureLoaded();
        // The starting theme counts as owned even when missing from the saved list.
        if (m_state.themes.Contains(themeId) || themeId == m_startingTheme)
        {
            return true;
        }
        return !ignoreTrial && m_trialItems.Contains(themeId);
    }

    public bool IsValidTheme(string themeId)
    {
        return GetTheme(themeId) != null;
    }

    public bool HasLockedThemesAvailable()
    {
        return GetLockedThemes().Count > 0;
    }

    public ThemeTemplate GetRandomLockedTheme()
    {
        List<ThemeTemplate> locked = GetLockedThemes();
        if (locked.Count == 0)
        {
            return null;
        }
        return locked[UnityEngine.Random.Range(0, locked.Count)];
    }

    /// <summary>
    /// Only an unlocked theme is applied; onThemeApplied runs once it is.
    /// </summary>
    public void SetTheme(string themeId, Action onThemeApplied)
    {
        ThemeTemplate theme = GetTheme(themeId);
        // Checks that the theme exists and is unlocked, trials included, before touching the save.
        if (theme == null || !IsThemeUnlocked(themeId, false))
        {
            Debug.Log("Inventory: theme not available " + themeId);
            return;
        }
        EnsureLoaded();
        m_state.selectedTheme = themeId;
        // The selection is stored before listeners and the callback run.
        WriteState();
        ApplyTheme(theme);
        if (onThemeApplied != null)
        {
            onThemeApplied();
        }
    }

    internal bool UnlockTheme(string themeId, bool fromServer)
    {
        if (!IsValidTheme(themeId))
        {
            return false;
        }
        EnsureLoaded();
        // false means nothing changed and nothing was sent to the server.
        if (m_state.themes.Contains(themeId))
        {
            return false;
        }
        m_state.themes.Add(themeId);
        WriteState();
        if (!fromServer && Game.Backend.NotNull())
        {
            Game.Backend.WinItem(themeId, null);
        }
        return true;
    }

    #endregion

    #region Items

    /// <summary>
    /// Items by item id, and store products whose offer can no longer be applied (everything in
    /// them is owned). Consumable products are never owned.
    /// </summary>
    public bool IsItemOwned(string itemOrProductId)
    {
        if (itemOrProductId.IsNullOrEmpty())
        {
            return false;
        }
        // Prefixes are checked first, so hat and accessory ids are never tried as characters or
        // themes; then characters, themes, and last store products.
        if (itemOrProductId.StartsWith(HAT_PREFIX))
        {
            string characterId;
            HatDefines.HatId hat;
            // A hat id that splits into fewer than three parts or names no HatId is not owned.
            return ParseHatItemId(itemOrProductId, out characterId, out hat) && HasCharacterGotHat(GetCharacterById(characterId), hat);
        }
        if (itemOrProductId.StartsWith(ACCESSORY_PREFIX))
        {
            return Game.CustomCharacters.NotNull() && Game.CustomCharacters.IsPrizeUnlocked(itemOrProductId);
        }
        if (GetCharacterById(itemOrProductId).NotNull())
        {
            // Trials are ignored here, so a lent character reads as not owned.
            return IsCharacterUnlocked(itemOrProductId, true);
        }
        if (IsValidTheme(itemOrProductId))
        {
            return IsThemeUnlocked(itemOrProductId, true);
        }
        if (Game.Offers.NotNull())
        {
            OfferManager.OfferBase offer = Game.Offers.FindOfferByProductId(itemOrProductId);
            if (offer != null)
            {
                // An offer whose reward can still be applied reads as not owned.
                return !offer.CanRewardBeApplied();
            }
        }
        return false;
    }

    /// <summary>
    /// Grants one item by its item id; false when the id names nothing or it is already owned.
    /// </summary>
    internal bool GrantItem(string itemId)
    {
        if (itemId.IsNullOrEmpty())
        {
            return false;
        }
        if (itemId.StartsWith(HAT_PREFIX))
        {
            string characterId;
            HatDefines.HatId hat;
            CharacterTemplate character;
            // The assignment inside the condition keeps the looked-up template for UnlockHat; an
            // already owned hat gives false.
            if (ParseHatItemId(itemId, out characterId, out hat) && (character = GetCharacterById(characterId)).NotNull() && !HasCharacterGotHat(character, hat))
            {
                UnlockHat(character, hat);
                return true;
            }
            return false;
        }
        if (itemId.StartsWith(ACCESSORY_PREFIX))
        {
            return Game.CustomCharacters.NotNull() && Game.CustomCharacters.UnlockAccessory(itemId);
        }
        if (GetCharacterById(itemId).NotNull())
        {
            // Newness is read before unlocking because UnlockCharacter returns nothing.
            bool isNew = !IsCharacterUnlocked(itemId, true);
            UnlockCharacter(itemId, false, 1);
            return isNew;
        }
        // Any remaining id is tried as a theme; an unknown one gives false.
        return UnlockTheme(itemId, false);
    }

    /// <summary>
    /// Items the server holds are added here; with clearExisting the local items are first
    /// replaced by the server's (a different account). Items only held here go into delta, to be
    /// sent up.
    /// </summary>
    public void SyncInventoryFromCloud(List<ItemInstance> items, BackendManager.InventorySync delta, bool clearExisting)
    {
        EnsureLoaded();
        // Owned characters, themes and hats are reset to the free starting ones, and equipped hats
        // are cleared with them; bonuses, theme selection and gifts stay.
        if (clearExisting)
        {
            m_state.characters.Clear();
            m_state.characters.Add(m_startingCharacter);
            m_state.themes.Clear();
            if (IsValidTheme(m_startingTheme))
            {
                m_state.themes.Add(m_startingTheme);
            }
            m_state.hats.Clear();
            m_state.equippedHats.Clear();
        }

        // Every non-empty server id is recorded, known or not, so AddMissing never queues anything
        // the server already holds.
        HashSet<string> serverItems = new HashSet<string>();
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null || items[i].ItemId.IsNullOrEmpty())
                {
                    continue;
                }
                string id = items[i].ItemId;
                serverItems.Add(id);
                // Characters are checked first, then themes, then the hat prefix; an id matching
                // none, such as an accessory, is only recorded.
                if (GetCharacterById(id).NotNull())
                {
                    if (!m_state.characters.Contains(id))
                    {
                        m_state.characters.Add(id);
                    }
                }
                else if (IsValidTheme(id))
                {
                    if (!m_state.themes.Contains(id))
                    {
                        m_state.themes.Add(id);
                    }
                }
                else if (id.StartsWith(HAT_PREFIX))
                {
                    if (!m_state.hats.Contains(id))
                    {
                        m_state.hats.Add(id);
                    }
                }
            }
        }

        // After clearExisting every local id is a starting item or came from the server, so delta
        // gains nothing.
        if (delta != null)
        {
            AddMissing(m_state.characters, serverItems, delta, m_startingCharacter);
            AddMissing(m_state.themes, serverItems, delta, m_startingTheme);
            AddMissing(m_state.hats, serverItems, delta, null);
        }

        RefreshUnlocked();
        WriteState();
    }

    #endregion

    #region Currencies and bonuses

    public int GetCurrency(string currencyCode)
    {
        ServerCurrency currency;
        // An unknown or never-loaded code reads 0.
        if (currencyCode.NotNullOrEmpty() && m_currencies.TryGetValue(currencyCode, out currency))
        {
            return currency.Balance;
        }
        return 0;
    }

    public bool CanAfford(string currencyCode, int amount)
    {
        // Compares against the local balance, which can include changes not yet synced.
        return GetCurrency(currencyCode) >= amount;
    }

    public void SpendCoins(int amount)
    {
        // No balance check happens here; CanAfford is separate.
        ModifyCoins(-amount, ServerCurrency.TRANSACTION_SOURCE_PURCHASE);
    }

    /// <summary>
    /// Coins won while playing also count towards the run's coins.
    /// </summary>
    internal void AddCoins(int amount, string source)
    {
        // Zero and negative amounts are ignored; spending goes through SpendCoins.
        if (amount <= 0)
        {
            return;
        }
        ModifyCoins(amount, source);
        // Only session, prize machine and lucky sling sources count towards the run's coins; any
        // other source adds to TotalCoins alone.
        if (source == ServerCurrency.TRANSACTION_SOURCE_SESSION || source == ServerCurrency.TRANSACTION_SOURCE_PACHINKO || source == ServerCurrency.TRANSACTION_SOURCE_LUCKY_SLING)
        {
            m_sessionCoins += amount;
        }
    }

    /// <summary>
    /// A run starts when the player slings off (CharacterBase.OnStartingSling): its coins start from
    /// zero.
    /// </summary>
    internal void OnRunStarted()
    {
        m_sessionCoins = 0;
        // Fixed at run start, so a mode change during the run does not alter the end report.
        m_normalRun = Game.State.NormalMode && !Game.State.PrizeWheelMode;
    }

    /// <summary>
    /// A head start launches the run: a normal run uses one up, unless a live event makes them
    /// endless.
    /// </summary>
    internal void OnHeadStartLaunched()
    {
        // Outside normal mode a head start costs nothing; AddBonus keeps the count from going
        // below 0.
        if (Game.State.NormalMode && !IsInfiniteBoost())
        {
            AddBonus(GameBonus.HEAD_START, -1);
            TeltaVanAnalytics.ConsumableUsed(GameBonus.HEAD_START, 1);
        }
    }

    /// <summary>
    /// overwriteLocal: the server balance replaces the local one outright, dropping changes not yet
    /// sent.
    /// </summary>
    public void UpdateCurrenciesFromServer(Dictionary<string, int> virtualCurrency, bool overwriteLocal)
    {
        if (virtualCurrency == null)
        {
            return;
        }
        foreach (KeyValuePair<string, int> pair in virtualCurrency)
        {
            ServerCurrency currency = LoadCurrency(pair.Key, 0);
            if (pair.Key == CURRENCY_COINS)
            {
                // Previous is captured before OnInitialSync changes the balance.
                m_totalCoinsPrev = currency.Balance;
            }
            currency.OnInitialSync(pair.Value, overwriteLocal);
            currency.Save();
        }
        RaiseCurrenciesUpdated();
    }

    public int GetBonusCount(GameBonus bonus)
    {
        EnsureLoaded();
        int index = (int)bonus;
        // Negative or out-of-range bonus values read 0.
        return m_state.bonuses.InRange(index) ? m_state.bonuses[index] : 0;
    }

    /// <summary>
    /// A head start is used only when it is switched on; an INFINITE_BOOST event supplies them.
    /// </summary>
    public bool IsBonusActive(GameBonus bonus)
    {
        if (bonus == GameBonus.HEAD_START)
        {
            // With the option off a head start is inactive even with stock; with an infinite boost
            // the count may be zero.
            return IsHeadStartEnabled() && (GetBonusCount(GameBonus.HEAD_START) > 0 || IsInfiniteBoost());
        }
        return GetBonusCount(bonus) > 0;
    }

    public bool IsHeadStartEnabled()
    {
        // An unset option reads 0, so head starts begin switched off.
        return Game.Save.GetIntValue(GameSave.KeyInt.OPTION_ENABLED_HEAD_START) != 0;
    }

    public void SetHeadStartEnabled(bool enabled)
    {
        Game.Save.SetIntValue(GameSave.KeyInt.OPTION_ENABLED_HEAD_START, enabled ? 1 : 0);
    }

    public void AwardNonCharacterPrize(NonCharacterPrizes prize, int amount, string itemId = null)
    {
        // Prize kinds without a case change nothing, yet listeners are still notified.
        switch (prize)
        {
            case NonCharacterPrizes.HEAD_START:
                AddBonus(GameBonus.HEAD_START, amount);
                break;
            case NonCharacterPrizes.AUTO_REVIVE:
                AddBonus(GameBonus.AUTO_REVIVE, amount);
                break;
            case NonCharacterPrizes.ACCESSORY:
                if (Game.CustomCharacters.NotNull())
                {
                    // An accessory needs itemId, which is passed on as given, null included.
                    Game.CustomCharacters.UnlockAccessory(itemId);
                }
                break;
        }
        RaiseCurrenciesUpdated();
    }

    #endregion

    #region Cloud gift

    /// <summary>
    /// A gift already applied is not offered again when the server sends it once more.
    /// </summary>
    public void SetCloudGift(BackendManager.CloudGiftInfo gift, string rawJson)
    {
        EnsureLoaded();
        // Raw JSON equal to the last applied gift is ignored; the parsed gift is cached and the
        // raw text saved so it outlasts a restart.
        if (gift == null || rawJson.IsNullOrEmpty() || rawJson == m_state.lastAppliedGift)
        {
            return;
        }
        m_pendingGift = gift;
        m_state.pendingGift = rawJson;
        WriteState();
        RaiseCurrenciesUpdated();
    }

    public BackendManager.CloudGiftInfo GetPendingGift()
    {
        EnsureLoaded();
        // After a restart only the raw JSON exists, so it is parsed on first request; unreadable
        // text is cleared in memory and stays in the save until the next WriteState.
        if (m_pendingGift == null && m_state.pendingGift.NotNullOrEmpty())
        {
            try
            {
                m_pendingGift = JsonWrapper.DeserializeObject<BackendManager.CloudGiftInfo>(m_state.pendingGift);
            }
            catch (Exception e)
            {
                Debug.LogError("Inventory: unreadable gift dropped. " + e.Message);
                m_state.pendingGift = "";
            }
        }
        return m_pendingGift;
    }

    public void ApplyCloudGift()
    {
        BackendManager.CloudGiftInfo gift = GetPendingGift();
        if (gift == null)
        {
            return;
        }
        if (gift.balances != null)
        {
            foreach (KeyValuePair<string, int> balance in gift.balances)
            {
                // Only positive balances are added, and each currency is saved right away.
                if (balance.Value > 0)
                {
                    ServerCurrency currency = LoadCurrency(balance.Key, 0);
                    if (balance.Key == CURRENCY_COINS)
                    {
                        m_totalCoinsPrev = currency.Balance;
                    }
                    currency.ModifyBalance(balance.Value, ServerCurrency.TRANSACTION_SOURCE_GIFT);
                    currency.Save();
                }
            }
        }
        if (gift.items != null)
        {
            for (int i = 0; i < gift.items.Length; i++)
            {
                // GrantItem skips ids that name nothing or are already owned without stopping the
                // rest.
                GrantItem(gift.items[i]);
            }
        }
        // Remembering the raw JSON is what lets SetCloudGift refuse the same gift later.
        m_state.lastAppliedGift = m_state.pendingGift;
        m_state.pendingGift = "";
        m_pendingGift = null;
        WriteState();
        RaiseCurrenciesUpdated();
    }

    #endregion

    #region Live events

    /// <summary>
    /// Characters and themes a live event lends for its duration.
    /// </summary>
    internal void SetTrialItems(List<string> itemIds)
    {
        // Replaces the previous trial list rather than adding to it; null clears it.
        m_trialItems.Clear();
        if (itemIds != null)
        {
            m_trialItems.AddRange(itemIds);
        }
        // Before Init the list is only stored; Init's RefreshUnlocked picks it up.
        if (m_inited)
        {
            RefreshUnlocked();
        }
    }

    #endregion

    #region Private

    private void EnsureLoaded()
    {
        if (m_state != null)
        {
            return;
        }
        // GetJsonValue never returns null, so the fields below can be used directly.
        m_state = Game.Save.GetJsonValue<SaveState>(SAVE_KEY);
        // One count per distinct bonus value (REVIVE shares AUTO_REVIVE's count).
        int bonusSlots = 0;
        foreach (GameBonus bonus in Enum.GetValues(typeof(GameBonus)))
        {
            // The size is the highest enum value plus one, so gaps and shared values still get
            // valid slots; values 0, 1 and 1 give 2 slots.
            bonusSlots = Mathf.Max(bonusSlots, (int)bonus + 1);
        }
        if (m_state.bonuses == null || m_state.bonuses.Length < bonusSlots)
        {
            int[] bonuses = new int[bonusSlots];
            if (m_state.bonuses != null)
            {
                // Old counts are copied into the larger array so an added bonus starts at 0
                // without losing the others; a longer saved array is kept as it is.
                Array.Copy(m_state.bonuses, bonuses, m_state.bonuses.Length);
            }
            m_state.bonuses = bonuses;
        }
    }

    private void WriteState()
    {
        if (m_state != null)
        {
            // The whole state is serialized on every change; it reaches disk only when PlayerPrefs
            // is saved.
            Game.Save.SetStringValue(SAVE_KEY, JsonUtility.ToJson(m_state));
        }
    }

    private ServerCurrency LoadCurrency(string code, int initialAmount)
    {
        ServerCurrency currency;
        // Each code is loaded from its save once and then cached, so initialAmount matters only on
        // that first load.
        if (!m_currencies.TryGetValue(code, out currency))
        {
            currency = ServerCurrency.Load(code, initialAmount);
            m_currencies[code] = currency;
        }
        return currency;
    }

    private void ModifyCoins(int delta, string source)
    {
        ServerCurrency coins = LoadCurrency(CURRENCY_COINS, m_startingCoins);
        // Previous is captured even when delta is 0, so a call with 0 just resets where the
        // count-up starts.
        m_totalCoinsPrev = coins.Balance;
        if (delta != 0)
        {
            coins.ModifyBalance(delta, source);
            coins.Save();
        }
    }

    private bool NeedsCurrencySync()
    {
        foreach (ServerCurrency currency in m_currencies.Values)
        {
            if (currency.HasUnsynced())
            {
                return true;
            }
        }
        return false;
    }

    private void OnSyncTransactions(BackendManager.SyncTransactionsResult result)
    {
        foreach (KeyValuePair<string, ServerCurrency> pair in m_currencies)
        {
            BackendManager.TransactionResult found = null;
            if (result != null && result.transactions != null)
            {
                for (int i = 0; i < result.transactions.Length; i++)
                {
                    // Each currency gets the first transaction whose code matches, or null when
                    // the result is missing or lists none for it.
                    if (result.transactions[i] != null && result.transactions[i].VirtualCurrency == pair.Key)
                    {
                        found = result.transactions[i];
                        break;
                    }
                }
            }
            // Every currency is notified, null included.
            pair.Value.OnBalanceSyncResponse(found);
        }
        RaiseCurrenciesUpdated();
    }

    private void RaiseCurrenciesUpdated()
    {
        if (OnCurrenciesUpdated != null)
        {
            OnCurrenciesUpdated();
        }
    }

    /// <summary>A run ends at its results, after any revive (UIResults), or a drop's or a challenge life's end.</summary>
    internal void OnRunEnded()
    {
        if (m_sessionCoins > 0 && Game.UI.NotNull())
        {
            // The title counts the run's coins up on the way back.
            m_totalCoinsPrev = TotalCoins - m_sessionCoins;
            Game.UI.Title.SetCountUpCoins();
        }
        // Analytics gets distance 0 when no score exists.
        if (m_normalRun)
        {
            TeltaVanAnalytics.EndNormalGame(Game.State.Score != null ? Game.State.Score.Distance : 0, m_sessionCoins);
        }
        // State and currencies are saved at every run end.
        Save();
    }

    private void AddBonus(GameBonus bonus, int amount)
    {
        EnsureLoaded();
        int index = (int)bonus;
        // Unknown bonuses and zero amounts change nothing.
        if (!m_state.bonuses.InRange(index) || amount == 0)
        {
            return;
        }
        // Counts never go below 0: 1 plus -3 gives 0.
        m_state.bonuses[index] = Mathf.Max(0, m_state.bonuses[index] + amount);
        if (amount > 0)
        {
            // Only gains are reported here; OnHeadStartLaunched reports the use itself.
            TeltaVanAnalytics.ConsumableEarned(bonus, amount);
        }
        WriteState();
    }

    private static bool IsInfiniteBoost()
    {
        return Game.LiveEvents.NotNull() && Game.LiveEvents.IsModifierActive(LiveEventManager.EventDefinition.EventModifierType.INFINITE_BOOST);
    }

    private void RefreshUnlocked()
    {
        m_unlockedCharacters.Clear();
        for (int i = 0; i < m_templates.Count; i++)
        {
            CharacterTemplate t = m_templates[i];
            // Trials count here, so the list includes lent characters.
            if (t.NotNull() && t.IsPlayable && IsCharacterUnlocked(t.Id, false))
            {
                m_unlockedCharacters.Add(t);
            }
        }
    }

    /// <summary>
    /// Characters the prize machine and the shop can give: rare ones, or the ordinary ones (not
    /// paid, seasonal or custom).
    /// </summary>
    private List<CharacterTemplate> GetLockedCharacters(bool rare, bool includePremium)
    {
        List<CharacterTemplate> locked = new List<CharacterTemplate>();
        for (int i = 0; i < m_templates.Count; i++)
        {
            CharacterTemplate t = m_templates[i];
            // Owned, custom and unplayable characters are never drawn, while a trial character
            // still counts as locked.
            if (t.IsNull() || !t.IsPlayable || t.IsCustom || IsCharacterUnlocked(t.Id, true))
            {
                continue;
            }
            bool premium = t.Occurence == CharacterTemplate.OccurenceType.PREMIUM;
            if (rare)
            {
                // Rares ignore SEASONAL and CUSTOM occurrence; includePremium only widens the rare
                // pool.
                if (t.IsRare && (includePremium || !premium))
                {
                    locked.Add(t);
                }
            }
            else if (!t.IsRare && !premium && t.Occurence != CharacterTemplate.OccurenceType.SEASONAL && t.Occurence != CharacterTemplate.OccurenceType.CUSTOM)
            {
                locked.Add(t);
            }
        }
        return locked;
    }

    private List<CharacterTemplate> GetUnlockedWithLockedHats()
    {
        List<CharacterTemplate> result = new List<CharacterTemplate>();
        // Uses the refreshed unlocked list, so trial characters can be chosen too.
        for (int i = 0; i < m_unlockedCharacters.Count; i++)
        {
            if (GetLockedHats(m_unlockedCharacters[i]).Count > 0)
            {
                result.Add(m_unlockedCharacters[i]);
            }
        }
        return result;
    }

    private List<HatDefines.HatId> GetLockedHats(CharacterTemplate character)
    {
        List<HatDefines.HatId> locked = new List<HatDefines.HatId>();
        foreach (HatDefines.HatId hat in Enum.GetValues(typeof(HatDefines.HatId)))
        {
            if (hat != HatDefines.HatId.NONE && !HasCharacterGotHat(character, hat))
            {
                locked.Add(hat);
            }
        }
        return locked;
    }

    private List<ThemeTemplate> GetLockedThemes()
    {
        List<ThemeTemplate> locked = new List<ThemeTemplate>();
        for (int i = 0; i < m_themes.Count; i++)
        {
            if (m_themes[i] != null && !IsThemeUnlocked(m_themes[i].Id, true))
            {
                locked.Add(m_themes[i]);
            }
        }
        return locked;
    }

    private ThemeTemplate GetTheme(string themeId)
    {
        if (themeId.IsNullOrEmpty())
        {
            return null;
        }
        for (int i = 0; i < m_themes.Count; i++)
        {
            if (m_themes[i] != null && m_themes[i].Id == themeId)
            {
                return m_themes[i];
            }
        }
        return null;
    }

    private ThemeTemplate GetDefaultTheme()
    {
        ThemeTemplate theme = GetTheme(m_startingTheme);
        // Falls back to the first theme, then to a new placeholder added to the list, so a theme
        // is always returned; the placeholder is a valid theme id from then on.
        if (theme == null && m_themes.Count > 0)
        {
            theme = m_themes[0];
        }
        if (theme == null)
        {
            theme = new ThemeTemplate(m_startingTheme, "", "Themes");
            m_themes.Add(theme);
        }
        return theme;
    }

    private void ApplyTheme(ThemeTemplate theme)
    {
        m_currentTheme = theme;
        if (OnThemeChangedAction != null)
        {
            OnThemeChangedAction(theme);
        }
    }

    private void PruneUnknownItems()
    {
        // Characters are pruned only when templates exist, so an empty template list at Init
        // cannot wipe owned characters; themes are pruned whatever m_themes holds.
        if (m_templates.Count > 0)
        {
            m_state.characters.RemoveAll(id => id != m_startingCharacter && GetCharacterById(id).IsNull());
        }
        m_state.themes.RemoveAll(id => !IsValidTheme(id));
    }

    private static void AddMissing(List<string> owned, HashSet<string> serverItems, BackendManager.InventorySync delta, string freeItem)
    {
        for (int i = 0; i < owned.Count; i++)
        {
            string id = owned[i];
            // Skips the free item, ids the server holds and ids already queued, so repeated calls
            // queue nothing twice.
            if (id.NotNullOrEmpty() && id != freeItem && !serverItems.Contains(id) && !delta.newItems.Exists(item => item.id == id))
            {
                BackendManager.InventorySync.Item item = new BackendManager.InventorySync.Item();
                item.id = id;
                delta.newItems.Add(item);
            }
        }
    }

    private static string GetHatItemId(string characterId, HatDefines.HatId hat)
    {
        return HAT_PREFIX + characterId + "." + hat;
    }

    private static bool ParseHatItemId(string itemId, out string characterId, out HatDefines.HatId hat)
    {
        characterId = null;
        hat = HatDefines.HatId.NONE;
        // Part 1 is taken as the character and part 2 as the hat, e.g. hat.a.B gives a and B;
        // parts after the third are ignored.
        string[] parts = itemId.Split('.');
        if (parts.Length < 3)
        {
            return false;
        }
        characterId = parts[1];
        return Enum.TryParse(parts[2], out hat);
    }

    private static T PickRandom<T>(List<T> list) where T : class
    {
        // Null or empty gives null, which callers must check.
        if (list == null || list.Count == 0)
        {
            return null;
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    #endregion
}
