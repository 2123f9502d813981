// Stand-in for the IronSource ads SDK: plain, an ad is always there and, when shown, closes at once as watched
// to the end; the SDK's events are raised on the frame loop.
using System;
using UnityEngine;

public class IronSource
{
    static readonly IronSource s_agent = new IronSource();

    bool m_interstitialReady;

    public static IronSource Agent
    {
        get { return s_agent; }
    }

    public void init(string appKey)
    {
        Debug.Log("IronSource: init " + appKey);
    }

    public void setConsent(bool consent)
    {
        Debug.Log("IronSource: consent " + consent);
    }

    public void onApplicationPause(bool isPaused)
    {
    }

    public bool isRewardedVideoAvailable()
    {
        return true;
    }

    public void showRewardedVideo(string placementName)
    {
        Debug.Log("IronSource: show rewarded video " + placementName);
        IronSourceEvents.PlayRewardedVideo(new IronSourcePlacement(placementName));
    }

    public void loadInterstitial()
    {
        EngineLoop.Post(() =>
        {
            m_interstitialReady = true;
            IronSourceEvents.InterstitialLoaded();
        });
    }

    public bool isInterstitialReady()
    {
        return m_interstitialReady;
    }

    public void showInterstitial(string placementName)
    {
        if (!m_interstitialReady)
        {
            Debug.Log("IronSource: no interstitial loaded for " + placementName);
            return;
        }
        Debug.Log("IronSource: show interstitial " + placementName);
        m_interstitialReady = false;
        IronSourceEvents.PlayInterstitial();
    }
}

public class IronSourcePlacement
{
    readonly string m_placementName;

    internal IronSourcePlacement(string placementName)
    {
        m_placementName = placementName;
    }

    // No reward catalogue: the reward is named after its placement, one of it.
    public string getRewardName()
    {
        return m_placementName;
    }

    public int getRewardAmount()
    {
        return 1;
    }
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onInterstitialAdReadyEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action onInterstitialAdClosedEvent;

    // Each step is queued before the listeners run, so a throwing listener does not stop the ad.
    internal static void PlayRewardedVideo(IronSourcePlacement placement)
    {
        EngineLoop.Post(() =>
        {
            EngineLoop.Post(() =>
            {
                EngineLoop.Post(() => onRewardedVideoAdClosedEvent?.Invoke());
                onRewardedVideoAdRewardedEvent?.Invoke(placement);
            });
            onRewardedVideoAdOpenedEvent?.Invoke();
        });
    }

    internal static void PlayInterstitial()
    {
        EngineLoop.Post(() =>
        {
            EngineLoop.Post(() => onInterstitialAdClosedEvent?.Invoke());
            onInterstitialAdShowSucceededEvent?.Invoke();
        });
    }

    internal static void InterstitialLoaded()
    {
        onInterstitialAdReadyEvent?.Invoke();
    }
}
