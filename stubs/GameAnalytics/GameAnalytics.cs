// Stand-in for the GameAnalytics SDK: plain, each event is logged as one line and sent nowhere.
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Only Warning exists in this stub; the SDK's severity enum also has Debug, Info, Error and
    /// Critical.
    /// </summary>
    public enum GAErrorSeverity
    {
        Warning
    }

    public enum GAProgressionStatus
    {
        Start,
        Complete,
        Fail
    }

    public enum GAResourceFlowType
    {
        Source,
        Sink
    }

    public class GameAnalytics : MonoBehaviour
    {
        public static void Initialize()
        {
            Debug.Log("GameAnalytics: Initialize");
        }

        /// <summary>
        /// The receipt and signature are dropped here, unlike the SDK, which sends them with the
        /// event for purchase validation.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Debug.Log($"GameAnalytics: Business {currency} {amount} {itemType} {itemId} {cartType}");
        }

        public static void NewDesignEvent(string eventName)
        {
            Debug.Log($"GameAnalytics: Design {eventName}");
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log($"GameAnalytics: Design {eventName} {eventValue}");
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Debug.Log($"GameAnalytics: Error {severity} {message}");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Debug.Log($"GameAnalytics: Progression {progressionStatus} {progression01}");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Debug.Log($"GameAnalytics: Progression {progressionStatus} {progression01} {progression02}");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
        {
            Debug.Log($"GameAnalytics: Progression {progressionStatus} {progression01} score {score}");
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log($"GameAnalytics: Resource {flowType} {currency} {amount} {itemType} {itemId}");
        }
    }
}
