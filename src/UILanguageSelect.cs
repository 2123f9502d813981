/*
 * Switches the string table language, reports the change to analytics, and returns to the options
 * screen.
 */
using UnityEngine;

public class UILanguageSelect : UIScreen
{
    public void SetLanguage(string language)
    {
        StringTable.SetLanguage(language);
        TeltaVanAnalytics.PostChangedLanguage();
    }

    public void OnClickedBack()
    {
        Game.UI.SwitchScreen(this, Game.UI.Options);
    }
}
