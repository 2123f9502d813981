/*
 * Stages one character for preview and capture. SetMode frames the screenshot camera and its
 * display canvas for a menu screen, and for Pachinko and shop screens it spawns a grab node. The
 * drop methods spawn the character and style its name, backing and vignette through SetupUI.
 * TakeScreenie captures the frame into a RenderTexture. Hide releases the camera and can despawn
 * the character and node. m_char and m_node carry state between these calls: SetMode(CUSTOMIZE)
 * reads m_char, and RevealAccessoryPrize attaches to m_node, so each needs the earlier step to
 * have filled that field.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SingleKongRender : MonoBehaviour {
    /// <summary>
    /// Each value selects one framing in SetMode; TOTAL matches a case that changes nothing.
    /// </summary>
    public enum MenuScreen {
        PACHINKO,
        CUSTOMIZE,
        SHOP_KONG,
        SHOP_HAT,
        SHOP_CUSTOMKONG,
        TOTAL
    };

    // scene-specific settings for positions of boxes/camera
    // Pachinko
    static Vector3 m_pachinkoCameraPosition = new Vector3( 0, -0.97f, -10f );
    /// <summary>
    /// The Pachinko camera shares the canvas x and y and sits 10 units back on z, so the canvas at
    /// z 0 lies in front of it.
    /// </summary>
    static Vector3 m_pachinkoCanvasPosition = new Vector3( 0, -0.97f, 0f );
    static float m_pachinkoCameraSize = 2.7f;
    static Vector3 m_pachinkoCanvasSize = new Vector3( 0.0125f, 0.0125f, 1.0f );

    // Customize
    static Vector3 m_customizeCameraPosition = new Vector3( -52.14f, -1.7f, -10f );
    /// <summary>
    /// Customize uses the same pairing as Pachinko: camera and canvas share x and y, and the camera
    /// is 10 units back.
    /// </summary>
    static Vector3 m_customizeCanvasPosition = new Vector3( -52.14f, -1.7f, 0f );
    static float m_customizeCameraSize = 2.5f;
    static Vector3 m_customizeCanvasSize = new Vector3( 0.01157f, 0.01157f, 1.0f );

    // Shop
    // -Hat
    static Vector3 m_shopHatCameraPosition = new Vector3( 0, -1f, -2.17f );
    /// <summary>
    /// The shop modes define only a camera position and a canvas scale; SetMode pairs them with the
    /// Pachinko canvas position and does not set the orthographic size.
    /// </summary>
    static Vector3 m_shopHatCanvasSize = new Vector3( 0.0125f, 0.0125f, 1.0f );
    // -Kong
    static Vector3 m_shopKongCameraPosition = new Vector3( 0, -1f, -3f );
    static Vector3 m_shopKongCanvasSize = new Vector3( 0.0125f, 0.0125f, 1.0f );
    // -Custom Kong
    static Vector3 m_shopCustomKongCameraPosition = new Vector3( 0, -1f, -2.55f );
    static Vector3 m_shopCustomKongCanvasSize = new Vector3( 0.0125f, 0.0125f, 1.0f );

    public Transform m_nodePos; //node where tube is set
    public Transform m_charPos; //position where characters will drop
    /// <summary>
    /// Turned off while a screenshot is taken and back on in OnScreenieComplete.
    /// </summary>
    public Camera m_renderCam;
    /// <summary>
    /// Positioned by SetMode and released by Hide.
    /// </summary>
    public ScreenshotCamera m_screenieCam;

    /// <summary>
    /// SetupUI writes its text, size, colour, outline and gradient; only the Pachinko mode shows
    /// it.
    /// </summary>
    public Text m_characterName;

    /// <summary>
    /// SetupUI swaps these sprites and colours for special or custom characters and restores the
    /// regular ones otherwise.
    /// </summary>
    [SerializeField] private Image m_backing;
    [SerializeField] private Image m_vignette;
    [SerializeField] private Color m_regularVignetteColor;
    [SerializeField] private Color m_regularTextOutlineColor;
    [SerializeField] private Sprite m_regularBacking;
    [SerializeField] private GameObject m_logo;
    [SerializeField] private Image m_logoSubtitle;
    [SerializeField] private GameObject m_watermark;
    [SerializeField] private Sprite m_regularVignette;
    /// <summary>
    /// Shown only when SetupUI takes the special-character path; every SetMode case and the regular
    /// path hide it.
    /// </summary>
    [SerializeField] private Text m_rareText;

    MenuScreen m_screen;
    string m_charId;
    /// <summary>
    /// Set by each drop method and RevealAccessoryPrize, read by SetupUI, SetMode(CUSTOMIZE) and
    /// the screenshot callback, and cleared by Hide.
    /// </summary>
    CharacterBase m_char;
    /// <summary>
    /// Spawned by the Pachinko and shop cases of SetMode, used as the attach point in
    /// RevealAccessoryPrize, and despawned by Hide.
    /// </summary>
    GrabNode m_node;
    /// <summary>
    /// Holds the single callback passed to TakeScreenie; a second call before the capture ends
    /// replaces it.
    /// </summary>
    Action<RenderTexture> OnComplete;
    /// <summary>
    /// Lets other code set the staged character directly, without the spawn and styling done by the
    /// drop methods.
    /// </summary>
    public CharacterBase Character
    {
        get { return m_char; }
        set { m_char = value; }
    }

    void Awake()
    {
        // Paired with the removal in OnDestroy so a destroyed render does not keep receiving
        // language changes.
        StringTable.OnSetLanguage += OnSetLanguage;
    }

    void OnDestroy()
    {
        StringTable.OnSetLanguage -= OnSetLanguage;
    }

    // Invoked from editor
    public void OnTakePhoto()
    {
        // Guards against a missing or already despawned character.
        if( m_char.NotNullOrDespawned() )
        {
            m_char.OnPhotoTaken();
        }
    }

    public void Show()
    {
        // Only activates the object; the camera framing comes from SetMode.
        gameObject.SetActive( true );
    }

    // sets the scene for the appropriate screen
    public void SetMode(MenuScreen screen) {
        switch (screen) {
            case MenuScreen.PACHINKO:
                // This node is set only to the squash details,
                // as it does not interact with the character
                m_node = Game.Entities.Spawn("grabNode", "tplPrizeWon", m_nodePos.position ) as GrabNode;
                // spawn squash gizmo
                m_screenieCam.transform.localPosition = m_pachinkoCameraPosition;
                m_screenieCam.m_displayCanvas.transform.localPosition = m_pachinkoCanvasPosition;
                // Pachinko and Customize are the only modes that set the orthographic size.
                m_screenieCam.Cam.orthographicSize = m_pachinkoCameraSize;
                m_screenieCam.m_displayCanvas.transform.localScale = m_pachinkoCanvasSize;

                // Pachinko is the only mode that shows the character name and logo.
                m_characterName.gameObject.SetActive(true);
                m_watermark.SetActive(false);
                m_logo.SetActive(true);

                // show subtitle as required
                OnSetLanguage(LocalizationManager.CurrentLanguageCode);

                // Every node-spawning mode turns render mode on for the new node, while Customize
                // turns it off on the character's node.
                m_node.SetRenderMode(true);
                m_rareText.gameObject.SetActive(false);
                break;
            case MenuScreen.SHOP_HAT:
                // This node is set only to the squash details,
                // as it does not interact with the character
                m_node = Game.Entities.Spawn( "grabNode", "tplShopOffer", m_nodePos.position ) as GrabNode;
                // spawn squash gizmo
                m_screenieCam.transform.localPosition = m_shopHatCameraPosition;
                // Reuses the Pachinko canvas position with the shop hat scale.
                m_screenieCam.m_displayCanvas.transform.localPosition = m_pachinkoCanvasPosition;
                m_screenieCam.m_displayCanvas.transform.localScale = m_shopHatCanvasSize;

                m_characterName.gameObject.SetActive(false);
                m_watermark.SetActive(false);
                m_logo.SetActive(false);

                // show subtitle as required
                OnSetLanguage(LocalizationManager.CurrentLanguageCode);

                m_node.SetRenderMode(true);
                m_rareText.gameObject.SetActive(false);
                break;
            case MenuScreen.SHOP_KONG:
                // This node is set only to the squash details,
                // as it does not interact with the character
                m_node = Game.Entities.Spawn("grabNode", "tplShopOffer", m_nodePos.position) as GrabNode;
                // spawn squash gizmo
                m_screenieCam.transform.localPosition = m_shopKongCameraPosition;
                m_screenieCam.m_displayCanvas.transform.localPosition = m_pachinkoCanvasPosition;
                m_screenieCam.m_displayCanvas.transform.localScale = m_shopKongCanvasSize;

                m_characterName.gameObject.SetActive(false);
                m_watermark.SetActive(false);
                m_logo.SetActive(false);

                // show subtitle as required
                OnSetLanguage( LocalizationManager.CurrentLanguageCode );

                m_node.SetRenderMode(true);
                m_rareText.gameObject.SetActive(false);
                break;
            case MenuScreen.SHOP_CUSTOMKONG:
                // This node is set only to the squash details,
                // as it does not interact with the character
                m_node = Game.Entities.Spawn("grabNode", "tplShopOffer", m_nodePos.position) as GrabNode;
                // spawn squash gizmo
                m_screenieCam.transform.localPosition = m_shopCustomKongCameraPosition;
                m_screenieCam.m_displayCanvas.transform.localPosition = m_pachinkoCanvasPosition;
                m_screenieCam.m_displayCanvas.transform.localScale = m_shopCustomKongCanvasSize;

                m_characterName.gameObject.SetActive(false);
                m_watermark.SetActive(false);
                m_logo.SetActive(false);

                // show subtitle as required
                OnSetLanguage(LocalizationManager.CurrentLanguageCode);

                m_node.SetRenderMode(true);
                m_rareText.gameObject.SetActive(false);
                break;
            case MenuScreen.CUSTOMIZE:
                m_screenieCam.transform.localPosition = m_customizeCameraPosition;
                m_screenieCam.m_displayCanvas.transform.localPosition = m_customizeCanvasPosition;
                m_screenieCam.Cam.orthographicSize = m_customizeCameraSize;
                m_screenieCam.m_displayCanvas.transform.localScale = m_customizeCanvasSize;

                m_characterName.gameObject.SetActive(false);
                m_watermark.SetActive(true);

                m_logo.SetActive(false);

                // Customize needs m_char to be set already: it is dereferenced here without a
                // check, and only its Node is tested for null.
                if (m_char.Node != null ) {
                    m_char.Node.SetRenderMode( false );
                }

                // When we rehome to CustomizeKong Scene, the node is set to false, so we must disable the grabbers for now
                m_char.SetGrabbersVisible( false );

                m_rareText.gameObject.SetActive(false);
                // Unlike the drop methods, this calls SetupUI for custom characters too.
                SetupUI();
                break;
            case MenuScreen.TOTAL:
                break;
        }
    }

    /// <summary>
    /// Handles the display of the Japanese and Chinese subtitles in the logo on the Pachinko screen.
    /// </summary>
    private void OnSetLanguage( string langCode )
    {
        // The subtitle image is optional; without it language changes do nothing.
        if ( m_logoSubtitle != null )
        {
            // Each supported code picks a subtitle sprite and box size; both spellings "zh-TW" and
            // "zh-tw" get the traditional sprite, and any other code, such as "fr", hides the
            // subtitle.
            switch (langCode) {
                case "ja":
                    m_logoSubtitle.gameObject.SetActive(true);
                    m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.japaneseSubtitle);
                    m_logoSubtitle.rectTransform.sizeDelta = new Vector2(800, 100);
                    break;
                case "zh":
                    m_logoSubtitle.gameObject.SetActive(true);
                    m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.chineseSSubtitle);
                    m_logoSubtitle.rectTransform.sizeDelta = new Vector2(400, 200);
                    break;
                case "zh-TW":
                case "zh-tw":
                    m_logoSubtitle.gameObject.SetActive(true);
                    m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.chineseTSubtitle);
                    m_logoSubtitle.rectTransform.sizeDelta = new Vector2(400, 200);
                    break;
                default:
                    m_logoSubtitle.gameObject.SetActive(false);
                    break;
            }
        }
    }

    // Typically used to drop accessories not on hat Item Files
    public void DropCustomKongAccessory(string character, string accessory, bool hideArms = false )
    {
        m_charId = character;
        // The prize string must yield a CharacterCustom, because the result is cast to that type
        // to set the accessory.
        m_char = CharacterBase.SpawnCharacterFromPrizeString(m_charId, m_charPos.position);
        if (m_char.NotNullOrDespawned())
        {
            m_char.ForceArmsDisabled( hideArms );
            (m_char as CharacterCustom).DummySetAccessory(accessory);
            m_char.SetForceOnScreen();
            // The downward velocity makes the character drop from m_charPos.
            m_char.SetVelocity(new Vector2(0, -10));

            // Custom templates are not styled here; Customize mode runs SetupUI for them.
            if (!m_char.Template.IsCustom)
            {
                SetupUI();
            }
        }
    }

	//this is for the preview
	public void Drop( string character, HatDefines.HatId equippedHat = HatDefines.HatId.NONE, bool hideArms = false ) {
        // Same flow as DropCustomKongAccessory, but equips a hat instead; HatId.NONE is the
        // default.
        m_charId = character;
        m_char = CharacterBase.SpawnCharacterFromPrizeString( m_charId, m_charPos.position );
        if ( m_char.NotNullOrDespawned() ) {
            m_char.ForceArmsDisabled( hideArms );
            m_char.EquipHat( equippedHat );
            m_char.SetForceOnScreen();
            m_char.SetVelocity(new Vector2(0, -10));

            if( !m_char.Template.IsCustom )
            {
                SetupUI();
            }
        }
    }
    
	/// <summary>
	/// Spawns at the given position and leaves the arms and hat settings untouched.
	/// </summary>
	public void DropForResultsScreen(string character, Vector3 pos){
		m_charId = character;
		m_char = CharacterBase.SpawnCharacterFromPrizeString( m_charId, pos );
		if ( m_char.NotNullOrDespawned() ) {
            m_char.SetForceOnScreen();
            m_char.SetVelocity(new Vector2(0, -10));

            if (!m_char.Template.IsCustom)
            {
                SetupUI();
            }
		}
	}
    
    public void GrowCharacter()
    {
        if ( m_char.NotNullOrDespawned() )
        {
            // Tweens to 1.4 times scale over one second; nothing here scales it back.
            LeanTween.scale(m_char.gameObject, new Vector3(1.4f, 1.4f, 1.4f), 1.0f).setEaseOutQuad();
        }
    }

    internal void RevealAccessoryPrize( string prize )
    {
        if( m_char.NotNullOrDespawned() )
        {
            // Detaches the current character before despawning it so it is no longer held when the
            // dummy attaches.
            m_char.ForceDetach( false );
            m_char.Despawn();
        }

        // Spawns a "customDummy" one unit below the node position and attaches it to m_node, which
        // SetMode must have spawned.
        m_char = Game.SpawnCharacter( "customDummy", m_nodePos.position + new Vector3( 0, -1, 0 ) );

        if ( m_char.NotNull() ) {
            (m_char as CharacterCustom).DummySetAccessory( prize );
            m_char.ForceAttach( m_node );
            m_char.SetForceOnScreen();
        }
    }
    /// <summary>
    /// SetupUI resets the backing to white, then returns early for custom dummies. Playable RARE,
    /// PREMIUM or SEASONAL characters use their character set's art and return. All others take the
    /// custom or regular styling below.
    /// </summary>
    private void SetupUI()
    {
        // Initialise backing color
        m_backing.color = Color.white;

        if ( m_char.Template.IsCustomDummy() )
        {
            return;
        }

        // set all the texts
        if ( m_char.Template.IsCustom )
        {
            m_characterName.text = m_char.Template.GetCustomDefinition().name;
        }
        else
        {
            m_characterName.text = m_char.Template.DisplayName.Localise();
        }

        // Only the special-character path reads this set definition.
        CharacterSet characterSetDefinition = Game.Inventory.GetCharacterSet( m_char.Template.m_characterSet );

        Outline outlineComponent = m_characterName.GetComponent<Outline>();

        if ( m_char.Template.Occurence == CharacterTemplate.OccurenceType.RARE || m_char.Template.Occurence == CharacterTemplate.OccurenceType.PREMIUM || m_char.Template.Occurence == CharacterTemplate.OccurenceType.SEASONAL )
        {
            if( m_char.Template.IsPlayable )
            {
                // Set backing
                m_backing.sprite = characterSetDefinition.BgTex;

                // Set vignette
                m_vignette.sprite = characterSetDefinition.BgDetail;
                m_vignette.color = characterSetDefinition.DetailColor;
                // Special vignettes are 318 square and radially filled, against 438 and simple for
                // the regular path.
                m_vignette.rectTransform.sizeDelta = new Vector2(318, 318);

                // Always use radial fill with special vignettes
                m_vignette.type = Image.Type.Filled;

                // Set name
                m_characterName.resizeTextMaxSize = 50;
                m_characterName.color = characterSetDefinition.TextColor;
                m_characterName.GetComponent<Gradient>().enabled = false;
                outlineComponent.effectColor = characterSetDefinition.TextOutlineColor;
                outlineComponent.effectDistance = Vector2.one * 3f;

                // Only RARE sets a localisation term; PREMIUM and SEASONAL leave the label text as
                // it was.
                switch ( m_char.Template.Occurence )
                {
                    case (CharacterTemplate.OccurenceType.RARE):
                        m_rareText.SetLocalisionTerm( TermDefines.RARE );
                        break;
                }

                m_rareText.gameObject.SetActive( true );

                return;
            }
        }

        if (m_char.Template.IsCustom && !m_char.Template.IsCustomDummy())
        {
            m_backing.sprite = Game.UI.GetCustomBacking();
            // The backing uses the contrasting HSV of the character colour. The vignette raises
            // saturation by 0.2, lowers value by 0.6 and has half alpha, so HSV (0.5, 0.4, 0.9)
            // gives a vignette of (0.5, 0.6, 0.3).
            Vector3 hsvCharCol = m_char.Template.GetCustomDefinition().colour.GetContrastingHSV();
            m_backing.color = Color.HSVToRGB(hsvCharCol.x, hsvCharCol.y, hsvCharCol.z);

            Color vignetteColor = Color.HSVToRGB(hsvCharCol.x, hsvCharCol.y + 0.2f, hsvCharCol.z - 0.6f);
            vignetteColor.SetAlpha(0.5f);
            m_vignette.color = vignetteColor;
        }
        else
        {
            // Non-custom characters get the regular sprites and colours set in the inspector.
            m_backing.color = Color.white;
            m_backing.sprite = m_regularBacking;
            m_vignette.color = m_regularVignetteColor;
        }

        // The custom and regular paths share the regular vignette sprite, size and simple fill.
        m_vignette.sprite = m_regularVignette;
        m_vignette.rectTransform.sizeDelta = new Vector2(438, 438);

        m_vignette.type = Image.Type.Simple;

        // Set name
        m_characterName.resizeTextMaxSize = 40;
        m_characterName.GetComponent<Gradient>().enabled = true;
        outlineComponent.effectColor = m_regularTextOutlineColor;
        outlineComponent.effectDistance = Vector2.one;

        m_rareText.gameObject.SetActive( false );
    }

    public void Hide( bool despawnKongAndNode = false )
    {
        // The camera is always released and the object deactivated. The character and node are
        // despawned only in pachinko mode or when asked to.
        m_screenieCam.Release();
        if( Game.State.PachinkoMode || despawnKongAndNode ) {
            //despawn the character if we're leaving pachinko - just leaving the pachinko animation...
            if ( m_char.NotNullOrDespawned() ) {
                // Clears the forced arm state set by the drop methods before the character
                // despawns.
                m_char.ForceArmsDisabled( false );
                m_char.ShowArms();
                m_char.Despawn();
                // Nulling the fields makes the later guards skip these objects.
                m_char = null;
            }

            //despawn the render node if we're changing scene
            if ( m_node.NotNullOrDespawned() ) {
                m_node.Despawn();
                m_node = null;
            }
        }

        gameObject.SetActive( false );
    }

    // Invoked from the editor, PachinkoMenu.TakeScreenie
    public void TakeScreenie( Action<RenderTexture> inOnComplete )
    {
        OnComplete = inOnComplete;
        // The live render camera is off for the capture and is turned back on in
        // OnScreenieComplete.
        m_renderCam.enabled = false;
        m_screenieCam.TakeScreenie( OnScreenieComplete );
    }

    private void OnScreenieComplete(RenderTexture tex)
    {
        m_renderCam.enabled = true;
        // The callback is optional; the texture is passed only when one was given.
        if (OnComplete != null)
        {
            OnComplete(tex);
        }

        // Shows the grabbers again after Customize mode hid them.
        if( m_char != null )
        {
            m_char.SetGrabbersVisible( true );
        }
    }
}
