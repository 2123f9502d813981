/// <summary>
/// Wraps MasterAudio playback and muting. Both play methods ignore a null or empty sound name, and
/// the SFX option is saved as 1 or 0 and applied by muting or unmuting everything.
/// </summary>
public static class Sound
{
    /// <summary>
    /// Returns the PlaySoundResult so the caller can keep it, or null when no sound name is given.
    /// </summary>
    public static DarkTonic.MasterAudio.PlaySoundResult PlayAndRemember( string sType, float volumePercentage = 1, float? pitch = null, float delaySoundTime = 0, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
    {
        if( sType.NotNullOrEmpty() )
        {
            return DarkTonic.MasterAudio.MasterAudio.PlaySound( sType, volumePercentage, pitch, delaySoundTime, variationName, null, isChaining, isSingleSubscribedPlay );
        }
        return null;
    }
    /// <summary>
    /// Fire-and-forget variant that gives the caller no result.
    /// </summary>
    public static void Play( string sType, float volumePercentage = 1, float? pitch = null, float delaySoundTime = 0, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
    {
        if (sType.NotNullOrEmpty())
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget( sType, volumePercentage, pitch, delaySoundTime, variationName );
        }
    }

    internal static bool IsSFXEnabled()
    {
        // Any stored value above 0 counts as enabled.
        return Game.Save.GetIntValue( GameSave.KeyInt.OPTION_ENABLED_SFX ) > 0;
    }

    internal static void SetSFXEnabled( bool enabled )
    {
        // The option is saved before the mute state changes.
        Game.Save.SetIntValue( GameSave.KeyInt.OPTION_ENABLED_SFX, enabled ? 1 : 0 );
        if( enabled ) {
            DarkTonic.MasterAudio.MasterAudio.UnmuteEverything();
        }
        else {
            DarkTonic.MasterAudio.MasterAudio.MuteEverything();
        }
    }

    internal static void Mute(bool value)
    {
        // Acts only while the SFX option is on, so Mute(false) cannot unmute sound the player has
        // turned off.
        if ( IsSFXEnabled() )
        {
            if ( value ) {
                DarkTonic.MasterAudio.MasterAudio.MuteEverything();
            }
            else {
                DarkTonic.MasterAudio.MasterAudio.UnmuteEverything();
            }
        }
    }

    internal static void SetBusMute(string busName, bool mute)
    {
        if( mute )
        {
            DarkTonic.MasterAudio.MasterAudio.MuteBus( busName );
        }
        else
        {
            DarkTonic.MasterAudio.MasterAudio.UnmuteBus( busName, true );
        }
    }

    /// <summary>
    /// Sets a bus volume by name, without the mute handling used by SetBusMute.
    /// </summary>
    internal static void SetBusVolume(string busName, float volume)
    {
        DarkTonic.MasterAudio.MasterAudio.SetBusVolumeByName( busName, volume );
    }

    internal static float GetMasterVolume()
    {
        return DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel;
    }
}
