using System;
using UnityEngine;
using Prime31;

/// <summary>
/// Utility class to workaround some of the differences between Android and iOS
/// </summary>
public static class NativeUtils
{
    #region cudl stuff
    public delegate void RateUsDismissedEvent(DialogResult result);

    public static string m_backupUrl = null;

    public static void NotificationClearCurrent()
    {

    }
    #endregion

    public enum LicenseState { UNCHECKED, OK, INVALID }
    private static System.Action<DialogResult> OnNativeAlertResult = null;
    private static string m_nativeAlertOkString = null;
    private const string AndroidPermissionPrefix = "android.permission.";
    private static LicenseState m_licenseState = LicenseState.UNCHECKED;

    public enum AndroidPermission
    {
        ACCESS_LOCATION_EXTRA_COMMANDS,
        ACCESS_NETWORK_STATE,
        ACCESS_NOTIFICATION_POLICY,
        ACCESS_WIFI_STATE,
        ACCESS_WIMAX_STATE,
        BLUETOOTH,
        BLUETOOTH_ADMIN,
        BROADCAST_STICKY,
        CHANGE_NETWORK_STATE,
        CHANGE_WIFI_MULTICAST_STATE,
        CHANGE_WIFI_STATE,
        CHANGE_WIMAX_STATE,
        DISABLE_KEYGUARD,
        EXPAND_STATUS_BAR,
        FLASHLIGHT,
        GET_PACKAGE_SIZE,
        INTERNET,
        KILL_BACKGROUND_PROCESSES,
        MODIFY_AUDIO_SETTINGS,
        NFC,
        READ_SYNC_SETTINGS,
        READ_SYNC_STATS,
        RECEIVE_BOOT_COMPLETED,
        REORDER_TASKS,
        REQUEST_INSTALL_PACKAGES,
        SET_TIME_ZONE,
        SET_WALLPAPER,
        SET_WALLPAPER_HINTS,
        SUBSCRIBED_FEEDS_READ,
        TRANSMIT_IR,
        USE_FINGERPRINT,
        VIBRATE,
        WAKE_LOCK,
        WRITE_SYNC_SETTINGS,
        SET_ALARM,
        INSTALL_SHORTCUT,
        UNINSTALL_SHORTCUT,
        READ_CALENDAR,
        WRITE_CALENDAR,
        CAMERA,
        READ_CONTACTS,
        WRITE_CONTACTS,
        GET_ACCOUNTS,
        ACCESS_FINE_LOCATION,
        ACCESS_COARSE_LOCATION,
        RECORD_AUDIO,
        READ_PHONE_STATE,
        CALL_PHONE,
        READ_CALL_LOG,
        WRITE_CALL_LOG,
        ADD_VOICEMAIL,
        USE_SIP,
        PROCESS_OUTGOING_CALLS,
        BODY_SENSORS,
        SEND_SMS,
        READ_SMS,
        RECEIVE_SMS,
        RECEIVE_WAP_PUSH,
        RECEIVE_MMS,
        READ_EXTERNAL_STORAGE,
        WRITE_EXTERNAL_STORAGE,
        UNDEFINED
    }

    /// <summary>
    /// Start listening in to native events and initialising cross platform code
    /// </summary>
    public static void Init()
    {
    }

    /// <summary>
    /// Moves a push time out of the night into the 08:00 to 21:59 window. Hours 0 to 7 shift
    /// forward on the same day, keeping their minutes, so 03:40 becomes 08:40. Hours 22 and 23 move
    /// to 08:00 the next day.
    /// </summary>
    public static DateTime AdjustPushToReasonableTime(DateTime pCurrentPushTime)
    {
        DateTime time = pCurrentPushTime;
        if (pCurrentPushTime.Hour < NotificationDefines.MIN_PUSH_HOUR)
        {
            // if push set day before to early next day set to a reasonable time that day (8am)
            time = time.AddHours(NotificationDefines.MIN_PUSH_HOUR - pCurrentPushTime.Hour);
        }
        else if (pCurrentPushTime.Hour > NotificationDefines.MAX_PUSH_HOUR)
        {
            // if push set for day currently too late to next day (8am)
            time = time.AddDays(1);
            // Rebuilding the DateTime resets minutes and seconds to zero. The Kind is not kept, so
            // it comes back as Unspecified.
            time = new DateTime(time.Year, time.Month, time.Day, NotificationDefines.MIN_PUSH_HOUR, 0, 0);
        }
        return time;
    }


    /// <summary>
    /// Show iOS/Android Message with Cancel Option
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="ok">Ok.</param>
    /// <param name="cancel">Cancel.</param>
    /// <param name="OnOk">delegate for callback with button result</param>
    public static void ShowMessageWithCancel(string title, string message, string ok, string cancel, System.Action<DialogResult> OnOk)
    {
        // Only one native alert is tracked at a time. A second call made while a callback is
        // pending is dropped silently.
        if (OnNativeAlertResult == null)
        {
            if (UnityEngine.Application.isEditor)
            {
                UnityEngine.Debug.Log("ShowMessage: " + title + " " + message);
            }
            OnNativeAlertResult = OnOk ?? (result => { });
            m_nativeAlertOkString = ok;
            // The handlers are subscribed per alert and removed in both result handlers. This
            // stops one tap from firing the callback more than once.
            EtceteraAndroidManager.alertButtonClickedEvent += OnNativeAlertClicked;
            EtceteraAndroidManager.alertCancelledEvent += OnNativeAlertCancelled;
            EtceteraAndroid.showAlert(title, message, ok, cancel);
        }
    }

    /// <summary>
    /// Triggers when native alert is clicked
    /// </summary>
    /// <param name="buttonClicked">the button string click</param>
    private static void OnNativeAlertClicked(string buttonClicked)
    {
        if (OnNativeAlertResult != null)
        {
            // The result is found by comparing the button text, so the OK and cancel labels must
            // differ or both read as YES.
            if (buttonClicked.CompareTo(m_nativeAlertOkString) == 0)
            {
                OnNativeAlertResult(DialogResult.YES);
            }
            else
            {
                OnNativeAlertResult(DialogResult.NO);
            }
        }
        // This clears the pending alert, so the next ShowMessage call can go ahead.
        OnNativeAlertResult = null;
        EtceteraAndroidManager.alertButtonClickedEvent -= OnNativeAlertClicked;
        EtceteraAndroidManager.alertCancelledEvent -= OnNativeAlertCancelled;
    }

    /// <summary>
    /// Raises the native alert cancelled event and provides a NO DialogResult as compatibility for iOS and Android
    /// </summary>
    private static void OnNativeAlertCancelled()
    {
        if (OnNativeAlertResult != null)
        {
            OnNativeAlertResult(DialogResult.NO);
        }
        OnNativeAlertResult = null;
        EtceteraAndroidManager.alertButtonClickedEvent -= OnNativeAlertClicked;
        EtceteraAndroidManager.alertCancelledEvent -= OnNativeAlertCancelled;
    }

    /// <summary>
    /// Show an alert with an ok button only
    /// </summary>
    /// <param name="title">Title of Alert</param>
    /// <param name="message">Message of Alert</param>
    /// <param name="OnOk">Callback for alert result</param>
    public static void ShowMessage(string title, string message, System.Action<DialogResult> OnOk = null)
    {
        if(UnityEngine.Application.isEditor)
        {
            UnityEngine.Debug.Log("ShowMessage: " + title + " " + message);
        }
        // An alert that is already open blocks this one as well, also one shown without a
        // callback. The log above still runs in the editor.
        if (OnNativeAlertResult == null)
        {
            OnNativeAlertResult = OnOk ?? (result => { });
            // The label is stored so that OnNativeAlertClicked can match the clicked button
            // against it.
            m_nativeAlertOkString = StringTable.Localise("GAME/OK");
            EtceteraAndroidManager.alertButtonClickedEvent += OnNativeAlertClicked;
            EtceteraAndroidManager.alertCancelledEvent += OnNativeAlertCancelled;
            EtceteraAndroid.showAlert(title, message, m_nativeAlertOkString);
		}
	}

    /// <summary>
    /// Save in game data relative to rate us feature
    /// if will have to wait at least another X game sessions until next time.
    /// </summary>
    public static void SetRateUsReminder()
    {
        // Stores the session count at which the prompt may show again. For example, with 12
        // sessions and a requestInterval of 5, the value is 17, and IsTimeForRateUs needs more
        // than 17.
        Game.Save.SetIntValue(GameSave.KeyInt.NEXT_RATE_US_PROMPT, (int)Game.Stats.GetStatPersistent("sessions") + Game.Instance.RateUsStrings.requestInterval);
    }

    public static void OnRatePopUpClose(UIDialog.ButtonPressed button)
    {
        DialogResult ratedUs = DialogResult.NO;

        switch (button)
        {
            case UIDialog.ButtonPressed.BUTTON_0:
                {
                    ratedUs = DialogResult.RATED;
                    Debug.Log("Sending to Rate Page");
                    // The flag is true only for the "amazon" SKU and is passed straight to
                    // openReviewPageInPlayStore.
                    EtceteraAndroid.openReviewPageInPlayStore(Game.Instance.SKU == "amazon");
                    break;
                }

            case UIDialog.ButtonPressed.BUTTON_1:
                {
                    ratedUs = DialogResult.DECLINED;
                    Game.UI.Dialog.ShowDialog(Game.Instance.RateUsStrings.negativeTitle, Game.Instance.RateUsStrings.message_nagative, OnRatePopUpNegative, "GAME/RATE_GAME_FEEDBACK_BUTTON", "GAME/BACK", null, localise: UIDialog.LocaliseFlags.ALL, dialogSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerPandaCry));
                    break;
                }

            case UIDialog.ButtonPressed.BUTTON_2:
                {
                    ratedUs = DialogResult.REMIND;
                    SetRateUsReminder();
                    break;
                }

            // A status of NO is still saved for any other button, which overwrites an earlier
            // status.
            default:
                {
                    break;
                }
        }

        Game.Save.SetIntValue(GameSave.KeyInt.RATE_US_STATUS, (int)ratedUs);
    }

    public static void OnRatePopUpNegative(UIDialog.ButtonPressed button)
    {
        if(button == UIDialog.ButtonPressed.BUTTON_0)
        {
            OpenFeedbackEmail();
        }
    }

    /// <summary>
    /// Display alert to rate us
    /// </summary>
    public static void ShowRateAppDialog(RateMeSettings strings)
    {
        Game.UI.Dialog.ShowDialog(strings.title, strings.message, OnRatePopUpClose, strings.buttonOk.ToUpper(), strings.buttonNo.ToUpper(), strings.buttonLater.ToUpper(), localise: UIDialog.LocaliseFlags.ALL, dialogSprite: UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyFriendly));
    }

    /// <summary>
    /// When urlIfNotRegistered is non-empty it is always opened and url is ignored. The app-scheme
    /// url opens only when the backup is null or empty.
    /// </summary>
    public static void OpenUrl(string url, string urlIfNotRegistered)
    {
        m_backupUrl = urlIfNotRegistered;
        if (!string.IsNullOrEmpty(urlIfNotRegistered))
        {
            Application.OpenURL(urlIfNotRegistered);
        }
        else
        {
            Application.OpenURL(url);
        }
    }

    /// <summary>
    /// Grab a texture copy from a render texture
    /// </summary>
    /// <param name="image">Render Texture to get data from</param>
    /// <param name="tex">Texture into which information will be put</param>
    public static void RenderTexToTex(RenderTexture image, ref Texture2D tex)
    {
        // RenderTexture.active is global state and is restored after the read so other rendering
        // is not affected. The texture must already be large enough for the full image.
        if (image.NotNull())
        {
            RenderTexture saveTex = RenderTexture.active;
            RenderTexture.active = image;
            tex.ReadPixels(new Rect(0, 0, image.width, image.height), 0, 0);
            RenderTexture.active = saveTex;
        }
    }

    /// <summary>
    /// Share a screenshot using the Natives share mechanism
    /// </summary>
    /// <param name="text">Text to include on the share</param>
    /// <param name="tex">screenshot to include</param>
    public static void ShareScreenie(string text, Texture2D tex)
    {
        byte[] bytes = tex.EncodeToPNG();
        StuckPixel.SPAndroidShare.ShareByteArray(bytes, text, text, false, false);
    }

    /// <summary>
    /// Follow the x user on twitter, either through the twitter app of the browser
    /// </summary>
    /// <param name="user">user to follow</param>
    public static void FollowTwitter(string user)
    {
        OpenUrl(string.Format("twitter://user?screen_name={0}", user), string.Format("http://twitter.com/{0}", user));
    }

    /// <summary>
    /// Follow the x user on facebook, either through the app (where possible), or the browser
    /// </summary>
    /// <param name="user">user</param>
    public static void FollowFacebook(string user)
    {
        OpenUrl(string.Format("fb://profile/{0}", user), string.Format("http://facebook.com/{0}", user));
    }

    /// <summary>
    /// Follow x user on instagram, this should launch app and navigate to the user "x"
    /// or open the browser and load in the instagram website.
    /// </summary>
    /// <param name="user">user</param>
    public static void FollowInstagram(string user)
    {
        OpenUrl(string.Format("instagram://user?username={0}", user), string.Format("http://instagram.com/{0}", user));
    }

    /// <summary>
    /// Gives you the iOS version as integer numbers
    /// e.g. Version is "iOS 9.3.6" it returns 09, 3, 6.
    /// </summary>
    /// <returns>The version.</returns>
    /// <param name="majorValue"></param>
    /// <param name="mediumValue"></param>
    /// <param name="minorValue"></param>
    public static void iOSVersion(out int majorValue, out int mediumValue, out int minorValue)
    {
        majorValue = 0;
        mediumValue = 0;
        minorValue = 0;
        string currentOSVersion = string.Empty;

        UnityEngine.Debug.Log("Unity thinks iOS version is : " + SystemInfo.operatingSystem);

        if (SystemInfo.operatingSystem.Contains("iPhone"))
        {
            // iOS 9.3.6 and before report as iPhone this way.
            currentOSVersion = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
            UnityEngine.Debug.Log("Old style OS string - I think I am OS : " + currentOSVersion);
        }
        else if (SystemInfo.operatingSystem.Contains("iOS"))
        {
            // iOS 10 and newer report as iOS this way.
            currentOSVersion = SystemInfo.operatingSystem.Replace("iOS ", string.Empty);
            UnityEngine.Debug.Log("New style OS string - I think I am OS : " + currentOSVersion);
        }

        if (currentOSVersion.NotNullOrEmpty())
        {
            string[] versionCodes = currentOSVersion.Split('.');
            if (versionCodes.Length > 0 && versionCodes[0] != null)
            {
                int.TryParse(versionCodes[0], out majorValue);
            }
            if (versionCodes.Length > 1 && versionCodes[1] != null)
            {
                int.TryParse(versionCodes[1], out mediumValue);
            }
            if (versionCodes.Length > 2 && versionCodes[2] != null)
            {
                int.TryParse(versionCodes[2], out minorValue);
            }
        }

        UnityEngine.Debug.Log("After parsing string I think I am : " + majorValue + "." + mediumValue + "." + minorValue);
    }

    /// <summary>
    /// Returns whether it is time to see the 'rate us' prompt
    /// </summary>
    /// <returns>bool</returns>
    internal static bool IsTimeForRateUs()
    {
        // Both conditions must hold: the session count is strictly above the stored threshold, and
        // sessionsContiguous is at least 3.
        return (int)Game.Stats.GetStatPersistent("sessions") > Game.Save.GetIntValue(GameSave.KeyInt.NEXT_RATE_US_PROMPT) && Game.Stats.GetStatPersistent("sessionsContiguous") >= 3;
    }

    /// <summary>
    /// Clear out any pending notifications of any type
    /// </summary>
    public static void NotificationClearPending()
    {
        // for pending prefs we assume that all the ones we might have a pending for are fire on X-Day policy
        int MAGIC_NUM_PENDING_IDS = 5;
        // Ids 1 through 5 are cancelled, so any notification scheduled with an id above 5 is left
        // alone.
        for(int j=1; j<=MAGIC_NUM_PENDING_IDS;++j)
        {
            EtceteraAndroid.cancelNotification(j);
        }
    }

    /// <summary>
    /// Fire off any notifications - if set - since app is going into background
    /// </summary>
    /// <param name="id">ID.</param>
    /// <param name="bodyText">Body text.</param>
    /// <param name="actionText">Action text.</param>
    /// <param name="sound">Sound.</param>
    /// <param name="icon">Icon.</param>
    /// <param name="numBadges">Number badges.</param>
    /// <param name="fireDate">Fire date.</param>
    /// <param name="nowDate">Now date.</param>
    public static void NotificationSet(int id, string bodyText, string actionText, string sound, string icon, int numBadges, DateTime fireDate, DateTime nowDate)
    {
        int diff;
        TimeSpan diffTime = fireDate - nowDate;
        // The delay is in whole seconds with the fraction cut off. A fireDate earlier than nowDate
        // gives a negative delay.
        diff = (int)diffTime.TotalSeconds;

        AndroidNotificationConfiguration config = new AndroidNotificationConfiguration(diff, actionText, bodyText, bodyText);
        config.smallIcon = icon;
        config.largeIcon = string.Empty;
        config.color = 0;
        config.sound = true;
        config.soundUri = sound;

        // requestCode and cancelsNotificationId both use id, so scheduling the same id again
        // replaces the earlier notification.
        config.requestCode = id;
        config.cancelsNotificationId = id;
        EtceteraAndroid.scheduleNotification(config);
    }

    /// <summary>
    /// Link to the current store
    /// </summary>
    public static void LinkToStore()
    {
        OpenUrl("http://store.example/game", "http://store.example/game");
    }

    public static string GetFullPermissionString(AndroidPermission permission)
    {
        // The enum name is appended, for example "android.permission.CAMERA". The enum names must
        // match the Android constant names exactly.
        return AndroidPermissionPrefix + permission;
    }

    public static bool CheckAndroidPermission (AndroidPermission permission)
    {
        string permissionPath = GetFullPermissionString(permission);
        bool hasPermission = EtceteraAndroid.checkSelfPermission (permissionPath);
        Debug.Log ("Checking Permission " + permissionPath + " " + hasPermission);
        return hasPermission;
    }

    public static void RequestAndroidPermissions (AndroidPermission[] permissions, System.Action<EtceteraAndroidManager.PermissionsResult> resultCallback)
    {
        Debug.Log ("RequestAndroidPermissions");
        // The callback stays subscribed after a result arrives. The caller must remove it with
        // ClearPermissionsRequestCallback or it will fire again on later requests.
        EtceteraAndroidManager.onRequestPermissionsResultEvent += resultCallback;
        // Convert enums to permission string
        string[] permisionStrings = new string[permissions.Length];
        for (int i = 0; i < permissions.Length; ++i) {
            permisionStrings [i] = GetFullPermissionString (permissions [i]);
        }
        EtceteraAndroid.requestPermissions (permisionStrings, 1); // code that is not zero
    }

    public static void ClearPermissionsRequestCallback (System.Action<EtceteraAndroidManager.PermissionsResult> resultCallback)
    {
        EtceteraAndroidManager.onRequestPermissionsResultEvent -= resultCallback;
    }

    /// <summary>
    /// Returns 0 when the JNI lookup throws, so callers should treat 0 as unknown.
    /// </summary>
    public static int GetAndroidSDKLevel()
    {
        // determine the SDK version
        try
        {
            IntPtr version = AndroidJNI.FindClass ("android/os/Build$VERSION");
            IntPtr sdkInt = AndroidJNI.GetStaticFieldID (version, "SDK_INT", "I");
            return AndroidJNI.GetStaticIntField (version, sdkInt);
        }
        catch (System.Exception)
        {
        }
        // return 0 if fails
        return 0;
    }

    public static LicenseState GetLicenseState()
    {
        return m_licenseState;
    }

    /// <summary>
    /// Open's up Email client for feedback, if possible
    /// </summary>
    internal static void OpenFeedbackEmail()
    {
        EtceteraAndroid.showEmailComposer("feedback@game.example",
                            StringTable.Localise("GAME/RATE_GAME_EMAIL_SUBJECT"),
                            StringTable.Localise("GAME/RATE_GAME_EMAIL_BODY") + "<br><br><br><br><br><br><br><br><br><br><br>" + GetUserDataForFeedbackEmail()
                , true);

    }

    /// <summary>
    /// Gets the user data for feedback email
    /// </summary>
    /// <returns>The user data for feedback email.</returns>
    internal static string GetUserDataForFeedbackEmail()
    {
        string data = $"sku={Game.Instance.SKU}<br>lang={I2.Loc.LocalizationManager.CurrentLanguageCode}<br>version={Game.Instance.Version}<br>device={SystemInfo.deviceModel}<br>os={SystemInfo.operatingSystem}";
        if (Game.Backend.UserId.NotNullOrEmpty())
        {
            data += "<br>user=" + Game.Backend.UserId;
        }
        else
        {
            data += "<br>user=null";
        }
        return data;
    }

    /// <summary>
    /// Gets the user data for support
    /// </summary>
    /// <returns>The user data for support.</returns>
    internal static string GetUserDataForSupport()
    {
        // Only device and os are URL-escaped. The other values are appended as they are.
        string data = $"?sku={Game.Instance.SKU}&lang={I2.Loc.LocalizationManager.CurrentLanguageCode}&version={Game.Instance.Version}&device={WWW.EscapeURL(SystemInfo.deviceModel)}&os={WWW.EscapeURL(SystemInfo.operatingSystem)}";
        if (Game.Backend.UserId.NotNullOrEmpty())
        {
            data += "&user=" + Game.Backend.UserId;
        }
        return data;
    }

    internal static void OpenSupportLink()
    {
        string supportUrl = "http://support.example/support";
        supportUrl += GetUserDataForSupport();

        OpenUrl(supportUrl, supportUrl);
    }

	internal static void LinkToAppSettings()
	{
		try {
            using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                using (AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity")) {
                    string packageName = ca.Call<string>("getPackageName");

                    using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri")) {
                        using (AndroidJavaObject packageUri = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null)) {
                            using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", packageUri)) {
                                intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                                // This sets FLAG_ACTIVITY_NEW_TASK on the settings intent.
                                intent.Call<AndroidJavaObject>("setFlags", 0x10000000);
                                ca.Call("startActivity", intent);
                            }
                        }
                    }
                }
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Returns language code
    /// </summary>
    /// <returns>Language code</returns>
    public static string GetAndroidDeviceLanguage()
    {
        try
        {
            using (AndroidJavaClass localeClass = new AndroidJavaClass("java.util.Locale"))
            using (AndroidJavaObject locale = localeClass.CallStatic<AndroidJavaObject>("getDefault"))
            {
                string languageCode = locale.Call<string>("getLanguage");
                return languageCode;
            }
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public static string ReplaceNewLineInString(string text)
    {
        // Every "^" in the text becomes a platform newline. Null or empty text is returned
        // unchanged.
        if(text.NotNullOrEmpty() && text.Contains("^"))
        {
            text = text.Replace("^", Environment.NewLine);
        }
        return text;
    }
}
