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
        UI ui = Resources.Load<UI>("ui");
        SetUpRenders(ui);
        UIPurchases purchases = (UIPurchases)Get(ui, "m_purchases");
        Set(Get(purchases, "m_kongMeBundle"), "m_offerId", OfferDefines.CUSTOM_CHARACTERS_BASE_PACK);
        SetGameServicesSheet();
        // The challenge screen's three hearts, children of its life holder.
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

    /// <summary>
    /// The render boxes as the ui prefab holds them: each screenshot camera on its camera's object,
    /// the character name with its gradient and outline, and the snapshot's layouts (one per
    /// DeathCause, each with one layout child).
    /// </summary>
    static void SetUpRenders(UI ui)
    {
        foreach (ScreenshotCamera screenie in ui.GetComponentsInChildren<ScreenshotCamera>(true))
        {
            Camera cam = screenie.GetComponent<Camera>() ?? screenie.gameObject.AddComponent<Camera>();
            Set(screenie, "m_cam", cam);
        }
        foreach (SingleKongRender render in ui.GetComponentsInChildren<SingleKongRender>(true))
        {
            GameObject name = render.m_characterName.gameObject;
            if (name.GetComponent<Gradient>() == null)
            {
                name.AddComponent<Gradient>();
            }
            if (name.GetComponent<UnityEngine.UI.Outline>() == null)
            {
                name.AddComponent<UnityEngine.UI.Outline>();
            }
        }
        foreach (ResultsRender results in ui.GetComponentsInChildren<ResultsRender>(true))
        {
            if (((GameObject[])Get(results, "m_layouts")).Length > 0)
            {
                continue;
            }
            string[] causes = System.Enum.GetNames(typeof(ResultsRender.DeathCause));
            GameObject[] layouts = new GameObject[causes.Length];
            for (int i = 0; i < causes.Length; i++)
            {
                layouts[i] = new GameObject(causes[i]);
                layouts[i].transform.SetParent(results.transform, false);
                GameObject layout = new GameObject("layout");
                layout.transform.SetParent(layouts[i].transform, false);
                layout.AddComponent<UIResultsLayout>();
            }
            Set(results, "m_layouts", layouts);
        }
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

    /// <summary>The title's game-services screen in the ui prefab is the sheet UIGameServices.</summary>
    static void SetGameServicesSheet()
    {
        UITitle title = (UITitle)Get(Resources.Load<UI>("ui"), "m_title");
        UIScreen screen = (UIScreen)Get(title, "m_gameServicesScreen");
        if (screen is UIGameServices)
        {
            return;
        }
        UIGameServices sheet = Prefabs.Build<UIGameServices>(screen.name);
        ((RectTransform)Get(sheet, "m_darkness")).gameObject.AddComponent<UnityEngine.UI.Image>();
        sheet.transform.SetParent(screen.transform.parent, false);
        sheet.gameObject.SetActive(screen.gameObject.activeSelf);
        Object.DestroyImmediate(screen.gameObject);
        Set(title, "m_gameServicesScreen", sheet);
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
