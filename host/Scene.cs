using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The main scene: a GameObject "game" with Game, its serialised references built as the engine
/// builds prefabs, and the few serialised values the jobs need set here, in one place.
/// </summary>
public static class Scene
{
    const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static Game Load()
    {
        Game prefab = Prefabs.Build<Game>("game");
        Set(prefab, "m_version", 1);
        Set(prefab, "m_dailyChallengeVersion", 1);
        Set(prefab, "m_soundFalloffMapping", new RangeNormaliser(0f, 30f, 1f, 0f));

        StoreSettings store = (StoreSettings)Get(prefab, "m_storeSettings");
        store.m_products = new List<StoreSettings.StoreItem>
        {
            Product(OfferDefines.COIN_PURCHASE_SPECIAL_0, true, 0.99f),
            Product(OfferDefines.COIN_PURCHASE_SPECIAL_1, true, 1.99f),
            Product(OfferDefines.COIN_PURCHASE_SPECIAL_2, true, 4.99f),
            Product(OfferDefines.COIN_PURCHASE_SPECIAL_3, true, 9.99f),
            Product(OfferDefines.PRODUCT_ID_RANDOM_CHARACTER, false, 2.99f),
            Product(OfferDefines.PRODUCT_ID_EARTH_CHARACTER, false, 1.99f),
            Product(OfferDefines.THEME_BUNDLE_PRODUCT_ID, false, 4.99f),
            Product(OfferDefines.CUSTOM_CHARACTERS_BASE_PACK, false, 2.99f),
        };
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// Once the boot has built the UI: the options sliders call their handlers on a change, as the UI
    /// prefab wires them.
    /// </summary>
    public static void WireUI()
    {
        UIOptions options = Game.UI.Options;
        ((UnityEngine.UI.Slider)Get(options, "m_musicToggle")).onValueChanged.AddListener(v => options.OnChangeMusic());
        ((UnityEngine.UI.Slider)Get(options, "m_sfxToggle")).onValueChanged.AddListener(v => options.OnChangeSFX());
        ((UnityEngine.UI.Slider)Get(options, "m_replaysToggle")).onValueChanged.AddListener(v => options.OnChangeReplaysOption());
        ((UnityEngine.UI.Slider)Get(options, "m_notificationsToggle")).onValueChanged.AddListener(v => options.OnChangeNotifications());
    }

    static StoreSettings.StoreItem Product(string productId, bool consumable, float basePrice)
    {
        StoreSettings.StoreItem item = new StoreSettings.StoreItem();
        Set(item, "m_id", productId);
        Set(item, "m_productId", productId);
        Set(item, "m_consumable", consumable);
        Set(item, "m_basePrice", basePrice);
        return item;
    }

    static FieldInfo Field(object target, string name)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, FIELDS | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                return f;
            }
        }
        throw new System.MissingFieldException(target.GetType().Name + "." + name);
    }

    static object Get(object target, string name)
    {
        return Field(target, name).GetValue(target);
    }

    static void Set(object target, string name, object value)
    {
        Field(target, name).SetValue(target, value);
    }
}
