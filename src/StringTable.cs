/*
 * Wraps the I2 localisation manager behind static helpers and string extensions, so keys such as
 * "GAME/BUY_FAIL_TITLE" are localised by calling Localise() on them. Language changes go through
 * SetLanguage or LocaliseAll, and both raise OnSetLanguage with the current language code
 * afterwards.
 */
using System;
using System.Collections;

public static class StringTable
{
    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public static event Action<string>                                                                           OnSetLanguage = ( a) => {};

    /// <summary>
    /// For Persian (code fa or language Persian), the result is passed through faConvert, including
    /// when no translation exists and the key itself is returned. Other languages get the
    /// translation, or the key unchanged when none is found. Passing ignorePersianFix skips the
    /// Persian branch.
    /// </summary>
    public static string GetString( string term, bool ignorePersianFix = false)
    {
        string localisedString                                                  = null;
        if( (I2.Loc.LocalizationManager.CurrentLanguageCode == "fa" || I2.Loc.LocalizationManager.CurrentLanguage == "Persian") && !ignorePersianFix)
        {
            if( I2.Loc.LocalizationManager.TryGetTranslation( term, out localisedString,true,0,true, false,null,null))
            {
                return localisedString.faConvert();
            }
            else
            {
                return term.faConvert();
            }
        } 
        else if( I2.Loc.LocalizationManager.TryGetTranslation( term, out localisedString, I2.Loc.LocalizationManager.IsRight2Left, 0, true, false, null, null))
        {
            return localisedString;
        }
        return term;
    }

    internal static void SetLanguage( string languageCode)
    {
        I2.Loc.LocalizationManager.CurrentLanguageCode                   = languageCode;
        // Raised after the language code is set, so handlers already read the new language.
        OnSetLanguage( languageCode);
    }

    public static string Localise( this string me, bool ignorePersianFix = false)
    {
        
        return GetString( me, ignorePersianFix);
    }

    public static string LocaliseWithInsertions( this string me, params object[] args)
    {
        string localisedText                                                = GetString( me);

        // The key is localised first and the arguments are inserted into the translated text, not
        // into the key.
        return localisedText.SafeFormat( args);
    }

    internal static string GetLanguageCode()
    {
        return I2.Loc.LocalizationManager.CurrentLanguageCode;
    }

    internal static void LocaliseAll()
    {
        I2.Loc.LocalizationManager.LocalizeAll( false);
        OnSetLanguage( I2.Loc.LocalizationManager.CurrentLanguageCode);
    }

    internal static void Init()
    {
        I2.Loc.LocalizationManager.InitializeIfNeeded();
    }
}
