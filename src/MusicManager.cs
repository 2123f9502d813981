using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Plays one song at a time through Master Audio ("songAmbient", "songMain", "songPachinko").
/// The player's music option, the ad mute, the pause quiet and the run's intensity level all act
/// on the playing song's volume.
/// </summary>
public class MusicManager : MonoBehaviour
{
    const int MAX_INTENSITY_LEVEL = 4;

    [SerializeField] float m_volume = 1f;
    [SerializeField] float m_quietVolumeFactor = 0.3f;
    /// <summary>
    /// Volume at intensity level 0; it rises evenly to full volume at the top level.
    /// </summary>
    [SerializeField] float m_lowIntensityVolumeFactor = 0.7f;

    string m_currentSong = null;
    PlaySoundResult m_playing = null;
    bool m_mute = false;
    bool m_quiet = false;
    int m_level = 0;

    public bool Mute
    {
        set
        {
            if (m_mute != value)
            {
                m_mute = value;
                ApplyVolume();
            }
        }
    }

    public bool Quiet
    {
        set
        {
            if (m_quiet != value)
            {
                m_quiet = value;
                ApplyVolume();
            }
        }
    }

    public bool MusicEnabled
    {
        get { return Game.Save.GetIntValue(GameSave.KeyInt.OPTION_ENABLED_MUSIC) > 0; }
        set
        {
            Game.Save.SetIntValue(GameSave.KeyInt.OPTION_ENABLED_MUSIC, value ? 1 : 0);
            if (value)
            {
                if (m_currentSong.NotNullOrEmpty() && !IsPlaying())
                {
                    StartSong();
                }
                else
                {
                    ApplyVolume();
                }
            }
            else
            {
                StopPlaying();
            }
        }
    }

    /// <summary>
    /// Asking for the song already playing leaves it playing.
    /// </summary>
    public void PlayMusic(string songName)
    {
        if (songName.IsNullOrEmpty())
        {
            return;
        }
        if (songName == m_currentSong && IsPlaying())
        {
            return;
        }
        StopPlaying();
        m_currentSong = songName;
        m_level = 0;
        if (MusicEnabled)
        {
            StartSong();
        }
    }

    public void SwitchLevel(int level)
    {
        level = Mathf.Clamp(level, 0, MAX_INTENSITY_LEVEL);
        if (level != m_level)
        {
            m_level = level;
            ApplyVolume();
        }
    }

    public void StopMusic()
    {
        StopPlaying();
        m_currentSong = null;
        m_level = 0;
    }

    void StartSong()
    {
        m_playing = MasterAudio.PlaySound(m_currentSong, GetVolume(), null, 0f, null, null, false, false);
    }

    void StopPlaying()
    {
        if (IsPlaying())
        {
            m_playing.ActingVariation.Stop();
        }
        m_playing = null;
    }

    bool IsPlaying()
    {
        return m_playing.NotNull() && m_playing.ActingVariation.NotNull();
    }

    void ApplyVolume()
    {
        if (IsPlaying())
        {
            m_playing.ActingVariation.AdjustVolume(GetVolume());
        }
    }

    float GetVolume()
    {
        if (m_mute)
        {
            return 0f;
        }
        float intensity = Mathf.Lerp(m_lowIntensityVolumeFactor, 1f, (float)m_level / MAX_INTENSITY_LEVEL);
        return m_volume * intensity * (m_quiet ? m_quietVolumeFactor : 1f);
    }
}
