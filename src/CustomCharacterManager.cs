using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The custom ('Kong-ME') characters custom0..custom3 and the accessories they can wear. Which
/// custom characters the player owns is kept by the inventory; the accessories owned are kept here,
/// in the save.
/// </summary>
public class CustomCharacterManager : MonoBehaviour
{
    private const string SAVE_KEY = "customCharacters";
    private const string ACCESSORY_PREFIX = "acc.";

    [Serializable]
    private class SaveState
    {
        public List<string> accessories = new List<string>();
        public bool introShown = false;
    }

    private static readonly string[] s_customCharacterIds =
    {
        CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_0,
        CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_1,
        CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_2,
        CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_3
    };

    /// <summary>
    /// Every accessory there is; those marked starting come with the first custom character.
    /// </summary>
    [SerializeField] private List<CustomAccessory> m_accessories = new List<CustomAccessory>
    {
        // A plain placeholder for the accessories the content would hold.
        new CustomAccessory("acc.placeholder1")
    };
    [SerializeField] private List<string> m_startingAccessories = new List<string>();

    private SaveState m_state = null;

    public void PreInit()
    {
        Load();
    }

    /// <summary>
    /// The UI exists by now. A player who owns a custom character also gets the starting
    /// accessories.
    /// </summary>
    public void Init()
    {
        Load();
        if (GetNumLockedCustoms() < s_customCharacterIds.Length)
        {
            for (int i = 0; i < m_startingAccessories.Count; i++)
            {
                UnlockAccessory(m_startingAccessories[i]);
            }
        }
    }

    public int GetNumLockedAccessories()
    {
        return GetLockedAccessories().Count;
    }

    public CustomAccessory GetRandomLockedAccessory()
    {
        List<CustomAccessory> locked = GetLockedAccessories();
        if (locked.Count == 0)
        {
            return null;
        }
        return locked[UnityEngine.Random.Range(0, locked.Count)];
    }

    /// <summary>
    /// True once the player holds the accessories a custom character starts with.
    /// </summary>
    public bool HasGotStartingAccessories()
    {
        Load();
        if (m_startingAccessories.Count == 0)
        {
            return m_state.accessories.Count > 0;
        }
        for (int i = 0; i < m_startingAccessories.Count; i++)
        {
            if (!m_state.accessories.Contains(m_startingAccessories[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Accessories the server holds are added here; with clearExisting the local ones are first
    /// replaced by the server's. Accessories only held here go into delta, to be sent up.
    /// </summary>
    public void SyncAccessoriesFromCloud(List<ItemInstance> items, BackendManager.InventorySync delta, bool clearExisting)
    {
        Load();
        if (clearExisting)
        {
            m_state.accessories.Clear();
        }

        HashSet<string> serverItems = new HashSet<string>();
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != null && items[i].ItemId.NotNullOrEmpty() && items[i].ItemId.StartsWith(ACCESSORY_PREFIX))
                {
                    serverItems.Add(items[i].ItemId);
                    if (!m_state.accessories.Contains(items[i].ItemId))
                    {
                        m_state.accessories.Add(items[i].ItemId);
                    }
                }
            }
        }

        if (delta != null)
        {
            for (int i = 0; i < m_state.accessories.Count; i++)
            {
                string id = m_state.accessories[i];
                if (!serverItems.Contains(id) && !delta.newItems.Exists(item => item.id == id))
                {
                    BackendManager.InventorySync.Item item = new BackendManager.InventorySync.Item();
                    item.id = id;
                    delta.newItems.Add(item);
                }
            }
        }
        Save();
    }

    public int GetNumLockedCustoms()
    {
        int locked = 0;
        for (int i = 0; i < s_customCharacterIds.Length; i++)
        {
            if (Game.Inventory.IsNull() || !Game.Inventory.IsCharacterUnlocked(s_customCharacterIds[i], true))
            {
                locked++;
            }
        }
        return locked;
    }

    public bool IsPrizeUnlocked(string accessoryItemId)
    {
        Load();
        return accessoryItemId.NotNullOrEmpty() && m_state.accessories.Contains(accessoryItemId);
    }

    /// <summary>
    /// The custom-character intro is offered once, after the first run, to a player who has not
    /// made a custom character yet; asking marks it as offered.
    /// </summary>
    public bool NeedToDoCustomIntro()
    {
        Load();
        if (m_state.introShown
            || Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.DONE_CUSTOMIZE)
            || !Game.Save.FirstTimeEvents.IsTutorialEventRegistered(HintDefines.MAIN_TUTORIAL)
            || Game.Inventory.GetCharacterById(CharacterDefines.CHARACTER_TEMPLATE_CUSTOM_0).IsNull())
        {
            return false;
        }
        m_state.introShown = true;
        Save();
        return true;
    }

    /// <summary>
    /// False when the id is not an accessory or it is already owned. Unknown accessories are kept
    /// too, since the server may know accessories this version does not.
    /// </summary>
    internal bool UnlockAccessory(string accessoryItemId)
    {
        Load();
        if (accessoryItemId.IsNullOrEmpty() || !accessoryItemId.StartsWith(ACCESSORY_PREFIX) || m_state.accessories.Contains(accessoryItemId))
        {
            return false;
        }
        m_state.accessories.Add(accessoryItemId);
        Save();
        if (Game.Backend.NotNull())
        {
            Game.Backend.WinItem(accessoryItemId, null);
        }
        return true;
    }

    private List<CustomAccessory> GetLockedAccessories()
    {
        Load();
        List<CustomAccessory> locked = new List<CustomAccessory>();
        for (int i = 0; i < m_accessories.Count; i++)
        {
            if (m_accessories[i] != null && m_accessories[i].Id.NotNullOrEmpty() && !m_state.accessories.Contains(m_accessories[i].Id))
            {
                locked.Add(m_accessories[i]);
            }
        }
        return locked;
    }

    private void Load()
    {
        if (m_state != null)
        {
            return;
        }
        m_state = Game.Save.GetJsonValue<SaveState>(SAVE_KEY);
        if (m_state.accessories == null)
        {
            m_state.accessories = new List<string>();
        }
    }

    private void Save()
    {
        if (m_state != null)
        {
            Game.Save.SetStringValue(SAVE_KEY, JsonUtility.ToJson(m_state));
        }
    }
}
