/*
 * Fills the player's own daily challenge panel from the backend and the save. Show sets the name,
 * the picture with its default fallback, and the best time, then calls ShowStars. AwardStar does
 * not change the saved total. It redraws it from the save and adds the sound, particle and scale
 * effects.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's own daily challenge panel: name, picture, best time today and the stars won so far.
/// </summary>
public class UIPlayerProfile : MonoBehaviour
{
    [SerializeField] private Text m_name;
    [SerializeField] private Text m_bestTime;
    [SerializeField] private Text m_stars;
    [SerializeField] private RawImage m_pic;
    [SerializeField] private Transform m_starIcon;

    public void Show()
    {
        gameObject.SetActive(true);
        if (m_name.NotNull())
        {
            m_name.SetTextNonLocalised(Game.Backend.PlayerDisplayName);
        }
        if (m_pic.NotNull())
        {
            Texture2D pic = Game.Backend.PlayerPic();
            m_pic.texture = pic != null ? pic : Game.UI.DefaultPlayerPic;
        }
        if (m_bestTime.NotNull())
        {
            long best = Game.DailyChallengeManager.GetBestScore();
            // A negative best score means no time yet. Otherwise it is decoded and formatted the
            // same way as leaderboard rows.
            if (best < 0)
            {
                m_bestTime.SetLocalisionTerm("GAME/SCORE_UNSET");
            }
            else
            {
                m_bestTime.SetTextNonLocalised(UILeaderboard.FormatTime(CharacterDefines.DecodeScore(best)));
            }
        }
        ShowStars();
    }

    /// <summary>
    /// The star just won lands on the panel.
    /// </summary>
    public void AwardStar()
    {
        ShowStars();
        Sound.Play(SoundDefines.DAILY_STAR_FINISH);
        // Without a star icon, the particle spawns at the panel's own position.
        Vector3 position = m_starIcon.NotNull() ? m_starIcon.position : transform.position;
        Game.Entities.SpawnParticle(ParticleDefines.STAR_TALLY, position);
        if (m_starIcon.NotNull())
        {
            // The icon starts at 1.4 scale and springs back to 1 over 0.4 seconds with an elastic
            // ease.
            m_starIcon.localScale = new Vector3(1.4f, 1.4f, 1f);
            LeanTween.scale(m_starIcon.gameObject, Vector3.one, 0.4f).setEaseOutElastic();
        }
        // Reports the total stars currently in the save.
        TeltaVanAnalytics.DailyStarModeStarCollected(Game.Save.GetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS));
    }

    private void ShowStars()
    {
        if (m_stars.NotNull())
        {
            m_stars.SetTextNonLocalised(Game.Save.GetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS).ToString());
        }
    }
}
