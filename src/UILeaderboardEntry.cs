/*
 * Fills one leaderboard row from a backend row. SetInfo stores the id, raw score and row kind,
 * then sets the name, time text, highlight, icon and picture. UpdateProfilePic can be called again
 * later to replace the picture. OnPressed uses the stored values to ask the owning UILeaderboard
 * to open a friend's profile.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the daily challenge leaderboard: name, time and picture. Pressing a friend's row
/// opens their profile.
/// </summary>
public class UILeaderboardEntry : MonoBehaviour
{
    [SerializeField] private GameObject m_backing;
    [SerializeField] private Text m_name;
    [SerializeField] private Text m_score;
    [SerializeField] private RawImage m_pic;
    [SerializeField] private GameObject m_playerHighlight;
    [SerializeField] private Image m_icon;

    private UILeaderboard m_owner;
    private string m_playerId = "";
    private long m_rawScore = -1;
    private bool m_isPlayer;
    private bool m_isWorldRow;

    /// <summary>
    /// The alternate-row backing.
    /// </summary>
    public GameObject Backing
    {
        get
        {
            // When no backing was assigned, an empty child object is created on first access.
            // Passing false to SetParent keeps its local transform.
            if (m_backing == null)
            {
                m_backing = new GameObject("backing");
                m_backing.transform.SetParent(transform, false);
            }
            return m_backing;
        }
    }

    public string PlayerId
    {
        get { return m_playerId; }
    }

    public void SetInfo(UILeaderboard owner, GameServices.LeaderboardBase.GameServicesLeaderboardRow row, bool isPlayer = false, bool isWorldRow = false)
    {
        m_owner = owner;
        // A null id becomes an empty string, so the check in OnPressed and the name lookup never
        // receive null.
        m_playerId = row.PlayerId ?? "";
        m_rawScore = row.Score;
        m_isPlayer = isPlayer;
        m_isWorldRow = isWorldRow;

        string displayName;
        // The world row takes priority over isPlayer when both are set.
        if (isWorldRow)
        {
            displayName = StringTable.Localise(TermDefines.WORLD_AVERAGE);
        }
        else if (isPlayer)
        {
            displayName = Game.Backend.PlayerDisplayName;
        }
        else
        {
            displayName = Game.Backend.GetPlayerNameByPlayFabId(m_playerId);
        }
        if (m_name.NotNull())
        {
            m_name.SetTextNonLocalised(displayName);
        }

        if (m_score.NotNull())
        {
            // A negative score means no time is set; the field starts at -1. Otherwise the score
            // is decoded and formatted as a time.
            if (m_rawScore < 0)
            {
                m_score.SetLocalisionTerm("GAME/SCORE_UNSET");
            }
            else
            {
                m_score.SetTextNonLocalised(UILeaderboard.FormatTime(CharacterDefines.DecodeScore(m_rawScore)));
            }
        }

        if (m_playerHighlight.NotNull())
        {
            m_playerHighlight.SetActive(isPlayer);
        }

        if (m_icon.NotNull() && owner.NotNull())
        {
            // The world row gets the world icon. Other rows get the unknown icon without a score
            // and the crown icon with one.
            m_icon.sprite = isWorldRow ? owner.WorldBeatenIcon : (m_rawScore < 0 ? owner.UnknownIcon : owner.CrownIcon);
        }

        Texture2D pic = null;
        // The world row gets no picture, so it falls back to the default picture.
        if (!isWorldRow)
        {
            pic = isPlayer ? Game.Backend.PlayerPic() : Game.Backend.GetFriendPic(m_playerId);
        }
        UpdateProfilePic(pic);
    }

    public void UpdateProfilePic(Texture2D pic)
    {
        if (m_pic.NotNull())
        {
            // A missing picture falls back to the UI's default player picture.
            m_pic.texture = pic != null ? pic : Game.UI.DefaultPlayerPic;
        }
    }

    /// <summary>
    /// A friend's row opens their profile; the player's own row and the world row do nothing.
    /// </summary>
    public void OnPressed()
    {
        // Besides the row kind, an empty id or a missing owner also makes the press do nothing.
        if (!m_isPlayer && !m_isWorldRow && m_playerId.NotNullOrEmpty() && m_owner.NotNull())
        {
            m_owner.ShowFriendProfile(m_playerId, m_rawScore, UIFriendProfile.ModeType.NORMAL);
        }
    }
}
