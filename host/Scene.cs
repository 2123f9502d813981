using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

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
        // The challenge screen's three hearts, children of its life holder, and the consent buttons'
        // handlers on the dialog's feature-consent screen.
        UI ui = Resources.Load<UI>("ui");
        GameObject featureConsent = (GameObject)Get(Get(ui, "m_dialog"), "m_featureConsentScreen");
        if (featureConsent.GetComponent<UIGDPRConsentPrompts>() == null)
        {
            featureConsent.AddComponent<UIGDPRConsentPrompts>();
        }
        UIChallenge challenge = (UIChallenge)Get(ui, "m_challengeTitle");
        Image[] lives = (Image[])Get(challenge, "m_lives");
        if (lives.Length == 0)
        {
            lives = new Image[3];
            for (int i = 0; i < lives.Length; i++)
            {
                lives[i] = Prefabs.Build<Image>("life" + i);
                lives[i].transform.SetParent((Transform)Get(challenge, "m_lifeHolder"), false);
            }
            Set(challenge, "m_lives", lives);
        }
        return Object.Instantiate(prefab);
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
