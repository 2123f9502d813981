/*
 * Wraps Play Game Services event and quest calls so they return silently when the player is not
 * signed in. The constants are event ids for SubmitEvent.
 */
using Prime31;


public class PlayEvents {

    public const string DISTANCE_CLIMBED               = "YOUR_PLAY_EVENT_ID_DISTANCE_CLIMBED";
    public const string PACHINKO_PLAYS                 = "YOUR_PLAY_EVENT_ID_PACHINKO_PLAYS";
    public const string LUCKY_SLINGS                   = "YOUR_PLAY_EVENT_ID_LUCKY_SLINGS";

    
    public static void SubmitEvent(string id, int count = 1)
    {
        if (!PlayGameServices.isSignedIn())
        {
            return;
        }

        PlayGameServices.incrementEvent(id, count);
    }

    public static void ShowQuests()
    {
        if (!PlayGameServices.isSignedIn())
        {
            return;
        }

        PlayGameServices.showQuestList();
    }


}
