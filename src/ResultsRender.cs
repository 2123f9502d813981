/*
 * Builds the results screen that is captured as a screenshot after the player dies. SetPlayer
 * works out a DeathCause from the killing object, turns on the matching layout group and picks one
 * of its children at random. Show then sets the zoom, background, colours, score and logo
 * placement from that layout and from the character's set or custom definition. TakeScreenie moves
 * the rig onto the character, aims a speed streak and asks ScreenshotCamera for a single render;
 * OnScreenieTaken despawns the player before passing the texture on. SetPlayer must run first,
 * because m_character and m_selectedLayout come from it.
 */
using System;
using HeavyDutyInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultsRender : MonoBehaviour
{
    // Enums
    public enum DeathCause
    {
        /// <summary>
        /// The numeric values index m_layouts, so the inspector array must follow this order, with
        /// FALL at 0 through CHAINCHOMP at 6.
        /// </summary>
        FALL = 0,
        SQUASHER,
        FLAMER,
        FIREBALL,
        SAW,
        DEFAULT,
        CHAINCHOMP
    }
    
    // Reterences
    [SerializeField] Canvas     m_canvas    = null;
    [SerializeField] Image      m_backing   = null;
    [SerializeField] Image      m_detail    = null;
    [SerializeField] Image      m_vignette  = null;
    [SerializeField] Image      m_streak    = null;
    [SerializeField] TextMeshProUGUI    m_scoreText = null;
    [SerializeField] GameObject m_logo      = null;
    [SerializeField] Image      m_logoSubtitle = null;

    [Comment("In order of DeathCause", CommentType.None)]
    [SerializeField] GameObject[] m_layouts  = null;
    [SerializeField] ScreenshotCamera m_screenieCam = null;

    string m_charId = null;
    GrabNode        m_node  = null;
    UIResultsLayout m_selectedLayout    = null;
    CharacterBase   m_character         = null;

    /// <summary>
    /// Stored by TakeScreenie and invoked from OnScreenieTaken; each TakeScreenie call replaces the
    /// previous callback.
    /// </summary>
    Action<RenderTexture>   OnScreenieComplete  = null;

    private void Awake()
    {
        // Subscribed once here, so a language change while the screen is up swaps the subtitle
        // sprite; Show also calls the handler directly with the current language.
        StringTable.OnSetLanguage += OnSetLanguage;
    }

    public CharacterBase Character { get { return m_character; } }

    public void Show()
    {
        // Nothing happens unless SetPlayer stored a live character, and CameraZoom is read from
        // m_selectedLayout before the later null check, so a layout must already be selected.
        if(m_character != null)
        {
            // Scale down big detail
            if(m_character.Template.Occurence == CharacterTemplate.OccurenceType.RARE 
            || m_character.Template.Occurence == CharacterTemplate.OccurenceType.SEASONAL)
            {
                // Rare and seasonal characters get their background detail at 0.8 scale and all
                // others at 1.
                m_detail.transform.SetLocalScale(0.8f);
            }
            else
            {
                m_detail.transform.SetLocalScale(1f);
            }

            transform.SetLocalScale(m_selectedLayout.CameraZoom);
            // The camera's orthographic size follows the same zoom that is applied to this object,
            // e.g. zoom 1.5 gives 3.2 × 1.5 = 4.8.
            m_screenieCam.GetComponent<Camera>().orthographicSize = 3.2f * m_selectedLayout.CameraZoom;

            CharacterSet    charSet = Game.Inventory.GetCharacterSet(m_character.Template.m_characterSet);
            // Backup - if we've lost this set for whatever reason.
            // Eg it's removed between versions
            if(charSet == null)
            {
                // Set 0 is the fallback when the character's set id no longer resolves.
                charSet = Game.Inventory.GetCharacterSet(0);
            }

            m_detail.sprite = charSet.BgDetail;

            if(m_selectedLayout != null)
            {
                // Custom characters use no set artwork: the detail is made invisible, and the
                // backing, vignette and score colours are all derived from the custom definition's
                // colour.
                if(m_character.Template.Occurence == CharacterTemplate.OccurenceType.CUSTOM)
                {
                    var def = m_character.Template.GetCustomDefinition();

                    // Hide detail
                    m_detail.color = Color.clear;

                    m_backing.sprite = Game.UI.GetCustomBacking();
                    var hsv = def.colour.GetContrastingHSV();
                    m_backing.color = Color.HSVToRGB(hsv.x, hsv.y, hsv.z);

                    // The vignette keeps the contrasting hue, adds 0.2 to saturation and takes 0.6
                    // from value, then is drawn at half alpha.
                    var vignette    = Color.HSVToRGB(hsv.x, hsv.y + 0.2f, hsv.z - 0.6f);
                    vignette.SetAlpha(0.5f);
                    m_vignette.color = vignette;

                    float tmpH, tmpS, tmpV;
                    VertexGradient gradient = new VertexGradient();
                    Color.RGBToHSV(def.GetLightColor(), out tmpH, out tmpS, out tmpV);
                    // Each gradient stop pulls the source value toward full brightness: the top
                    // uses (3 + v) / 4, so v = 0.2 gives 0.8; the bottom uses (2.5 + v) / 4, so v
                    // = 0.2 gives 0.675.
                    gradient.topLeft = Color.HSVToRGB(tmpH, tmpS, (3f + tmpV) / 4f);
                    gradient.topRight = gradient.topLeft;

                    Color.RGBToHSV(def.GetMidColor(), out tmpH, out tmpS, out tmpV);
                    gradient.bottomLeft = Color.HSVToRGB(tmpH, tmpS, (2.5f + tmpV) / 4f);
                    gradient.bottomRight = gradient.bottomLeft;
                    m_scoreText.colorGradient = gradient;

                    // tmpH and tmpS still hold the mid colour's hue and saturation here, so the
                    // outline is that colour darkened to value 0.25.
                    m_scoreText.outlineColor = Color.HSVToRGB(tmpH, tmpS, 0.25f);
                }
                else
                {
                    m_vignette.color        = charSet.VignetteColor;
                    m_detail.color          = charSet.DetailColor;
                    m_backing.sprite        = charSet.BgTex;
                    m_backing.color         = Color.white;

                    VertexGradient gradient = new VertexGradient(charSet.ScoreColorTop, charSet.ScoreColorTop, charSet.ScoreColorBottom, charSet.ScoreColorBottom);
                    m_scoreText.colorGradient = gradient;
                    m_scoreText.outlineColor = charSet.ScoreColorOutline;
                }

                // The score text and the logo take their world position and rotation from marker
                // transforms in the chosen layout child.
                m_scoreText.transform.position = m_selectedLayout.ScoreTransform.position;
                m_scoreText.transform.rotation = m_selectedLayout.ScoreTransform.rotation;

                m_logo.transform.position = m_selectedLayout.LogoTransform.position;
                m_logo.transform.rotation = m_selectedLayout.LogoTransform.rotation;

                m_scoreText.text = Game.State.Score.Distance.ToString();

                OnSetLanguage(I2.Loc.LocalizationManager.CurrentLanguageCode);
            }
        }
    }

    void OnSetLanguage(string langCode)
    {
        if(m_logoSubtitle != null)
        {
            // Each language code maps to a subtitle sprite and size: "ja" gets 640 × 80,
            // simplified "zh" and traditional "zh-TW"/"zh-tw" get 320 × 160, and any other code
            // hides the subtitle.
            switch(langCode)
            {
                case "ja":
                {
                    m_logoSubtitle.gameObject.SetActive(true);
                    m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.japaneseSubtitle);
                    m_logoSubtitle.rectTransform.sizeDelta = new Vector2(640f, 80f);
                    break;
                }
                case "zh":
                {
                    m_logoSubtitle.gameObject.SetActive(true);
                    m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.chineseSSubtitle);
                    m_logoSubtitle.rectTransform.sizeDelta = new Vector2(320f, 160f);
                    break;
                }
                case "zh-TW":
                case "zh-tw":
                    m_logoSubtitle.gameObject.SetActive(true);
                    m_logoSubtitle.sprite = UIResourceTextures.GetResourceSprite(UIResourceTextures.Texture.chineseTSubtitle);
                    m_logoSubtitle.rectTransform.sizeDelta = new Vector2(320f, 160f);
                    break;
                default:
                    m_logoSubtitle.gameObject.SetActive(false);
                    break;
            }
        }
    }
    
    public void Hide()
    {
        // The render texture is detached first. The character and node are despawned only if they
        // are still live, and their fields are cleared so a second Hide skips them.
        m_screenieCam.Release();

        if(m_character.NotNullOrDespawned())
        {
            m_character.Despawn();
            m_character = null;
        }

        if(m_node.NotNullOrDespawned())
        {
            m_node.Despawn();
            m_node = null;
        }

        m_canvas.enabled = false;
    }

    public void TakeScreenie(System.Action<RenderTexture> OnComplete)
    {
        if(m_character.NotNull() && m_selectedLayout.NotNull())
        {
            // Moves this object so that its offset to the layout's CharPos marker is kept but
            // re-based on the character. For example, this object at (0,0), CharPos at (2,1) and
            // the character at (10,5) give (8,4), which puts a CharPos that moves with this object
            // on the character.
            transform.position = m_character.Position.ToVector3() - (m_selectedLayout.CharPos.position - transform.position);

            // Scales by 1 / CameraZoom, the inverse of the zoom Show applies to this object, so
            // zoom 2 gives 0.5.
            m_streak.transform.SetLocalScale(1f / m_selectedLayout.CameraZoom);
            m_streak.transform.position = (Vector3)m_character.Position;
            // The streak points along the death velocity. Its alpha is sqrMagnitude / 2000 passed
            // through ClampToCeiling(1), so a speed of 20 gives 400 / 2000 = 0.2.
            m_streak.transform.SetLocalRotZ(m_character.VelocityDeath.ToDegrees());
            m_streak.color = new Color(1f, 1f, 1f, (m_character.Velocity.sqrMagnitude / 2000f).ClampToCeiling(1f));
        }

        // The render is requested even when no character or layout is set; in that case only the
        // repositioning is skipped.
        OnScreenieComplete = OnComplete;
        m_screenieCam.TakeScreenie(OnScreenieTaken);
    }

    void OnScreenieTaken(RenderTexture tex)
    {
        // The player is despawned as soon as the frame exists and before the caller's callback
        // runs, so a later Hide finds m_character null.
        if(m_character.NotNullOrDespawned())
        {
            m_character.DespawnPlayer();
            m_character = null;
        }

        if(OnScreenieComplete != null)
        {
            OnScreenieComplete(tex);
        }
    }

    internal void SetPlayer(CharacterBase character, GameObject killer)
    {
        if(character.NotNullOrDespawned())
        {
            // With interpolation off, the drawn transform stays at the physics position instead of
            // a smoothed one.
            character.Rigidbody.interpolation = RigidbodyInterpolation2D.None;

            // The layout is picked before the character is stored. A null or despawned character
            // leaves the previous character and layout in place.
            DeathCause  deathCause  = FindCauseOfDeath(killer);
            SelectLayout(deathCause);
            m_character = character;
        }
    }

    DeathCause FindCauseOfDeath(GameObject obj)
    {
        // Unity's bool test on an object is false for both null and destroyed objects, and both
        // give DEFAULT.
        if(obj)
        {
            // The "Cull" tag is checked before any component lookup, so a culling object always
            // reports FALL.
            if(obj.CompareTag("Cull"))
            {
                return DeathCause.FALL;
            }

            LevelEntity lvObj   = obj.GetComponent<LevelEntity>();
            if(lvObj == null)
            {
                // Falls back to a LevelEntity on a parent, so hitting a child collider of an
                // obstacle still resolves to that obstacle.
                lvObj = obj.GetComponentInParent<LevelEntity>();
            }

            if(lvObj)
            {
                // The types are tested in this order and the first match wins; a LevelEntity of
                // none of these types falls through to DEFAULT.
                if(lvObj is ObstacleDeathGun)
                    return DeathCause.FLAMER;
                else if(lvObj is ObstacleSquasher)
                    return DeathCause.SQUASHER;
                else if(lvObj is LevelProjectile)
                    return DeathCause.FIREBALL;
                else if(lvObj is ObstacleSaw)
                    return DeathCause.SAW;
                else if(lvObj is ChainChomp)
                    return DeathCause.CHAINCHOMP;
            }
        }

        return DeathCause.DEFAULT;
    }

    void SelectLayout(DeathCause cause)
    {
        // ClampRange keeps the cause index usable against m_layouts, and the loop leaves exactly
        // that one group active.
        int causeId = m_layouts.ClampRange((int)cause);
        for(int ii = 0; ii < m_layouts.Length; ++ii)
        {
            m_layouts[ii].gameObject.SetActive(ii == causeId);
        }

        Transform layout    = m_layouts[causeId].transform;
        // Integer Random.Range excludes the upper bound, so a group with 3 children yields 0, 1 or
        // 2. Only that child stays active, and its UIResultsLayout is the one Show reads.
        int layoutIndex     = UnityEngine.Random.Range(0, m_layouts[causeId].transform.childCount);

        for(int ii = 0; ii < layout.childCount; ++ii)
        {
            layout.GetChild(ii).gameObject.SetActive(ii == layoutIndex);
        }

        m_selectedLayout = layout.GetChild(layoutIndex).GetComponent<UIResultsLayout>();
    }
}
