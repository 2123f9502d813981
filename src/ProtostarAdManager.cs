/*
 * Decides whether a rewarded video or interstitial may show, picks the first registered provider
 * able to show it, and tracks that single ad until its provider reports it closed or the show
 * timer runs out. Init must run before anything shows. It seeds the intervals from the serialized
 * defaults, settles consent, initialises the providers and asks for a first interstitial load.
 * UpdateAds, called by its owner each frame, advances the timeout while an ad is up and otherwise
 * starts any pending interstitial load. Providers report back through the internal On... methods,
 * which stamp the close times used by the interval checks and, for rewarded videos, raise
 * OnRewardedVideoComplete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Front for rewarded videos and interstitial ("static") ads over the registered providers. One ad
/// shows at a time and the game's audio is held while it does; each kind keeps a minimum interval
/// between ads, which the title data can override.
/// </summary>
public class ProtostarAdManager : MonoBehaviour
{
    /// <summary>
    /// NONE means no ad is on screen; CanShowNow, ShouldSuppressAudio and the close handlers all
    /// test against it.
    /// </summary>
    enum AdKind
    {
        NONE,
        REWARDED,
        STATIC
    }

    /// <summary>
    /// An ad that never opens or closes within this many seconds (of the game being in front) is
    /// given up.
    /// </summary>
    const float SHOW_TIMEOUT = 10f;

    /// <summary>
    /// Seconds. With 0, rewarded videos can follow one another with no wait. Init and
    /// SetDefaultIntervalRewarded copy it into m_intervalRewarded.
    /// </summary>
    [SerializeField] int m_defaultIntervalRewarded = 0;
    /// <summary>
    /// Seconds. With 120, an interstitial closed at realtime 300 blocks the next one until 420.
    /// </summary>
    [SerializeField] int m_defaultIntervalStatic = 120;

    /// <summary>
    /// Also raised with false when a show is refused, so a listener hears back once for every
    /// ShowRewardedVideo call.
    /// </summary>
    public event Action<bool> OnRewardedVideoComplete;

    /// <summary>
    /// Order matters: GetRewardedProvider and GetInterstitialProvider return the first provider, in
    /// registration order, that qualifies.
    /// </summary>
    readonly List<AdProviderIronSource> m_providers = new List<AdProviderIronSource>();
    /// <summary>
    /// The close callbacks compare against this by reference, so a close reported by any other
    /// provider is ignored.
    /// </summary>
    AdProviderIronSource m_showingProvider = null;
    AdKind m_showing = AdKind.NONE;
    /// <summary>
    /// Set by OnProviderAdOpened. An interstitial that closes without it is reported to analytics
    /// as failed.
    /// </summary>
    bool m_opened = false;
    /// <summary>
    /// Unscaled seconds that the current ad has been up while the app was in front, compared
    /// against SHOW_TIMEOUT.
    /// </summary>
    float m_showTime = 0f;

    bool m_inited = false;
    /// <summary>
    /// Once SetConsentState has run, Init keeps that value instead of deriving one.
    /// </summary>
    bool m_consentSet = false;
    bool m_consent = false;
    bool m_inBackground = false;
    /// <summary>
    /// A pending request to load an interstitial, consumed by UpdateAds when nothing is showing, no
    /// run is in play and the game is online.
    /// </summary>
    bool m_wantInterstitial = false;

    int m_intervalRewarded;
    int m_intervalStatic;
    /// <summary>
    /// realtimeSinceStartup values, copied from m_lastAdClose when an ad of that kind closes.
    /// </summary>
    float m_lastRewardedClose = 0f;
    float m_lastStaticClose = 0f;
    float m_lastAdClose = 0f;
    /// <summary>
    /// Until the first close of a kind, IntervalPassed lets that kind through whatever its close
    /// time.
    /// </summary>
    bool m_hasClosedRewarded = false;
    bool m_hasClosedStatic = false;

    public void RegisterAdProvider(AdProviderIronSource provider)
    {
        // Duplicates are ignored. A provider added after Init is initialised at once with the
        // current consent; one added before waits for Init.
        if (provider.NotNull() && !m_providers.Contains(provider))
        {
            m_providers.Add(provider);
            if (m_inited)
            {
                provider.Init(this, m_consent);
            }
        }
    }

    public void Init()
    {
        if (m_inited)
        {
            return;
        }
        m_intervalRewarded = m_defaultIntervalRewarded;
        m_intervalStatic = m_defaultIntervalStatic;
        // Derived consent: a user outside the EU counts as consenting, and a user in the EU only
        // after accepting targeted advertising.
        if (!m_consentSet)
        {
            m_consent = !Game.GDPRManager.IsUserInEU() || Game.GDPRManager.GetAdvertisingState() == GDPRManager.TargetedAdvertisingState.ACCEPTED;
        }
        foreach (AdProviderIronSource provider in m_providers)
        {
            provider.Init(this, m_consent);
        }
        m_inited = true;
        // Queues the first interstitial load, which UpdateAds carries out once the game is online
        // and not in a run.
        m_wantInterstitial = true;
    }

    /// <summary>
    /// Interstitials are loaded between runs, not while one is being played.
    /// </summary>
    public void UpdateAds(bool isPlaying)
    {
        if (!m_inited)
        {
            return;
        }
        // While an ad is showing nothing new is loaded; the method returns after the timeout
        // check.
        if (m_showing != AdKind.NONE)
        {
            if (!m_inBackground)
            {
                // Unscaled time, so the timeout still runs when the game's time scale is zero.
                m_showTime += Time.unscaledDeltaTime;
            }
            // An ad that never reports a close is ended after a little over 10 seconds in front.
            // It goes through the normal close handler, so a rewarded video ends unrewarded and an
            // interstitial that never opened counts as failed.
            if (m_showTime > SHOW_TIMEOUT)
            {
                Debug.Log("ProtostarAdManager: ad timed out " + m_showing);
                if (m_showing == AdKind.REWARDED)
                {
                    OnProviderRewardedVideoClosed(m_showingProvider, false);
                }
                else
                {
                    OnProviderInterstitialClosed(m_showingProvider);
                }
            }
            return;
        }
        if (m_wantInterstitial && !isPlaying && Game.IsOnline())
        {
            // Cleared before the check, so one request leads to at most one load attempt; nothing
            // retries until something sets the flag again.
            m_wantInterstitial = false;
            AdProviderIronSource provider = GetInterstitialProvider(false);
            // Loads only when no provider has an interstitial ready or loading, and always through
            // the first registered provider.
            if (provider.IsNull() && m_providers.Count > 0)
            {
                m_providers[0].LoadInterstitial();
            }
        }
    }

    /// <summary>
    /// True from StartShow until FinishShow, including for an ad that never opened.
    /// </summary>
    public bool ShouldSuppressAudio()
    {
        return m_showing != AdKind.NONE;
    }

    public void LeaveApp()
    {
        // Only the timeout clock in UpdateAds reads this flag.
        m_inBackground = true;
    }

    public void ReturnToApp()
    {
        m_inBackground = false;
    }

    public void SetConsentState(bool consent)
    {
        // Before Init the value is only stored and later handed to each provider's Init; after
        // Init it is also pushed to every provider at once.
        m_consent = consent;
        m_consentSet = true;
        if (m_inited)
        {
            foreach (AdProviderIronSource provider in m_providers)
            {
                provider.SetConsent(consent);
            }
        }
    }

    #region Intervals

    /// <summary>
    /// Seconds between rewarded videos.
    /// </summary>
    public void SetUpdatedAdIntervalRewarded(int interval)
    {
        // A negative value clamps to 0, meaning no wait.
        m_intervalRewarded = Mathf.Max(0, interval);
    }

    public void SetDefaultIntervalRewarded()
    {
        m_intervalRewarded = m_defaultIntervalRewarded;
    }

    /// <summary>
    /// Seconds between interstitials.
    /// </summary>
    public void SetUpdatedAdIntervalStatic(int interval)
    {
        m_intervalStatic = Mathf.Max(0, interval);
    }

    public void SetDefaultIntervalStatic()
    {
        m_intervalStatic = m_defaultIntervalStatic;
    }

    public TimeSpan GetTimeSinceLastAdClose()
    {
        // MaxValue when neither kind has ever closed, so a caller comparing against a threshold
        // treats "never" as long ago.
        if (!m_hasClosedRewarded && !m_hasClosedStatic)
        {
            return TimeSpan.MaxValue;
        }
        // For example, a last close at realtime 50 read at 80 gives 30 seconds.
        return TimeSpan.FromSeconds(Time.realtimeSinceStartup - m_lastAdClose);
    }

    #endregion

    #region Rewarded video

    public bool IsReadyToShowRewardedVideo(string placement)
    {
        // All three must hold: initialised with nothing showing and online, the rewarded interval
        // passed, and some provider with a video available.
        return CanShowNow() && IntervalPassed(m_hasClosedRewarded, m_lastRewardedClose, m_intervalRewarded) && GetRewardedProvider().NotNull();
    }

    /// <summary>
    /// OnRewardedVideoComplete tells the result: true only when the video was watched to the end.
    /// </summary>
    public void ShowRewardedVideo(string placement)
    {
        // A refused show still logs a failure and raises the event with false.
        if (!IsReadyToShowRewardedVideo(placement))
        {
            TeltaVanAnalytics.RewardedVideoFail();
            RaiseRewardedVideoComplete(false);
            return;
        }
        TeltaVanAnalytics.RewardedVideoStart();
        // StartShow sets m_showingProvider, which the next line calls. It also runs before the
        // show, so callbacks fired from it are matched to this provider.
        StartShow(AdKind.REWARDED, GetRewardedProvider());
        m_showingProvider.ShowRewardedVideo(placement);
    }

    #endregion

    #region Interstitial

    public bool IsReadyToShowInterstitial(string placement)
    {
        // Only a provider with an interstitial already ready counts here; one that is still
        // loading does not.
        return CanShowNow() && IntervalPassed(m_hasClosedStatic, m_lastStaticClose, m_intervalStatic) && GetInterstitialProvider(true).NotNull();
    }

    public void ShowInterstitial(string placement)
    {
        // Unlike a rewarded video, a refused interstitial raises no event.
        if (!IsReadyToShowInterstitial(placement))
        {
            TeltaVanAnalytics.StaticInterstitialFail();
            return;
        }
        TeltaVanAnalytics.StaticInterstitialStart();
        StartShow(AdKind.STATIC, GetInterstitialProvider(true));
        m_showingProvider.ShowInterstitial(placement);
    }

    public void PrepareInterstitial()
    {
        // The load itself happens later in UpdateAds.
        m_wantInterstitial = true;
    }

    #endregion

    #region Provider events

    internal void OnProviderAdOpened(AdProviderIronSource provider)
    {
        // An open from another provider, or with nothing showing, is ignored.
        if (provider == m_showingProvider && m_showing != AdKind.NONE)
        {
            m_opened = true;
        }
    }

    internal void OnProviderRewardedVideoClosed(AdProviderIronSource provider, bool rewarded)
    {
        // After FinishShow m_showing is NONE, so a second close for the same ad is ignored. This
        // covers a provider's close arriving after the timeout has already closed the ad.
        if (m_showing != AdKind.REWARDED || provider != m_showingProvider)
        {
            return;
        }
        FinishShow();
        // FinishShow has just stamped m_lastAdClose, so the per-kind and overall clocks share the
        // same moment.
        m_lastRewardedClose = m_lastAdClose;
        m_hasClosedRewarded = true;
        if (rewarded)
        {
            TeltaVanAnalytics.RewardedVideoComplete();
        }
        else
        {
            TeltaVanAnalytics.RewardedVideoFail();
        }
        RaiseRewardedVideoComplete(rewarded);
    }

    internal void OnProviderInterstitialClosed(AdProviderIronSource provider)
    {
        if (m_showing != AdKind.STATIC || provider != m_showingProvider)
        {
            return;
        }
        // Read before FinishShow, which clears m_opened.
        bool opened = m_opened;
        FinishShow();
        m_lastStaticClose = m_lastAdClose;
        m_hasClosedStatic = true;
        if (opened)
        {
            TeltaVanAnalytics.StaticInterstitialComplete();
        }
        else
        {
            TeltaVanAnalytics.StaticInterstitialFail();
        }
        // The next interstitial is loaded straight away so one is ready when next wanted.
        m_wantInterstitial = true;
    }

    #endregion

    bool CanShowNow()
    {
        return m_inited && m_showing == AdKind.NONE && Game.IsOnline();
    }

    static bool IntervalPassed(bool hasClosed, float lastClose, int interval)
    {
        // For example, with lastClose 100 and interval 120, this is false at 219.9 and true at
        // 220.
        return !hasClosed || Time.realtimeSinceStartup - lastClose >= interval;
    }

    AdProviderIronSource GetRewardedProvider()
    {
        foreach (AdProviderIronSource provider in m_providers)
        {
            if (provider.IsRewardedVideoAvailable())
            {
                return provider;
            }
        }
        return null;
    }

    /// <summary>
    /// With ready false, a provider that is loading one also counts.
    /// </summary>
    AdProviderIronSource GetInterstitialProvider(bool ready)
    {
        foreach (AdProviderIronSource provider in m_providers)
        {
            // ShowInterstitial and its ready check pass true. UpdateAds passes false, so a load
            // already in progress stops a second one from starting.
            if (provider.IsInterstitialReady() || (!ready && provider.IsInterstitialLoading()))
            {
                return provider;
            }
        }
        return null;
    }

    void StartShow(AdKind kind, AdProviderIronSource provider)
    {
        m_showing = kind;
        m_showingProvider = provider;
        m_opened = false;
        m_showTime = 0f;
    }

    void FinishShow()
    {
        m_showing = AdKind.NONE;
        m_showingProvider = null;
        m_opened = false;
        m_showTime = 0f;
        // Stamps the moment read by IntervalPassed, through the per-kind copies, and by
        // GetTimeSinceLastAdClose.
        m_lastAdClose = Time.realtimeSinceStartup;
    }

    void RaiseRewardedVideoComplete(bool success)
    {
        // The delegate is null when nobody has subscribed.
        if (OnRewardedVideoComplete != null)
        {
            OnRewardedVideoComplete(success);
        }
    }
}
