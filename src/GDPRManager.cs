/*
 * Records the player's privacy choices in the save data and applies them. Server consent connects
 * or disconnects the backend and analytics. Advertising consent sets the ad manager's consent
 * flag, and an EU flag can be set separately. Prompt handlers call the setters, which save first
 * and then trigger the side effects, while the getters only read the save.
 */
using UnityEngine;

public class GDPRManager : MonoBehaviour
{
    public enum AgeState
    {
        UNREQUESTED,
        ABOVE_16,
        BELOW_16
    }
    public enum ServerConnectState
    {
        UNREQUESTED,
        ACCEPTED,
        DECLINED
    }
    public enum TargetedAdvertisingState
    {
        UNREQUESTED,
        ACCEPTED,
        DECLINED
    }

    /// <summary>
    /// Explicit values 0 and 1; this class only ever writes YES.
    /// </summary>
    public enum EuroUserState
    {
        NO = 0,
        YES = 1
    }

    void SetConsentAge(AgeState state)
    {
        Game.Save.SetAgeState (state);
    }
    
    public AgeState GetConsentAge()
    {
        return Game.Save.GetAgeState ();
    }

    /// <summary>
    /// Saves the choice before acting on it. ACCEPTED connects by one of three routes: nothing if a
    /// connection is live or pending, connecting with a fresh title data fetch and a restore when a
    /// saved account loads, or a first login otherwise. Analytics then starts, Init before
    /// PostInit. DECLINED unloads analytics, logs out, clears the daily challenge and refreshes the
    /// news. UNREQUESTED is only saved.
    /// </summary>
    public void SetServerConnectState(ServerConnectState state)
    {
        Game.Save.SetServerConnectState (state);

        if(state == ServerConnectState.ACCEPTED)
        {
            if (Game.Backend.IsConnectedOrConnecting())
            {
                // Do nothing, we're already connected so this is probably because we're ratifying the GDPR prompt.
            }
            else if ( Game.Backend.LoadPlayfabAccountFromSave() )
            {
                Game.Backend.ResetTitleDataFetchTime();
                Game.Backend.ConnectToPlayfab();
                Game.Backend.TriggerAutomaticRestore();
            }
            else
            {
                Game.Backend.DoFirstLoginWithoutFacebook();
            }

            TeltaVanAnalytics.Init ();
            TeltaVanAnalytics.PostInit ();
        }
        else if(state == ServerConnectState.DECLINED)
        {
            TeltaVanAnalytics.UnloadGameAnalytics ();

            if(Game.Backend.NotNull())
            {
                Game.Backend.LogOutFromPlayfab();
            }
            if(Game.DailyChallengeManager.NotNull())
            {
                Game.DailyChallengeManager.ClearDailyChallenge();
            }
            Game.Instance.News.RequestServerUpdateFromTorlavan();
        }
    }
    
    public ServerConnectState GetServerConnectState()
    {
        return Game.Save.GetServerConnectState();
    }

    public void SetAdvertisingState (TargetedAdvertisingState state)
    {
        Game.Save.SetTargetedAdvertisingState (state);

        // UNREQUESTED counts as no consent, the same as DECLINED.
        if (state == TargetedAdvertisingState.ACCEPTED)
        {
            Game.AdManager.SetConsentState (true);
        }
        else
        {
            Game.AdManager.SetConsentState (false);
        }
    }

    public TargetedAdvertisingState GetAdvertisingState()
    {
        return Game.Save.GetTargetedAdvertisingState ();
    }
    
    /// <summary>
    /// The age answer is saved before the server choice. Passing false skips the dialog and leaves
    /// only the saved states and connection changes.
    /// </summary>
    public void OnAgeConsentPromptAccepted(bool showConfirmationDialog)
    {
        SetConsentAge (AgeState.ABOVE_16);
        SetServerConnectState (ServerConnectState.ACCEPTED);
        if (showConfirmationDialog)
        {
            Game.UI.Dialog.ShowDialogOk ("GAME/GDPR_SERVER_CONNECTED_TITLE", "GAME/GDPR_SERVER_CONNECTED_BODY", null, UIDialog.LocaliseFlags.ALL, UIResourceTextures.GetKongSprite (UIResourceTextures.KongSprites.stickerMonkeyCelebration));
        }
    }

    public void OnAgeConsentPromptRejected(bool showConfirmationDialog)
    {
        SetConsentAge (AgeState.BELOW_16);
        SetServerConnectState (ServerConnectState.DECLINED);
        if (showConfirmationDialog)
        {
            Game.UI.Dialog.ShowDialogOk ("GAME/SORRY", "GAME/GDPR_AGE_CONSENT_REJECTED", null, UIDialog.LocaliseFlags.ALL, UIResourceTextures.GetKongSprite (UIResourceTextures.KongSprites.stickerMonkeyOops));
        }
    }

    /// <summary>
    /// Acceptance reports button 0 to the offers code, and rejection reports button 1.
    /// </summary>
    public void OnAdvertisingPromptAccepted()
    {
        SetAdvertisingState(TargetedAdvertisingState.ACCEPTED);
        Game.Offers.OnPressAdvertisingConsentScreen(UIDialog.ButtonPressed.BUTTON_0);
    }

    public void OnAdvertisingPromptRejected()
    {
        SetAdvertisingState(TargetedAdvertisingState.DECLINED);
        Game.Offers.OnPressAdvertisingConsentScreen(UIDialog.ButtonPressed.BUTTON_1);
    }

    /// <summary>
    /// Upper-cases the code first, so 'eur' matches like 'EUR', and a null code throws before any
    /// match. Every call logs its verdict.
    /// </summary>
    public bool IsEuroCurrencyCode(string currencyCode)
    {
        switch (currencyCode.ToUpper()) {
            case "EUR":
            case "SEK":
            case "BGN":
            case "PLN":
            case "GBP":
            case "ROL":
            case "HUF":
            case "HRK":
            case "CZK":
            case "IEP":
            case "DKK":
            case "TRY":
            case "MTL":
            case "SKK":
            case "ITL":
                Debug.Log ("GDPR : Confirmed this is a Euro Currency code : "+currencyCode);
                return true;
        }
        Debug.Log ("GDPR : This is not a Euro currency code : "+currencyCode);
        return false;
    }

    /// <summary>
    /// Only marks the user as in the EU; nothing here clears the flag.
    /// </summary>
    public void SetUserInEUTerritories()
    {
        Game.Save.SetEuroUser( EuroUserState.YES );
    }

    public bool IsUserInEU()
    {
        return Game.Save.GetEuroUserState() == EuroUserState.YES;
    }
}
