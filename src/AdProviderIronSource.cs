/*
 * Connects the IronSource SDK to the ad manager. Init subscribes to the SDK's rewarded video and
 * interstitial events, sets consent and starts the SDK. The other internal methods pass show, load
 * and availability calls straight to the SDK. Each event handler reports to the manager only while
 * it still exists, and otherwise removes all of this provider's handlers. Two flags link calls to
 * events: whether the current rewarded video earned its reward, and whether an interstitial load
 * is pending.
 */
using UnityEngine;

/// <summary>
/// The IronSource mediation SDK as an ad provider for ProtostarAdManager: forwards the manager's
/// requests to the SDK and reports the SDK's ad events back to it.
/// </summary>
public class AdProviderIronSource
{
    /// <summary>
    /// Issued by the ad network's console (kept as a placeholder).
    /// </summary>
    const string APP_KEY = "YOUR_IRONSOURCE_APP_KEY";

    /// <summary>
    /// HasManager reads this to decide whether events still have somewhere to go.
    /// </summary>
    ProtostarAdManager m_manager = null;
    /// <summary>
    /// Set by the rewarded event and read when the video closes, so the manager learns whether the
    /// reward was earned. It is cleared on each show and after each close, so one video's reward
    /// never carries into the next.
    /// </summary>
    bool m_rewarded = false;
    /// <summary>
    /// Set when a load starts and cleared by the ready event; while it is set, LoadInterstitial
    /// starts no new load.
    /// </summary>
    bool m_interstitialLoading = false;

    internal void Init(ProtostarAdManager manager, bool consent)
    {
        m_manager = manager;
        // These handlers stay subscribed until an event finds the manager gone.
        IronSourceEvents.onRewardedVideoAdOpenedEvent += OnRewardedVideoOpened;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoRewarded;
        IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoClosed;
        IronSourceEvents.onInterstitialAdReadyEvent += OnInterstitialReady;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += OnInterstitialShown;
        IronSourceEvents.onInterstitialAdClosedEvent += OnInterstitialClosed;

        // The SDK takes the consent before it starts.
        IronSource.Agent.setConsent(consent);
        IronSource.Agent.init(APP_KEY);
    }

    internal void SetConsent(bool consent)
    {
        IronSource.Agent.setConsent(consent);
    }

    internal bool IsRewardedVideoAvailable()
    {
        return IronSource.Agent.isRewardedVideoAvailable();
    }

    internal void ShowRewardedVideo(string placement)
    {
        m_rewarded = false;
        IronSource.Agent.showRewardedVideo(placement);
    }

    internal bool IsInterstitialReady()
    {
        return IronSource.Agent.isInterstitialReady();
    }

    internal bool IsInterstitialLoading()
    {
        return m_interstitialLoading;
    }

    internal void LoadInterstitial()
    {
        // Loads only when nothing is pending and nothing is ready, so repeated calls do nothing
        // until the ready ad has been shown.
        if (!m_interstitialLoading && !IsInterstitialReady())
        {
            m_interstitialLoading = true;
            IronSource.Agent.loadInterstitial();
        }
    }

    internal void ShowInterstitial(string placement)
    {
        IronSource.Agent.showInterstitial(placement);
    }

    /// <summary>
    /// The SDK's events outlive a manager that was destroyed; this provider then stops listening.
    /// </summary>
    bool HasManager()
    {
        if (m_manager != null)
        {
            return true;
        }
        // Runs on the first event after the manager is gone; from then on none of this provider's
        // handlers is called again.
        IronSourceEvents.onRewardedVideoAdOpenedEvent -= OnRewardedVideoOpened;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRewardedVideoRewarded;
        IronSourceEvents.onRewardedVideoAdClosedEvent -= OnRewardedVideoClosed;
        IronSourceEvents.onInterstitialAdReadyEvent -= OnInterstitialReady;
        IronSourceEvents.onInterstitialAdShowSucceededEvent -= OnInterstitialShown;
        IronSourceEvents.onInterstitialAdClosedEvent -= OnInterstitialClosed;
        return false;
    }

    void OnRewardedVideoOpened()
    {
        if (HasManager())
        {
            m_manager.OnProviderAdOpened(this);
        }
    }

    void OnRewardedVideoRewarded(IronSourcePlacement placement)
    {
        if (HasManager())
        {
            m_rewarded = true;
            // Only logs the reward; the manager hears about it when the video closes.
            Debug.Log("AdProviderIronSource: rewarded " + placement.getRewardAmount() + " " + placement.getRewardName());
        }
    }

    void OnRewardedVideoClosed()
    {
        if (HasManager())
        {
            // Passes the flag to the manager first, then clears it for the next video.
            m_manager.OnProviderRewardedVideoClosed(this, m_rewarded);
            m_rewarded = false;
        }
    }

    void OnInterstitialReady()
    {
        if (HasManager())
        {
            // Readiness is always read from the SDK when asked, so the ready event only ends the
            // pending state.
            m_interstitialLoading = false;
        }
    }

    void OnInterstitialShown()
    {
        if (HasManager())
        {
            // A successful interstitial show is reported through the same opened call as a
            // rewarded video.
            m_manager.OnProviderAdOpened(this);
        }
    }

    void OnInterstitialClosed()
    {
        if (HasManager())
        {
            m_manager.OnProviderInterstitialClosed(this);
        }
    }
}
