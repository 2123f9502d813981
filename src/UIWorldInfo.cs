/*
 * Refreshes the daily challenge panel each time it is enabled; SetUpPanel can also be called
 * directly. It reads the manager's current stats and the player's best, then fills the entry
 * count, both times and the beaten icon. Entries show "?" when there are no stats or no entries.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "world average" panel of the daily challenge: how many have played today, the world's best
/// time, and the player's own best beside it.
/// </summary>
public class UIWorldInfo : MonoBehaviour
{
    [SerializeField] private Text m_entries;
    [SerializeField] private Text m_worldBest;
    [SerializeField] private Text m_playerBest;
    [SerializeField] private GameObject m_beatenIcon;

    private void OnEnable()
    {
        SetUpPanel();
    }

    public void SetUpPanel()
    {
        DailyChallengeManager.DailyChallengeStats stats = Game.DailyChallengeManager.GetCurrentChallengeStats();
        // -1 marks "no stats", so SetTime shows the unset term for the world best.
        long worldTop = stats.NotNull() ? stats.top : -1;
        long playerBest = Game.DailyChallengeManager.GetBestScore();

        if (m_entries.NotNull())
        {
            m_entries.SetTextNonLocalised(stats.NotNull() && stats.entries > 0 ? stats.entries.ToString() : "?");
        }
        SetTime(m_worldBest, worldTop);
        SetTime(m_playerBest, playerBest);
        // The icon needs both a positive world best and a recorded player best. The two are
        // compared after decoding, the same values SetTime shows.
        if (m_beatenIcon.NotNull())
        {
            // Times: lower is better.
            m_beatenIcon.SetActive(worldTop > 0 && playerBest >= 0 && CharacterDefines.DecodeScore(playerBest) <= CharacterDefines.DecodeScore(worldTop));
        }
    }

    private static void SetTime(Text text, long rawScore)
    {
        if (text.IsNull())
        {
            return;
        }
        // Any negative raw score counts as no score, whichever caller it comes from.
        if (rawScore < 0)
        {
            text.SetLocalisionTerm("GAME/SCORE_UNSET");
        }
        else
        {
            text.SetTextNonLocalised(UILeaderboard.FormatTime(CharacterDefines.DecodeScore(rawScore)));
        }
    }
}
