/*
 * While enabled, shows localised promo text with a character name inserted and turns off music and
 * sound effects, remembering which were on so that disabling restores them.
 */
using UnityEngine;
using UnityEngine.UI;
public class UIStarfishPromo : MonoBehaviour
{
    [SerializeField] private Text m_promoText;
    private bool m_currentMusicValue;
    private bool m_currentSFXValue;
    // Use this for initialization
    void Start()
    {
    }

    private void OnEnable()
    {
        // These are reset on each enable so that a true left from an earlier cycle cannot switch
        // audio back on.
        m_currentMusicValue = false;
        m_currentSFXValue = false;

        if(m_promoText.NotNull())
        {
            m_promoText.text = StringTable.LocaliseWithInsertions("GAME/STARFISH_PROMO_BODY_1", StringTable.Localise("CHAR/COSMO", false));
        }

        if(Game.MusicManager.MusicEnabled)
        {
            Game.MusicManager.MusicEnabled = false;
            m_currentMusicValue = true;
        }

        if(Sound.IsSFXEnabled())
        {
            Sound.SetSFXEnabled(false);
            m_currentSFXValue = true;
        }
    }

    void OnDisable()
    {
        // Writes back each setting as it was at enable time, so anything that was off then stays
        // off.
        Game.MusicManager.MusicEnabled = m_currentMusicValue;
        Sound.SetSFXEnabled(m_currentSFXValue);
    }



    // Update is called once per frame
    void Update()
    {

    }
}
