using System;
using UnityEngine;

/// <summary>
/// Local notifications: while the game runs nothing is pending; on leaving, the reminders for the
/// next store specials, the next daily challenge and a weekly come-back are scheduled, if the
/// player accepted notifications. Scheduling goes through NativeUtils.
/// </summary>
public class ProtoPush
{
    /// <summary>
    /// Android asks for notification permission at run time from this SDK level on.
    /// </summary>
    const int SDK_LEVEL_RUNTIME_PERMISSION = 33;
    const int WEEKLY_REMINDER_DAYS = 7;

    const string TERM_TITLE = "GAME/NOTIFY_TITLE";
    const string TERM_PRIZES = "GAME/NOTIFY_PRIZES";
    const string TERM_DAILY_CHALLENGE = "GAME/NOTIFY_DAILY_CHALLENGE_ROLLOVER";
    const string TERM_LUCKY_SLING_WEEKLY = "GAME/NOTIFY_LUCKY_SLING_WEEKLY";

    bool m_inited = false;
    bool m_registered = false;
    bool m_registrationPending = false;

    public void Init()
    {
        m_inited = true;
        // The game is open, so reminders left from the last time away are dropped.
        NativeUtils.NotificationClearPending();
        if (Game.Save.GetNotificationState() == GameSave.NotificationState.ACCEPTED)
        {
            RegisterPushWithOS();
        }
    }

    /// <summary>
    /// Completes a registration once the OS allows notifications.
    /// </summary>
    public void Update()
    {
        if (m_inited && m_registrationPending && NotificationPermissionsGranted())
        {
            m_registrationPending = false;
            m_registered = true;
            Debug.Log("ProtoPush: registered for notifications");
        }
    }

    public void Destroy()
    {
        m_inited = false;
        m_registrationPending = false;
    }

    /// <summary>
    /// Before Android 13 notifications need no run-time permission; an unknown SDK level (0) is
    /// taken as such a device.
    /// </summary>
    public bool NotificationPermissionsGranted()
    {
        return NativeUtils.GetAndroidSDKLevel() < SDK_LEVEL_RUNTIME_PERMISSION;
    }

    public void RegisterPushWithOS()
    {
        if (!m_registered)
        {
            m_registrationPending = true;
        }
    }

    public void UnregisterForPush()
    {
        m_registered = false;
        m_registrationPending = false;
        NativeUtils.NotificationClearPending();
    }

    /// <summary>
    /// Replaces the pending reminders with ones for the current state; called when leaving or
    /// quitting.
    /// </summary>
    public void UpdateLocalNotifications()
    {
        NativeUtils.NotificationClearPending();
        if (!m_registered || Game.Save.GetNotificationState() != GameSave.NotificationState.ACCEPTED || !NotificationPermissionsGranted())
        {
            return;
        }

        DateTime now = DateTime.Now;
        string title = StringTable.Localise(TERM_TITLE);

        if (Game.Offers.NotNull() && Game.Offers.StoreSpecials.NotNull())
        {
            TimeSpan tillSpecials = Game.Offers.StoreSpecials.GetTimeTillRollover();
            if (tillSpecials.TotalSeconds > 0d)
            {
                Schedule(NotificationDefines.NOTIFY_ID_PRIZES, TERM_PRIZES, title, NotificationDefines.NOTIFY_SOUND_PRIZES, now, tillSpecials);
            }
        }

        if (Game.DailyChallengeManager.NotNull() && Game.DailyChallengeManager.IsModeEnabled())
        {
            TimeSpan tillChallenge = Game.DailyChallengeManager.GetTimeTillRollover();
            if (tillChallenge.TotalSeconds > 0d)
            {
                Schedule(NotificationDefines.NOTIFY_ID_DAILY_CHALLENGE_ROLLOVER, TERM_DAILY_CHALLENGE, title, NotificationDefines.NOTIFY_SOUND_PRIZES, now, tillChallenge);
            }
        }

        Schedule(NotificationDefines.NOTIFY_ID_LUCKY_SLING_WEEKLY, TERM_LUCKY_SLING_WEEKLY, title, NotificationDefines.NOTIFY_SOUND_LUCKY_SLING, now, TimeSpan.FromDays(WEEKLY_REMINDER_DAYS));
    }

    void Schedule(int id, string bodyTerm, string title, string sound, DateTime now, TimeSpan delay)
    {
        DateTime fireDate = NativeUtils.AdjustPushToReasonableTime(now + delay);
        NativeUtils.NotificationSet(id, StringTable.Localise(bodyTerm), title, sound, NotificationDefines.NOTIFY_ICON, 1, fireDate, now);
    }
}
