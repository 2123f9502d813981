/*
 * Drives the options screen. OnEnable copies the current music, sound, replay and notification
 * settings into 0/1 sliders and fills the news and privacy areas. The public handlers write slider
 * changes back to the game's managers or switch to other screens. A flag that is set only while
 * OnEnable runs stops the notification handler from acting on values the screen writes itself.
 * While the screen is active, Update refreshes the account button about once a second, so it
 * follows logins made elsewhere.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIOptions : UIScreen
{
    [SerializeField] private Slider m_musicToggle;
    [SerializeField] private Slider m_sfxToggle;
    [SerializeField] private Slider m_notificationsToggle;
    [SerializeField] private Slider m_replaysToggle;
    [SerializeField] private GameObject m_replaysToggleContainer;
    [SerializeField] private GameObject m_notificationsButtonContainer;
    [SerializeField] private GameObject m_facebookPanel;
    [SerializeField] private Text m_facebookButtonText;
    [SerializeField] private Localize m_facebookText;
    [SerializeField] private GameObject m_facebookTick;
    [SerializeField] private RawImage m_newsImage;
    [SerializeField] private Text m_newsText;
    [SerializeField] private Text m_privacyPolicyText;
    [SerializeField] private GameObject m_newsButtonContainer;
    [SerializeField] private GameObject m_restorePurchasesButton;

    /// <summary>
    /// Seconds left until Update next refreshes the account button; after a refresh it is reset to
    /// 1. Starting at 0, the first refresh comes on the second frame, once a deltaTime has taken it
    /// below zero. OnEnable does not reset it, so the countdown carries over between openings.
    /// </summary>
    private float m_facebookCheckTimer = 0;
    /// <summary>
    /// Set only while OnEnable writes the sliders. The Slider.value setter raises onValueChanged
    /// when the value changes, and OnChangeNotifications returns early while this is set, so
    /// restoring the toggle neither registers nor unregisters push.
    /// </summary>
    private bool m_enabling = false;

    public void OnEnable()
    {
        m_enabling = true;

        bool isMusicEnabled = Game.MusicManager.MusicEnabled;
        bool isSFXEnabled = Sound.IsSFXEnabled();

        m_musicToggle.value = isMusicEnabled ? 1 : 0;
        m_sfxToggle.value = isSFXEnabled ? 1 : 0;

        // The replay row may be absent from the layout. When it is present, it is shown only if
        // recording is available, and its slider is filled only in that case.
        if (m_replaysToggleContainer != null)
        {
            if (Replays.IsRecordingAvailable())
            {
                m_replaysToggleContainer.SetActive(true);
                bool isReplaysEnabled = Replays.IsGameplayRecordingEnabled();
                m_replaysToggle.value = isReplaysEnabled ? 1 : 0;
            } else
            {
                m_replaysToggleContainer.SetActive(false);
            }
        }


        // The notification toggle appears only when notifications are supported and the player has
        // already been asked, that is, the state is not NOT_REQUESTED.
        if (Game.Offers.SupportsNotifications())
        {
            if (Game.Save.GetNotificationState() == GameSave.NotificationState.NOT_REQUESTED)
            {
                m_notificationsButtonContainer.gameObject.SetActive(false);
            } else
            {
                m_notificationsButtonContainer.gameObject.SetActive(true);
                bool accepted = Game.Save.GetNotificationState() == GameSave.NotificationState.ACCEPTED;
                m_notificationsToggle.value = accepted ? 1 : 0;
            }
        } else
        {
            m_notificationsButtonContainer.gameObject.SetActive(false);
        }

        // The panel is hidden unconditionally here, but Update still refreshes the button inside
        // it.
        m_facebookPanel.SetActive(false);

        SetUpNews();


        m_enabling = false;

        // EU users get the consent label, and OnClickPrivacyButton sends them to the consent
        // screen rather than the policy page.
        if (Game.GDPRManager.IsUserInEU())
        {
            m_privacyPolicyText.SetLocalisionTerm("GAME/GDPR_PRIVACY_AND_CONSENT");
            if (Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.ACCEPTED)
            {
            }
        } else
        {
            m_privacyPolicyText.SetLocalisionTerm("GAME/PRIVACY_POLICY");
        }
    }

    private void SetFacebookButton()
    {
        if (Game.Backend.IsLoggedInAndOnFacebook())
        {
            m_facebookButtonText.text = StringTable.Localise("GAME/FACEBOOK_LOGOUT", false);
            m_facebookText.SetTerm("GAME/FACEBOOK_CONNECTED");
            m_facebookTick.SetActive(true);
        }
        else
        {
            m_facebookButtonText.text = StringTable.Localise("GAME/FACEBOOK_CONNECT", false);
            m_facebookText.SetTerm("GAME/FACEBOOK_INCENTIVE_OPTIONS");
            m_facebookTick.SetActive(false);
        }
    }

    private void Update()
    {
        if (m_facebookCheckTimer < 0)
        {
            SetFacebookButton();
            m_facebookCheckTimer = 1;
        }
        else
        {
            m_facebookCheckTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// With news present, the link button shows only if a URL exists, and the image shows only once
    /// it has loaded. The news is then acknowledged, so opening options counts as seeing it.
    /// Without news, the generic term appears and the button stays visible; OnClickedNews covers
    /// that case through its fallback.
    /// </summary>
    private void SetUpNews()
    {
        NewsClient.NewsUpdate.LocalNews localNews = Game.Instance.News.GetNews();
        if (localNews.NotNull())
        {
            m_newsText.text = localNews.txt;
            if (m_newsButtonContainer.NotNull())
            {
                m_newsButtonContainer.SetActive(!string.IsNullOrEmpty(localNews.url));
            }
            if (Game.Instance.News.NewsImage != null)
            {
                m_newsImage.gameObject.SetActive(true);
                m_newsImage.texture = Game.Instance.News.NewsImage;
            } else
            {
                m_newsImage.gameObject.SetActive(false);
            }
            Game.Instance.News.Acknowledge();
        } else
        {
            m_newsText.text = StringTable.Localise(TermDefines.NEWS_GENERIC, false);
            m_newsButtonContainer.SetActive(true);
            m_newsImage.gameObject.SetActive(false);
        }
    }

    public void OnClickedNews()
    {
        var localNews = Game.Instance.News.GetNews();
        // If there is no news or no URL, the button follows the page instead, which matches the
        // generic news case in SetUpNews.
        if (localNews != null && !string.IsNullOrEmpty(localNews.url))
        {
            NativeUtils.OpenUrl(localNews.url, localNews.url2);
        } else
        {
            NativeUtils.FollowFacebook("YOUR_FACEBOOK_PAGE_ID");
        }
    }

    public void OnClickedRestorePurchases()
    {
        Game.StoreManager.RestorePurchases();
    }

    public void LeaveFeedback()
    {
        Game.OpenFeedbackPage();
    }

    public void OnChangeMusic()
    {
        // The cast truncates, so only a value of 1 or more enables music; for example, 0.6 becomes
        // 0 and disables it. The same holds for the SFX and replay handlers.
        int toggleOptionValue = (int)m_musicToggle.value;
        Game.MusicManager.MusicEnabled = toggleOptionValue > 0 ? true : false;
        Sound.Play("uiButtonDown");
    }

    public void OnReminders()
    {
        Game.UI.SwitchScreen(this, Game.UI.Reminders);
    }

    public void OnChangeSFX()
    {
        int toggleOptionValue = (int)m_sfxToggle.value;
        Sound.SetSFXEnabled(toggleOptionValue > 0 ? true : false);
        Sound.Play("uiButtonDown");
    }

    public void OnChangeReplaysOption()
    {
        int toggleOptionValue = (int)m_replaysToggle.value;
        Replays.SetReplaysEnabled(toggleOptionValue > 0 ? true : false);
        Sound.Play("uiButtonDown");
    }

    public void OnBack()
    {
        Game.UI.SwitchScreen(this, Game.UI.Title, Game.UI.Title.ShowEntities);
    }

    public void OnChangeNotifications()
    {
        if (m_enabling)
        {
            return;
        }

        bool accepted = m_notificationsToggle.value > 0;
        GameSave.NotificationState state = Game.Save.GetNotificationState();
        // Turning the toggle on from any state other than ACCEPTED registers with the OS if
        // permission is already granted. Otherwise it registers only from the two DECLINED states;
        // any other state changes nothing but still plays the click. Turning it off from ACCEPTED
        // records DECLINED_REQUESTED and then unregisters. Moving the toggle to match the saved
        // state does nothing.
        if (accepted && state != GameSave.NotificationState.ACCEPTED)
        {
            if (!Game.PushManager.NotificationPermissionsGranted())
            {
                if (Game.Save.GetNotificationState() == GameSave.NotificationState.DECLINED_NEVER_REQUESTED)
                {
                    Game.PushManager.RegisterPushWithOS();
                    Game.Save.SetNotificationState(GameSave.NotificationState.ACCEPTED);
                }
                else if (Game.Save.GetNotificationState() == GameSave.NotificationState.DECLINED_REQUESTED)
                {
                    Game.Save.SetNotificationState(GameSave.NotificationState.ACCEPTED);
                    Game.PushManager.RegisterPushWithOS();
                }
            } else
            {
                // Permission is already granted, so registration needs no prompt.
                Game.PushManager.RegisterPushWithOS();
                Game.Save.SetNotificationState(GameSave.NotificationState.ACCEPTED);
            }
            Sound.Play("uiButtonDown");
        } else if (!accepted && state == GameSave.NotificationState.ACCEPTED)
        {
            Game.Save.SetNotificationState(GameSave.NotificationState.DECLINED_REQUESTED);
            Sound.Play("uiButtonDown");
            Game.PushManager.UnregisterForPush();
        }
    }

    public void OnClickPrivacyButton()
    {
        if (Game.GDPRManager.IsUserInEU())
        {
            Game.UI.SwitchScreen(this, Game.UI.ConsentScreen);
        } else
        {
            OnClickPrivacyPolicyLink();
        }
    }

    public void OnClickPrivacyPolicyLink()
    {
        NativeUtils.OpenUrl("http://studio.example/legal/privacy.html", null);
    }

    public void OnClickSupport()
    {
        NativeUtils.OpenSupportLink();
    }

    public void OnClickCredits()
    {
        Game.UI.SwitchScreen(this, Game.UI.Credits);
    }

    public void OnClickLanguageSelect()
    {
        Game.UI.SwitchScreen(this, Game.UI.LanguageSelect);
    }

    public void OnFacebookButton()
    {
    }

    public void OnRestoreAccountsButton()
    {
        Game.Backend.TriggerManualRestore();
    }

}
