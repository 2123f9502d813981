/*
 * Assembles the main game and its UI at load time. It builds prefab objects, then reaches into
 * their serialized fields by reflection to fill values, add components and rearrange the hierarchy
 * the screens expect. Load fills the game object's store and level pieces, then edits the loaded
 * ui asset in a fixed order, and finally returns an instantiated copy of the game. WireUI runs
 * separately on the live UI and hooks button clicks and slider changes to screen handlers,
 * creating buttons where a field holds a panel or nothing. Every wired button is recorded in a
 * registry keyed by screen and handler name, which WiredButtons reads back. All field access goes
 * through Get and Set, which search the object's type and its base types and throw on an unknown
 * name.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main scene: a GameObject "game" with Game, its serialised references built as the engine
/// builds prefabs, and the few serialised values the game needs set here, in one place.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Instance fields only, public or not; a static field of the target is never found by Field.
    /// </summary>
    const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Registry of wired buttons keyed by screen component and handler name. One key may hold
    /// several buttons, such as the two leaderboard buttons that both call OnPressShowGeneralInfo.
    /// </summary>
    static readonly Dictionary<(Component, string), List<Button>> s_wired = new Dictionary<(Component, string), List<Button>>();

    public static Game Load()
    {
        // Every step below edits this built object through its fields; only at the end is a copy
        // instantiated and returned.
        Game prefab = Prefabs.Build<Game>("game");
        Set(prefab, "m_version", 1);
        Set(prefab, "m_dailyChallengeVersion", 1);
        Set(prefab, "m_soundFalloffMapping", new RangeNormaliser(0f, 30f, 1f, 0f));
        // The easter-egg swipe codes (see README).
        Set(Get(prefab, "m_codeMatt"), "m_sequence", new[] { MapDirection.Id.UP, MapDirection.Id.UP, MapDirection.Id.DOWN, MapDirection.Id.DOWN });
        Set(Get(prefab, "m_codeDean"), "m_sequence", new[] { MapDirection.Id.LEFT, MapDirection.Id.RIGHT, MapDirection.Id.LEFT, MapDirection.Id.RIGHT });

        // The product list is replaced outright on each call, so repeated loads never grow it; the
        // first four products are consumable, the other four are not.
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
        SetUpLevelPieces((EntityManager)Get(prefab, "m_entitiesPrefab"));
        // Edits from here go to the loaded ui asset, not to an instance. Several steps first check
        // whether their work is already there (hearts, panel placement, result layouts, the bundle
        // button, the game-services sheet), so a second Load leaves those parts as they are.
        UI ui = Resources.Load<UI>("ui");
        // The title counts coins up over half a second to two, by how many.
        foreach (string tally in new[] { "m_coinTallyProps", "m_coinPurchaseTiming" })
        {
            ((CoinTallyProps)Get(ui, tally)).m_coinTallyTiming = new RangeNormaliser(0f, 100f, 0.5f, 2f);
        }
        SetUpRenders(ui);
        UIPurchases purchases = (UIPurchases)Get(ui, "m_purchases");
        // The offer id is the same constant as the last store product and the scroll pass that
        // SetUpBundleScroll adds.
        Set(Get(purchases, "m_kongMeBundle"), "m_offerId", OfferDefines.CUSTOM_CHARACTERS_BASE_PACK);
        SetUpBundleScroll(purchases);
        SetGameServicesSheet();
        SetUpConsentPanels(ui.ConsentScreen);
        // The challenge screen's three hearts, children of its life holder.
        UIChallenge challenge = (UIChallenge)Get(ui, "m_challengeTitle");
        Image[] lives = (Image[])Get(challenge, "m_lives");
        // An empty array means the hearts were never built; a non-empty one is kept as is.
        if (lives.Length == 0)
        {
            lives = new Image[3];
            for (int i = 0; i < lives.Length; i++)
            {
                // Named life0, life1 and life2, each parented under the life holder with its local
                // position kept.
                lives[i] = Prefabs.Build<Image>("life" + i);
                lives[i].transform.SetParent((Transform)Get(challenge, "m_lifeHolder"), false);
            }
            Set(challenge, "m_lives", lives);
        }
        // Placement runs before GiveWidgetsHolders, which reads each widget's parent at that
        // moment, so holders are created under the panels the parts have been moved into.
        PutPartsInPanels(ui);
        GiveWidgetsHolders(ui);
        GiveDialogButtonsLabels(ui.Dialog);
        SetUpDialogScreens(ui.Dialog);
        // Returns a copy; the built prefab keeps the values set above.
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// The level pieces as their prefabs hold them: the player's collider, tagged Player; each
    /// obstacle kind with a trigger on the Level layer; the turn table on a kinematic body, with its
    /// four edges and, per table type, an arm that kills with its sound; debris with a sprite, body
    /// and collider.
    /// </summary>
    static void SetUpLevelPieces(EntityManager entities)
    {
        // Looked up once and reused for every obstacle and every turn-table arm.
        int level = LayerMask.NameToLayer("Level");
        CharacterBase character = (CharacterBase)Get(entities, "m_characterPrefab");
        character.tag = "Player";
        character.gameObject.AddComponent<CircleCollider2D>();

        // The obstacle array follows this order, so index i of m_obstaclePrefabs is the kind at
        // position i here.
        System.Type[] kinds = { typeof(ObstacleBasic), typeof(ObstacleDeathGun), typeof(ObstacleSquasher), typeof(LevelProjectile), typeof(ObstacleSaw), typeof(ChainChomp) };
        LevelEntity[] obstacles = new LevelEntity[kinds.Length];
        for (int i = 0; i < kinds.Length; i++)
        {
            obstacles[i] = (LevelEntity)Prefabs.Build(kinds[i], kinds[i].Name);
            obstacles[i].gameObject.layer = level;
            // A trigger reports overlaps without pushing the player away.
            obstacles[i].gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        }
        Set(entities, "m_obstaclePrefabs", obstacles);

        TurnTable table = (TurnTable)Get(entities, "m_turnTablePrefab");
        // Kinematic, so the table is moved by code and not by physics forces.
        table.GetComponent<Rigidbody2D>().isKinematic = true;
        Transform turner = (Transform)Get(table, "m_turnerContainer");
        // Four edges, edge0 to edge3, sit under the turner so they turn with it; each starts at
        // the turner's local origin.
        GameObject[] edges = new GameObject[4];
        for (int i = 0; i < edges.Length; i++)
        {
            edges[i] = new GameObject("edge" + i);
            edges[i].transform.SetParent(turner, false);
        }
        Set(table, "m_edges", edges);
        // One arm per TableType value, so index i of m_collisionByType is the arm for the table
        // type at that index; adding an enum value adds an arm.
        Collider2D[] arms = new Collider2D[System.Enum.GetValues(typeof(TurnTableTemplate.TableType)).Length];
        for (int i = 0; i < arms.Length; i++)
        {
            GameObject arm = new GameObject("arm" + i);
            arm.layer = level;
            arm.transform.SetParent(turner, false);
            // With a box 3 wide centred at x = 1.5, the arm reaches from the turner's centre at x
            // = 0 out to x = 3.
            arm.transform.localPosition = new Vector3(1.5f, 0f, 0f);
            BoxCollider2D box = arm.AddComponent<BoxCollider2D>();
            box.size = new Vector2(3f, 0.4f);
            Set(arm.AddComponent<SoundOnKillPlayer>(), "m_soundDeath", "gameKillTurnTable");
            arms[i] = box;
        }
        Set(table, "m_collisionByType", arms);

        Gib gib = (Gib)Get(entities, "m_gibPrefab");
        gib.gameObject.AddComponent<SpriteRenderer>();
        gib.gameObject.AddComponent<Rigidbody2D>();
        gib.gameObject.AddComponent<CircleCollider2D>().radius = 0.2f;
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
            // A Camera already on the screenshot object is reused; one is added only when
            // GetComponent finds none.
            Camera cam = screenie.GetComponent<Camera>() ?? screenie.gameObject.AddComponent<Camera>();
            Set(screenie, "m_cam", cam);
        }
        foreach (SingleKongRender render in ui.GetComponentsInChildren<SingleKongRender>(true))
        {
            GameObject nameLabel = render.m_characterName.gameObject;
            // Both checks keep repeated loads from stacking a second gradient or outline on the
            // same label.
            if (nameLabel.GetComponent<Gradient>() == null)
            {
                nameLabel.AddComponent<Gradient>();
            }
            if (nameLabel.GetComponent<UnityEngine.UI.Outline>() == null)
            {
                nameLabel.AddComponent<UnityEngine.UI.Outline>();
            }
        }
        foreach (ResultsRender results in ui.GetComponentsInChildren<ResultsRender>(true))
        {
            // Render boxes that already have layouts are skipped, so layouts are built once per
            // asset.
            if (((GameObject[])Get(results, "m_layouts")).Length > 0)
            {
                continue;
            }
            // Layouts follow the DeathCause names in enum order, so layouts[i] is named after the
            // i-th cause. An enum of three values gives three children, each holding one child
            // named layout with a UIResultsLayout.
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
    /// Each screen's parts sit in the panel that the screen shows them with, as the ui prefab holds
    /// them. A part whose own holder the code hides (the prizes and characters buttons, the
    /// challenge's retry buttons) keeps that holder inside the panel.
    /// </summary>
    static void PutPartsInPanels(UI ui)
    {
        UITitle title = (UITitle)Get(ui, "m_title");
        // The first run moves m_options into m_buttons, so on a later call this test is true and
        // placement is skipped. Without it, the Hold calls would add second prizesHolder and retry
        // holders.
        if (Part(title, "m_options").parent == Part(title, "m_buttons"))
        {
            return; // the ui prefab, built once, has them placed
        }
        Place(title, "m_hatButtonHolder", "m_hatCycle");
        Place(title, "m_logoRevive", "m_reviveCount");
        Place(title, "m_logoSuperSling", "m_superSlingCount");
        // The characters button goes into its holder, and the next line moves that holder into the
        // buttons panel; the resulting nesting is what the screen sees.
        Place(title, "m_charactersHolder", "m_characters", "m_characterGlow");
        Place(title, "m_buttons", "m_options", "m_purchases", "m_charactersHolder", "m_charactersDisabled", "m_prizesDisabled");
        Hold(title, "m_buttons", "prizesHolder", "m_prizes", "m_prizeGlow");
        Place(title, "m_logoPrizeWheel", "m_logoPrizeWheelSprite");
        Place(title, "m_frenzyHolder", "m_frenzyIcon", "m_frenzyIconShadow", "m_frenzyTitle", "m_frenzyCountdown", "m_frenzyTimer");
        Place(title, "m_challengeIndicator", "m_challengeIndicatorSprite", "m_challengeText", "m_challengeEffects", "m_challengeButton");
        Place(title, "m_nameGroup", "m_characterName");
        foreach (UILeaderboard board in ui.GetComponentsInChildren<UILeaderboard>(true))
        {
            Place(board, "m_loading", "m_loadingText");
            Place(board, "m_lockedInfo", "m_lockedRequirementText", "m_lockedRemainingText", "m_lock");
            Place(board, "m_error", "m_errorText");
        }
        UIOptions options = (UIOptions)Get(ui, "m_options");
        Place(options, "m_replaysToggleContainer", "m_replaysToggle");
        Place(options, "m_notificationsButtonContainer", "m_notificationsToggle");
        Place(options, "m_facebookPanel", "m_facebookButtonText", "m_facebookText", "m_facebookTick");
        // The text part just moved into the panel gets a Text component.
        Part(options, "m_facebookText").gameObject.AddComponent<Text>();
        UIPachinko pachinko = (UIPachinko)Get(ui, "m_pachinko");
        Place(pachinko, "m_playPanel", "m_cost");
        Place(pachinko, "m_resultsPanel", "m_wonPanel", "m_lostPanel", "m_coinsWon", "m_prizeName");
        UIInGame inGame = (UIInGame)Get(ui, "m_inGame");
        Place(inGame, "m_scorePanel", "m_score", "m_scoreBest");
        Place(inGame, "m_liveEventCollectableObject", "m_collectableCount", "m_collectableIcon");
        Place(inGame, "m_liveEventDistanceObject", "m_distanceCount", "m_distanceIcon");
        UIChallenge challenge = (UIChallenge)Get(ui, "m_challengeTitle");
        Place(challenge, "m_coinsHolder", "m_coins");
        Place(challenge, "m_livesHolder", "m_lifeHolder", "m_livesText", "m_livesPulse");
        // Both retry holders go under the lives panel, beside the life holder placed on the line
        // before.
        Hold(challenge, "m_livesHolder", "retryCoinsHolder", "m_retryCoinsButton");
        Hold(challenge, "m_livesHolder", "retryAdHolder", "m_retryAdButton", "m_videoIcon", "m_videoLoadingIcon");
        Place(challenge, "m_darkness", "m_playerBlocker", "m_lowerDarkness");

        // Each [Header] slot group of the specials sits in its slot object; the refresh timer's
        // Localize sits on the timer's Text.
        UIStoreSpecials specials = (UIStoreSpecials)Get(Get(ui, "m_purchases"), "m_storeSpecials");
        string[] slots = { "m_smallSpecialObject", "m_smallPaidSpecialObject", "m_largeSpecialObject", "m_rareSpecialObject" };
        // Slot starts at -1, so fields before the first [Header] are skipped. Each field carrying
        // a header opens the next slot and is placed itself. Example: the second header field
        // takes slot 1 and goes into m_smallPaidSpecialObject with the fields after it, up to the
        // third header. Fields after a fifth header get slot 4 and are skipped.
        int slot = -1;
        // GetFields with no flags returns public fields only, so private fields never count as a
        // header or get placed.
        foreach (FieldInfo field in typeof(UIStoreSpecials).GetFields())
        {
            slot += field.IsDefined(typeof(HeaderAttribute)) ? 1 : 0;
            if (slot >= 0 && slot < slots.Length)
            {
                Place(specials, slots[slot], field.Name);
            }
        }
        // DestroyImmediate removes the old Localize's object at once, and the field is reassigned
        // to a new Localize on the timer's own object straight after.
        Object.DestroyImmediate(specials.m_specialsRefreshTimerLoc.gameObject);
        specials.m_specialsRefreshTimerLoc = specials.m_specialsRefreshTimer.gameObject.AddComponent<I2.Loc.Localize>();

        Place(ui.Dialog, "m_dialogImageTopGameObject", "m_dialogImageTop");
        foreach (SingleKongRender render in ui.GetComponentsInChildren<SingleKongRender>(true))
        {
            Place(render, "m_logo", "m_logoSubtitle");
        }
    }

    /// <summary>Moves the screen's parts (fields) into its panel (a field, or a holder).</summary>
    static void Place(Component screen, object panel, params string[] parts)
    {
        // A Transform panel, as Hold passes, is used directly; anything else is read as a field
        // name on the screen.
        Transform into = panel as Transform ?? Part(screen, (string)panel);
        foreach (string part in parts)
        {
            // worldPositionStays is false, so each part keeps its local position, rotation and
            // scale under the new parent.
            Part(screen, part).SetParent(into, false);
        }
    }

    /// <summary>Moves the screen's parts into a new holder of their own inside its panel.</summary>
    static void Hold(Component screen, string panel, string name, params string[] parts)
    {
        // A plain holder with only a Transform, created at the panel's local origin.
        Transform holder = new GameObject(name).transform;
        holder.SetParent(Part(screen, panel), false);
        Place(screen, holder, parts);
    }

    static Transform Part(Component screen, string field)
    {
        object part = Get(screen, field);
        // A field may hold a GameObject or any Component; either way its Transform is returned,
        // and any other value fails the cast.
        return part is GameObject go ? go.transform : ((Component)part).transform;
    }

    /// <summary>
    /// Screens show and hide a button or label as a group by switching its parent, so each one
    /// sits in a holder of its own rather than directly on the screen or panel that owns it.
    /// </summary>
    static void GiveWidgetsHolders(UI ui)
    {
        List<Component> widgets = new List<Component>();
        // A button with an Image is listed twice, once as Selectable and once as Graphic, for the
        // same transform.
        widgets.AddRange(ui.GetComponentsInChildren<Selectable>(true));
        widgets.AddRange(ui.GetComponentsInChildren<Graphic>(true));
        foreach (Component widget in widgets)
        {
            Transform parent = widget.transform.parent;
            // GetComponents includes the Transform, so a count above one means the parent carries
            // something more. When a widget is visited a second time, its parent is the new
            // holder, which has only a Transform, so it is not wrapped again; root widgets are
            // skipped.
            if (parent != null && parent.GetComponents<Component>().Length > 1)
            {
                GameObject holder = new GameObject(widget.name + "Holder");
                holder.transform.SetParent(parent, false);
                // The holder takes the widget's local position and the widget is zeroed inside it,
                // so its offset from the old parent is unchanged.
                holder.transform.localPosition = widget.transform.localPosition;
                widget.transform.SetParent(holder.transform, false);
                widget.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>The dialog's buttons carry their caption in a Text child, which the dialog looks up in Init.</summary>
    static void GiveDialogButtonsLabels(UIDialog dialog)
    {
        foreach (UIButton button in dialog.GetComponentsInChildren<UIButton>(true))
        {
            // GetComponentInChildren also checks the button's own object and, with true, inactive
            // children, so a button with any Text already is left alone.
            if (button.GetComponentInChildren<Text>(true) == null)
            {
                GameObject label = new GameObject(button.name + "Text");
                label.transform.SetParent(button.transform, false);
                label.AddComponent<Text>();
            }
        }
    }

    /// <summary>
    /// The dialog's variant screens start hidden; the promo one holds the starfish promo, the consent
    /// ones the consent prompts' buttons.
    /// </summary>
    static void SetUpDialogScreens(UIDialog dialog)
    {
        // Transform.Find with a plain name searches only the dialog's direct children; a screen
        // not found is skipped.
        foreach (string name in new[] { "starFishPromo", "starFishPromoBacking", "featureConsentScreen", "advertisingConsentScreen" })
        {
            Transform screen = dialog.transform.Find(name);
            if (screen != null)
            {
                screen.gameObject.SetActive(false);
                // Only the two names ending in ConsentScreen get consent prompts, and only
                // starFishPromo gets the promo script; starFishPromoBacking is only hidden. Every
                // screen found is hidden, even one that already has its component.
                if (name.EndsWith("ConsentScreen") && screen.GetComponent<UIGDPRConsentPrompts>() == null)
                {
                    screen.gameObject.AddComponent<UIGDPRConsentPrompts>();
                }
                else if (name == "starFishPromo" && screen.GetComponent<UIStarfishPromo>() == null)
                {
                    screen.gameObject.AddComponent<UIStarfishPromo>();
                }
            }
        }
    }

    /// <summary>The EU privacy screen's server and advertising panels hold their slider and status text.</summary>
    static void SetUpConsentPanels(UIGDPRConsentOptionsScreen screen)
    {
        foreach (string panel in new[] { "server", "advertising" })
        {
            // For server the fields read are m_serverGameObject and m_serverToggleSlider; for
            // advertising they are m_advertisingGameObject and m_advertisingToggleSlider. The
            // status text names break this pattern, so they are chosen explicitly.
            Transform holder = ((GameObject)Get(screen, "m_" + panel + "GameObject")).transform;
            ((Component)Get(screen, "m_" + panel + "ToggleSlider")).transform.SetParent(holder, false);
            ((Component)Get(screen, panel == "server" ? "m_serverCurrentStatusText" : "m_advertisingStatusText")).transform.SetParent(holder, false);
        }
    }

    /// <summary>
    /// The shop's Kong-ME bundle button sits in the shop's scrolling list and passes its drags on to
    /// the list's ScrollRect.
    /// </summary>
    static void SetUpBundleScroll(UIPurchases purchases)
    {
        UIKongMEBundleBuy bundle = (UIKongMEBundleBuy)Get(purchases, "m_kongMeBundle");
        Button old = (Button)Get(bundle, "m_kongMeBundleButton");
        // Finding a UIButton here means the swap was already done, so a second call changes
        // nothing.
        if (old is UIButton)
        {
            return;
        }
        // The new button takes the old one's name and parent before the old object is destroyed,
        // and the field then points at it.
        UIButton button = Prefabs.Build<UIButton>(old.name);
        button.transform.SetParent(old.transform.parent, false);
        Object.DestroyImmediate(old.gameObject);
        Set(bundle, "m_kongMeBundleButton", button);
        RectTransform list = (RectTransform)Get(purchases, "m_panel");
        ScrollRectPass pass = button.gameObject.AddComponent<ScrollRectPass>();
        pass.m_productID = OfferDefines.CUSTOM_CHARACTERS_BASE_PACK;
        // The ScrollRect is the one on the shop's m_panel, added there when it has none.
        pass.m_scrollRect = list.GetComponent<ScrollRect>() ?? list.gameObject.AddComponent<ScrollRect>();
        pass.m_sourceButtonButton = button;
    }

    /// <summary>
    /// Once the boot has built the UI: the buttons and sliders call their handlers, as the UI prefab
    /// wires them. A button with no field of its own sits on the screen, or on the panel named.
    /// </summary>
    public static void WireUI()
    {
        // Starting from an empty registry keeps WiredButtons from returning buttons recorded by an
        // earlier WireUI call.
        s_wired.Clear();
        UITitle title = Game.UI.Title;
        Wire(title, "m_options", title.OnOptions);
        Wire(title, "m_prizes", title.OnPachinko);
        Wire(title, "m_characters", title.OnClickedCharacterSelect);
        // A lambda's method name is not the handler's, so this call passes ShowPurchases as the
        // lookup name.
        Wire(title, "m_purchases", () => Game.UI.ShowPurchases(false, Game.UI.Title), "ShowPurchases");
        Wire(title, "m_hatCycle", title.OnClickedHatCycle);
        Wire(title, "m_gameServices", title.OnShowGameServices);
        Wire(title, "m_eventButton", title.OnShowEvent);
        Wire(title, "m_challengeButton", title.OnChallengeMode);
        Slide(title, "m_headStartToggle", title.OnChangeHeadStart);

        UIOptions options = Game.UI.Options;
        Slide(options, "m_musicToggle", options.OnChangeMusic);
        Slide(options, "m_sfxToggle", options.OnChangeSFX);
        Slide(options, "m_replaysToggle", options.OnChangeReplaysOption);
        Slide(options, "m_notificationsToggle", options.OnChangeNotifications);
        Wire(options, "m_newsButtonContainer", options.OnClickedNews);
        Wire(options, "m_restorePurchasesButton", options.OnClickedRestorePurchases);
        Wire(options, "m_facebookPanel", options.OnFacebookButton);
        foreach (UnityEngine.Events.UnityAction handler in new UnityEngine.Events.UnityAction[] { options.OnBack, options.OnReminders, options.OnClickCredits, options.OnClickLanguageSelect, options.OnClickPrivacyButton, options.OnClickSupport, options.LeaveFeedback, options.OnRestoreAccountsButton })
        {
            // With no field, each handler gets a new button on the options screen itself, named
            // after the handler.
            Wire(options, null, handler);
        }
        UILanguageSelect languages = Game.UI.LanguageSelect;
        // Each iteration captures its own code, so each button sets its own language, registered
        // as SetLanguage followed by a space and the code.
        foreach (string code in new[] { LanguageCodes.ENGLISH, LanguageCodes.JAPANESE, LanguageCodes.CHINESE_S, LanguageCodes.CHINESE_T, "fa" })
        {
            Wire(languages, null, () => languages.SetLanguage(code), "SetLanguage " + code);
        }
        Wire(languages, null, languages.OnClickedBack);
        UIGDPRConsentOptionsScreen consent = Game.UI.ConsentScreen;
        Slide(consent, "m_serverToggleSlider", consent.OnServerToggleChanged);
        Slide(consent, "m_advertisingToggleSlider", consent.OnAdvertisingToggleChanged);
        // Both handlers use the same field. If it holds a Button, that button gets both listeners;
        // otherwise each call adds its own new button under that object.
        Wire(consent, "m_ageConsentObject", consent.OnAgeConsentAccepted);
        Wire(consent, "m_ageConsentObject", consent.OnAgeConsentRejected);
        Wire(consent, null, consent.OnClickedBack);

        // Each answer on the dialog's consent screens closes the dialog.
        UIDialog dialog = Game.UI.Dialog;
        // These reads expect the objects in these dialog fields to carry a UIGDPRConsentPrompts
        // component.
        UIGDPRConsentPrompts age = ((GameObject)Get(dialog, "m_featureConsentScreen")).GetComponent<UIGDPRConsentPrompts>();
        UIGDPRConsentPrompts ads = ((GameObject)Get(dialog, "m_advertisingConsentScreen")).GetComponent<UIGDPRConsentPrompts>();
        foreach (UnityEngine.Events.UnityAction answer in new UnityEngine.Events.UnityAction[] { age.OnAgeConsentPromptAccepted, age.OnAgeConsentPromptRejected, ads.OnAdvertisingPromptAccepted, ads.OnAdvertisingPromptRejected })
        {
            // The delegate's Target is the prompts component, so the button is created on that
            // object and registered under it with the answer's own handler name. The wrapper runs
            // the answer first, then dismisses the dialog.
            Wire((Component)answer.Target, null, () => { answer(); dialog.Dismiss(); }, answer.Method.Name);
        }

        // The cast needs the field to hold the type that SetGameServicesSheet puts there.
        UIGameServices sheet = (UIGameServices)Get(title, "m_gameServicesScreen");
        Slide(sheet, "m_gameServiceToggle", sheet.OnChangeGameService);
        Wire(sheet, "m_googlePlayLeaderboards", sheet.ShowLeaderboards);
        Wire(sheet, "m_googlePlayAchievements", sheet.ShowAchievements);
        Wire(sheet, null, sheet.Dismiss);

        UIKongMEBundleBuy bundle = (UIKongMEBundleBuy)Get(Game.UI.Purchases, "m_kongMeBundle");
        Wire(bundle, "m_kongMeBundleButton", bundle.Buy);
        Wire(Game.UI.Purchases, null, Game.UI.Purchases.OnBack);
        UIStoreSpecials specials = (UIStoreSpecials)Get(Game.UI.Purchases, "m_storeSpecials");
        Wire(specials, "m_smallSpecialButton", specials.OnSmallSpecialPurchase);
        Wire(specials, "m_smallSpecialPaidButton", specials.OnSmallPaidPurchase);
        Wire(specials, "m_largeSpecialButton", specials.OnLargeSpecialPurchase);
        Wire(specials, "m_rareSpecialButton", specials.OnRareSpecialPurchase);

        UIPachinko pachinko = Game.UI.Pachinko;
        Wire(pachinko, "m_playPanel", pachinko.OnPlay);
        Wire(pachinko, "m_resultsPanel", pachinko.OnPlayAgain);
        Wire(pachinko, null, pachinko.OnBack);
        UICharacterSelect characters = Game.UI.CharacterSelect;
        Wire(characters, "m_selectButton", characters.OnSelect);
        Wire(characters, "m_customizeButton", characters.OnCustomize);
        Wire(characters, null, characters.OnNext);
        Wire(characters, null, characters.OnPrevious);
        Wire(characters, null, characters.OnBack);
        UICustomize customize = Game.UI.Customize;
        Wire(customize, null, customize.OnBack);
        Wire(customize, null, customize.OnShowRecordingPanel);
        Wire(customize, "m_recordingPanel", customize.OnHideRecordingPanel);

        UIInGame inGame = Game.UI.InGame;
        Wire(inGame, "m_pauseButton", inGame.OnPause);
        UIPause pause = (UIPause)Get(Game.UI, "m_pause");
        Wire(pause, null, pause.OnResume);
        UIResults results = (UIResults)Get(Game.UI, "m_results");
        Wire(results, "m_shareButton", results.OnShare);
        Wire(results, null, results.OnContinue);

        UIChallenge challenge = Game.UI.ChallengeTitle;
        Wire(challenge, "m_retryCoinsButton", challenge.OnRetryCoins);
        Wire(challenge, "m_retryAdButton", challenge.OnRetryAd);
        Wire(challenge, "m_backButton", challenge.OnBack);
        UILeaderboard board = challenge.Leaderboard;
        Wire(board, "m_generalInfoButton", board.OnPressShowGeneralInfo);
        // A second button for the same handler; the registry keeps both under
        // OnPressShowGeneralInfo.
        Wire(board, "m_tutorialInfo", board.OnPressShowGeneralInfo);
        Wire(board, "m_generalInfo", board.OnPressCloseGeneralInfo);
        Wire(board, "m_worldInfo", board.OnPressCloseWorldInfo);
        Wire(board, "m_playerProfile", board.OnPressCloseProfile);
        Wire(board, "m_error", board.OnPressCloseError);
        Wire(board, "m_loginInfo", board.OnPressLogin);
        Wire(board, "m_serverConnectRequiredInfo", board.OnPressServerConnect);
        Wire(board, "m_facebookLogin", board.OnPressFacebookConnect);
    }

    /// <summary>
    /// The screen's button field, or a new button on the screen or on its panel field, calls the
    /// handler; presses find it by the handler's name.
    /// </summary>
    static void Wire(Component screen, string field, UnityEngine.Events.UnityAction handler, string name = null)
    {
        name = name ?? handler.Method.Name;
        object place = field == null ? screen : Get(screen, field);
        // A field already holding a Button is used as is. A panel GameObject or component, or the
        // screen itself when field is null, gets a new child button named after the handler.
        // Example: if m_prizes holds a panel, WireUI adds a child OnPachinko with a Button.
        Button button = place as Button;
        if (button == null)
        {
            button = new GameObject(name).AddComponent<Button>();
            button.transform.SetParent(place is GameObject panel ? panel.transform : ((Component)place).transform, false);
        }
        // Listeners are only added, so wiring the same button twice makes each press call the
        // handler twice.
        button.onClick.AddListener(handler);
        // The first use of a key creates its list; later uses append to it.
        if (!s_wired.TryGetValue((screen, name), out List<Button> buttons))
        {
            s_wired[(screen, name)] = buttons = new List<Button>();
        }
        buttons.Add(button);
    }

    /// <summary>The screen's slider field calls the handler when its value changes.</summary>
    static void Slide(Component screen, string field, UnityEngine.Events.UnityAction handler)
    {
        ((Slider)Get(screen, field)).onValueChanged.AddListener(v => handler());
    }

    /// <summary>The buttons wired to the screen's handler; none when the scene wires none to it.</summary>
    public static List<Button> WiredButtons(Component screen, string handler)
    {
        // A miss returns a fresh empty list stored nowhere, while a hit returns the registry's own
        // list, so changes to that list show in later calls.
        return s_wired.TryGetValue((screen, handler), out List<Button> buttons) ? buttons : new List<Button>();
    }

    /// <summary>The title's game-services screen in the ui prefab is the sheet UIGameServices.</summary>
    static void SetGameServicesSheet()
    {
        // Loads the ui asset by name, as Load does.
        UITitle title = (UITitle)Get(Resources.Load<UI>("ui"), "m_title");
        UIScreen screen = (UIScreen)Get(title, "m_gameServicesScreen");
        // Once the field holds a UIGameServices, the swap is done and a later call returns here.
        if (screen is UIGameServices)
        {
            return;
        }
        UIGameServices sheet = Prefabs.Build<UIGameServices>(screen.name);
        ((RectTransform)Get(sheet, "m_darkness")).gameObject.AddComponent<UnityEngine.UI.Image>();
        sheet.transform.SetParent(screen.transform.parent, false);
        // The sheet copies the old screen's own active flag, under the same parent, before the old
        // object is destroyed and the title's field is pointed at the sheet.
        sheet.gameObject.SetActive(screen.gameObject.activeSelf);
        Object.DestroyImmediate(screen.gameObject);
        Set(title, "m_gameServicesScreen", sheet);
    }

    static StoreSettings.StoreItem Product(string productId, bool consumable, float basePrice)
    {
        StoreSettings.StoreItem item = new StoreSettings.StoreItem();
        // The item's id and its product id are both set to the same product string.
        Set(item, "m_id", productId);
        Set(item, "m_productId", productId);
        Set(item, "m_consumable", consumable);
        Set(item, "m_basePrice", basePrice);
        return item;
    }

    static FieldInfo Field(object target, string name)
    {
        // Walks from the runtime type up through its base types, asking each only for fields it
        // declares, so private fields of a base class are found too. The match nearest the runtime
        // type wins.
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, FIELDS | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                return f;
            }
        }
        // A misspelled field name fails here, naming the runtime type and the field, at whichever
        // step asked for it.
        throw new System.MissingFieldException(target.GetType().Name + "." + name);
    }

    static object Get(object target, string name)
    {
        return Field(target, name).GetValue(target);
    }

    static void Set(object target, string name, object value)
    {
        // The value must be assignable to the field's type, or SetValue throws.
        Field(target, name).SetValue(target, value);
    }
}
