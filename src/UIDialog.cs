using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

using System.Collections.Generic;

/// <summary>
/// Queued pop-up dialog. Only one dialog shows at a time; later requests wait in m_dialogStack and
/// are shown oldest first, either when the current one finishes tweening out or from UpdateDialogs
/// once showing is allowed.
/// </summary>
public class UIDialog : MonoBehaviour
{
	// --------------------------------------------------------------------------------------
	// Data Types

	/// <summary>
	/// Localisation flags, for localising individual elements of the dialog
	/// </summary>
	[Flags]
	public enum LocaliseFlags
	{
		/// <summary>
		/// Each flag picks localised lookup for its group of elements; an unset flag means that
		/// text is shown exactly as passed.
		/// </summary>
		TITLE		= 0x1,
		MESSAGE		= 0x2,
		BUTTONS		= 0x4,		
		ALL			= TITLE | MESSAGE | BUTTONS,
	}

	/// <summary>
	/// Identifies which of the three buttons was pressed, in the order m_button0 to m_button2.
	/// </summary>
	public enum ButtonPressed
	{
		BUTTON_0,
		BUTTON_1,
		BUTTON_2
	}

	[SerializeField] private RectTransform m_dialogBox;
	[SerializeField] private GameObject m_generalInfo;
	[SerializeField] private GameObject m_reminderInfo;
	[SerializeField] private GameObject m_genericBacking;

	[SerializeField] private GameObject m_starFishPromo;
	[SerializeField] private GameObject m_starFishPromoBacking;
	[SerializeField] private GameObject m_featureConsentScreen;
	[SerializeField] private GameObject m_advertisingConsentScreen;

	// Dialog Buttons
	[SerializeField] UIButton m_button0;
	[SerializeField] Image m_button0Icon;
	[SerializeField] UIButton m_button1;
	[SerializeField] UIButton m_button2;

	// Captions etc
	[SerializeField] Text m_title;
	[SerializeField] Text m_body;
	[SerializeField] Image m_dialogImageTop;
	[SerializeField] GameObject m_dialogImageTopGameObject;
	[SerializeField] RawImage m_dialogImageBody;

	[SerializeField] private GameObject m_eventBanner;
	[SerializeField] private GameObject m_eventTimer;
	
	// Button texts
	private Text m_txtButton0;
	private Text m_txtButton1;
	private Text m_txtButton2;
    
    // Store the camera's offset type to go back to at end.
    private GameCamera.OffsetType m_previousOffset;

    // Remember original dialog position.
    private Vector2 m_originalPosition;

	// Store the action to be called when the dialog pops up on the game queue
	private System.Action<ButtonPressed> m_action;

	/// <summary>
	/// The queue is runtime-only, so it is never saved with the scene or prefab.
	/// </summary>
	[NonSerialized]
	private List<UIDialogSetup> m_dialogStack = new List<UIDialogSetup>();
	

	// --------------------------------------------------------------------------------------
	// Lifecycle
	private void Awake()
	{
        // Remember the original dialog position.
        m_originalPosition = m_dialogBox.anchoredPosition;
	}


	private void LateUpdate()
	{
		// Keeps the dialog at the camera's height so it stays on screen while the camera moves.
		transform.SetAbsolutePosY(Game.Camera.Position.y);
	}
	

	// --------------------------------------------------------------------------------------
	// Public calls

	/// <summary>
	/// Returns if the dialog is cucrrently onscreen
	/// </summary>
	public bool IsShowingDialog()
	{
		// This reports only this object's own active flag, so it is true as soon as a dialog is
		// set up and stays true until the tween-out finishes with an empty queue.
		return gameObject.activeSelf == true;
	}
	
	
	/// <summary>
	/// Called by Title screen to link up buttons
	/// </summary>
	public void Init()
	{
		// Init must run before any dialog is shown, because SetUpButton writes to the cached
		// button texts without a null check.
		m_button0.onClick.AddListener(() => OnClick(ButtonPressed.BUTTON_0)); 
		m_button1.onClick.AddListener(() => OnClick(ButtonPressed.BUTTON_1));
		m_button2.onClick.AddListener(() => OnClick(ButtonPressed.BUTTON_2));

		m_txtButton0 = m_button0.transform.GetComponentInChildrenPrefab<Text>();
		m_txtButton1 = m_button1.transform.GetComponentInChildrenPrefab<Text>();
		m_txtButton2 = m_button2.transform.GetComponentInChildrenPrefab<Text>();
	}

	/// <summary>
	/// Called when button pressed on dialog
	/// </summary>
	private void OnClick(ButtonPressed button)
	{
		// Dismiss dialog
		Dismiss();
		
		// Send dialog button action		
		if (m_action != null)
			m_action(button);
	}


	// New Dialogs

	/// <summary>
	/// Shows a dialog with a single ok button
	/// </summary>
	public void ShowDialogOk(string title, string body, System.Action<ButtonPressed> action, LocaliseFlags localise = LocaliseFlags.ALL, Sprite dialogSprite = null, bool isEventDialog = false, bool isEventAnnouncement = false)
	{
		// Only one button is passed, so it becomes the back button.
		ShowDialog(title, body, action, "GAME/OK", null, null, localise, false, dialogSprite, null, isEventDialog, isEventAnnouncement);
    }


	/// <summary>
	/// Shows a dialog with yes and no buttons
	/// </summary>
	public void ShowDialogYesNo(string title, string body, System.Action<ButtonPressed> action, LocaliseFlags localise = LocaliseFlags.ALL, Sprite dialogSprite = null)
	{
		ShowDialog(title, body, action, "GAME/YES", "GAME/NO", null, localise, false, dialogSprite);
	}
	

	/// <summary>
	/// Show a custom dialog box, with custom buttons and callbacks
	/// </summary>
	public void ShowDialog(string title, string body, System.Action<ButtonPressed> action, string button0, string button1, string button2, LocaliseFlags localise = LocaliseFlags.ALL, bool isReminderDialog = false, Sprite dialogSprite = null, Texture2D bodyImage = null, bool isEventDialog = false, bool isEventAnnouncement = false, bool isMoreInfoButton = false)
	{
		UIDialogSetup info = new UIDialogSetup();
		
		info.bodyImage = bodyImage;

		// Store the offset and reset (restored in Dismiss). 
		StorePreviousOffset();
		// The camera offset is changed even when the dialog is only queued.
		Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, false);		

		info.isReminder = isReminderDialog;
		info.isEvent = isEventDialog;

		info.title = title;
		info.body = body;
		info.isEventAnnouncement = isEventAnnouncement;
		info.button0 = button0;
		info.button1 = button1;
		info.button2 = button2;
		// With no sprite given, the default sticker image is used, so the top image only hides
		// when m_dialogImageTop is unassigned.
		info.image = dialogSprite == null ? UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly) : dialogSprite;
		info.m_localiseFlags = localise;
		info.action = action;
		info.isMoreInfo = isMoreInfoButton;

		// Or is it shown later
		if (IsShowingDialog() || !CanShowDialog())
		{
			// This is a FIFO queue despite its name: PopDialog takes index 0.
			m_dialogStack.Add(info);
		}
		else
		{
			// NOw show it
			SetUpButton(info);
		}
	}


	public void ShowDialog(string title, string body, System.Action<ButtonPressed> action, string button0, string button1 = null, LocaliseFlags localize = LocaliseFlags.ALL, Sprite giftSprite = null, Texture2D topImage = null)
	{
		ShowDialog(title, body, action, button0, button1, null, localize, false, giftSprite, topImage);
	}

	/// <summary>
	/// Show a special dialog for the star fish promo
	/// </summary>
	public void ShowDialogFishPromo(string title, string body, System.Action<ButtonPressed> action, string button0, string button1, LocaliseFlags localise = LocaliseFlags.ALL)
	{
		UIDialogSetup info = new UIDialogSetup();
		info.dialogID = UIDialogSetup.DialogID.STARFISHPROMO;

		info.title = title;
		info.body = body;
		// The top image is hidden for this variant because the image is null.
		info.image = null;
		
		// Store the offset and reset (restored in Dismiss). 
		StorePreviousOffset();
		Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, false);
		
		info.button0 = button0;
		info.button1 = button1;
		// With button2 null, button1 becomes the back button.
		info.button2 = null;
		info.m_localiseFlags = localise;
		info.action = action;

		// Or is it shown later
		if (IsShowingDialog() || !CanShowDialog())
		{
			m_dialogStack.Add(info);
		}
		else
		{
			// NOw show it
			SetUpButton(info);
		}
	}


	/// <summary>
	/// Shows the age consent screen 
	/// </summary>
	public void ShowAgeConsentScreen(string title, string body, System.Action<ButtonPressed> action, string button0, string button1, LocaliseFlags localise = LocaliseFlags.ALL, Sprite dialogSprite = null)
	{
		UIDialogSetup info = new UIDialogSetup();
		info.dialogID = UIDialogSetup.DialogID.GDPR_AGECONSENT;

		info.title = title;
		info.body = body;
		info.image = null;

		// Store the offset and reset (restored in Dismiss). 
		StorePreviousOffset();
		Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, false);

		info.button0 = button0;
		info.button1 = button1;
		info.button2 = null;
		info.image = dialogSprite == null ? UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly) : dialogSprite;
		info.m_localiseFlags = localise;
		info.action = action;

		// Or is it shown later
		if (IsShowingDialog() || !CanShowDialog())
		{
			m_dialogStack.Add(info);
		}
		else
		{
			// NOw show it
			SetUpButton(info);
		}
	}

	/// <summary>
	/// Shows the feature consent screen 
	/// </summary>
	public void ShowFeatureConsentScreen(string title, string body, System.Action<ButtonPressed> action, string button0, string button1, LocaliseFlags localise = LocaliseFlags.ALL, Sprite dialogSprite = null)
	{
		UIDialogSetup info = new UIDialogSetup();
		info.dialogID = UIDialogSetup.DialogID.GDPR_FEATURECONSENT;

		info.title = title;
		info.body = body;
		info.image = null;

		// Store the offset and reset (restored in Dismiss). 
		StorePreviousOffset();
		Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, false);

		// With no buttons at all, button0 becomes the back button, but all three button rows are
		// hidden.
		info.button0 = null;
		info.button1 = null;
		info.button2 = null;
		info.image = dialogSprite == null ? UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly) : dialogSprite;
		info.m_localiseFlags = localise;
		info.action = action;

		// Or is it shown later
		if (IsShowingDialog() || !CanShowDialog())
		{
			m_dialogStack.Add(info);
		}
		else
		{
			// NOw show it
			SetUpButton(info);
		}
	}


	/// <summary>
	/// Shows the advertising consent screen 
	/// </summary>
	public void ShowAdvertisingConsentScreen(string title, string body, System.Action<ButtonPressed> action, string button0, string button1, LocaliseFlags localise = LocaliseFlags.ALL, Sprite dialogSprite = null)
	{
		UIDialogSetup info = new UIDialogSetup();
		info.dialogID = UIDialogSetup.DialogID.GDPR_ADVERTISINGCONSENT;

		info.title = title;
		info.body = body;
		info.image = null;

		// Store the offset and reset (restored in Dismiss). 
		StorePreviousOffset();
		Game.Camera.SetupPassageOffset(GameCamera.OffsetType.NORMAL, false);

		info.button0 = button0;
		info.button1 = button1;
		info.button2 = null;
		info.image = dialogSprite == null ? UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly) : dialogSprite;
		info.m_localiseFlags = localise;
		info.action = action;

		// Or is it shown later
		if (IsShowingDialog())
		{
			// Unlike the other variants, this one does not check CanShowDialog, so it can appear
			// during gameplay.
			m_dialogStack.Add(info);
		}
		else
		{
			// NOw show it
			SetUpButton(info);
		}
	}


	/// <summary>
	/// Returns true if we are not in gameplay. Can be shown at title etc
	/// </summary>
	private bool CanShowDialog()
	{
		// Dialogs may show in menus, or in normal, daily-challenge or prize-wheel mode once the
		// state is ready.
		return  Game.UI.InMenus || ((Game.State.NormalMode || Game.State.DailyChallengeMode || Game.State.PrizeWheelMode) && Game.State.IsReady);
	}


	/// <summary>
	/// Initialises the buttons with the given dialog setup
	/// </summary>
	private void SetUpButton(UIDialogSetup info)
	{
		// The title and general info are reset first because a reused dialog may still have a
		// variant's layout from earlier.
		m_title.gameObject.SetActive(true);
		m_generalInfo.SetActive(!info.isReminder);
		m_title.gameObject.SetActive(!info.isReminder);

		m_reminderInfo.SetActive(info.isReminder);
		m_eventTimer.SetActive(info.isEventAnnouncement);

		if (info.isEventAnnouncement)
		{
			m_generalInfo.SetActive(false);
		}

		// Setup structure
		if (info.isReminder)
		{
			// Sizes are width by height in UI units. Example: a reminder is 960x510, while consent
			// screens grow to 960x1050.
			m_dialogBox.sizeDelta = new Vector2(960, 510);
		}
		else
		{
			if (info.isEventAnnouncement)
			{
				m_dialogBox.sizeDelta = new Vector2(960, 510);
			}
			else if (info.dialogID == UIDialogSetup.DialogID.STARFISHPROMO)
			{
				m_dialogBox.sizeDelta = new Vector2(960, 800);
				m_generalInfo.SetActive(false);
				m_genericBacking.SetActive(false);
				m_starFishPromo.SetActive(true);
				m_starFishPromoBacking.SetActive(true);
				m_title.gameObject.SetActive(false);
			}
			else if (info.dialogID == UIDialogSetup.DialogID.GDPR_FEATURECONSENT)
			{
				m_dialogBox.sizeDelta = new Vector2(960, 1050);
				m_generalInfo.SetActive(false);				
				m_featureConsentScreen.SetActive(true);
			}
			else if (info.dialogID == UIDialogSetup.DialogID.GDPR_ADVERTISINGCONSENT)
			{
				m_dialogBox.sizeDelta = new Vector2(960, 1050);
				m_generalInfo.SetActive(false);
				m_advertisingConsentScreen.SetActive(true);
			}
			else
			{
				m_dialogBox.sizeDelta = new Vector2(960, 650);
			}
		}

		// Localise
		if (m_title != null)
		{
			// A bitwise test on the flags, so ALL localises title, message and buttons.
			if ((info.m_localiseFlags & LocaliseFlags.TITLE) > 0)
            {
                m_title.SetLocalisionTerm(info.title);
            }
            else
            {
                m_title.SetTextNonLocalised(info.title);
            }
        }
		if (m_body != null)
		{
			if ((info.m_localiseFlags & LocaliseFlags.MESSAGE) > 0)
            {
                m_body.SetLocalisionTerm(info.body);
            }
            else
            {
                m_body.SetTextNonLocalised(info.body);
            }
		}
		if ((info.m_localiseFlags & LocaliseFlags.BUTTONS) > 0)
		{
			// All three texts are always written, even for buttons about to be hidden, so a null
			// term reaches the text helpers.
			m_txtButton0.SetLocalisionTerm(info.button0);
			m_txtButton1.SetLocalisionTerm(info.button1);
			m_txtButton2.SetLocalisionTerm(info.button2);
		}
		else
		{
			m_txtButton0.SetTextNonLocalised(info.button0);
			m_txtButton1.SetTextNonLocalised(info.button1);
			m_txtButton2.SetTextNonLocalised(info.button2);
		}

		// Show body image
		if (info.bodyImage != null)
		{
			m_dialogImageBody.gameObject.SetActive(true);
			m_dialogImageBody.texture = info.bodyImage;
		}
		else
		{
			m_dialogImageBody.gameObject.SetActive(false);
		}

		// Show correct buttons
		m_button0.transform.parent.gameObject.SetActive(info.button0.NotNullOrEmpty());
		m_button1.transform.parent.gameObject.SetActive(info.button1.NotNullOrEmpty());
		m_button2.transform.parent.gameObject.SetActive(info.button2.NotNullOrEmpty());
		
		// Set Back buttons.
		m_button0.IsBackButton = false;
		m_button1.IsBackButton = false;
		m_button2.IsBackButton = false;
		// The back button is the last button with a label. Example: for Yes/No with no third
		// button, button1 ("No") is the back button.
		if (String.IsNullOrEmpty(info.button1))
		{
			m_button0.IsBackButton = true;
		}
		else if (String.IsNullOrEmpty(info.button2))
		{
			m_button1.IsBackButton = true;
		}
		else
		{
			m_button2.IsBackButton = true;
		}

		// Buttons stay disabled until the slide-in completes, so presses during the animation are
		// ignored.
		DisableButtons();
		
		// Store action
		m_action = info.action;

		// Dialog image
		if(m_dialogImageTop != null && info.image.NotNull())
		{
			m_dialogImageTopGameObject.SetActive(true);
			m_dialogImageTop.sprite = info.image;
		}
		else
		{
			m_dialogImageTopGameObject.SetActive(false);
		}

        // Start the menu screen scaled out and immediately tween it in.

        gameObject.SetActive(true);
        // The dialog starts 1200 units below its resting spot and slides up after a 0.25 s delay.
        m_dialogBox.anchoredPosition = new Vector2(m_originalPosition.x, m_originalPosition.y - 1200);
        LeanTween.move(m_dialogBox, m_originalPosition, 0.4f).setEase(LeanTweenType.easeOutQuint).setDelay(0.25f).setOnComplete(EnableButtons);
        // Only this root object is faded, to half alpha, because setRecursive is false.
        LeanTween.alpha(GetComponent<RectTransform>(), 0.5f, 0.5f).setFrom(0f).setRecursive(false);
        LeanTween.delayedCall(0.3f, Game.UI.PlayWhooshSound);

		// The Facebook tint is set but never reset here, so a later dialog reuses the tinted
		// button0 unless it sets its own color.
		if (info.button0.NotNullOrEmpty() && (info.button0 == "GAME/FACEBOOK_CONNECT" || info.button0 == "GAME/FACEBOOK_LINK"))
		{
			m_button0.SetStickerColor(UIDefines.FACEBOOK_COLOR);
			m_button0Icon.gameObject.SetActive(true);
		}
		else
		{
			m_button0Icon.gameObject.SetActive(false);
		}

		if(info.isMoreInfo)
		{
			m_button1.SetStickerColor(UIDefines.FACEBOOK_COLOR);
		}
		   
        m_eventBanner.SetActive(info.isEvent);
	}


    /// <summary>
    /// Enable buttons for player to interface with.
    /// </summary>
    private void EnableButtons()
	{
		m_button0.interactable = true;
		m_button1.interactable = true;
		m_button2.interactable = true;
	}	   		  	


    /// <summary>
    /// Disable buttons so player cannot interface with them.
    /// </summary>
    private void DisableButtons()
	{
		m_button0.interactable = false;
		m_button1.interactable = false;
		m_button2.interactable = false;
	}


	/// <summary>
	/// Dismisses the dialog, and displays the next one if available
	/// </summary>
	public void Dismiss()
	{
		// Tween out and delate with out a delay in case another dialog is queued and shows.
		LeanTween.move(m_dialogBox, new Vector2(m_originalPosition.x, m_originalPosition.y - 850), 0.4f).setEase(LeanTweenType.easeInQuint).setOnComplete(OnScaleOut);
		LeanTween.alpha(GetComponent<RectTransform>(), 0f, 0.5f).setRecursive(false);

		Game.UI.PlayWhooshOutSound();

		// Reset the camera offset.
		Game.Camera.SetupPassageOffset(m_previousOffset, false);

		DisableButtons();
		// Title buttons are re-enabled even if another queued dialog is about to show.
		Game.UI.EnableTitleButtons();
	}


	/// <summary>
	/// Update class for dialogs. Not attached to class due to dialogs being on uiRoot prefab
	/// </summary>
	internal void UpdateDialogs()
	{
		// Called from outside each frame to flush queued dialogs once showing is allowed.
		if (IsDialogsOnStack() && CanShowDialog() && !IsShowingDialog())
		{
			PopDialog();
        }
	}


	/// <summary>
	/// Keeps the camera offset from before the first dialog: one showing or queued has already
	/// set it to NORMAL.
	/// </summary>
	private void StorePreviousOffset()
	{
		if (!IsShowingDialog() && !IsDialogsOnStack())
		{
			m_previousOffset = Game.Camera.CurrentOffsetType;
		}
	}


	/// <summary>
	/// Returns if theres dialogs on stack
	/// </summary>
	private bool IsDialogsOnStack()
	{
		return m_dialogStack.Count > 0;
	}	   	
	

	/// <summary>
	/// Disable this panel after the scale out animation has finished.
	/// </summary>
	private void OnScaleOut()
	{				
		DisableCustomScreens();

		// If another dialog is queued, it is set up immediately and the object stays active.
		// Images are cleared only when nothing follows.
		if(PopDialog() == false)
        {
			// Canceled. We're done.
			gameObject.SetActive(false);

			// Reset used values

			m_dialogImageBody.texture = null;
			m_dialogImageTop.sprite = null;
		}
	}


	private void DisableCustomScreens()
	{
		//Reset backing 
		m_genericBacking.SetActive(true);

		// Custom setups
		m_starFishPromoBacking.SetActive(false);
		m_starFishPromo.SetActive(false);
		m_featureConsentScreen.SetActive(false);
		m_advertisingConsentScreen.SetActive(false);
	}

    private bool PopDialog()
    {
        if (IsDialogsOnStack())
        {
            // Setup next dialog
            SetUpButton(m_dialogStack[0]);
            m_dialogStack.RemoveAt(0);
            return true;
        }

		return false;
	}
}
