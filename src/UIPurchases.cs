using UnityEngine;

/// <summary>
/// The shop, with the daily store specials. It opens over the screen it was called from and goes
/// back to it when dismissed.
/// </summary>
public class UIPurchases : UIScreen
{
    [SerializeField] private UIStoreSpecials m_storeSpecials;
    [SerializeField] private UIKongMEBundleBuy m_kongMeBundle;
    [SerializeField] private RectTransform m_panel;

    private const float SLIDE_TIME = 0.3f;
    private const float SLIDE_DISTANCE = 2000f;

    private UIScreen m_returnTo;
    private bool m_dismissing;

    /// <summary>
    /// Opens the shop over returnTo; instant skips the slide in.
    /// </summary>
    internal void Open(UIScreen returnTo, bool instant)
    {
        m_returnTo = returnTo;
        m_dismissing = false;
        Show();
        if (m_panel.NotNull())
        {
            LeanTween.cancel(m_panel.gameObject);
            if (instant)
            {
                m_panel.anchoredPosition = Vector2.zero;
            }
            else
            {
                m_panel.anchoredPosition = new Vector2(0f, -SLIDE_DISTANCE);
                LeanTween.move(m_panel, Vector3.zero, SLIDE_TIME).setEase(LeanTweenType.easeOutQuint);
            }
        }
        Game.UI.PlayWhooshSound();
    }

    /// <summary>
    /// Slides the shop away and returns to the screen it was opened from.
    /// </summary>
    public void Dismiss()
    {
        if (m_dismissing || !IsShowing())
        {
            return;
        }
        m_dismissing = true;
        Game.UI.PlayWhooshOutSound();
        if (m_panel.NotNull())
        {
            LeanTween.cancel(m_panel.gameObject);
            LeanTween.move(m_panel, new Vector3(0f, -SLIDE_DISTANCE, 0f), SLIDE_TIME).setEase(LeanTweenType.easeInQuint);
        }
        LeanTween.delayedCall(SLIDE_TIME, Close);
    }

    public void OnBack()
    {
        Dismiss();
    }

    private void Close()
    {
        m_dismissing = false;
        Hide();
        Game.UI.OnPurchasesClosed(m_returnTo);
        m_returnTo = null;
    }
}
