/*
 * Shows the results of a daily-challenge run. OnEnable resets the beams' colour, the star, the
 * new-best label and the score holder's position, scale and half-transparent theme colour, and
 * Update copies the in-game challenge score text every frame. DoStarCollect starts a chain in
 * which each step is triggered by a LeanTween delay or completion: StarGrow, StarTravel,
 * StarPreCollect, then StarCollect. That chain ends by calling the challenge screen's CollectStar
 * and hiding this screen. DoNewBest separately scales and fades in the new-best label while the
 * score holder moves up. The star canvas's sorting layer is switched between "Default" and
 * "Background".
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChallengeResults : UIScreen
{
    [SerializeField]
    private Text m_score;

    [SerializeField]
    private Image m_stopwatch;

    [SerializeField]
    private RectTransform m_scoreHolder;

    /// <summary>
    /// The score holder starts at y 151, and DoNewBest moves it to y 171.
    /// </summary>
    private static Vector2 m_scoreStartY = new Vector2(0, 151);

    private static Vector2 m_scoreEndY = new Vector2(0, 171);

    [SerializeField]
    private Image m_prizeIcon;

    [SerializeField]
    private ParticleSystem m_beams;

    [SerializeField]
    private RectTransform m_newBestText;

    [SerializeField]
    private CanvasGroup m_newBestCanvasGroup;

    private static Vector2 m_newBestScaleInFactor = new Vector2(4, 4);

    [SerializeField]
    private RectTransform m_star;

    [SerializeField]
    private Transform m_starTarget;

    [SerializeField]
    private Canvas m_starCanvas;


    private static Vector2 m_starScaledUp = new Vector2(1.4f, 1.4f);

    private static Vector2 m_starScaledDown = new Vector2(0.5f, 0.5f);

    private float m_starGrowTime = 0.3f;

    /// <summary>
    /// StarTravel overwrites this default each time the star travels.
    /// </summary>
    private float m_starTravelTime = 2.0f;

    private float m_starCollectTime = 0.3f;
    private float m_newBestFadeInTime = 0.75f;

    private void Update()
    {
        m_score.SetTextNonLocalised(Game.UI.InGameChallenge.Score.GetString());
    }

    private void OnEnable()
    {
        // The beams are switched off, recoloured with the challenge effects colour, then switched
        // back on.
        m_beams.gameObject.SetActive(false);
        m_beams.startColor = Game.Level.ChallengeColors.GetEffectsColor();
        m_beams.gameObject.SetActive(true);

        // The star is shown only when today's challenge is not yet complete, and is reset to scale
        // 1 at (0, 366).
        m_star.gameObject.SetActive(!Game.DailyChallengeManager.IsCompleted());
        m_star.SetLocalScale2D(Vector2.one);
        m_star.SetLocalPos2D(new Vector2(0, 366));

        m_newBestText.gameObject.SetActive(false);

        //Positions
        m_scoreHolder.anchoredPosition = m_scoreStartY;

        //Colors
        Color scoreColor = Game.Inventory.CurrentTheme.GetColor(ThemeTemplate.ColorType.CHALLENGE_BACKING);
        // The score and stopwatch are shown at half alpha; PulseTimer tweens them back to the
        // opaque theme colour.
        scoreColor.a = 0.5f;
        m_score.color = scoreColor;
        m_stopwatch.color = scoreColor;

        //Transforms
        m_scoreHolder.localScale = new Vector2(0.9f, 0.9f);
    }

    internal void DoStarCollect()
    {
        // The star canvas stays on the "Default" layer during collection, and NewBestCollected
        // later sets it to "Background".
        m_starCanvas.sortingLayerName = "Default";

        Game.Entities.SpawnParticle(ParticleDefines.DAILY_STAR_BUILDUP, m_star.transform.position);

        LeanTween.delayedCall(1.0f, StarGrow);

        Game.UI.ChallengeTitle.Leaderboard.ToPlayerProfile();

        Sound.Play(SoundDefines.STAR_COLLECT_TOP);
    }

    private void StarGrow()
    {
        Game.Camera.NudgeZoom.StartNudge(m_star.transform.position);

        Game.Entities.SpawnParticle(ParticleDefines.DAILY_STAR_GET, m_star.transform.position);

        LeanTween.scale(m_star, m_starScaledUp, m_starGrowTime).setEase(LeanTweenType.easeOutElastic).setOnComplete(StarTravel);
    }

    private void StarTravel()
    {
        Vector3 starOffset = new Vector3(0, 0.92f, 0);

        //Try and compensate for longer distances
        m_starTravelTime = Mathf.Sqrt(m_star.transform.position.y) / 5.0f;

        // The camera target starts offset from the star relative to the indicator and moves to
        // starOffset in the same time and easing, so the camera follows the star's journey.
        m_starTarget.position = m_star.gameObject.transform.position - (Game.UI.ChallengeTitle.GetStarIndicatorPosition() - starOffset);
        LeanTween.move(m_star.gameObject, Game.UI.ChallengeTitle.GetStarIndicatorPosition(), m_starTravelTime).setEase(LeanTweenType.easeInOutQuint).setOnComplete(StarPreCollect);
        LeanTween.move(m_starTarget.gameObject, starOffset, m_starTravelTime).setEase(LeanTweenType.easeInOutQuint);

        Game.Camera.SetTarget(m_starTarget, false, 0.4f);

        Sound.Play(SoundDefines.STAR_TRAVEL);
    }

    private void StarPreCollect()
    {
        LeanTween.scale(m_star, m_starScaledDown, m_starCollectTime).setEase(LeanTweenType.easeInBack).setOnComplete(StarCollect);
        Sound.Play(SoundDefines.STAR_COLLECT_BOTTOM);

        Game.UI.ChallengeTitle.ShowDarkness();
    }

    private void StarCollect()
    {
        Game.UI.ChallengeTitle.CollectStar();

        // This screen hides only after the challenge screen has taken the star.
        Hide();
    }

    internal void DoNewBest()
    {
        m_newBestText.SetLocalScale2D(m_newBestScaleInFactor);
        m_newBestCanvasGroup.alpha = 0;
        m_newBestText.gameObject.SetActive(true);
        // The label starts at 4 times its size and fully transparent, then shrinks to normal size
        // while fading in over 0.75 seconds. The score holder moves and scales to match, and a
        // sound plays after 0.4 seconds.
        LeanTween.scale(m_newBestText, Vector2.one, m_newBestFadeInTime).setEase(LeanTweenType.easeInExpo).setOnComplete(NewBestCollected);
        LeanTween.alphaCanvas(m_newBestCanvasGroup, 1.0f, m_newBestFadeInTime).setEase(LeanTweenType.easeInQuart);
        LeanTween.move(m_scoreHolder, m_scoreEndY, m_newBestFadeInTime).setEase(LeanTweenType.easeInExpo);
        LeanTween.scale(m_scoreHolder, Vector3.one, m_newBestFadeInTime).setEase(LeanTweenType.easeInExpo);

        LeanTween.delayedCall(0.4f, PlayNewBestSound);
    }

    private void PlayNewBestSound()
    {
        Sound.Play(SoundDefines.STAR_COLLECT_BOTTOM);
    }

    private void NewBestCollected()
    {
        m_starCanvas.sortingLayerName = "Background";

        Game.Camera.NudgeZoom.StartNudge(new Vector2(0.0f, 1.0f));

        Game.Entities.SpawnParticle(ParticleDefines.DAILY_NEW_BEST, m_newBestText.transform.position);
    }

    internal void PulseTimer()
    {
        // The holder bounces to 1.15 times its size while the score and stopwatch turn to the
        // opaque theme colour over 0.1 seconds.
        LeanTween.scale(m_scoreHolder, new Vector3(1.15f, 1.15f, 1.0f), 0.25f).setEase(LeanTweenType.easeOutBounce);

        LeanTween.textColor(m_score.rectTransform, Game.Inventory.CurrentTheme.GetColor(ThemeTemplate.ColorType.CHALLENGE_BACKING), 0.1f);
        LeanTween.color(m_stopwatch.rectTransform, Game.Inventory.CurrentTheme.GetColor(ThemeTemplate.ColorType.CHALLENGE_BACKING), 0.1f);
    }
}
