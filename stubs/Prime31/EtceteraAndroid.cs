// Stand-in for Prime31's Etcetera Android plug-in (alerts, notifications, permissions, review page, e-mail): plain stand-in that logs and keeps state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class EtceteraAndroid
    {
        static readonly List<AndroidNotificationConfiguration> s_notifications = new List<AndroidNotificationConfiguration>();
        static readonly HashSet<string> s_granted = new HashSet<string>();

        // ETCETERA_ALERT_BUTTON names the button the user presses: "positive" (default), "negative" or "cancel".
        static string AlertAnswer()
        {
            string answer = Environment.GetEnvironmentVariable("ETCETERA_ALERT_BUTTON");
            return string.IsNullOrEmpty(answer) ? "positive" : answer;
        }

        public static void showAlert(string title, string message, string positiveButton, string negativeButton)
        {
            Debug.Log("EtceteraAndroid.showAlert: " + title + " | " + message + " | [" + positiveButton + "] [" + negativeButton + "]");
            switch (AlertAnswer())
            {
                case "cancel":
                    EngineLoop.Post(EtceteraAndroidManager.RaiseAlertCancelled);
                    break;
                case "negative":
                    EngineLoop.Post(() => EtceteraAndroidManager.RaiseAlertButtonClicked(negativeButton));
                    break;
                default:
                    EngineLoop.Post(() => EtceteraAndroidManager.RaiseAlertButtonClicked(positiveButton));
                    break;
            }
        }

        // With a single button, "negative" has nothing to press, so the user dismisses the alert.
        public static void showAlert(string title, string message, string positiveButton)
        {
            Debug.Log("EtceteraAndroid.showAlert: " + title + " | " + message + " | [" + positiveButton + "]");
            switch (AlertAnswer())
            {
                case "cancel":
                case "negative":
                    EngineLoop.Post(EtceteraAndroidManager.RaiseAlertCancelled);
                    break;
                default:
                    EngineLoop.Post(() => EtceteraAndroidManager.RaiseAlertButtonClicked(positiveButton));
                    break;
            }
        }

        public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
        {
            Debug.Log("EtceteraAndroid.showEmailComposer: " + toAddress + " | " + subject + " | " + text);
        }

        public static void openReviewPageInPlayStore(bool isAmazonAppStore)
        {
            Debug.Log("EtceteraAndroid.openReviewPageInPlayStore " + (isAmazonAppStore ? "Amazon Appstore" : "Play Store"));
        }

        /// <summary>Keeps the notification under its requestCode, which is the id returned.</summary>
        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            s_notifications.RemoveAll(n => n.requestCode == config.requestCode || n.requestCode == config.cancelsNotificationId);
            // The configuration is only kept in a list and logged, so no notification ever
            // appears. The plug-in posts it to Android after secondsFromNow.
            s_notifications.Add(config);
            Debug.Log("EtceteraAndroid.scheduleNotification " + config.requestCode + " in " + config.secondsFromNow + "s: " + config.title + " | " + config.subtitle);
            return config.requestCode;
        }

        public static void cancelNotification(int notificationId)
        {
            s_notifications.RemoveAll(n => n.requestCode == notificationId);
        }

        public static bool checkSelfPermission(string permission)
        {
            // The answer comes only from earlier requestPermissions calls in this run, not from
            // Android's own permission state.
            return s_granted.Contains(permission);
        }

        // The user answers as ETCETERA_ALERT_BUTTON says: "positive" grants, anything else denies. Granted stays granted.
        public static void requestPermissions(string[] permissions, int requestCode)
        {
            Debug.Log("EtceteraAndroid.requestPermissions " + string.Join(", ", permissions));
            if (AlertAnswer() == "positive")
            {
                s_granted.UnionWith(permissions);
            }
            EngineLoop.Post(() => EtceteraAndroidManager.RaiseRequestPermissionsResult(new EtceteraAndroidManager.PermissionsResult()));
        }
    }

    public class EtceteraAndroidManager : MonoBehaviour
    {
        public class PermissionsResult
        {
        }

        public static event Action<string> alertButtonClickedEvent;
        public static event Action alertCancelledEvent;
        public static event Action<PermissionsResult> onRequestPermissionsResultEvent;

        internal static void RaiseAlertButtonClicked(string buttonText)
        {
            alertButtonClickedEvent?.Invoke(buttonText);
        }

        internal static void RaiseAlertCancelled()
        {
            alertCancelledEvent?.Invoke();
        }

        internal static void RaiseRequestPermissionsResult(PermissionsResult result)
        {
            onRequestPermissionsResultEvent?.Invoke(result);
        }
    }

    public class AndroidNotificationConfiguration
    {
        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }

        public long secondsFromNow { get; }
        public string title { get; }
        public string subtitle { get; }
        public string tickerText { get; }
        public string smallIcon { get; set; }
        public string largeIcon { get; set; }
        public int color { get; set; }
        public bool sound { get; set; }
        public string soundUri { get; set; }
        public int requestCode { get; set; }
        public int cancelsNotificationId { get; set; }
    }
}
